using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageGooglestorageException : CloudStorageException {
    public CloudStorageGooglestorageException() : base() { 
    }
    public CloudStorageGooglestorageException(string msg) : base(msg) { 
    }
    public CloudStorageGooglestorageException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageGooglestorageException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageGooglestorageException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
