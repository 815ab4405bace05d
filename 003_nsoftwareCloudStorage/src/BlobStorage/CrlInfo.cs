using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// A certificate revocation list (RFC 5280) as the CRL check reads it: the issuer's name (normalized as
	/// CertificateHelper.NormalizeDistinguishedName gives it), the signature and what it signs, and the
	/// serial numbers revoked with their dates. As the check passes them to VerifySignature (signature
	/// first), SignedData holds the signature (the BIT STRING's content) and Signature the signed
	/// TBSCertList. The async check reads the same as a, ftd, M, K, t, p and loads with o.
	/// </summary>
	internal sealed class CrlInfo
	{
		public string IssuerName = "";
		public byte[] SignedData = new byte[0];
		public byte[] Signature = new byte[0];
		public string SignatureAlgorithm = "";
		public ObjectList2 RevokedSerials = new ObjectList2();
		public ObjectList2 RevocationDates = new ObjectList2();

		public CrlInfo()
		{
		}

		public void Load(byte[] data)
		{
			Asn1Detector crl = new Asn1Detector(data);
			crl.Decode();
			Asn1Detector tbs = crl.GetChild(0);
			this.Signature = tbs.Encoded;
			Asn1Detector algorithm = crl.GetChild(1);
			this.SignatureAlgorithm = algorithm.GetChild(0).ReadOid();
			this.SignedData = crl.GetChild(2).GetOctets();

			int index = tbs.GetChild(0).GetTag() == 0x02 ? 1 : 0;
			this.IssuerName = CertificateHelper.NormalizeDistinguishedName(new X500DistinguishedName(tbs.GetChild(index + 1).Encoded).Name);
			index += 3;
			if (index < tbs.GetChildCount() && (tbs.GetChild(index).GetTag() == 0x17 || tbs.GetChild(index).GetTag() == 0x18))
			{
				index++;
			}
			this.RevokedSerials.Clear();
			this.RevocationDates.Clear();
			if (index < tbs.GetChildCount() && tbs.GetChild(index).GetTag() == 0x30)
			{
				Asn1Detector revoked = tbs.GetChild(index);
				for (int i = 0; i < revoked.GetChildCount(); i++)
				{
					Asn1Detector entry = revoked.GetChild(i);
					this.RevokedSerials.Add(entry.GetChild(0).GetOctets());
					DateValue date = new DateValue();
					date.Decode(entry.GetChild(1).Encoded);
					this.RevocationDates.Add(date.Format());
				}
			}
		}

		public void o(byte[] data) { this.Load(data); }
		public string a { get { return this.IssuerName; } }
		public byte[] ftd { get { return this.SignedData; } }
		public byte[] M { get { return this.Signature; } }
		public string K { get { return this.SignatureAlgorithm; } }
		public ObjectList2 t { get { return this.RevokedSerials; } }
		public ObjectList2 p { get { return this.RevocationDates; } }
	}
}
