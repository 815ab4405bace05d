using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageDropboxException : CloudStorageException {
    public CloudStorageDropboxException() : base() { 
    }
    public CloudStorageDropboxException(string msg) : base(msg) { 
    }
    public CloudStorageDropboxException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageDropboxException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageDropboxException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
