using System;
using System.Numerics;

namespace BlobStorage {
    /// <summary>
    /// The Edwards-curve arithmetic of EdwardsDsa: Ed25519 and Ed448 (RFC 8032) point encoding, decoding,
    /// scalar multiplication and the scalar arithmetic modulo the group order L, and X25519 / X448 (RFC 7748).
    /// Ed25519 scalars are 32 little-endian bytes, Ed448 ones 14 little-endian 32-bit words.
    /// Points are written into the point objects the caller passes.
    /// </summary>
    internal static class EncodingOps {
        private static readonly BigInteger P25519 = BigInteger.Pow(2, 255) - 19;
        private static readonly BigInteger D25519 = Mod(-121665 * BigInteger.ModPow(121666, P25519 - 2, P25519), P25519);
        private static readonly BigInteger L25519 = BigInteger.Pow(2, 252) + BigInteger.Parse("27742317777372353535851937790883648493");
        private static readonly BigInteger[] B25519 = {
            BigInteger.Parse("15112221349535400772501151409588531511454012693041857206046113283949847762202"),
            BigInteger.Parse("46316835694926478169428394003475163141307993866256225615783033603165251855960"),
            BigInteger.One };

        private static readonly BigInteger P448 = BigInteger.Pow(2, 448) - BigInteger.Pow(2, 224) - 1;
        private static readonly BigInteger D448 = P448 - 39081;
        private static readonly BigInteger L448 = BigInteger.Pow(2, 446) - BigInteger.Parse("13818066809895115352007386748515426880336692474882178609894547503885");
        private static readonly BigInteger[] B448 = {
            BigInteger.Parse("224580040295924300187604334099896036246789641632564134246125461686950415467406032909029192869357953282578032075146446173674602635247710"),
            BigInteger.Parse("298819210078481492676017930443930673437544040154080242095928241372331506189835876003536878655418784733982303233503462500531545062832660"),
            BigInteger.One };

        // ---- number helpers

        private static BigInteger Mod(BigInteger value, BigInteger modulus) {
            BigInteger r = BigInteger.Remainder(value, modulus);
            return r.Sign < 0 ? r + modulus : r;
        }

        private static BigInteger FromLittleEndian(byte[] data, int offset, int length) {
            byte[] little = new byte[length + 1];
            Array.Copy(data, offset, little, 0, Math.Min(length, data.Length - offset));
            return new BigInteger(little);
        }

        private static byte[] ToLittleEndian(BigInteger value, int length) {
            byte[] little = value.ToByteArray();
            byte[] result = new byte[length];
            Array.Copy(little, result, Math.Min(length, little.Length));
            return result;
        }

        private static BigInteger FromWords(uint[] words, int count) {
            BigInteger value = 0;
            for (int i = Math.Min(count, words.Length) - 1; i >= 0; i--) value = (value << 32) | words[i];
            return value;
        }

        private static uint[] ToWords(BigInteger value, int count) {
            uint[] words = new uint[count];
            for (int i = 0; i < count; i++) {
                words[i] = (uint)(value & uint.MaxValue);
                value >>= 32;
            }
            return words;
        }

        // ---- Edwards curve a*x^2 + y^2 = 1 + d*x^2*y^2 in projective coordinates (complete addition)

        private static BigInteger[] Add(BigInteger[] first, BigInteger[] second, BigInteger a, BigInteger d, BigInteger p) {
            BigInteger za = first[2] * second[2] % p;
            BigInteger zb = za * za % p;
            BigInteger c = first[0] * second[0] % p;
            BigInteger dd = first[1] * second[1] % p;
            BigInteger e = d * c % p * dd % p;
            BigInteger f = zb - e;
            BigInteger g = zb + e;
            BigInteger h = (first[0] + first[1]) * (second[0] + second[1]) % p;
            return new BigInteger[] { Mod(za * f % p * (h - c - dd), p), Mod(za * g % p * (dd - a * c), p), Mod(f * g, p) };
        }

        private static BigInteger[] Multiply(BigInteger scalar, BigInteger[] point, BigInteger a, BigInteger d, BigInteger p) {
            BigInteger[] result = { BigInteger.Zero, BigInteger.One, BigInteger.One };
            for (int bit = FieldNumber.BitLength(scalar) - 1; bit >= 0; bit--) {
                result = Add(result, result, a, d, p);
                if (!(scalar >> bit).IsEven) result = Add(result, point, a, d, p);
            }
            return result;
        }

        private static bool Same(BigInteger[] first, BigInteger[] second, BigInteger p) {
            return Mod(first[0] * second[2] - second[0] * first[2], p).IsZero && Mod(first[1] * second[2] - second[1] * first[2], p).IsZero;
        }

        // y little-endian, the low bit of x in the top bit of the last byte (RFC 8032 5.1.2, 5.2.2)
        private static byte[] Encode(BigInteger[] point, BigInteger p, int length) {
            BigInteger zInverse = BigInteger.ModPow(point[2], p - 2, p);
            BigInteger x = point[0] * zInverse % p;
            BigInteger y = point[1] * zInverse % p;
            byte[] encoded = ToLittleEndian(y, length);
            if (!x.IsEven) encoded[length - 1] |= 0x80;
            return encoded;
        }

