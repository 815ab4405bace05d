using System;
using System.Security.Cryptography.X509Certificates;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Pki
{
	// The DER reading and writing the certificate, OCSP and PKCS#12 code rest on.
	public class DerTests
	{
		[Fact]
		public void AlgorithmIdentifierEncodesAsRfc4055AndDecodesBack()
		{
			SigningOptions algorithm = new SigningOptions();
			algorithm.AlgorithmId.Value = "1.2.840.113549.1.1.11";
			byte[] sha256WithRsa = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B, 0x05, 0x00 };
			Assert.Equal(sha256WithRsa, algorithm.Encode());

			SigningOptions read = new SigningOptions();
			read.Load(new byte[] { 0x04, 0x00 }.Concat(sha256WithRsa), 2);
			Assert.Equal("1.2.840.113549.1.1.11", read.Algorithm.Oid);
			read.parameters.SetPresent(false);
			Assert.Equal(new byte[] { 0x30, 0x0B, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B }, read.Encode());
		}

		// the extensions block of a real certificate, found by walking its DER, read and written back
		[Fact]
		public void CertificateExtensionsReadAsTheFrameworkReadsThemAndEncodeBack()
		{
			X509Certificate2 certificate = MakeCertificate();
			Asn1Detector reader = new Asn1Detector(certificate.RawData);
			reader.Decode();
			Asn1Detector tbs = reader.GetChild(0);
			Asn1Detector tagged = tbs.FindTagged(0xA3);
			byte[] block = tagged.GetChild(0).Encoded;

			ExtensionCollection extensions = new ExtensionCollection();
			extensions.Decode(block);
			Assert.Equal(certificate.Extensions.Count, extensions.Entries.Count);
			for (int i = 0; i < certificate.Extensions.Count; i++)
			{
				ExtensionEntry entry = (ExtensionEntry)extensions.Entries[i];
				Assert.Equal(certificate.Extensions[i].Oid.Value, entry.ExtnId.Value);
				Assert.Equal(certificate.Extensions[i].Critical, entry.Critical.Value);
				Assert.Equal(certificate.Extensions[i].RawData, entry.ExtensionValue.Data);
			}
			Assert.Equal(block, extensions.Encode());
		}

		// PBES2 parameters read in turn, as the PKCS#12 decryption reads them
		[Fact]
		public void Pbes2ParametersAreReadInTurnWithTheOptionalKeyLength()
		{
			byte[] salt = { 1, 2, 3, 4, 5, 6, 7, 8 };
			byte[] iv = new byte[16];
			Asn1Detector writer = new Asn1Detector();
			writer.BeginSequence();
			writer.WriteOid("1.2.840.113549.1.5.12");
			writer.BeginSequence();
			writer.WriteOctetString(salt);
			writer.AddInteger(new byte[] { 0x08, 0x00 });
			writer.AddInteger(new byte[] { 32 });
			writer.BeginSequence();
			writer.WriteOid("1.2.840.113549.2.9");
			writer.EndSequence();
			writer.EndSequence();
			writer.EndSequence();
			writer.BeginSequence();
			writer.WriteOid("2.16.840.1.101.3.4.1.42");
			writer.WriteOctetString(iv);
			byte[] parameters = writer.GetEncoded();

			SignatureWriter pbes2 = new SignatureWriter(parameters);
			SignatureWriter kdf = pbes2.T(0).T(1);
			Assert.Equal(salt, kdf.o());
			Assert.Equal(2048, kdf.W());
			Assert.Equal(2, kdf.TP());
			Assert.Equal(32, kdf.W());
			Assert.Equal("1.2.840.113549.2.9", kdf.G().Ta());
			Assert.Equal(-1, kdf.TP());
			SignatureWriter scheme = pbes2.GetChild(1);
			Assert.Equal("2.16.840.1.101.3.4.1.42", scheme.GetOid());
			Assert.Equal(iv, scheme.GetBytes());
			Assert.False(SignatureWriter.IsAsn1(parameters));
			Assert.True(Asn1Detector.IsAsn1(ByteSlicer.T(parameters, 0, pbes2.T(0).Data.Length), true));
		}

		private static X509Certificate2 MakeCertificate()
		{
			string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "der-test-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(folder);
			try
			{
				System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("openssl",
					"req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -keyout key.pem -out cert.pem -subj /CN=der -days 1 -addext subjectAltName=DNS:der.example -addext keyUsage=critical,digitalSignature");
				start.WorkingDirectory = folder;
				start.UseShellExecute = false;
				start.RedirectStandardError = true;
				using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
				{
					process.StandardError.ReadToEnd();
					process.WaitForExit();
				}
				return new X509Certificate2(System.IO.Path.Combine(folder, "cert.pem"));
			}
			finally
			{
				System.IO.Directory.Delete(folder, true);
			}
		}
	}

	internal static class ByteArrays
	{
		public static byte[] Concat(this byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			Array.Copy(first, result, first.Length);
			Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}
	}
}
