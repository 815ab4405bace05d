using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// A PKCS#12 store: a file (store type 2, the data names it) or a blob (3), opened with its password.
	/// </summary>
	internal sealed class BufferCertificateStore : CertificateStore
	{
		private readonly X509Certificate2Collection certificates = new X509Certificate2Collection();

		public BufferCertificateStore()
		{
		}

		public override void Open(int storeType, byte[] storeData, string password)
		{
			this.certificates.Clear();
			try
			{
				if (storeType == 2)
				{
					this.certificates.Import(ByteSlicer.ToFileName(storeData), password, X509KeyStorageFlags.Exportable);
				}
				else
				{
					this.certificates.Import(storeData, password, X509KeyStorageFlags.Exportable);
				}
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				throw new MailProtocolException(271, "Cannot open certificate store: " + ex.Message);
			}
		}

		protected override X509Certificate2Collection Certificates()
		{
			return this.certificates;
		}

		public override void Close()
		{
			this.certificates.Clear();
		}
	}
}
