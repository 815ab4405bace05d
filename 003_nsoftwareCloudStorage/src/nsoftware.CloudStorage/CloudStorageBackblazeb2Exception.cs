using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageBackblazeb2Exception : CloudStorageException {
    public CloudStorageBackblazeb2Exception() : base() { 
    }
    public CloudStorageBackblazeb2Exception(string msg) : base(msg) { 
    }
    public CloudStorageBackblazeb2Exception(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageBackblazeb2Exception(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageBackblazeb2Exception(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
