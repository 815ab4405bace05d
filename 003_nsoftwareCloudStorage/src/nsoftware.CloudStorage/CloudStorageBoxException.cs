/*
 * Exception type for Box errors; it derives from CloudStorageException and forwards every
 * constructor to it, including the serialization pair.
 */
using System;
using System.Security;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage {
  [Serializable]
  public class CloudStorageBoxException : CloudStorageException {
    public CloudStorageBoxException() : base() { 
    }
    public CloudStorageBoxException(string msg) : base(msg) { 
    }
    public CloudStorageBoxException(string msg, Exception e) : base(msg, e) {
    }
    protected CloudStorageBoxException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
    /// <summary>
    /// The class adds no data of its own, so this override only calls the base serializer.
    /// </summary>
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) { 
      base.GetObjectData(info, context);
    }
    /// <summary>
    /// Internal constructor that wraps a MailProtocolException by passing it to the base type's
    /// matching constructor.
    /// </summary>
    internal CloudStorageBoxException(BlobStorage.MailProtocolException e) : base(e) {
    }
  }
}
