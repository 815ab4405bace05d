using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// A certificate store the certificate manager opens by store type (the system stores, a file or blob of
	/// certificates, a PKCS#12 or PKCS#7 store).
	/// </summary>
	internal abstract partial class CertificateStore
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

		// a certificate request signed with the key of the store's certificate by the platform (Windows
		// CryptoAPI); empty where the store cannot, so the manager signs it itself
		public virtual string SignRequest(byte[] request, int serialNumber, int validityOffset, int validityDays, string signatureAlgorithm)
		{
			return "";
		}

		// the certificates the store holds (what EnumerateCertificates lists)
		protected abstract X509Certificate2Collection Certificates();
	}
}
