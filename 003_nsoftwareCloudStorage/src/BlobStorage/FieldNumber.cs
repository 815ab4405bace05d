using System;
using System.Numerics;
using System.Security.Cryptography;

namespace BlobStorage {
    /// <summary>
    /// A non-negative big integer of EdwardsDsa's ECDSA arithmetic (System.Numerics.BigInteger does the work):
    /// big-endian bytes in, modular reduction, inverse, products and sums. Results are written into the
    /// number objects the caller passes.
    /// </summary>
    internal class FieldNumber {
        internal BigInteger Value = BigInteger.Zero;

        // number of 32-bit words of the value (0 for zero)
        public int K {
            get { return (BitLength(Value) + 31) >> 5; }
        }

        internal static int BitLength(BigInteger value) {
            int bits = 0;
            byte[] bytes = value.ToByteArray();
            int top = bytes.Length - 1;
            while (top > 0 && bytes[top] == 0) top--;
            bits = top * 8;
            for (int b = bytes[top]; b != 0; b >>= 1) bits++;
            return bits;
        }

        // unsigned big-endian bytes as a number
        internal static BigInteger FromBytes(byte[] data, int offset, int length) {
            byte[] little = new byte[length + 1];
            for (int i = 0; i < length; i++) little[i] = data[offset + length - 1 - i];
            return new BigInteger(little);
        }

        // unsigned big-endian bytes of a number, left-padded with zeros to length
        internal static byte[] ToBytes(BigInteger value, int length) {
            byte[] little = value.ToByteArray();
            int count = little.Length;
            while (count > 1 && little[count - 1] == 0) count--;
            if (value.IsZero) count = 0;
            byte[] result = new byte[Math.Max(length, count)];
            for (int i = 0; i < count; i++) result[result.Length - 1 - i] = little[i];
            return result;
        }

        internal static BigInteger ModInverse(BigInteger value, BigInteger modulus) {
            BigInteger r0 = modulus, r1 = BigInteger.Remainder(value, modulus), t0 = 0, t1 = 1;
            if (r1.Sign < 0) r1 += modulus;
            while (!r1.IsZero) {
                BigInteger q = BigInteger.Divide(r0, r1);
                BigInteger r2 = r0 - q * r1; r0 = r1; r1 = r2;
                BigInteger t2 = t0 - q * t1; t0 = t1; t1 = t2;
            }
            if (!r0.IsOne) throw new CryptographicException("Value is not invertible.");
            return t0.Sign < 0 ? t0 + modulus : t0;
        }

        // result = the number of big-endian bytes
        public static void B(byte[] data, int offset, int length, FieldNumber result) {
            result.Value = FromBytes(data, offset, length);
        }

        // bit length
        public static int x(FieldNumber a) {
            return BitLength(a.Value);
        }

        // a >= b
        public static bool m(FieldNumber a, FieldNumber b) {
            return a.Value >= b.Value;
        }

        // a == 0
        public static bool m(FieldNumber a) {
            return a.Value.IsZero;
        }

        // result = a mod modulus
        public static void U(FieldNumber a, FieldNumber modulus, ref FieldNumber result) {
            result.Value = BigInteger.Remainder(a.Value, modulus.Value);
        }

        // target = source
        public static void G(ref FieldNumber target, FieldNumber source) {
            target.Value = source.Value;
        }

        // a >>= bits
        public static void y(FieldNumber a, int bits) {
            a.Value = a.Value >> bits;
        }

        // result = a random number of words 32-bit words
        public static void a(FieldNumber result, int words) {
            result.Value = FromBytes(HashHelper.GetRandomBytes(words * 4), 0, words * 4);
        }

        // result = a + value
        public static void S(FieldNumber a, uint value, FieldNumber result) {
            result.Value = a.Value + value;
        }

        // inverse = a^-1 mod modulus (scratch: a mod modulus)
        public static void I(FieldNumber a, FieldNumber modulus, ref FieldNumber scratch, ref FieldNumber inverse) {
            scratch.Value = BigInteger.Remainder(a.Value, modulus.Value);
            inverse.Value = ModInverse(scratch.Value, modulus.Value);
        }

        // result = a * b
        public static void x(FieldNumber a, FieldNumber b, ref FieldNumber result) {
            result.Value = a.Value * b.Value;
        }

        // result = a + b
        public static void f(FieldNumber a, FieldNumber b, FieldNumber result) {
            result.Value = a.Value + b.Value;
        }

        // a == b
        public static bool Q(FieldNumber a, FieldNumber b) {
            return a.Value == b.Value;
        }
    }
}
