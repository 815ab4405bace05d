using System;
using System.Numerics;

namespace BlobStorage
{
	/// <summary>
	/// A short-Weierstrass prime curve with a = -3 (NIST P-256, P-384): affine point arithmetic and
	/// the SEC 1 uncompressed point encoding, for ECDH and ECDSA of the TLS client.
	/// </summary>
	internal sealed class EcCurve
	{
		public readonly BigInteger Prime;
		public readonly BigInteger B;
		public readonly BigInteger N;
		public readonly BigInteger[] G;
		public readonly int Size;

		private EcCurve(string p, string b, string n, string gx, string gy, int size)
		{
			this.Prime = Hex(p);
			this.B = Hex(b);
			this.N = Hex(n);
			this.G = new BigInteger[] { Hex(gx), Hex(gy) };
			this.Size = size;
		}

		private static BigInteger Hex(string text)
		{
			return BigInteger.Parse("0" + text, System.Globalization.NumberStyles.HexNumber);
		}

		private static readonly EcCurve P256 = new EcCurve(
			"FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFF",
			"5AC635D8AA3A93E7B3EBBD55769886BC651D06B0CC53B0F63BCE3C3E27D2604B",
			"FFFFFFFF00000000FFFFFFFFFFFFFFFFBCE6FAADA7179E84F3B9CAC2FC632551",
			"6B17D1F2E12C4247F8BCE6E563A440F277037D812DEB33A0F4A13945D898C296",
			"4FE342E2FE1A7F9B8EE7EB4A7C0F9E162BCE33576B315ECECBB6406837BF51F5", 32);

		private static readonly EcCurve P384 = new EcCurve(
			"FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFF0000000000000000FFFFFFFF",
			"B3312FA7E23EE7E4988E056BE3F82D19181D9C6EFE8141120314088F5013875AC656398D8A2ED19D2A85C8EDD3EC2AEF",
			"FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFC7634D81F4372DDF581A0DB248B0A77AECEC196ACCC52973",
			"AA87CA22BE8B05378EB1C71EF320AD746E1D3B628BA79B9859F741E082542A385502F25DBF55296C3A545E3872760AB7",
			"3617DE4A96262C6F5D9E98BF9292DC29F8F41DBD289A147CE9DA3113B5F0B8C00A60B1CE1D7E819D7A431D7C90EA0E5F", 48);

		// the curve of a TLS group id, null where it is not one of these
		public static EcCurve ForGroup(int group)
		{
			switch (group)
			{
			case 23: return P256;
			case 24: return P384;
			}
			return null;
		}

		private BigInteger Mod(BigInteger value)
		{
			BigInteger r = BigInteger.Remainder(value, this.Prime);
			return r.Sign < 0 ? r + this.Prime : r;
		}

		private BigInteger Inverse(BigInteger value)
		{
			return BigInteger.ModPow(Mod(value), this.Prime - 2, this.Prime);
		}

		// P + Q; null is the point at infinity
		public BigInteger[] Add(BigInteger[] p, BigInteger[] q)
		{
			if (p == null) return q;
			if (q == null) return p;
			BigInteger lambda;
			if (p[0] == q[0])
			{
				if (Mod(p[1] + q[1]).IsZero) return null;
				lambda = Mod((3 * p[0] * p[0] - 3) * Inverse(2 * p[1]));
			}
			else
			{
				lambda = Mod((q[1] - p[1]) * Inverse(q[0] - p[0]));
			}
			BigInteger x = Mod(lambda * lambda - p[0] - q[0]);
			BigInteger y = Mod(lambda * (p[0] - x) - p[1]);
			return new BigInteger[] { x, y };
		}

		public BigInteger[] Multiply(BigInteger k, BigInteger[] point)
		{
			BigInteger[] result = null;
			BigInteger[] addend = point;
			while (k > 0)
			{
				if (!k.IsEven) result = Add(result, addend);
				addend = Add(addend, addend);
				k >>= 1;
			}
			return result;
		}

		public byte[] Encode(BigInteger[] point)
		{
			byte[] result = new byte[1 + 2 * this.Size];
			result[0] = 4;
			Array.Copy(TlsKeyExchange.ToBytes(point[0], this.Size), 0, result, 1, this.Size);
			Array.Copy(TlsKeyExchange.ToBytes(point[1], this.Size), 0, result, 1 + this.Size, this.Size);
			return result;
		}

		// decode an uncompressed point and check it lies on the curve
		public BigInteger[] Decode(byte[] encoded)
		{
			if (encoded == null || encoded.Length != 1 + 2 * this.Size || encoded[0] != 4)
			{
				throw new MailProtocolException(276, "Invalid elliptic curve point.");
			}
			BigInteger x = TlsKeyExchange.ToInteger(ByteSlicer.T(encoded, 1, this.Size));
			BigInteger y = TlsKeyExchange.ToInteger(ByteSlicer.T(encoded, 1 + this.Size, this.Size));
			if (Mod(y * y) != Mod(x * x * x - 3 * x + this.B))
			{
				throw new MailProtocolException(276, "Elliptic curve point is not on the curve.");
			}
			return new BigInteger[] { x, y };
		}

		// ECDSA verification of a hash with an r||s or DER signature
		public bool Verify(BigInteger[] publicPoint, byte[] hash, BigInteger r, BigInteger s)
		{
			if (r <= 0 || r >= this.N || s <= 0 || s >= this.N) return false;
			int bits = this.Size * 8;
			BigInteger e = TlsKeyExchange.ToInteger(hash);
			if (hash.Length * 8 > bits) e >>= hash.Length * 8 - bits;
			BigInteger w = BigInteger.ModPow(s, this.N - 2, this.N);
			BigInteger u1 = e * w % this.N;
			BigInteger u2 = r * w % this.N;
			BigInteger[] point = Add(Multiply(u1, this.G), Multiply(u2, publicPoint));
			return point != null && BigInteger.Remainder(point[0], this.N) == r;
		}
	}
}
