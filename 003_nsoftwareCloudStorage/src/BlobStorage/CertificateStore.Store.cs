using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// A store as the async certificate store manager (CertStoreManager) uses it: its certificates listed to
	/// the manager (CertList events and output), and the store's certificates with their keys as PKCS#12 where
	/// the store keeps keys (the system stores).
	/// </summary>
	internal abstract partial class CertificateStore
	{
		public void ListCertificates(CertStoreManager manager)
		{
			foreach (X509Certificate2 certificate in this.Certificates())
			{
				manager.AddCertListEntry(certificate.RawData, certificate.Subject, certificate.Issuer, certificate.SerialNumber, certificate.HasPrivateKey);
			}
		}

		public byte[] ExportPfx(string password)
		{
			ManagedCertificateStore store = this as ManagedCertificateStore;
			if (store == null) throw new MailException(288, "Cannot export certificate to PFX.");
			return store.ExportPfx(password);
		}
	}
}
