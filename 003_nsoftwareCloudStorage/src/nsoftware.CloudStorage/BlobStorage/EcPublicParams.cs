namespace BlobStorage
{
	/// <summary>
	/// An elliptic-curve key of IVaultStore's signatures and of EdDsaAlgorithm (Zi.cs).
	/// </summary>
	internal sealed class EcPublicParams
	{
		// --- p8ed (EdDsaAlgorithm, Zi.cs): the key of a curve id (0 secp256r1, 1 secp384r1, 2 secp521r1,
		// 3 Ed25519, 4 Ed448, 5 X25519, 6 X448), the members EdKeyParameters has under other names:
		// fkz the public key and fla the private key of the Edwards / Montgomery curves, E and fky the public
		// point and fkx the private value of the ECDSA curves (big-endian bytes) ---
		public int M = 0;
		public byte[] fkz;
		public byte[] fla;
		public byte[] E;
		public byte[] fky;
		public byte[] fkx;

		private EdKeyParameters ToKey()
		{
			EdKeyParameters key = new EdKeyParameters();
			key.pkw = this.M;
			key.N = this.fkz;
			key.s = this.fla;
			key.O = this.E;
			key.A = this.fky;
			key.pkv = this.fkx;
			return key;
		}

		private void FromKey(EdKeyParameters key)
		{
			this.M = key.pkw;
			this.fkz = key.N;
			this.fla = key.s;
			this.E = key.O;
			this.fky = key.A;
			this.fkx = key.pkv;
		}

		// Ed25519, Ed448, X25519, X448
		public bool QT() { return this.ToKey().o(); }
		public bool Z() { return this.ToKey().U(); }
		public bool k() { return this.ToKey().W(); }
		public bool y() { return this.ToKey().J(); }

		// an EdDSA key
		public bool QQ() { return this.ToKey().Z(); }

		// length of the public key of an Edwards / Montgomery curve
		public int P() { return this.ToKey().n(); }

		// the parameters of an ECDSA curve, null for the others
		public vJ x() { return vJ.ForCurve(this.M); }

		// whether the key has its public part
		public bool e() { return this.ToKey().P(); }

		// whether the key is one of its curve (see EdKeyParameters.G(bool))
		public bool x(bool strict) { return this.ToKey().G(strict); }

		// copy of source's key, the private part only when includePrivate
		public void T(EcPublicParams source, bool includePrivate)
		{
			EdKeyParameters key = new EdKeyParameters();
			key.a(source.ToKey(), includePrivate);
			this.FromKey(key);
		}

		// a new key pair of a curve
		public static EcPublicParams QQ(int curve)
		{
			EcPublicParams key = new EcPublicParams();
			key.FromKey(EdKeyParameters.Bc(curve));
			return key;
		}

		// the curve of a key algorithm or curve OID (EncDec)
		public void n(string oid)
		{
			EdKeyParameters key = this.ToKey();
			key.I(oid);
			this.M = key.pkw;
		}

		// the public key of the private one (EncDec)
		public void L()
		{
			EdKeyParameters key = this.ToKey();
			key.G();
			this.FromKey(key);
		}
	}
}
