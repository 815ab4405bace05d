namespace BlobStorage
{
	/// <summary>
	/// A certificate revocation list (RFC 5280 CertificateList) read from its DER (or PEM) encoding: its
	/// issuer (normalized name), the signed tbsCertList and its signature, the serial numbers revoked and
	/// their revocation dates. The certificate helper names the members Load, IssuerName, SignedData
	/// (the signature), Signature (the signed data), SignatureAlgorithm, RevokedSerials, RevocationDates;
	/// the key store o, a, ftd, M, K, t, p.
	/// </summary>
	internal sealed class CrlInfo
	{
		public string a = "";
		public byte[] ftd = new byte[0];
		public byte[] M = new byte[0];
		public string K = "";
		public ObjectList2 t = new ObjectList2();
		public ObjectList2 p = new ObjectList2();

		public void o(byte[] data)
		{
			string text = System.Text.Encoding.ASCII.GetString(data);
			if (text.IndexOf("-----BEGIN X509 CRL-----", System.StringComparison.Ordinal) >= 0)
			{
				int start = text.IndexOf("-----BEGIN X509 CRL-----", System.StringComparison.Ordinal) + 24;
				int end = text.IndexOf("-----END X509 CRL-----", start, System.StringComparison.Ordinal);
				data = System.Convert.FromBase64String(text.Substring(start, end - start).Replace("\r", "").Replace("\n", "").Trim());
			}
			DerValue list;
			try
			{
				list = DerValue.Decode(data);
			}
			catch (System.FormatException ex)
			{
				throw new MailException(280, "Invalid CRL: " + ex.Message);
			}
			DerValue tbs = list[0];
			this.M = tbs.Encode();
			this.K = list[1][0].OidValue();
			this.ftd = list[2].Content;
			int index = tbs[0].Tag == 0x02 ? 1 : 0;
			DistinguishedName issuer = new DistinguishedName();
			issuer.FromDer(tbs[index + 1]);
			this.a = CertificateBuilder.NormalizeDistinguishedName(CertificateBuilder.ToDistinguishedNameString(issuer));
			this.t.Clear();
			this.p.Clear();
			for (int i = index + 3; i < tbs.Count; i++)
			{
				if (tbs[i].Tag != 0x30)
				{
					continue;
				}
				foreach (DerValue revoked in tbs[i].Items)
				{
					this.t.Add(revoked[0].Content);
					this.p.Add(CertificateBuilder.ParseAsn1Time(revoked[1].Tag, System.Text.Encoding.ASCII.GetString(revoked[1].Content)));
				}
			}
		}

		public void Load(byte[] data) { this.o(data); }
		public string IssuerName { get { return this.a; } }
		public byte[] SignedData { get { return this.ftd; } }
		public byte[] Signature { get { return this.M; } }
		public string SignatureAlgorithm { get { return this.K; } }
		public ObjectList2 RevokedSerials { get { return this.t; } }
		public ObjectList2 RevocationDates { get { return this.p; } }
	}
}
