using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageAzureblobException : CloudStorageException {
    public CloudStorageAzureblobException() : base() { 
    }
    public CloudStorageAzureblobException(string msg) : base(msg) { 
    }
    public CloudStorageAzureblobException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageAzureblobException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageAzureblobException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
