/*
 * Owns a native security credential handle and frees it at most once, through Dispose or the
 * finalizer. It also records the protocol, mode, validation and certificate settings it was
 * configured with, so Matches can compare a new request against them.
 */
using System;
using nsoftware.Sys.Internal;
using nsoftware.Sys.Internal.Public;

namespace BlobStorage {
	internal sealed class CredentialHandle : IDisposable {
		private SecHandle credentialHandle = null;
		private int protocol;
		private Boolean serverMode;
		private Boolean clientAuth;
		private Boolean validateCertificate;
		private int certificateExpiryDays;
		private string certificateSubject;
		private string certificateIssuer;
		private IntPtr certificateHandle;
		private bool disposed = false;

		public CredentialHandle(SecHandle hCredential) {
			credentialHandle = hCredential;
		}

		/// <summary>
		/// The finalizer passes false, but Dispose(bool) ignores the flag and frees the handle the
		/// same way on both paths.
		/// </summary>
		~CredentialHandle() {
			this.Dispose(false);
		}

		public SecHandle GetCredentials() {
			return credentialHandle;
		}

		public void Dispose() {
			Dispose(true);
			// This disposal is deterministic. Therefore, we suppress garbage collection here.
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			// Repeated disposal does nothing. Errors from the free call are swallowed, and the
			// field is nulled in finally so the handle is never freed twice.
			if(!disposed && credentialHandle != null) {
				try {
					try {
						SecurityBase.FreeCredentialsHandle(credentialHandle);
					} catch {}
				}
				finally {
					credentialHandle = null;
				}

			}

			disposed = true;
		}

		public override bool Equals(object o) {
			if(o == null || !(o is CredentialHandle))
				return false;

			CredentialHandle cred = o as CredentialHandle;
			// Once either side is disposed its handle is null, so the object is not even equal to
			// itself.
			if(credentialHandle == null || cred.GetCredentials() == null)
				return false;

			return credentialHandle.dwLower == cred.GetCredentials().dwLower && credentialHandle.dwUpper == cred.GetCredentials().dwUpper;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		/// <summary>
		/// Until this is called, Matches compares against defaults: 0, false, null and IntPtr.Zero.
		/// </summary>
		public void Configure(int protocol, Boolean serverMode, Boolean clientAuth, Boolean validateCertificate, int certificateExpiryDays, string certificateSubject, string certificateIssuer, IntPtr certificateHandle) {
			this.protocol = protocol;
			this.serverMode = serverMode;
			this.clientAuth = clientAuth;
			this.validateCertificate = validateCertificate;
			this.certificateExpiryDays = certificateExpiryDays;
			this.certificateSubject = certificateSubject;
			this.certificateIssuer = certificateIssuer;
			this.certificateHandle = certificateHandle;
		}

		public Boolean Matches(int protocol, Boolean serverMode, Boolean clientAuth, Boolean validateCertificate, int certificateExpiryDays, string certificateSubject, string certificateIssuer, IntPtr certificateHandle) {
			// Null strings match only null, and certificateHandle compares pointer values. For
			// example, a configured null subject does not match an empty subject.
			return (this.protocol == protocol && this.serverMode == serverMode && this.clientAuth == clientAuth && this.validateCertificate == validateCertificate &&
				this.certificateExpiryDays == certificateExpiryDays && ((this.certificateSubject == null && certificateSubject == null) || (this.certificateSubject != null && this.certificateSubject.Equals(certificateSubject))) && 
				((this.certificateIssuer == null && certificateIssuer == null) || (this.certificateIssuer != null && this.certificateIssuer.Equals(certificateIssuer))) && this.certificateHandle == certificateHandle);
		}
	}
}
