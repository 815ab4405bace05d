using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageWasabiException : CloudStorageException {
    public CloudStorageWasabiException() : base() { 
    }
    public CloudStorageWasabiException(string msg) : base(msg) { 
    }
    public CloudStorageWasabiException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageWasabiException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageWasabiException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
