namespace BlobStorage
{
	/// <summary>
	/// EdDsaAlgorithm's ECDSA point arithmetic: EdPointOps (prime and binary fields) under the names EdDsaAlgorithm.cs calls.
	/// </summary>
	internal static class EcdsaPointMath
	{
		// (resultX, resultY) = k * (x, y) over the prime field
		public static void MultiplyPrime(EcdsaNumber x, EcdsaNumber y, EcdsaNumber prime, EcdsaNumber a, EcdsaNumber k, int degree, ref EcdsaNumber resultX, ref EcdsaNumber resultY)
		{
			FieldNumber rx = resultX, ry = resultY;
			EdPointOps.K(x, y, prime, a, k, degree, ref rx, ref ry);
		}

		// (resultX, resultY) = k * (x, y) over the binary field
		public static void MultiplyBinary(EcdsaNumber x, EcdsaNumber y, EcdsaNumber a, EcdsaNumber b, EcdsaNumber polynomial, EcdsaNumber k, int degree, ref EcdsaNumber resultX, ref EcdsaNumber resultY)
		{
			FieldNumber rx = resultX, ry = resultY;
			EdPointOps.E(x, y, a, b, polynomial, k, degree, ref rx, ref ry);
		}

		// (resultX, resultY) = (x1, y1) + (x2, y2) over the prime field
		public static void AddPrime(EcdsaNumber x1, EcdsaNumber y1, EcdsaNumber x2, EcdsaNumber y2, EcdsaNumber prime, EcdsaNumber a, int degree, ref EcdsaNumber resultX, ref EcdsaNumber resultY)
		{
			FieldNumber rx = resultX, ry = resultY;
			EdPointOps.T(x1, y1, x2, y2, prime, a, degree, ref rx, ref ry);
		}

		// (resultX, resultY) = (x1, y1) + (x2, y2) over the binary field
		public static void AddBinary(EcdsaNumber x1, EcdsaNumber y1, EcdsaNumber x2, EcdsaNumber y2, EcdsaNumber a, EcdsaNumber polynomial, int degree, ref EcdsaNumber resultX, ref EcdsaNumber resultY)
		{
			FieldNumber rx = resultX, ry = resultY;
			EdPointOps.r(x1, y1, x2, y2, a, polynomial, degree, ref rx, ref ry);
		}

		// big-endian bytes of a number, length bytes long
		public static byte[] ToBytes(EcdsaNumber number, int length)
		{
			return EdPointOps.y(number, length);
		}
	}
}
