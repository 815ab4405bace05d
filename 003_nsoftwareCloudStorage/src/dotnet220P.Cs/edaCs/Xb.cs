namespace BlobStorage
{
	/// <summary>
	/// EdDsaAlgorithm's big integer: FieldNumber (EdwardsDsa's) under the member names Zi.cs calls.
	/// </summary>
	internal sealed class Xb : FieldNumber
	{
		// number of 32-bit words of the value (0 for zero)
		public int M
		{
			get { return K; }
		}

		// result = the number of big-endian bytes
		public static void x(byte[] data, int offset, int length, Xb result) { B(data, offset, length, result); }

		// bit length
		public static int r(Xb a) { return FieldNumber.x(a); }

		// a >= b
		public static bool OO(Xb a, Xb b) { return m(a, b); }

		// result = a mod modulus
		public static void d(Xb a, Xb modulus, ref Xb result) { result.Value = System.Numerics.BigInteger.Remainder(a.Value, modulus.Value); }

		// target = source
		public static void Ob(ref Xb target, Xb source) { target.Value = source.Value; }

		// a >>= bits
		public static void d(Xb a, int bits) { y(a, bits); }

		// result = a random number of words 32-bit words
		public static void R(Xb result, int words) { a(result, words); }

		// a == 0
		public static bool J(Xb a) { return m(a); }

		// result = a + value
		public static void E(Xb a, uint value, Xb result) { S(a, value, result); }

		// inverse = a^-1 mod modulus (scratch: a mod modulus)
		public static void m(Xb a, Xb modulus, ref Xb scratch, ref Xb inverse)
		{
			scratch.Value = System.Numerics.BigInteger.Remainder(a.Value, modulus.Value);
			inverse.Value = ModInverse(scratch.Value, modulus.Value);
		}

		// result = a * b
		public static void j(Xb a, Xb b, ref Xb result) { result.Value = a.Value * b.Value; }

		// result = a + b
		public static void i(Xb a, Xb b, Xb result) { f(a, b, result); }

		// a == b
		public static bool Og(Xb a, Xb b) { return Q(a, b); }
	}
}
