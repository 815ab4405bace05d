using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// The certificates of a file (a PEM bundle such as /etc/ssl/certs/ca-certificates.crt, or one DER
	/// certificate), found by subject (and thumbprint): the trusted roots the chain check looks in.
	/// </summary>
	internal sealed class FileCertificateStore : CertificateStore
	{
		private readonly X509Certificate2Collection certificates = new X509Certificate2Collection();

		public FileCertificateStore()
		{
		}

		// storeData names the file
		public override void Open(int storeType, byte[] storeData, string password)
		{
			this.certificates.Clear();
			byte[] data = System.IO.File.ReadAllBytes(ByteSlicer.ToFileName(storeData));
			string text = ByteSlicer.ToText(data);
			if (text.IndexOf("-----BEGIN CERTIFICATE-----", StringComparison.Ordinal) >= 0)
			{
				foreach (byte[] der in CertificateHandle.PemBlocks(text))
				{
					this.certificates.Add(new X509Certificate2(der));
				}
			}
			else
			{
				this.certificates.Add(new X509Certificate2(data));
			}
		}

		// the certificate with this subject (and thumbprint, when one is given), or null
		public StoreCertificate FindCertificate(string subject, byte[] thumbprint)
		{
			foreach (X509Certificate2 certificate in this.certificates)
			{
				if (certificate.Subject == subject && (thumbprint == null || thumbprint.Length == 0 || ByteSlicer.AreEqual(thumbprint, certificate.GetCertHash())))
				{
					return new StoreCertificate(certificate.RawData, certificate.Subject, new CertificateHandle(certificate.RawData).GetKeyAlgorithm());
				}
			}
			return null;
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
