using System;
using System.Numerics;

namespace BlobStorage
{
	/// <summary>
	/// Elliptic-curve Diffie-Hellman of TLS over secp256r1, secp384r1 (uncompressed points) and X25519.
	/// </summary>
	internal sealed class TlsEcdhKeyExchange : TlsKeyExchange
	{
		private BigInteger scalar = BigInteger.Zero;

		// select the curve; generate makes the key pair at once
		public void a(int curve, bool generate)
		{
			if (EcCurve.ForGroup(curve) == null && curve != 29)
			{
				throw new MailProtocolException(276, "Unsupported curve: " + HostNameMatcher.GroupName(curve));
			}
			this.group = curve;
			if (generate)
			{
				this.T();
			}
		}

		// TLS group id of a certificate's curve
		public static int vM(int curve)
		{
			return curve == 0 ? 23 : (curve == 1 ? 24 : (curve == 2 ? 25 : curve));
		}

		// the local key of a certificate (fixed ECDH)
		public void vN(EdKeyParameters key)
		{
			throw new MailProtocolException(278, "Certificates with Fixed Elliptic Curve Diffie-Hellman keys not supported at this time");
		}

		// curve id
		public int n()
		{
			return this.group;
		}

		// make the key pair
		public void T()
		{
			this.publicKey = null;
			this.GenerateKeyPair();
		}

		public override void GenerateKeyPair()
		{
			if (this.publicKey != null)
			{
				return;
			}
			if (this.group == 29)
			{
				byte[] k = new byte[32];
				using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
				{
					rng.GetBytes(k);
				}
				this.scalar = X25519Scalar(k);
				byte[] basePoint = new byte[32];
				basePoint[0] = 9;
				this.publicKey = X25519(this.scalar, basePoint);
				return;
			}
			EcCurve curve = EcCurve.ForGroup(this.group);
			this.scalar = RandomBelow(curve.N);
			this.publicKey = curve.Encode(curve.Multiply(this.scalar, curve.G));
		}

		// the peer key of a certificate (fixed ECDH)
		public void vv(EdKeyParameters key)
		{
			this.group = key.Group;
			this.SetPeerKey(key.Point);
		}

		protected override byte[] Agree()
		{
			this.GenerateKeyPair();
			if (this.group == 29)
			{
				byte[] secret = X25519(this.scalar, this.peerKey);
				bool zero = true;
				for (int i = 0; i < secret.Length; i++) zero &= secret[i] == 0;
				if (zero)
				{
					throw new MailProtocolException(276, "Invalid X25519 public value.");
				}
				return secret;
			}
			EcCurve curve = EcCurve.ForGroup(this.group);
			BigInteger[] peer = curve.Decode(this.peerKey);
			BigInteger[] shared = curve.Multiply(this.scalar, peer);
			if (shared == null)
			{
				throw new MailProtocolException(276, "Invalid ECDH shared point.");
			}
			return ToBytes(shared[0], curve.Size);
		}

		internal override int Bits()
		{
			EcCurve curve = EcCurve.ForGroup(this.group);
			return curve == null ? 255 : curve.Size * 8;
		}

		// ---- X25519 (RFC 7748)

		private static readonly BigInteger P25519 = BigInteger.Pow(2, 255) - 19;

		private static BigInteger X25519Scalar(byte[] k)
		{
			byte[] clamped = (byte[])k.Clone();
			clamped[0] &= 248;
			clamped[31] &= 127;
			clamped[31] |= 64;
			return LittleEndian(clamped);
		}

		private static BigInteger LittleEndian(byte[] value)
		{
			byte[] copy = new byte[value.Length + 1];
			Array.Copy(value, copy, value.Length);
			return new BigInteger(copy);
		}

		private static byte[] X25519(BigInteger k, byte[] u)
		{
			byte[] masked = (byte[])u.Clone();
			masked[31] &= 127;
			BigInteger x1 = LittleEndian(masked) % P25519;
			BigInteger x2 = 1, z2 = 0, x3 = x1, z3 = 1;
			int swap = 0;
			for (int t = 254; t >= 0; t--)
			{
				int bit = (int)((k >> t) & 1);
				swap ^= bit;
				if (swap == 1)
				{
					BigInteger tmp = x2; x2 = x3; x3 = tmp;
					tmp = z2; z2 = z3; z3 = tmp;
				}
				swap = bit;
				BigInteger a = (x2 + z2) % P25519;
				BigInteger aa = a * a % P25519;
				BigInteger b = ((x2 - z2) % P25519 + P25519) % P25519;
				BigInteger bb = b * b % P25519;
				BigInteger e = ((aa - bb) % P25519 + P25519) % P25519;
				BigInteger c = (x3 + z3) % P25519;
				BigInteger d = ((x3 - z3) % P25519 + P25519) % P25519;
				BigInteger da = d * a % P25519;
				BigInteger cb = c * b % P25519;
				BigInteger sum = (da + cb) % P25519;
				x3 = sum * sum % P25519;
				BigInteger diff = ((da - cb) % P25519 + P25519) % P25519;
				z3 = x1 * (diff * diff % P25519) % P25519;
				x2 = aa * bb % P25519;
				z2 = e * ((aa + 121665 * e) % P25519) % P25519;
			}
			if (swap == 1)
			{
				x2 = x3;
				z2 = z3;
			}
			BigInteger result = x2 * BigInteger.ModPow(z2, P25519 - 2, P25519) % P25519;
			byte[] little = result.ToByteArray();
			byte[] output = new byte[32];
			Array.Copy(little, output, Math.Min(32, little.Length));
			return output;
		}
	}
}
