using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageS3Exception : CloudStorageException {
    public CloudStorageS3Exception() : base() { 
    }
    public CloudStorageS3Exception(string msg) : base(msg) { 
    }
    public CloudStorageS3Exception(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageS3Exception(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageS3Exception(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
