namespace BlobStorage
{
	/// <summary>
	/// EdDsaAlgorithm's Edwards-curve arithmetic: EncodingOps (Ed25519, Ed448, X25519, X448; EdwardsDsa's)
	/// under the names Zi.cs calls.
	/// </summary>
	internal static class vb
	{
		// ---- X25519 and X448 (RFC 7748)

		public static void m(byte[] privateKey, byte[] peerKey, byte[] shared) { EncodingOps.r(privateKey, peerKey, shared); }

		public static void af(byte[] privateKey, byte[] peerKey, byte[] shared) { EncodingOps.Bw(privateKey, peerKey, shared); }

		// ---- Ed25519

		// h (a 64-byte hash) = h mod L, in its first 32 bytes
		public static void D(byte[] hash) { EncodingOps.m(hash); }

		// point = [scalar]B
		public static void OM(ref Ed25519Point point, byte[] scalar)
		{
			ScalarValue value = point;
			EncodingOps.Ty(ref value, scalar);
		}

		// the encoding of point into the first 32 bytes of output
		public static void OC(byte[] output, Ed25519Point point) { EncodingOps.U(output, point); }

		// S = (r + k * a) mod L into signature at offset
		public static void a(byte[] signature, int offset, byte[] challenge, byte[] expandedKey, byte[] nonce) { EncodingOps.B(signature, offset, challenge, expandedKey, nonce); }

		// point = the decoded public key; false where it is no point of the curve
		public static bool Oh(ref Ed25519Point point, byte[] publicKey)
		{
			ScalarValue value = point;
			return EncodingOps.TP(ref value, publicKey);
		}

		// result = [s]B - [k]A
		public static void T(ref Ed25519VerifyPoint result, byte[] challenge, Ed25519Point publicPoint, byte[] s)
		{
			CurvePoint value = result;
			EncodingOps.B(ref value, challenge, publicPoint, s);
		}

		// the encoding of point into the first 32 bytes of output
		public static void Ob(byte[] output, Ed25519VerifyPoint point) { EncodingOps.J(output, point); }

		// ---- Ed448

		// scalar = the first 56 bytes; nonzero where they are a canonical scalar
		public static uint gX(ref uint[] scalar, byte[] data) { return EncodingOps.rm(ref scalar, data); }

		// scalar = the first length bytes of hash mod L
		public static void aQ(ref uint[] scalar, byte[] hash, int length) { EncodingOps.BY(ref scalar, hash, length); }

		// point = [scalar]B
		public static void gi(Ed448Point point, uint[] scalar) { EncodingOps.rQ(point, scalar); }

		// the encoding of point into the first 57 bytes of output
		public static void gC(byte[] output, Ed448Point point) { EncodingOps.TC(output, point); }

		// r = (r + k * a) mod L
		public static void E(ref uint[] r, int rWords, uint[] k, int kWords, uint[] a, int aWords, int resultWords) { EncodingOps.i(ref r, rWords, k, kWords, a, aWords, resultWords); }

		// output = length little-endian bytes of scalar
		public static void aW(ref byte[] output, uint[] scalar, int length) { EncodingOps.Bl(ref output, scalar, length); }

		// point = the decoded first 57 bytes of data; false where they are no point of the curve
		public static bool gq(ref Ed448Point point, byte[] data)
		{
			EdwardsPoint value = point;
			return EncodingOps.To(ref value, data);
		}

		// point = [scalar]B
		public static void at(ref Ed448VerifyPoint point, uint[] scalar, int bits)
		{
			ProjectivePoint value = point;
			EncodingOps.BH(ref value, scalar, bits);
		}

		// point = source
		public static void gu(ref Ed448VerifyPoint point, Ed448Point source)
		{
			ProjectivePoint value = point;
			EncodingOps.rs(ref value, source);
		}

		// point = [scalar]point
		public static void gR(ref Ed448VerifyPoint point, uint[] scalar)
		{
			ProjectivePoint value = point;
			EncodingOps.rh(ref value, scalar);
		}

		// addend = point
		public static void gh(ref Ed448AddendPoint addend, Ed448VerifyPoint point)
		{
			RadixPoint value = addend;
			EncodingOps.rP(ref value, point);
		}

		// point = point + addend
		public static void gF(ref Ed448VerifyPoint point, Ed448AddendPoint addend)
		{
			ProjectivePoint value = point;
			EncodingOps.rT(ref value, addend);
		}

		// scale point to Z = 1
		public static void Bp(Ed448VerifyPoint point) { EncodingOps.Tr(point); }

		// whether both are the same point
		public static bool gY(Ed448VerifyPoint first, Ed448VerifyPoint second) { return EncodingOps.rn(first, second); }
	}
}
