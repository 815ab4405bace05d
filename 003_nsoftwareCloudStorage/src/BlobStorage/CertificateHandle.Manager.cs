using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// The certificate and its key as the certificate manager's store reader keeps them (a
	/// CertificateCollection): what the manager exports.
	/// </summary>
	internal sealed partial class CertificateHandle
	{
		public CertificateCollection GetCollection()
		{
			CertificateCollection collection = new CertificateCollection();
			foreach (CertificateHandle item in this.GetChain())
			{
				CertificateEntry entry = new CertificateEntry();
				entry.Certificate = new X509CertificateData(item.GetEncoded());
				entry.Data = ByteSlicer.ToPem(item.GetEncoded(), "CERTIFICATE");
				collection.AddEntry(entry);
			}
			SigningKey key = (SigningKey)this.GetPrivateKey();
			if (key != null)
			{
				CertificateEntry entry = new CertificateEntry();
				entry.Key = key;
				entry.Data = ByteSlicer.ToBytes(key.ExportPem());
				collection.AddEntry(entry);
				collection.LinkKeysToCertificates();
			}
			return collection;
		}
	}
}
