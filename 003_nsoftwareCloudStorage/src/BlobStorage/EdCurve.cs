namespace BlobStorage
{
	/// <summary>
	/// An Edwards curve of EdDSA keys (RFC 8032): Ed25519 (curve id 3, OID 1.3.101.112) or Ed448 (curve id 4,
	/// OID 1.3.101.113), the curve ids the TLS client matches with signature schemes 2055 and 2056.
	/// </summary>
	internal sealed class EdCurve
	{
		public static readonly EdCurve Ed25519 = new EdCurve(3, "1.3.101.112", 32);
		public static readonly EdCurve Ed448 = new EdCurve(4, "1.3.101.113", 57);

		private readonly int id;
		private readonly string oid;
		private readonly int keyLength;

		private EdCurve(int id, string oid, int keyLength)
		{
			this.id = id;
			this.oid = oid;
			this.keyLength = keyLength;
		}

		// the curve of a key algorithm OID, null where it is not an EdDSA one
		public static EdCurve ForOid(string oid)
		{
			if (Ed25519.oid == oid) return Ed25519;
			if (Ed448.oid == oid) return Ed448;
			return null;
		}

		// curve id (3 Ed25519, 4 Ed448)
		public int GetId()
		{
			return this.id;
		}

		// length in bytes of a public or private key of the curve
		public int GetKeyLength()
		{
			return this.keyLength;
		}
	}
}
