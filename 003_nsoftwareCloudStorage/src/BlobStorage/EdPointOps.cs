using System;
using System.Numerics;

namespace BlobStorage {
    /// <summary>
    /// Affine point arithmetic of EdwardsDsa's ECDSA curves: y^2 = x^3 + ax + b over a prime field, and
    /// y^2 + xy = x^3 + ax^2 + b over a binary field GF(2^m) (polynomial basis). The point at infinity is
    /// (0, 0).
    /// </summary>
    internal static class EdPointOps {
        // ---- prime field

        private static BigInteger Mod(BigInteger value, BigInteger prime) {
            BigInteger r = BigInteger.Remainder(value, prime);
            return r.Sign < 0 ? r + prime : r;
        }

        private static BigInteger[] AddPrime(BigInteger[] first, BigInteger[] second, BigInteger prime, BigInteger a) {
            if (first[0].IsZero && first[1].IsZero) return second;
            if (second[0].IsZero && second[1].IsZero) return first;
            BigInteger lambda;
            if (first[0] == second[0]) {
                if (Mod(first[1] + second[1], prime).IsZero) return new BigInteger[] { 0, 0 };
                lambda = Mod((3 * first[0] * first[0] + a) * FieldNumber.ModInverse(2 * first[1], prime), prime);
            } else {
                lambda = Mod((second[1] - first[1]) * FieldNumber.ModInverse(Mod(second[0] - first[0], prime), prime), prime);
            }
            BigInteger x = Mod(lambda * lambda - first[0] - second[0], prime);
            BigInteger y = Mod(lambda * (first[0] - x) - first[1], prime);
            return new BigInteger[] { x, y };
        }

        // (resultX, resultY) = k * (x, y) over the prime field
        public static void K(FieldNumber x, FieldNumber y, FieldNumber prime, FieldNumber a, FieldNumber k, int degree, ref FieldNumber resultX, ref FieldNumber resultY) {
            BigInteger[] point = { x.Value, y.Value };
            BigInteger[] result = { 0, 0 };
            for (int bit = FieldNumber.BitLength(k.Value) - 1; bit >= 0; bit--) {
                result = AddPrime(result, result, prime.Value, a.Value);
                if (!(k.Value >> bit).IsEven) result = AddPrime(result, point, prime.Value, a.Value);
            }
            resultX.Value = result[0];
            resultY.Value = result[1];
        }

        // (resultX, resultY) = (x1, y1) + (x2, y2) over the prime field
        public static void T(FieldNumber x1, FieldNumber y1, FieldNumber x2, FieldNumber y2, FieldNumber prime, FieldNumber a, int degree, ref FieldNumber resultX, ref FieldNumber resultY) {
            BigInteger[] result = AddPrime(new BigInteger[] { x1.Value, y1.Value }, new BigInteger[] { x2.Value, y2.Value }, prime.Value, a.Value);
            resultX.Value = result[0];
            resultY.Value = result[1];
        }

        // ---- binary field

        private static BigInteger MulBinary(BigInteger first, BigInteger second, BigInteger polynomial, int degree) {
            BigInteger product = 0;
            for (int bit = FieldNumber.BitLength(second) - 1; bit >= 0; bit--) {
                product <<= 1;
                if (!(product >> degree).IsZero) product ^= polynomial;
                if (!(second >> bit).IsEven) product ^= first;
            }
            return product;
        }

        // a^(2^m - 2)
        private static BigInteger InvBinary(BigInteger value, BigInteger polynomial, int degree) {
            BigInteger result = 1;
            BigInteger square = MulBinary(value, value, polynomial, degree);
            for (int i = 1; i < degree; i++) {
                result = MulBinary(result, square, polynomial, degree);
                square = MulBinary(square, square, polynomial, degree);
            }
            return result;
        }

        private static BigInteger[] AddBinary(BigInteger[] first, BigInteger[] second, BigInteger a, BigInteger polynomial, int degree) {
            if (first[0].IsZero && first[1].IsZero) return second;
            if (second[0].IsZero && second[1].IsZero) return first;
            BigInteger lambda, x;
            if (first[0] == second[0]) {
                if (first[1] != second[1] || first[0].IsZero) return new BigInteger[] { 0, 0 };
                lambda = first[0] ^ MulBinary(first[1], InvBinary(first[0], polynomial, degree), polynomial, degree);
                x = MulBinary(lambda, lambda, polynomial, degree) ^ lambda ^ a;
                BigInteger yDouble = MulBinary(first[0], first[0], polynomial, degree) ^ MulBinary(lambda ^ 1, x, polynomial, degree);
                return new BigInteger[] { x, yDouble };
            }
            lambda = MulBinary(first[1] ^ second[1], InvBinary(first[0] ^ second[0], polynomial, degree), polynomial, degree);
            x = MulBinary(lambda, lambda, polynomial, degree) ^ lambda ^ first[0] ^ second[0] ^ a;
            BigInteger y = MulBinary(lambda, first[0] ^ x, polynomial, degree) ^ x ^ first[1];
            return new BigInteger[] { x, y };
        }

        // (resultX, resultY) = k * (x, y) over the binary field
        public static void E(FieldNumber x, FieldNumber y, FieldNumber a, FieldNumber b, FieldNumber polynomial, FieldNumber k, int degree, ref FieldNumber resultX, ref FieldNumber resultY) {
            BigInteger[] point = { x.Value, y.Value };
            BigInteger[] result = { 0, 0 };
            for (int bit = FieldNumber.BitLength(k.Value) - 1; bit >= 0; bit--) {
                result = AddBinary(result, result, a.Value, polynomial.Value, degree);
                if (!(k.Value >> bit).IsEven) result = AddBinary(result, point, a.Value, polynomial.Value, degree);
            }
            resultX.Value = result[0];
            resultY.Value = result[1];
        }

        // (resultX, resultY) = (x1, y1) + (x2, y2) over the binary field
        public static void r(FieldNumber x1, FieldNumber y1, FieldNumber x2, FieldNumber y2, FieldNumber a, FieldNumber polynomial, int degree, ref FieldNumber resultX, ref FieldNumber resultY) {
            BigInteger[] result = AddBinary(new BigInteger[] { x1.Value, y1.Value }, new BigInteger[] { x2.Value, y2.Value }, a.Value, polynomial.Value, degree);
            resultX.Value = result[0];
            resultY.Value = result[1];
        }

        // big-endian bytes of a number, length bytes long
        public static byte[] y(FieldNumber number, int length) {
            return FieldNumber.ToBytes(number.Value, length);
        }
    }
}
