namespace BlobStorage
{
	/// <summary>
	/// Public key parameters of an elliptic-curve certificate: the curve and the encoded point.
	/// </summary>
	internal sealed class EdKeyParameters
	{
		public int pkw = 0;     // curve id (0 secp256r1, 1 secp384r1, 2 secp521r1, 3 Ed25519, ...)
		internal byte[] Point = ProviderBase.EmptyBytes;

		internal int Group
		{
			get { return TlsEcdhKeyExchange.vM(this.pkw); }
		}

		// --- EdwardsDsa: the key of a curve id (0 secp256r1, 1 secp384r1, 2 secp521r1, 3 Ed25519,
		// 4 Ed448, 5 X25519, 6 X448): N the public key (Edwards / Montgomery curves), s the private key;
		// O, A the public point and pkv the private value of the ECDSA curves (big-endian bytes) ---
		public byte[] N;
		public byte[] s;
		public byte[] O;
		public byte[] A;
		public byte[] pkv;

		// Ed25519, Ed448, X25519, X448
		public bool o() { return this.pkw == 3; }
		public bool U() { return this.pkw == 4; }
		public bool W() { return this.pkw == 5; }
		public bool J() { return this.pkw == 6; }

		// an EdDSA key
		public bool Z() { return this.o() || this.U(); }

		// length of the public key of an Edwards / Montgomery curve
		public int n()
		{
			return this.o() || this.W() ? 32 : this.U() ? 57 : this.J() ? 56 : 0;
		}

		// the parameters of an ECDSA curve, null for the others
		public EdCurveParameters k()
		{
			return EdCurveParameters.ForCurve(this.pkw);
		}

		// the curve of a key algorithm or curve OID
		public void I(string oid)
		{
			switch (oid)
			{
			case "1.2.840.10045.3.1.7": this.pkw = 0; break;
			case "1.3.132.0.34": this.pkw = 1; break;
			case "1.3.132.0.35": this.pkw = 2; break;
			case "1.3.101.112": this.pkw = 3; break;
			case "1.3.101.113": this.pkw = 4; break;
			case "1.3.101.110": this.pkw = 5; break;
			case "1.3.101.111": this.pkw = 6; break;
			default: throw new System.Security.Cryptography.CryptographicException("Unsupported curve: " + oid);
			}
		}

		// whether the key has its public part
		public bool P()
		{
			return (this.N != null && this.N.Length > 0) || (this.O != null && this.O.Length > 0);
		}

		// copy of source's key, the private part only when includePrivate
		public void a(EdKeyParameters source, bool includePrivate)
		{
			this.pkw = source.pkw;
			this.N = ByteSlicer.CopyOf(source.N);
			this.O = ByteSlicer.CopyOf(source.O);
			this.A = ByteSlicer.CopyOf(source.A);
			this.s = includePrivate ? ByteSlicer.CopyOf(source.s) : null;
			this.pkv = includePrivate ? ByteSlicer.CopyOf(source.pkv) : null;
		}

		// a new key pair of a curve
		public static EdKeyParameters Bc(int curve)
		{
			EdKeyParameters key = new EdKeyParameters();
			key.pkw = curve;
			EdCurveParameters parameters = key.k();
			if (parameters != null)
			{
				FieldNumber order = new FieldNumber();
				FieldNumber.B(parameters.plq, 0, parameters.plq.Length, order);
				FieldNumber value = new FieldNumber();
				do
				{
					FieldNumber.a(value, (FieldNumber.x(order) + 31) >> 5);
					FieldNumber.U(value, order, ref value);
				}
				while (FieldNumber.m(value));
				key.pkv = EdPointOps.y(value, (parameters.P() + 7) >> 3);
			}
			else if (key.n() > 0)
			{
				key.s = HashHelper.GetRandomBytes(key.o() || key.W() ? 32 : key.U() ? 57 : 56);
			}
			else
			{
				throw new System.Security.Cryptography.CryptographicException("Unsupported curve: " + curve);
			}
			key.G();
			return key;
		}

