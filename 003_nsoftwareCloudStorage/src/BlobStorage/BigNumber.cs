using System;
using System.Numerics;

namespace BlobStorage
{
	/// <summary>
	/// Arbitrary-precision integer of the public-key code (ElGamal, Diffie-Hellman), held in a
	/// System.Numerics.BigInteger. Big-endian byte arrays in and out, as the callers pass them.
	/// </summary>
	internal sealed class BigNumber
	{
		// one
		public static readonly BigNumber One = new BigNumber(BigInteger.One);

		private readonly BigInteger value;

		private BigNumber(BigInteger value)
		{
			this.value = value;
		}

		// a number of sign (-1, 0, 1) and big-endian magnitude
		public BigNumber(int sign, byte[] magnitude)
		{
			byte[] little = new byte[magnitude.Length + 1];
			for (int i = 0; i < magnitude.Length; i++)
			{
				little[i] = magnitude[magnitude.Length - 1 - i];
			}
			BigInteger result = new BigInteger(little);
			this.value = sign < 0 ? -result : (sign == 0 ? BigInteger.Zero : result);
		}

		// a random number of at most bits bits
		public BigNumber(int bits, Random random)
		{
			this.value = RandomBits(bits, random);
		}

		// a probable prime of exactly bits bits (error chance below 2^-certainty)
		public BigNumber(int bits, int certainty, Random random)
		{
			if (bits < 2) throw new ArithmeticException("bitLength < 2");
			BigInteger candidate;
			do
			{
				candidate = RandomBits(bits, random) | (BigInteger.One << (bits - 1)) | BigInteger.One;
			}
			while (!IsProbablePrime(candidate, certainty, random));
			this.value = candidate;
		}

		private static BigInteger RandomBits(int bits, Random random)
		{
			byte[] bytes = new byte[(bits + 7) / 8 + 1];
			random.NextBytes(bytes);
			bytes[bytes.Length - 1] = 0;
			int extra = (bytes.Length - 1) * 8 - bits;
			if (bytes.Length > 1) bytes[bytes.Length - 2] &= (byte)(0xff >> extra);
			return new BigInteger(bytes);
		}

		private static bool IsProbablePrime(BigInteger n, int certainty, Random random)
		{
			if (n < 2) return false;
			int[] small = { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37 };
			foreach (int p in small)
			{
				if (n == p) return true;
				if (n % p == 0) return false;
			}
			BigInteger d = n - 1;
			int s = 0;
			while (d.IsEven)
			{
				d >>= 1;
				s++;
			}
			int bits = (int)Math.Ceiling(BigInteger.Log(n, 2));
			for (int round = 0; round < (certainty + 1) / 2; round++)
			{
				BigInteger a;
				do
				{
					a = RandomBits(bits, random) % (n - 3) + 2;
				}
				while (a < 2);
				BigInteger x = BigInteger.ModPow(a, d, n);
				if (x.IsOne || x == n - 1) continue;
				bool composite = true;
				for (int r = 1; r < s && composite; r++)
				{
					x = BigInteger.ModPow(x, 2, n);
					if (x == n - 1) composite = false;
				}
				if (composite) return false;
			}
			return true;
		}

		// this^exponent mod modulus
		public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
		{
			BigInteger result = BigInteger.ModPow(this.value, exponent.value, modulus.value);
			return new BigNumber(result.Sign < 0 ? result + modulus.value : result);
		}

		// this - other
		public BigNumber Subtract(BigNumber other)
		{
			return new BigNumber(this.value - other.value);
		}

		// this * other
		public BigNumber Multiply(BigNumber other)
		{
			return new BigNumber(this.value * other.value);
		}

		// this mod modulus (never negative)
		public BigNumber Mod(BigNumber modulus)
		{
			BigInteger result = BigInteger.Remainder(this.value, modulus.value);
			return new BigNumber(result.Sign < 0 ? result + modulus.value : result);
		}

		// compare: -1, 0, 1
		public int CompareTo(BigNumber other)
		{
			return this.value.CompareTo(other.value);
		}

		// number of bits, sign left out
		public int BitLength()
		{
			BigInteger magnitude = BigInteger.Abs(this.value);
			int bits = 0;
			while (magnitude > 0)
			{
				magnitude >>= 1;
				bits++;
			}
			return bits;
		}

		// the low 32 bits as an int
		public int IntValue()
		{
			return (int)(uint)(BigInteger.Abs(this.value) & uint.MaxValue) * (this.value.Sign < 0 ? -1 : 1);
		}

		// the magnitude, big-endian, without leading zero bytes
		public byte[] ToUnsignedByteArray()
		{
			byte[] little = BigInteger.Abs(this.value).ToByteArray();
			int length = little.Length;
			while (length > 1 && little[length - 1] == 0) length--;
			byte[] result = new byte[length];
			for (int i = 0; i < length; i++)
			{
				result[i] = little[length - 1 - i];
			}
			return result;
		}

		// ---- CertificateBuilder: the two's-complement big-endian bytes, shortest form
		public byte[] ToByteArray()
		{
			byte[] little = this.value.ToByteArray();
			byte[] result = new byte[little.Length];
			for (int i = 0; i < little.Length; i++)
			{
				result[i] = little[little.Length - 1 - i];
			}
			return result;
		}
	}
}
