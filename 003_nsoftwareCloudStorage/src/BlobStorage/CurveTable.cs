namespace BlobStorage
{
	/// <summary>
	/// The curve ids of the certificate builder's elliptic-curve keys (0 secp256r1, 1 secp384r1,
	/// 2 secp521r1) for the TLS client's curves.
	/// </summary>
	internal static class CurveTable
	{
		// the id of a curve, -1 when not one of them
		public static int GetCurveId(EcCurve curve)
		{
			if (curve == null) return -1;
			if (curve == EcCurve.ForGroup(23)) return 0;
			if (curve == EcCurve.ForGroup(24)) return 1;
			if (curve == EcCurve.ForGroup(25)) return 2;
			return -1;
		}
	}
}