		// the public key of the private one
		public void G()
		{
			if (this.o())
			{
				byte[] expanded = System.Security.Cryptography.SHA512.Create().ComputeHash(this.s);
				expanded[0] &= 248;
				expanded[31] &= 63;
				expanded[31] |= 64;
				ScalarValue point = new ScalarValue();
				EncodingOps.Ed25519MultiplyBase(ref point, expanded);
				this.N = new byte[32];
				EncodingOps.Ed25519Encode(this.N, point);
			}
			else if (this.U())
			{
				ShakeDigest shake = new ShakeDigest();
				shake.a(912);
				byte[] expanded = shake.ComputeHash(this.s);
				expanded[0] &= 252;
				expanded[55] |= 128;
				uint[] scalar = new uint[14];
				EncodingOps.Ed448DecodeScalar(ref scalar, expanded);
				EdwardsPoint point = new EdwardsPoint();
				EncodingOps.Ed448MultiplyBase(point, scalar);
				this.N = new byte[57];
				EncodingOps.Ed448Encode(this.N, point);
			}
			else if (this.W())
			{
				byte[] basePoint = new byte[32];
				basePoint[0] = 9;
				this.N = new byte[32];
				EncodingOps.X25519(this.s, basePoint, this.N);
			}
			else if (this.J())
			{
				byte[] basePoint = new byte[56];
				basePoint[0] = 5;
				this.N = new byte[56];
				EncodingOps.X448(this.s, basePoint, this.N);
			}
			else
			{
				EdCurveParameters parameters = this.k();
				FieldNumber prime = new FieldNumber(), a = new FieldNumber(), x = new FieldNumber(), y = new FieldNumber(), d = new FieldNumber();
				FieldNumber publicX = new FieldNumber(), publicY = new FieldNumber();
				FieldNumber.B(parameters.plp, 0, parameters.plp.Length, prime);
				EdCurveParameters.B(parameters.E, prime, ref a);
				EdCurveParameters.B(parameters.p, prime, ref x);
				EdCurveParameters.B(parameters.V, prime, ref y);
				FieldNumber.B(this.pkv, 0, this.pkv.Length, d);
				EdPointOps.K(x, y, prime, a, d, parameters.v, ref publicX, ref publicY);
				int length = (parameters.P() + 7) >> 3;
				this.O = EdPointOps.y(publicX, length);
				this.A = EdPointOps.y(publicY, length);
			}
		}

		// whether the key is one of its curve: key lengths and the public key a point of the curve; when strict
		// also the public key the one the private key (if any) gives
		public bool G(bool strict)
		{
			if (this.n() > 0)
			{
				if (this.N == null || this.N.Length != this.n()) return false;
				if (this.s != null && this.s.Length != (this.J() ? 56 : this.n())) return false;
				ScalarValue point = new ScalarValue();
				EdwardsPoint edwardsPoint = new EdwardsPoint();
				if (this.o() && !EncodingOps.Ed25519Decode(ref point, this.N)) return false;
				if (this.U() && !EncodingOps.Ed448Decode(ref edwardsPoint, this.N)) return false;
				if (!strict || this.s == null) return true;
				EdKeyParameters derived = new EdKeyParameters();
				derived.a(this, true);
				derived.G();
				return ByteSlicer.AreEqual(derived.N, this.N);
			}
			EdCurveParameters parameters = this.k();
			if (parameters == null || this.O == null || this.A == null || this.O.Length == 0 || this.A.Length == 0) return false;
			System.Numerics.BigInteger p = FieldNumber.FromBytes(parameters.plp, 0, parameters.plp.Length);
			System.Numerics.BigInteger x = FieldNumber.FromBytes(this.O, 0, this.O.Length);
			System.Numerics.BigInteger y = FieldNumber.FromBytes(this.A, 0, this.A.Length);
			if (x >= p || y >= p) return false;
			System.Numerics.BigInteger a = FieldNumber.FromBytes(parameters.E, 0, parameters.E.Length);
			System.Numerics.BigInteger b = FieldNumber.FromBytes(parameters.I, 0, parameters.I.Length);
			if (!System.Numerics.BigInteger.Remainder(y * y - (x * x * x + a * x + b), p).IsZero) return false;
			if (!strict || this.pkv == null) return true;
			EdKeyParameters derivedPoint = new EdKeyParameters();
			derivedPoint.a(this, true);
			derivedPoint.G();
			return FieldNumber.FromBytes(derivedPoint.O, 0, derivedPoint.O.Length) == x && FieldNumber.FromBytes(derivedPoint.A, 0, derivedPoint.A.Length) == y;
		}

		// ---- CertificateHelper: the signature algorithm OID of an EdDSA key
		public string Q()
		{
			return this.U() ? "1.3.101.113" : "1.3.101.112";
		}
	}
}