        // RFC 8032 5.1.3, 5.2.3; null where the bytes are no point of the curve
        private static BigInteger[] Decode(byte[] data, int length, BigInteger a, BigInteger d, BigInteger p) {
            if (data.Length < length) return null;
            byte[] copy = new byte[length];
            Array.Copy(data, copy, length);
            bool sign = (copy[length - 1] & 0x80) != 0;
            copy[length - 1] &= 0x7F;
            BigInteger y = FromLittleEndian(copy, 0, length);
            if (y >= p) return null;
            BigInteger y2 = y * y % p;
            BigInteger x2 = Mod((y2 - 1) * BigInteger.ModPow(Mod(d * y2 - a, p), p - 2, p), p);
            BigInteger x;
            if (p % 4 == 3) {
                x = BigInteger.ModPow(x2, (p + 1) / 4, p);
            } else {
                x = BigInteger.ModPow(x2, (p + 3) / 8, p);
                if (x * x % p != x2) x = x * BigInteger.ModPow(2, (p - 1) / 4, p) % p;
            }
            if (x * x % p != x2) return null;
            if (x.IsZero && sign) return null;
            if (!x.IsEven != sign) x = p - x;
            return new BigInteger[] { x, y, BigInteger.One };
        }

        // ---- Ed25519

        // h (a 64-byte hash) = h mod L, in its first 32 bytes
        public static void Ed25519ReduceScalar(byte[] hash) {
            byte[] reduced = ToLittleEndian(Mod(FromLittleEndian(hash, 0, hash.Length), L25519), 32);
            Array.Clear(hash, 0, hash.Length);
            Array.Copy(reduced, hash, 32);
        }

        // point = [scalar]B
        public static void Ed25519MultiplyBase(ref ScalarValue point, byte[] scalar) {
            point.P = Multiply(FromLittleEndian(scalar, 0, 32), B25519, -1, D25519, P25519);
        }

        // the encoding of point into the first 32 bytes of output
        public static void Ed25519Encode(byte[] output, ScalarValue point) {
            Array.Copy(Encode(point.P, P25519, 32), output, 32);
        }

        // S = (r + k * a) mod L into signature at offset; a the first 32 bytes of the expanded key
        public static void Ed25519ComputeS(byte[] signature, int offset, byte[] challenge, byte[] expandedKey, byte[] nonce) {
            BigInteger s = Mod(FromLittleEndian(nonce, 0, 32) + FromLittleEndian(challenge, 0, 32) * FromLittleEndian(expandedKey, 0, 32), L25519);
            Array.Copy(ToLittleEndian(s, 32), 0, signature, offset, 32);
        }

        // point = the decoded public key; false where it is no point of the curve
        public static bool Ed25519Decode(ref ScalarValue point, byte[] publicKey) {
            BigInteger[] decoded = Decode(publicKey, 32, -1, D25519, P25519);
            if (decoded == null) return false;
            point.P = decoded;
            return true;
        }

        // result = [s]B - [k]A
        public static void Ed25519ComputeCheck(ref CurvePoint result, byte[] challenge, ScalarValue publicPoint, byte[] s) {
            BigInteger[] ka = Multiply(FromLittleEndian(challenge, 0, 32), publicPoint.P, -1, D25519, P25519);
            BigInteger[] negated = { Mod(-ka[0], P25519), ka[1], ka[2] };
            result.P = Add(Multiply(FromLittleEndian(s, 0, 32), B25519, -1, D25519, P25519), negated, -1, D25519, P25519);
        }

        // the encoding of point into the first 32 bytes of output
        public static void Ed25519Encode(byte[] output, CurvePoint point) {
            Array.Copy(Encode(point.P, P25519, 32), output, 32);
        }

        // ---- Ed448

        // scalar = the first 56 bytes; nonzero where the bytes are a canonical scalar (below L, byte 56 zero)
        public static uint Ed448DecodeScalar(ref uint[] scalar, byte[] data) {
            BigInteger value = FromLittleEndian(data, 0, 56);
            scalar = ToWords(value, 14);
            return (data.Length <= 56 || data[56] == 0) && value < L448 ? 1u : 0u;
        }

        // scalar = the first length bytes of hash mod L
        public static void Ed448ReduceScalar(ref uint[] scalar, byte[] hash, int length) {
            scalar = ToWords(Mod(FromLittleEndian(hash, 0, length), L448), 14);
        }

        // point = [scalar]B
        public static void Ed448MultiplyBase(EdwardsPoint point, uint[] scalar) {
            point.P = Multiply(FromWords(scalar, scalar.Length), B448, 1, D448, P448);
        }

        // the encoding of point into the first 57 bytes of output
        public static void Ed448Encode(byte[] output, EdwardsPoint point) {
            Array.Copy(Encode(point.P, P448, 57), output, 57);
        }

