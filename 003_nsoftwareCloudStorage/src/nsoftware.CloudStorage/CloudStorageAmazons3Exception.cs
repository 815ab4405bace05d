using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageAmazons3Exception : CloudStorageException {
    public CloudStorageAmazons3Exception() : base() { 
    }
    public CloudStorageAmazons3Exception(string msg) : base(msg) { 
    }
    public CloudStorageAmazons3Exception(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageAmazons3Exception(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageAmazons3Exception(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
