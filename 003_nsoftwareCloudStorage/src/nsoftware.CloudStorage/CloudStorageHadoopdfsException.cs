using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageHadoopdfsException : CloudStorageException {
    public CloudStorageHadoopdfsException() : base() { 
    }
    public CloudStorageHadoopdfsException(string msg) : base(msg) { 
    }
    public CloudStorageHadoopdfsException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageHadoopdfsException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageHadoopdfsException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
