using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// Stands in for OcspCertificateStore of src/BlobStorage.5.cs (GetCertificates only) while that file
	/// cannot build (it needs the ASN.1/PKI types Asn1Detector, CertificateManager, SigningOptions...):
	/// the distinguished names of the trusted root certificates, for a TLS server's CertificateRequest.
	/// Delete this file when src/BlobStorage.5.cs comes into the build.
	/// </summary>
	internal sealed class OcspCertificateStore
	{
		public ObjectList2 GetCertificates()
		{
			ObjectList2 names = new ObjectList2();
			foreach (StoreLocation location in new StoreLocation[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
			{
				X509Store store = new X509Store(StoreName.Root, location);
				try
				{
					store.Open(OpenFlags.ReadOnly);
					foreach (X509Certificate2 certificate in store.Certificates)
					{
						names.Add(certificate.SubjectName.RawData);
					}
				}
				catch (System.Security.Cryptography.CryptographicException)
				{
				}
				finally
				{
					store.Close();
				}
			}
			return names;
		}
	}
}
