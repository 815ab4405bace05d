using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageCloudfilesException : CloudStorageException {
    public CloudStorageCloudfilesException() : base() { 
    }
    public CloudStorageCloudfilesException(string msg) : base(msg) { 
    }
    public CloudStorageCloudfilesException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageCloudfilesException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageCloudfilesException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
