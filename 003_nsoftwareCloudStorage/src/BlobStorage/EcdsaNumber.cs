namespace BlobStorage
{
	/// <summary>
	/// EdDsaAlgorithm's big integer: FieldNumber (EdwardsDsa's) under the member names EdDsaAlgorithm.cs calls.
	/// </summary>
	internal sealed class EcdsaNumber : FieldNumber
	{
		// number of 32-bit words of the value (0 for zero)
		public int WordCount
		{
			get { return K; }
		}

		// result = the number of big-endian bytes
		public static void FromBigEndian(byte[] data, int offset, int length, EcdsaNumber result) { B(data, offset, length, result); }

		// bit length
		public static int BitCount(EcdsaNumber a) { return FieldNumber.x(a); }

		// a >= b
		public static bool GreaterOrEqual(EcdsaNumber a, EcdsaNumber b) { return m(a, b); }

		// result = a mod modulus
		public static void Mod(EcdsaNumber a, EcdsaNumber modulus, ref EcdsaNumber result) { result.Value = System.Numerics.BigInteger.Remainder(a.Value, modulus.Value); }

		// target = source
		public static void Copy(ref EcdsaNumber target, EcdsaNumber source) { target.Value = source.Value; }

		// a >>= bits
		public static void ShiftRight(EcdsaNumber a, int bits) { y(a, bits); }

		// result = a random number of words 32-bit words
		public static void Random(EcdsaNumber result, int words) { a(result, words); }

		// a == 0
		public static bool IsZero(EcdsaNumber a) { return m(a); }

		// result = a + value
		public static void Add(EcdsaNumber a, uint value, EcdsaNumber result) { S(a, value, result); }

		// inverse = a^-1 mod modulus (scratch: a mod modulus)
		public static void InverseMod(EcdsaNumber a, EcdsaNumber modulus, ref EcdsaNumber scratch, ref EcdsaNumber inverse)
		{
			scratch.Value = System.Numerics.BigInteger.Remainder(a.Value, modulus.Value);
			inverse.Value = ModInverse(scratch.Value, modulus.Value);
		}

		// result = a * b
		public static void Multiply(EcdsaNumber a, EcdsaNumber b, ref EcdsaNumber result) { result.Value = a.Value * b.Value; }

		// result = a + b
		public static void Add(EcdsaNumber a, EcdsaNumber b, EcdsaNumber result) { f(a, b, result); }

		// a == b
		public static bool AreEqual(EcdsaNumber a, EcdsaNumber b) { return Q(a, b); }
	}
}