        // r = (r + k * a) mod L; resultWords -1 keeps r's length
        public static void Ed448MultiplyAdd(ref uint[] r, int rWords, uint[] k, int kWords, uint[] a, int aWords, int resultWords) {
            BigInteger value = Mod(FromWords(r, rWords) + FromWords(k, kWords) * FromWords(a, aWords), L448);
            r = ToWords(value, resultWords < 0 ? r.Length : resultWords);
        }

        // output = length little-endian bytes of scalar
        public static void Ed448ScalarToBytes(ref byte[] output, uint[] scalar, int length) {
            Array.Copy(ToLittleEndian(FromWords(scalar, scalar.Length), length), output, length);
        }

        // point = the decoded first 57 bytes of data; false where they are no point of the curve
        public static bool Ed448Decode(ref EdwardsPoint point, byte[] data) {
            BigInteger[] decoded = Decode(data, 57, 1, D448, P448);
            if (decoded == null) return false;
            point.P = decoded;
            return true;
        }

        // point = [scalar]B, scalar of bits bits
        public static void Ed448MultiplyBase(ref ProjectivePoint point, uint[] scalar, int bits) {
            BigInteger value = FromWords(scalar, scalar.Length) & ((BigInteger.One << bits) - 1);
            point.P = Multiply(value, B448, 1, D448, P448);
        }

        // point = source
        public static void Ed448Load(ref ProjectivePoint point, EdwardsPoint source) {
            point.P = (BigInteger[])source.P.Clone();
        }

        // point = [scalar]point
        public static void Ed448Multiply(ref ProjectivePoint point, uint[] scalar) {
            point.P = Multiply(FromWords(scalar, scalar.Length), point.P, 1, D448, P448);
        }

        // addend = point
        public static void Ed448ToAddend(ref RadixPoint addend, ProjectivePoint point) {
            addend.P = (BigInteger[])point.P.Clone();
        }

        // point = point + addend
        public static void Ed448Add(ref ProjectivePoint point, RadixPoint addend) {
            point.P = Add(point.P, addend.P, 1, D448, P448);
        }

        // scale point to Z = 1
        public static void Ed448Normalize(ProjectivePoint point) {
            BigInteger zInverse = BigInteger.ModPow(point.P[2], P448 - 2, P448);
            point.P = new BigInteger[] { point.P[0] * zInverse % P448, point.P[1] * zInverse % P448, BigInteger.One };
        }

        // whether both are the same point
        public static bool Ed448SamePoint(ProjectivePoint first, ProjectivePoint second) {
            return Same(first.P, second.P, P448);
        }

        // ---- X25519 and X448 (RFC 7748)

        private static BigInteger Ladder(BigInteger k, BigInteger u, BigInteger p, int a24, int bits) {
            BigInteger x2 = 1, z2 = 0, x3 = u, z3 = 1, t;
            int swap = 0;
            for (int bit = bits - 1; bit >= 0; bit--) {
                int kt = (int)((k >> bit) & 1);
                if ((swap ^ kt) != 0) {
                    t = x2; x2 = x3; x3 = t;
                    t = z2; z2 = z3; z3 = t;
                }
                swap = kt;
                BigInteger aa = Mod((x2 + z2) * (x2 + z2), p);
                BigInteger bb = Mod((x2 - z2) * (x2 - z2), p);
                BigInteger e = Mod(aa - bb, p);
                BigInteger da = Mod((x3 - z3) * (x2 + z2), p);
                BigInteger cb = Mod((x3 + z3) * (x2 - z2), p);
                x3 = Mod((da + cb) * (da + cb), p);
                z3 = Mod(u * Mod((da - cb) * (da - cb), p), p);
                x2 = aa * bb % p;
                z2 = Mod(e * (aa + a24 * e), p);
            }
            if (swap != 0) {
                x2 = x3;
                z2 = z3;
            }
            return x2 * BigInteger.ModPow(z2, p - 2, p) % p;
        }

        // X25519(privateKey, peerKey) into shared (32 bytes)
        public static void X25519(byte[] privateKey, byte[] peerKey, byte[] shared) {
            byte[] k = new byte[32];
            Array.Copy(privateKey, k, 32);
            k[0] &= 248;
            k[31] &= 127;
            k[31] |= 64;
            byte[] u = new byte[32];
            Array.Copy(peerKey, u, 32);
            u[31] &= 127;
            BigInteger result = Ladder(FromLittleEndian(k, 0, 32), Mod(FromLittleEndian(u, 0, 32), P25519), P25519, 121665, 255);
            Array.Copy(ToLittleEndian(result, 32), shared, 32);
        }

        // X448(privateKey, peerKey) into shared (56 bytes)
        public static void X448(byte[] privateKey, byte[] peerKey, byte[] shared) {
            byte[] k = new byte[56];
            Array.Copy(privateKey, k, 56);
            k[0] &= 252;
            k[55] |= 128;
            BigInteger result = Ladder(FromLittleEndian(k, 0, 56), Mod(FromLittleEndian(peerKey, 0, 56), P448), P448, 39081, 448);
            Array.Copy(ToLittleEndian(result, 56), shared, 56);
        }
    }
}
