namespace BlobStorage
{
	/// <summary>
	/// EdDsaAlgorithm's ECDSA point arithmetic: EdPointOps (prime and binary fields) under the names Zi.cs calls.
	/// </summary>
	internal static class vF
	{
		// (resultX, resultY) = k * (x, y) over the prime field
		public static void t(Xb x, Xb y, Xb prime, Xb a, Xb k, int degree, ref Xb resultX, ref Xb resultY)
		{
			FieldNumber rx = resultX, ry = resultY;
			EdPointOps.K(x, y, prime, a, k, degree, ref rx, ref ry);
		}

		// (resultX, resultY) = k * (x, y) over the binary field
		public static void v(Xb x, Xb y, Xb a, Xb b, Xb polynomial, Xb k, int degree, ref Xb resultX, ref Xb resultY)
		{
			FieldNumber rx = resultX, ry = resultY;
			EdPointOps.E(x, y, a, b, polynomial, k, degree, ref rx, ref ry);
		}

		// (resultX, resultY) = (x1, y1) + (x2, y2) over the prime field
		public static void a(Xb x1, Xb y1, Xb x2, Xb y2, Xb prime, Xb a, int degree, ref Xb resultX, ref Xb resultY)
		{
			FieldNumber rx = resultX, ry = resultY;
			EdPointOps.T(x1, y1, x2, y2, prime, a, degree, ref rx, ref ry);
		}

		// (resultX, resultY) = (x1, y1) + (x2, y2) over the binary field
		public static void H(Xb x1, Xb y1, Xb x2, Xb y2, Xb a, Xb polynomial, int degree, ref Xb resultX, ref Xb resultY)
		{
			FieldNumber rx = resultX, ry = resultY;
			EdPointOps.r(x1, y1, x2, y2, a, polynomial, degree, ref rx, ref ry);
		}

		// big-endian bytes of a number, length bytes long
		public static byte[] D(Xb number, int length)
		{
			return EdPointOps.y(number, length);
		}
	}
}
