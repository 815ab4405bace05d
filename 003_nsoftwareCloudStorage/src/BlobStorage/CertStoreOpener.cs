/*
 * Opens a named certificate store through a native call and returns its raw handle, throwing a
 * MailProtocolException (code 271) with the last system error when the handle is zero; also
 * declares KeyImportException.
 */
using System;
using nsoftware.Sys;
using nsoftware.Sys.Internal.Public;

namespace BlobStorage {
	internal sealed class KeyImportException : MailProtocolException {
		public KeyImportException(int errorCode, string message) : base(errorCode, message) {}
	}

	// Cert store stuff
	internal sealed class CertStoreOpener {
		internal static IntPtr OpenCertStore(int openFlags, String storeName) {
			IntPtr hStore = WinSSL.CertOpenStore(10, 0, IntPtr.Zero, openFlags, storeName);
			if(hStore == IntPtr.Zero) {
				String mesg = "Cannot open certificate store: " + NSSystem.FormatLastError();
				throw new MailProtocolException(271, mesg);
			}

			return hStore;
		}
	}
}
