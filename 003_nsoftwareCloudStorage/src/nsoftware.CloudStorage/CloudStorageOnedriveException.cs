using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageOnedriveException : CloudStorageException {
    public CloudStorageOnedriveException() : base() { 
    }
    public CloudStorageOnedriveException(string msg) : base(msg) { 
    }
    public CloudStorageOnedriveException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageOnedriveException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageOnedriveException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
