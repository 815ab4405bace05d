using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageGoogledriveException : CloudStorageException {
    public CloudStorageGoogledriveException() : base() { 
    }
    public CloudStorageGoogledriveException(string msg) : base(msg) { 
    }
    public CloudStorageGoogledriveException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageGoogledriveException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageGoogledriveException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
