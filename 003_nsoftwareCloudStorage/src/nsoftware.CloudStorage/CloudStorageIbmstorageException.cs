using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageIbmstorageException : CloudStorageException {
    public CloudStorageIbmstorageException() : base() { 
    }
    public CloudStorageIbmstorageException(string msg) : base(msg) { 
    }
    public CloudStorageIbmstorageException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageIbmstorageException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageIbmstorageException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
