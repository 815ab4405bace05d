namespace BlobStorage
{
	/// <summary>
	/// An elliptic-curve key of IVaultStore's signatures and of EdDsaAlgorithm.
	/// </summary>
	internal sealed class EcPublicParams
	{
		// --- EdDsaAlgorithm: the key of a curve id (0 secp256r1, 1 secp384r1, 2 secp521r1,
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
			key.CurveId = this.M;
			key.PublicKey = this.fkz;
			key.PrivateKey = this.fla;
			key.PointX = this.E;
			key.PointY = this.fky;
			key.PrivateValue = this.fkx;
			return key;
		}

		private void FromKey(EdKeyParameters key)
		{
			this.M = key.CurveId;
			this.fkz = key.PublicKey;
			this.fla = key.PrivateKey;
			this.E = key.PointX;
			this.fky = key.PointY;
			this.fkx = key.PrivateValue;
		}

		// Ed25519, Ed448, X25519, X448
		public bool QT() { return this.ToKey().IsEd25519(); }
		public bool Z() { return this.ToKey().IsEd448(); }
		public bool k() { return this.ToKey().IsX25519(); }
		public bool y() { return this.ToKey().IsX448(); }

		// an EdDSA key
		public bool QQ() { return this.ToKey().IsEdDsa(); }

		// length of the public key of an Edwards / Montgomery curve
		public int P() { return this.ToKey().GetPublicKeyLength(); }

		// the parameters of an ECDSA curve, null for the others
		public EcdsaCurveParameters x() { return EcdsaCurveParameters.ForCurve(this.M); }

		// whether the key has its public part
		public bool e() { return this.ToKey().HasPublicKey(); }

		// whether the key is one of its curve (see EdKeyParameters.G(bool))
		public bool x(bool strict) { return this.ToKey().IsValid(strict); }

		// copy of source's key, the private part only when includePrivate
		public void T(EcPublicParams source, bool includePrivate)
		{
			EdKeyParameters key = new EdKeyParameters();
			key.CopyFrom(source.ToKey(), includePrivate);
			this.FromKey(key);
		}

		// a new key pair of a curve
		public static EcPublicParams QQ(int curve)
		{
			EcPublicParams key = new EcPublicParams();
			key.FromKey(EdKeyParameters.Generate(curve));
			return key;
		}

		// the curve of a key algorithm or curve OID (KeyStore.cs)
		public void n(string oid)
		{
			EdKeyParameters key = this.ToKey();
			key.SetCurve(oid);
			this.M = key.CurveId;
		}

		// the public key of the private one (KeyStore.cs)
		public void L()
		{
			EdKeyParameters key = this.ToKey();
			key.ComputePublicKey();
			this.FromKey(key);
		}

		// ---- CertificateBuilder: the key under the certificate builder's names
		public int Curve { get { return this.M; } set { this.M = value; } }
		public byte[] D { get { return this.fkx; } set { this.fkx = value; } }
		public byte[] X { get { return this.E; } set { this.E = value; } }
		public byte[] Y { get { return this.fky; } set { this.fky = value; } }
		public byte[] PrivateKey { get { return this.fla; } set { this.fla = value; } }
		public byte[] PublicKey { get { return this.fkz; } set { this.fkz = value; } }
		public int GetCurveId() { return this.M; }
		public bool HasPublicKey() { return this.e(); }
		public bool IsEdwards() { return this.QQ(); }
		public string GetOid() { return this.GetCurveOid(); }

		// the OID of the curve (ECDSA) or of the algorithm (EdDSA)
		public string GetCurveOid()
		{
			switch (this.M)
			{
				case 0: return "1.2.840.10045.3.1.7";
				case 1: return "1.3.132.0.34";
				case 2: return "1.3.132.0.35";
				case 3: return "1.3.101.112";
				case 4: return "1.3.101.113";
				case 5: return "1.3.101.110";
				case 6: return "1.3.101.111";
			}
			throw new System.Security.Cryptography.CryptographicException("Unsupported curve.");
		}

		// the uncompressed point 04 X Y
		public byte[] GetPublicPoint(bool compressed)
		{
			int size = GetFieldSize(this.M);
			byte[] point = new byte[1 + 2 * size];
			point[0] = 4;
			System.Array.Copy(PadToLength(this.E, size), 0, point, 1, size);
			System.Array.Copy(PadToLength(this.fky, size), 0, point, 1 + size, size);
			return point;
		}

		// bytes of a field element of a curve
		public static int GetFieldSize(int curve)
		{
			return curve == 0 ? 32 : curve == 1 ? 48 : curve == 2 ? 66 : 32;
		}

		// a big-endian number as length bytes
		public static byte[] PadToLength(byte[] value, int length)
		{
			if (value == null) return new byte[length];
			int start = 0;
			while (value.Length - start > length && value[start] == 0) start++;
			byte[] result = new byte[length];
			int count = value.Length - start;
			System.Array.Copy(value, start, result, length - count, count);
			return result;
		}

		internal EdKeyParameters ToKeyParameters()
		{
			return this.ToKey();
		}

		internal static EcPublicParams FromKeyParameters(EdKeyParameters key)
		{
			EcPublicParams result = new EcPublicParams();
			result.FromKey(key);
			return result;
		}

		// ---- async TLS engine: TlsContext signs with it only when it holds its private part
		public bool HasPrivateKey()
		{
			return (this.fkx != null && this.fkx.Length > 0) || (this.fla != null && this.fla.Length > 0);
		}
	}
}
