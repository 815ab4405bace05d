using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// A Windows system certificate store as the platform keeps it (the framework's X509Store is CryptoAPI's
	/// store there): a PKCS#12 (with its key), a chain (PKCS#7) or one certificate imported; the manager
	/// uses it on Windows only. importAction 3 replaces a certificate that is already there.
	/// </summary>
	internal sealed class NativeCertificateStore : ManagedCertificateStore
	{
		public NativeCertificateStore()
		{
		}

		public void ImportPfx(byte[] pfx, string alias, string password, int importAction)
		{
			X509Certificate2Collection certificates = new X509Certificate2Collection();
			certificates.Import(pfx, password, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
			this.AddAll(certificates, alias, importAction);
		}

		public void ImportChain(byte[] chain, string alias, int importAction)
		{
			X509Certificate2Collection certificates = new X509Certificate2Collection();
			certificates.Import(chain);
			this.AddAll(certificates, alias, importAction);
		}

		public void ImportCertificate(byte[] certificate, int importAction)
		{
			X509Certificate2Collection certificates = new X509Certificate2Collection();
			certificates.Add(new X509Certificate2(certificate));
			this.AddAll(certificates, null, importAction);
		}

		private void AddAll(X509Certificate2Collection certificates, string alias, int importAction)
		{
			foreach (X509Certificate2 certificate in certificates)
			{
				if (this.store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0)
				{
					if (importAction != 3) continue;
					this.store.Remove(certificate);
				}
				if (!string.IsNullOrEmpty(alias) && certificate.HasPrivateKey) certificate.FriendlyName = alias;
				this.store.Add(certificate);
			}
		}
	
		// ---- CertStoreManager: a key's chain and one certificate imported, by the async code's names
		public void ImportKey(byte[] chain, string alias, int importAction)
		{
			this.ImportChain(chain, alias, importAction);
		}

		public void ImportCert(byte[] certificate, int importAction)
		{
			this.ImportCertificate(certificate, importAction);
		}
	}
}
