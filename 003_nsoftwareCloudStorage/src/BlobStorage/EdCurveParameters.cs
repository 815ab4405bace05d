using System;
using System.Numerics;

namespace BlobStorage {
    /// <summary>
    /// The domain parameters of an ECDSA curve of EdwardsDsa (SEC 2 / FIPS 186 values as big-endian bytes):
    /// curve id 0 secp256r1, 1 secp384r1, 2 secp521r1 (the ids the TLS client matches with signature
    /// schemes 1027, 1283, 1539). Field type 24577 is a prime field, 24578 a binary one.
    /// </summary>
    internal sealed class EdCurveParameters {
        public const int PrimeField = 24577;
        public const int BinaryField = 24578;

        public byte[] Order;   // order of the base point
        public byte[] Prime;   // field prime (binary field: reduction polynomial)
        public byte[] CoefficientA;     // coefficient a
        public byte[] CoefficientB;     // coefficient b
        public byte[] BaseX;     // base point x
        public byte[] BaseY;     // base point y
        public int Degree;        // field degree in bits
        public int FieldType;        // field type
        public int Cofactor;        // cofactor

        private EdCurveParameters(string prime, string a, string b, string gx, string gy, string order, int degree) {
            Prime = Hex(prime);
            CoefficientA = Hex(a);
            CoefficientB = Hex(b);
            BaseX = Hex(gx);
            BaseY = Hex(gy);
            Order = Hex(order);
            Degree = degree;
            FieldType = PrimeField;
            Cofactor = 1;
        }

        private static byte[] Hex(string text) {
            byte[] data = new byte[text.Length / 2];
            for (int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            return data;
        }

        // the parameters of a curve id, null where the id is not an ECDSA curve
        internal static EdCurveParameters ForCurve(int curve) {
            switch (curve) {
                case 0:
                    return new EdCurveParameters(
                        "FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFF",
                        "FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFC",
                        "5AC635D8AA3A93E7B3EBBD55769886BC651D06B0CC53B0F63BCE3C3E27D2604B",
                        "6B17D1F2E12C4247F8BCE6E563A440F277037D812DEB33A0F4A13945D898C296",
                        "4FE342E2FE1A7F9B8EE7EB4A7C0F9E162BCE33576B315ECECBB6406837BF51F5",
                        "FFFFFFFF00000000FFFFFFFFFFFFFFFFBCE6FAADA7179E84F3B9CAC2FC632551", 256);
                case 1:
                    return new EdCurveParameters(
                        "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFF0000000000000000FFFFFFFF",
                        "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFF0000000000000000FFFFFFFC",
                        "B3312FA7E23EE7E4988E056BE3F82D19181D9C6EFE8141120314088F5013875AC656398D8A2ED19D2A85C8EDD3EC2AEF",
                        "AA87CA22BE8B05378EB1C71EF320AD746E1D3B628BA79B9859F741E082542A385502F25DBF55296C3A545E3872760AB7",
                        "3617DE4A96262C6F5D9E98BF9292DC29F8F41DBD289A147CE9DA3113B5F0B8C00A60B1CE1D7E819D7A431D7C90EA0E5F",
                        "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFC7634D81F4372DDF581A0DB248B0A77AECEC196ACCC52973", 384);
                case 2:
                    return new EdCurveParameters(
                        "01FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF",
                        "01FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFC",
                        "0051953EB9618E1C9A1F929A21A0B68540EEA2DA725B99B315F3B8B489918EF109E156193951EC7E937B1652C0BD3BB1BF073573DF883D2C34F1EF451FD46B503F00",
                        "00C6858E06B70404E9CD9E3ECB662395B4429C648139053FB521F828AF606B4D3DBAA14B5E77EFE75928FE1DC127A2FFA8DE3348B3C1856A429BF97E7E31C2E5BD66",
                        "011839296A789A3BC0045C8A5FB42C7D1BD998F54449579B446817AFBD17273E662C97EE72995EF42640C550B9013FAD0761353C7086A272C24088BE94769FD16650",
                        "01FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFA51868783BF2F966B7FCC0148F709A5D03BB5C9B8899C47AEBB6FB71E91386409", 521);
            }
            return null;
        }

        // whether the parameters are complete and the field type known
        public bool IsComplete() {
            return Order != null && Order.Length > 0 && Prime != null && Prime.Length > 0 && CoefficientA != null && CoefficientB != null &&
                BaseX != null && BaseX.Length > 0 && BaseY != null && BaseY.Length > 0 && (FieldType == PrimeField || FieldType == BinaryField);
        }

        // field size in bits
        public int GetFieldSize() {
            return Degree;
        }

        // result = the field element of big-endian bytes (reduced by the prime)
        public static void ToFieldElement(byte[] data, FieldNumber prime, ref FieldNumber result) {
            BigInteger value = FieldNumber.FromBytes(data, 0, data.Length);
            result.Value = value >= prime.Value ? BigInteger.Remainder(value, prime.Value) : value;
        }
    }
}
