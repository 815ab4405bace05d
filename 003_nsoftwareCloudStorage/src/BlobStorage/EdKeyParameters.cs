namespace BlobStorage
{
	/// <summary>
	/// Public key parameters of an elliptic-curve certificate: the curve and the encoded point.
	/// </summary>
	internal sealed class EdKeyParameters
	{
		public int CurveId = 0;     // curve id (0 secp256r1, 1 secp384r1, 2 secp521r1, 3 Ed25519, ...)
		internal byte[] Point = ProviderBase.EmptyBytes;

		internal int Group
		{
			get { return TlsEcdhKeyExchange.vM(this.CurveId); }
		}

		// --- EdwardsDsa: the key of a curve id (0 secp256r1, 1 secp384r1, 2 secp521r1, 3 Ed25519,
		// 4 Ed448, 5 X25519, 6 X448): the public key and private key of the Edwards / Montgomery curves;
		// the public point and the private value of the ECDSA curves (big-endian bytes) ---
		public byte[] PublicKey;
		public byte[] PrivateKey;
		public byte[] PointX;
		public byte[] PointY;
		public byte[] PrivateValue;

		// Ed25519, Ed448, X25519, X448
		public bool IsEd25519() { return this.CurveId == 3; }
		public bool IsEd448() { return this.CurveId == 4; }
		public bool IsX25519() { return this.CurveId == 5; }
		public bool IsX448() { return this.CurveId == 6; }

		// an EdDSA key
		public bool IsEdDsa() { return this.IsEd25519() || this.IsEd448(); }

		// length of the public key of an Edwards / Montgomery curve
		public int GetPublicKeyLength()
		{
			return this.IsEd25519() || this.IsX25519() ? 32 : this.IsEd448() ? 57 : this.IsX448() ? 56 : 0;
		}

		// the parameters of an ECDSA curve, null for the others
		public EdCurveParameters GetCurveParameters()
		{
			return EdCurveParameters.ForCurve(this.CurveId);
		}

		// the curve of a key algorithm or curve OID
		public void SetCurve(string oid)
		{
			switch (oid)
			{
			case "1.2.840.10045.3.1.7": this.CurveId = 0; break;
			case "1.3.132.0.34": this.CurveId = 1; break;
			case "1.3.132.0.35": this.CurveId = 2; break;
			case "1.3.101.112": this.CurveId = 3; break;
			case "1.3.101.113": this.CurveId = 4; break;
			case "1.3.101.110": this.CurveId = 5; break;
			case "1.3.101.111": this.CurveId = 6; break;
			default: throw new System.Security.Cryptography.CryptographicException("Unsupported curve: " + oid);
			}
		}

		// whether the key has its public part
		public bool HasPublicKey()
		{
			return (this.PublicKey != null && this.PublicKey.Length > 0) || (this.PointX != null && this.PointX.Length > 0);
		}

		// copy of source's key, the private part only when includePrivate
		public void CopyFrom(EdKeyParameters source, bool includePrivate)
		{
			this.CurveId = source.CurveId;
			this.PublicKey = ByteSlicer.CopyOf(source.PublicKey);
			this.PointX = ByteSlicer.CopyOf(source.PointX);
			this.PointY = ByteSlicer.CopyOf(source.PointY);
			this.PrivateKey = includePrivate ? ByteSlicer.CopyOf(source.PrivateKey) : null;
			this.PrivateValue = includePrivate ? ByteSlicer.CopyOf(source.PrivateValue) : null;
		}

		// a new key pair of a curve
		public static EdKeyParameters Generate(int curve)
		{
			EdKeyParameters key = new EdKeyParameters();
			key.CurveId = curve;
			EdCurveParameters parameters = key.GetCurveParameters();
			if (parameters != null)
			{
				FieldNumber order = new FieldNumber();
				FieldNumber.B(parameters.Order, 0, parameters.Order.Length, order);
				FieldNumber value = new FieldNumber();
				do
				{
					FieldNumber.a(value, (FieldNumber.x(order) + 31) >> 5);
					FieldNumber.U(value, order, ref value);
				}
				while (FieldNumber.m(value));
				key.PrivateValue = EdPointOps.y(value, (parameters.GetFieldSize() + 7) >> 3);
			}
			else if (key.GetPublicKeyLength() > 0)
			{
				key.PrivateKey = HashHelper.GetRandomBytes(key.IsEd25519() || key.IsX25519() ? 32 : key.IsEd448() ? 57 : 56);
			}
			else
			{
				throw new System.Security.Cryptography.CryptographicException("Unsupported curve: " + curve);
			}
			key.ComputePublicKey();
			return key;
		}

		// the public key of the private one
		public void ComputePublicKey()
		{
			if (this.IsEd25519())
			{
				byte[] expanded = System.Security.Cryptography.SHA512.Create().ComputeHash(this.PrivateKey);
				expanded[0] &= 248;
				expanded[31] &= 63;
				expanded[31] |= 64;
				ScalarValue point = new ScalarValue();
				EncodingOps.Ed25519MultiplyBase(ref point, expanded);
				this.PublicKey = new byte[32];
				EncodingOps.Ed25519Encode(this.PublicKey, point);
			}
			else if (this.IsEd448())
			{
				ShakeDigest shake = new ShakeDigest();
				shake.a(912);
				byte[] expanded = shake.ComputeHash(this.PrivateKey);
				expanded[0] &= 252;
				expanded[55] |= 128;
				uint[] scalar = new uint[14];
				EncodingOps.Ed448DecodeScalar(ref scalar, expanded);
				EdwardsPoint point = new EdwardsPoint();
				EncodingOps.Ed448MultiplyBase(point, scalar);
				this.PublicKey = new byte[57];
				EncodingOps.Ed448Encode(this.PublicKey, point);
			}
			else if (this.IsX25519())
			{
				byte[] basePoint = new byte[32];
				basePoint[0] = 9;
				this.PublicKey = new byte[32];
				EncodingOps.X25519(this.PrivateKey, basePoint, this.PublicKey);
			}
			else if (this.IsX448())
			{
				byte[] basePoint = new byte[56];
				basePoint[0] = 5;
				this.PublicKey = new byte[56];
				EncodingOps.X448(this.PrivateKey, basePoint, this.PublicKey);
			}
			else
			{
				EdCurveParameters parameters = this.GetCurveParameters();
				FieldNumber prime = new FieldNumber(), a = new FieldNumber(), x = new FieldNumber(), y = new FieldNumber(), d = new FieldNumber();
				FieldNumber publicX = new FieldNumber(), publicY = new FieldNumber();
				FieldNumber.B(parameters.Prime, 0, parameters.Prime.Length, prime);
				EdCurveParameters.ToFieldElement(parameters.CoefficientA, prime, ref a);
				EdCurveParameters.ToFieldElement(parameters.BaseX, prime, ref x);
				EdCurveParameters.ToFieldElement(parameters.BaseY, prime, ref y);
				FieldNumber.B(this.PrivateValue, 0, this.PrivateValue.Length, d);
				EdPointOps.K(x, y, prime, a, d, parameters.Degree, ref publicX, ref publicY);
				int length = (parameters.GetFieldSize() + 7) >> 3;
				this.PointX = EdPointOps.y(publicX, length);
				this.PointY = EdPointOps.y(publicY, length);
			}
		}

		// whether the key is one of its curve: key lengths and the public key a point of the curve; when strict
		// also the public key the one the private key (if any) gives
		public bool IsValid(bool strict)
		{
			if (this.GetPublicKeyLength() > 0)
			{
				if (this.PublicKey == null || this.PublicKey.Length != this.GetPublicKeyLength()) return false;
				if (this.PrivateKey != null && this.PrivateKey.Length != (this.IsX448() ? 56 : this.GetPublicKeyLength())) return false;
				ScalarValue point = new ScalarValue();
				EdwardsPoint edwardsPoint = new EdwardsPoint();
				if (this.IsEd25519() && !EncodingOps.Ed25519Decode(ref point, this.PublicKey)) return false;
				if (this.IsEd448() && !EncodingOps.Ed448Decode(ref edwardsPoint, this.PublicKey)) return false;
				if (!strict || this.PrivateKey == null) return true;
				EdKeyParameters derived = new EdKeyParameters();
				derived.CopyFrom(this, true);
				derived.ComputePublicKey();
				return ByteSlicer.AreEqual(derived.PublicKey, this.PublicKey);
			}
			EdCurveParameters parameters = this.GetCurveParameters();
			if (parameters == null || this.PointX == null || this.PointY == null || this.PointX.Length == 0 || this.PointY.Length == 0) return false;
			System.Numerics.BigInteger p = FieldNumber.FromBytes(parameters.Prime, 0, parameters.Prime.Length);
			System.Numerics.BigInteger x = FieldNumber.FromBytes(this.PointX, 0, this.PointX.Length);
			System.Numerics.BigInteger y = FieldNumber.FromBytes(this.PointY, 0, this.PointY.Length);
			if (x >= p || y >= p) return false;
			System.Numerics.BigInteger a = FieldNumber.FromBytes(parameters.CoefficientA, 0, parameters.CoefficientA.Length);
			System.Numerics.BigInteger b = FieldNumber.FromBytes(parameters.CoefficientB, 0, parameters.CoefficientB.Length);
			if (!System.Numerics.BigInteger.Remainder(y * y - (x * x * x + a * x + b), p).IsZero) return false;
			if (!strict || this.PrivateValue == null) return true;
			EdKeyParameters derivedPoint = new EdKeyParameters();
			derivedPoint.CopyFrom(this, true);
			derivedPoint.ComputePublicKey();
			return FieldNumber.FromBytes(derivedPoint.PointX, 0, derivedPoint.PointX.Length) == x && FieldNumber.FromBytes(derivedPoint.PointY, 0, derivedPoint.PointY.Length) == y;
		}

		// ---- CertificateHelper: the signature algorithm OID of an EdDSA key
		public string GetSignatureAlgorithmOid()
		{
			return this.IsEd448() ? "1.3.101.113" : "1.3.101.112";
		}
	}
}
