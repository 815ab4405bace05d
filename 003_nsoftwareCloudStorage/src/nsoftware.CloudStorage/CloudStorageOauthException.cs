using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageOauthException : CloudStorageException {
    public CloudStorageOauthException() : base() { 
    }
    public CloudStorageOauthException(string msg) : base(msg) { 
    }
    public CloudStorageOauthException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageOauthException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageOauthException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
