using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// The certificate manager's listing of a store's certificates (its CertList events and output).
	/// </summary>
	internal abstract partial class CertificateStore
	{
		public void EnumerateCertificates(CertificateManager manager)
		{
			foreach (X509Certificate2 certificate in this.Certificates())
			{
				manager.WriteCertListEntry(certificate.RawData, certificate.Subject, certificate.Issuer, certificate.SerialNumber, certificate.HasPrivateKey);
			}
		}
	}
}
