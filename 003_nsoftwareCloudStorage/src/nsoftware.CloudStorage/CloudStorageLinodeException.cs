using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageLinodeException : CloudStorageException {
    public CloudStorageLinodeException() : base() { 
    }
    public CloudStorageLinodeException(string msg) : base(msg) { 
    }
    public CloudStorageLinodeException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageLinodeException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageLinodeException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
