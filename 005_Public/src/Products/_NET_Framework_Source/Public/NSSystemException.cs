using System;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public
{
    // The error of a failed Windows call: the message of its error code, the code kept as HResult.
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class NSSystemException : Exception
    {
        public NSSystemException(int errorCode)
            : base(NSSystem.FormatMessage(errorCode))
        {
            HResult = errorCode;
        }
    }
}
