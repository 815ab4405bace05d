using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// A system certificate store (0 the user's, 1 the machine's; its name, such as "Root" or "MY", is the
	/// store data) through the framework's X509Store: found by subject, added to, exported as PKCS#12.
	/// </summary>
	internal class ManagedCertificateStore : CertificateStore
	{
		protected X509Store store;

		public ManagedCertificateStore()
		{
		}

		public override void Open(int storeType, byte[] storeData, string password)
		{
			this.Close();
			string name = ByteSlicer.ToText(storeData);
			this.store = new X509Store(name.Length == 0 ? "MY" : name, storeType == 1 ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
			try
			{
				this.store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				// a store this user may only read (the machine's, without rights to change it)
				this.store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
			}
		}

		public StoreCertificate FindCertificate(string subject, byte[] thumbprint)
		{
			foreach (X509Certificate2 certificate in this.store.Certificates)
			{
				if (certificate.Subject == subject && (thumbprint == null || thumbprint.Length == 0 || ByteSlicer.AreEqual(thumbprint, certificate.GetCertHash())))
				{
					return new StoreCertificate(certificate.RawData, certificate.Subject, new CertificateHandle(certificate.RawData).GetKeyAlgorithm());
				}
			}
			return null;
		}

		// the certificates of data (a certificate, or PKCS#12 with password) added to the store
		public void Import(byte[] data, string password, string alias)
		{
			X509Certificate2Collection certificates = new X509Certificate2Collection();
			certificates.Import(data, password, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
			foreach (X509Certificate2 certificate in certificates)
			{
				if (!string.IsNullOrEmpty(alias) && certificate.HasPrivateKey)
				{
					certificate.FriendlyName = alias;
				}
				this.store.Add(certificate);
			}
		}

		// the store's certificates with their keys as PKCS#12
		public byte[] ExportPfx(string password)
		{
			return this.store.Certificates.Export(X509ContentType.Pkcs12, password);
		}

		protected override X509Certificate2Collection Certificates()
		{
			return this.store.Certificates;
		}

		public override void Close()
		{
			if (this.store != null)
			{
				this.store.Close();
				this.store = null;
			}
		}
	}
}
