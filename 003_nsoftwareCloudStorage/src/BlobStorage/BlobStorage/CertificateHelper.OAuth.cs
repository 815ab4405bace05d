using System;
using System.IO;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The pieces of CertificateHelper the OAuth engine calls: a certificate's RSA private key (to sign a
	/// JWT) and the bytes of a file (its token cache).
	/// </summary>
	internal sealed partial class CertificateHelper
	{
		// the RSA private key of a certificate
		public static RSA U(CertificateHandle certificate)
		{
			RSA key = certificate.GetRsaPrivateKey();
			if (key == null) throw new MailProtocolException(815, "The certificate has no RSA private key.");
			return key;
		}

		// the contents of a file
		public static byte[] br(string path)
		{
			return File.ReadAllBytes(path);
		}
	}
}
