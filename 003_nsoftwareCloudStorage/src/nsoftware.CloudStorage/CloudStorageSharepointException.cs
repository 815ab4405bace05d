using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageSharepointException : CloudStorageException {
    public CloudStorageSharepointException() : base() { 
    }
    public CloudStorageSharepointException(string msg) : base(msg) { 
    }
    public CloudStorageSharepointException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageSharepointException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageSharepointException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
