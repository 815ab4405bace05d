using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// A PKCS#7 (P7B) store of certificates: a file (store type 11, the data names it) or a blob (12),
	/// PEM ("-----BEGIN PKCS7-----") or DER.
	/// </summary>
	internal sealed class AppleCertificateStore : CertificateStore
	{
		private readonly X509Certificate2Collection certificates = new X509Certificate2Collection();

		public AppleCertificateStore()
		{
		}

		public override void Open(int storeType, byte[] storeData, string password)
		{
			this.certificates.Clear();
			byte[] data = storeType == 11 ? System.IO.File.ReadAllBytes(ByteSlicer.ToFileName(storeData)) : storeData;
			string text = ByteSlicer.ToText(data);
			if (text.IndexOf("-----BEGIN PKCS7-----", StringComparison.Ordinal) >= 0)
			{
				data = CertificateHelper.DecodePem(text, "PKCS7");
			}
			try
			{
				this.certificates.Import(data);
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				throw new MailProtocolException(271, "Cannot open certificate store: " + ex.Message);
			}
		}

		// the first certificate (a signed request's answer)
		public byte[] GetCertificateData()
		{
			return this.certificates.Count == 0 ? new byte[0] : this.certificates[0].RawData;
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
