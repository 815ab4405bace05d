using System;

namespace BlobStorage
{
	/// <summary>
	/// A certificate store the certificate manager opens by store type (the system stores, a file or blob of
	/// certificates, a PKCS#12 or PKCS#7 store).
	/// </summary>
	internal abstract class CertificateStore
	{
		public abstract void Open(int storeType, byte[] storeData, string password);

		public virtual void Close()
		{
		}

		// a signed certificate request joined to its key: only the Windows system stores keep keys so
		public virtual void ImportSignedRequest(byte[] data, string password, string cspName, int keyType)
		{
			throw new MailProtocolException(702, "A signed certificate request can only be imported into a Windows certificate store.");
		}
	}
}
