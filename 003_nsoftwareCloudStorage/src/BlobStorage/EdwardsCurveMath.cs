namespace BlobStorage
{
	/// <summary>
	/// EdDsaAlgorithm's Edwards-curve arithmetic: EncodingOps (Ed25519, Ed448, X25519, X448; EdwardsDsa's)
	/// under the names EdDsaAlgorithm.cs calls.
	/// </summary>
	internal static class EdwardsCurveMath
	{
		// ---- X25519 and X448 (RFC 7748)

		public static void X25519(byte[] privateKey, byte[] peerKey, byte[] shared) { EncodingOps.X25519(privateKey, peerKey, shared); }

		public static void X448(byte[] privateKey, byte[] peerKey, byte[] shared) { EncodingOps.X448(privateKey, peerKey, shared); }

		// ---- Ed25519

		// h (a 64-byte hash) = h mod L, in its first 32 bytes
		public static void Ed25519ReduceScalar(byte[] hash) { EncodingOps.Ed25519ReduceScalar(hash); }

		// point = [scalar]B
		public static void Ed25519MultiplyBase(ref Ed25519Point point, byte[] scalar)
		{
			ScalarValue value = point;
			EncodingOps.Ed25519MultiplyBase(ref value, scalar);
		}

		// the encoding of point into the first 32 bytes of output
		public static void Ed25519Encode(byte[] output, Ed25519Point point) { EncodingOps.Ed25519Encode(output, point); }

		// S = (r + k * a) mod L into signature at offset
		public static void Ed25519ComputeS(byte[] signature, int offset, byte[] challenge, byte[] expandedKey, byte[] nonce) { EncodingOps.Ed25519ComputeS(signature, offset, challenge, expandedKey, nonce); }

		// point = the decoded public key; false where it is no point of the curve
		public static bool Ed25519Decode(ref Ed25519Point point, byte[] publicKey)
		{
			ScalarValue value = point;
			return EncodingOps.Ed25519Decode(ref value, publicKey);
		}

		// result = [s]B - [k]A
		public static void Ed25519ComputeCheck(ref Ed25519VerifyPoint result, byte[] challenge, Ed25519Point publicPoint, byte[] s)
		{
			CurvePoint value = result;
			EncodingOps.Ed25519ComputeCheck(ref value, challenge, publicPoint, s);
		}

		// the encoding of point into the first 32 bytes of output
		public static void Ed25519Encode(byte[] output, Ed25519VerifyPoint point) { EncodingOps.Ed25519Encode(output, point); }

		// ---- Ed448

		// scalar = the first 56 bytes; nonzero where they are a canonical scalar
		public static uint Ed448DecodeScalar(ref uint[] scalar, byte[] data) { return EncodingOps.Ed448DecodeScalar(ref scalar, data); }

		// scalar = the first length bytes of hash mod L
		public static void Ed448ReduceScalar(ref uint[] scalar, byte[] hash, int length) { EncodingOps.Ed448ReduceScalar(ref scalar, hash, length); }

		// point = [scalar]B
		public static void Ed448MultiplyBase(Ed448Point point, uint[] scalar) { EncodingOps.Ed448MultiplyBase(point, scalar); }

		// the encoding of point into the first 57 bytes of output
		public static void Ed448Encode(byte[] output, Ed448Point point) { EncodingOps.Ed448Encode(output, point); }

		// r = (r + k * a) mod L
		public static void Ed448MultiplyAdd(ref uint[] r, int rWords, uint[] k, int kWords, uint[] a, int aWords, int resultWords) { EncodingOps.Ed448MultiplyAdd(ref r, rWords, k, kWords, a, aWords, resultWords); }

		// output = length little-endian bytes of scalar
		public static void Ed448ScalarToBytes(ref byte[] output, uint[] scalar, int length) { EncodingOps.Ed448ScalarToBytes(ref output, scalar, length); }

		// point = the decoded first 57 bytes of data; false where they are no point of the curve
		public static bool Ed448Decode(ref Ed448Point point, byte[] data)
		{
			EdwardsPoint value = point;
			return EncodingOps.Ed448Decode(ref value, data);
		}

		// point = [scalar]B
		public static void Ed448MultiplyBase(ref Ed448VerifyPoint point, uint[] scalar, int bits)
		{
			ProjectivePoint value = point;
			EncodingOps.Ed448MultiplyBase(ref value, scalar, bits);
		}

		// point = source
		public static void Ed448Load(ref Ed448VerifyPoint point, Ed448Point source)
		{
			ProjectivePoint value = point;
			EncodingOps.Ed448Load(ref value, source);
		}

		// point = [scalar]point
		public static void Ed448Multiply(ref Ed448VerifyPoint point, uint[] scalar)
		{
			ProjectivePoint value = point;
			EncodingOps.Ed448Multiply(ref value, scalar);
		}

		// addend = point
		public static void Ed448ToAddend(ref Ed448AddendPoint addend, Ed448VerifyPoint point)
		{
			RadixPoint value = addend;
			EncodingOps.Ed448ToAddend(ref value, point);
		}

		// point = point + addend
		public static void Ed448Add(ref Ed448VerifyPoint point, Ed448AddendPoint addend)
		{
			ProjectivePoint value = point;
			EncodingOps.Ed448Add(ref value, addend);
		}

		// scale point to Z = 1
		public static void Ed448Normalize(Ed448VerifyPoint point) { EncodingOps.Ed448Normalize(point); }

		// whether both are the same point
		public static bool Ed448SamePoint(Ed448VerifyPoint first, Ed448VerifyPoint second) { return EncodingOps.Ed448SamePoint(first, second); }
	}
}
