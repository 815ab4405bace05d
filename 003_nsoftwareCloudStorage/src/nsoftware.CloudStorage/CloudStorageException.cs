using System;
using System.Runtime.Serialization;

namespace nsoftware.CloudStorage 
{
  [Serializable]
  public class CloudStorageException : System.SystemException
  {
      /// <summary>
      /// -1 marks an exception not built from a protocol exception, and Code returns it unchanged.
      /// </summary>
      private int code = -1;
      protected CloudStorageException(SerializationInfo si, StreamingContext sc) : base(si, sc)
      {
          // The "code" key must match the one written in GetObjectData, or deserialization fails.
          code = (int)si.GetValue("code", typeof(int));
      }

      [System.Security.SecurityCritical]
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
          base.GetObjectData(info, context);
          info.AddValue("code", code);
      }

      /// <summary>
      /// Skips every MailProtocolException layer and returns the first inner exception of another
      /// type, or null if the chain holds only those.
      /// </summary>
      private static Exception GetOriginalException(Exception e)
      {
          for (; e != null && e is BlobStorage.MailProtocolException; e = e.InnerException)
          {
              // traverse to the base
          }

          return e;
      }

      public CloudStorageException() { }
      public CloudStorageException(string msg) : this(msg, null) { }
      internal CloudStorageException(BlobStorage.MailProtocolException e) : this(e.GetErrorText(), e) { }
      /// <summary>
      /// The code comes from e itself, while InnerException is set to the unwrapped exception, so
      /// InnerException is never a MailProtocolException.
      /// </summary>
      public CloudStorageException(string msg, Exception e) : base(msg, GetOriginalException(e))
      {
          if (e != null && e is BlobStorage.MailProtocolException)
          {
              code = ((BlobStorage.MailProtocolException)e).GetErrorCode();
          }
      }

      public int Code
      {
          get
          {
              return code;
          }
      }
  } //end of class CloudStorageException


  /// <summary>
  /// Exception class for nsoftware.CloudStorage.Amazonglacier.
  /// </summary>
  [Serializable]
  public class CloudStorageAmazonglacierException : CloudStorageException
  {

      public CloudStorageAmazonglacierException(): base() { }
      public CloudStorageAmazonglacierException(string msg): base(msg) { }
      public CloudStorageAmazonglacierException(string msg, Exception e): base(msg, e) { }
      protected CloudStorageAmazonglacierException(SerializationInfo info, StreamingContext context): base(info, context) { }
      [System.Security.SecurityCritical]
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
          // Adds nothing; the base still stores "code".
          base.GetObjectData(info, context);
      }
      internal CloudStorageAmazonglacierException(BlobStorage.MailProtocolException e) : base(e) { }
  }
} //end of namespace nsoftware.CloudStorage
