using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageDigitaloceanException : CloudStorageException {
    public CloudStorageDigitaloceanException() : base() { 
    }
    public CloudStorageDigitaloceanException(string msg) : base(msg) { 
    }
    public CloudStorageDigitaloceanException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageDigitaloceanException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    internal CloudStorageDigitaloceanException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
