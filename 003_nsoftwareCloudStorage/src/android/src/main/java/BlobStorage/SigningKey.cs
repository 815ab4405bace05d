using System;
using System.Numerics;
using System.Security.Cryptography;

namespace BlobStorage {
// A key of the certificate store: RSA, DSA, elliptic-curve or EdDSA, public or with its private
// part, read from its PKCS#8 / PKCS#1 / SubjectPublicKeyInfo encoding. It is the key material a
// certificate hands out through the provider interfaces (IItemAccessor RSA private, IEntryProvider
// RSA public, IContainerProvider / IRequestSource DSA, IResourceProvider / IResourceAccessor EC).
internal class SigningKey : IItemAccessor, IEntryProvider, IContainerProvider, IRequestSource, IRequestBuilder, IResourceProvider, IResourceAccessor {
  // key types: 1 RSA, 2 DSA, 3 elliptic curve, 4 EdDSA
  protected int keyType = 0;
  protected RSAParameters rsaKey;
  protected DSAParameters dsaKey;
  protected EdKeyParameters ecKey = null;
  protected string algorithmOid = "";
  protected bool hasPrivate = false;
  protected string name = "";
  protected object comment = null;

  public bool T() {
    return keyType == 1;
  }

  public bool e() {
    return keyType == 2;
  }

  public bool a() {
    return keyType == 3;
  }

  public bool r() {
    return keyType == 4;
  }

  public bool J() {
    return hasPrivate;
  }

  public bool HasPrivateKey() {
    return hasPrivate;
  }

  public int pzs {
    get { return keyType; }
  }

  // RSA private parameters
  public RSAParameters U() {
    if (!hasPrivate) {
      throw new MailProtocolException(288, "Cannot export RSA key.");
    }
    return rsaKey;
  }

  // RSA parameters as held (with the private part when present)
  public RSAParameters o() {
    return rsaKey;
  }

  public object q {
    get { return rsaKey; }
  }

  public DSAParameters S() {
    if (!hasPrivate) {
      throw new MailProtocolException(288, "Cannot export DSA key.");
    }
    return dsaKey;
  }

  public DSAParameters V() {
    return dsaKey;
  }

  public object t {
    get { return dsaKey; }
  }

  // elliptic-curve or EdDSA key (curve, public point, private value)
  public EdKeyParameters K {
    get { return ecKey; }
  }

  public object I() {
    return ecKey;
  }

  public string YY() {
    return name;
  }

  public void SetName(string value) {
    name = value ?? "";
  }

  public void SetComment(object value) {
    comment = value;
  }

  // the public part alone
  public SigningKey n() {
    SigningKey key = new SigningKey();
    CopyPublicTo(key);
    return key;
  }

  protected void CopyPublicTo(SigningKey key) {
    key.keyType = keyType;
    key.name = name;
    key.algorithmOid = algorithmOid;
    key.rsaKey = new RSAParameters { Modulus = rsaKey.Modulus, Exponent = rsaKey.Exponent };
    key.dsaKey = new DSAParameters { P = dsaKey.P, Q = dsaKey.Q, G = dsaKey.G, Y = dsaKey.Y };
    if (ecKey != null) {
      key.ecKey = new EdKeyParameters();
      key.ecKey.pkw = ecKey.pkw;
      key.ecKey.N = ecKey.N;
      key.ecKey.O = ecKey.O;
      key.ecKey.A = ecKey.A;
    }
  }

  // the key and its name, copied from another
  internal void CopyFrom(SigningKey other) {
    other.CopyPublicTo(this);
    rsaKey = other.rsaKey;
    dsaKey = other.dsaKey;
    ecKey = other.ecKey;
    hasPrivate = other.hasPrivate;
  }

  // same public key
  public bool B(SigningKey other) {
    if (other == null || other.keyType != keyType) {
      return false;
    }
    switch (keyType) {
      case 1:
        return SameBytes(rsaKey.Modulus, other.rsaKey.Modulus) && SameBytes(rsaKey.Exponent, other.rsaKey.Exponent);
      case 2:
        return SameBytes(dsaKey.Y, other.dsaKey.Y) && SameBytes(dsaKey.P, other.dsaKey.P);
      case 3:
        return ecKey.pkw == other.ecKey.pkw && SameBytes(ecKey.O, other.ecKey.O) && SameBytes(ecKey.A, other.ecKey.A);
      case 4:
        return ecKey.pkw == other.ecKey.pkw && SameBytes(ecKey.N, other.ecKey.N);
    }
    return false;
  }

  private static bool SameBytes(byte[] first, byte[] second) {
    first = first ?? ProviderBase.EmptyBytes;
    second = second ?? ProviderBase.EmptyBytes;
    if (first.Length != second.Length) {
      return false;
    }
    for (int i = 0; i < first.Length; i++) {
      if (first[i] != second[i]) {
        return false;
      }
    }
    return true;
  }

  // ---- the provider interfaces (numbers as BigNumber)
  private static BigNumber Number(byte[] value) {
    return value == null ? null : new BigNumber(1, value);
  }

  public BigNumber GetModulus() { return Number(rsaKey.Modulus); }
  public BigNumber GetPublicExponent() { return Number(rsaKey.Exponent); }
  public BigNumber GetExponent() { return Number(rsaKey.Exponent); }
  public BigNumber GetPrivateExponent() { return Number(rsaKey.D); }
  public BigNumber GetPrime1() { return Number(rsaKey.P); }
  public BigNumber GetPrime2() { return Number(rsaKey.Q); }
  public BigNumber GetExponent1() { return Number(rsaKey.DP); }
  public BigNumber GetExponent2() { return Number(rsaKey.DQ); }
  public BigNumber GetCoefficient() { return Number(rsaKey.InverseQ); }
  public BigNumber GetDP() { return Number(rsaKey.DP); }
  public BigNumber GetDQ() { return Number(rsaKey.DQ); }
  public BigNumber GetInverseQ() { return Number(rsaKey.InverseQ); }

  // RSA primes, or the DSA domain's p and q
  public BigNumber GetP() { return keyType == 2 ? Number(dsaKey.P) : Number(rsaKey.P); }
  public BigNumber GetQ() { return keyType == 2 ? Number(dsaKey.Q) : Number(rsaKey.Q); }
  public BigNumber GetG() { return Number(dsaKey.G); }
  public BigNumber GetX() { return Number(dsaKey.X); }
  public BigNumber GetY() { return Number(dsaKey.Y); }
  public IRequestBuilder GetParameters() { return this; }

  // elliptic-curve keys of the TLS curves
  public EcCurve GetCurve() {
    return ecKey == null ? null : EcCurve.ForGroup(ecKey.pkw == 0 ? 23 : ecKey.pkw == 1 ? 24 : ecKey.pkw == 2 ? 25 : -1);
  }
  public BigNumber GetD() { return ecKey == null ? null : Number(ecKey.pkv); }
  public BigNumber GetPrivateValue() { return GetD(); }
  public EcPoint GetPoint() { return ecKey == null ? null : new EcPoint(Number(ecKey.O), Number(ecKey.A)); }
  public EcPoint GetPublicPoint() { return GetPoint(); }
  public EcDomainParameters GetDomainParameters() { return new EcDomainParameters(); }

  // ---- reading the encodings
  // PKCS#8 PrivateKeyInfo, PKCS#1 RSAPrivateKey, SubjectPublicKeyInfo or PKCS#1 RSAPublicKey
  internal void LoadDer(byte[] der) {
    DerValue root = DerValue.Decode(der);
    if (root.Count >= 3 && root[0].Tag == 0x02 && root[1].Tag == 0x30 && root[2].Tag == 0x04) {
      LoadPrivateKeyInfo(root);
    } else if (root.Count == 2 && root[0].Tag == 0x30 && root[1].Tag == 0x03) {
      LoadPublicKeyInfo(root);
    } else if (root.Count >= 9 && root[0].Tag == 0x02) {
      LoadRsaPrivate(root);
    } else if (root.Count == 2 && root[0].Tag == 0x02 && root[1].Tag == 0x02) {
      SetRsa(new RSAParameters { Modulus = root[0].UnsignedValue(), Exponent = root[1].UnsignedValue() }, false);
    } else {
      throw new MailProtocolException(500, "Private key could not be parsed.");
    }
  }

  private void LoadPrivateKeyInfo(DerValue info) {
    DerValue algorithm = info[1];
    string oid = algorithm[0].OidValue();
    byte[] keyData = info[2].Content;
    algorithmOid = oid;
    if (oid.Equals("1.2.840.113549.1.1.1") || oid.Equals("1.2.840.113549.1.1.10")) {
      LoadRsaPrivate(DerValue.Decode(keyData));
    } else if (oid.Equals("1.2.840.10040.4.1")) {
      DerValue parameters = algorithm[1];
      BigInteger p = ToInteger(parameters[0].UnsignedValue());
      BigInteger g = ToInteger(parameters[2].UnsignedValue());
      byte[] x = DerValue.Decode(keyData).UnsignedValue();
      DSAParameters dsa = new DSAParameters();
      dsa.P = parameters[0].UnsignedValue();
      dsa.Q = parameters[1].UnsignedValue();
      dsa.G = Pad(parameters[2].UnsignedValue(), dsa.P.Length);
      dsa.Y = Pad(FromInteger(BigInteger.ModPow(g, ToInteger(x), p)), dsa.P.Length);
      dsa.X = Pad(x, dsa.Q.Length);
      SetDsa(dsa, true);
    } else if (oid.Equals("1.2.840.10045.2.1")) {
      DerValue ecPrivate = DerValue.Decode(keyData);
      EdKeyParameters ec = new EdKeyParameters();
      ec.I(algorithm[1].OidValue());
      ec.pkv = ecPrivate[1].Content;
      for (int i = 2; i < ecPrivate.Count; i++) {
        if (ecPrivate[i].Tag == 0xA1) {
          SetPoint(ec, BitStringBytes(ecPrivate[i][0]));
        }
      }
      keyType = 3;
      ecKey = ec;
      hasPrivate = true;
    } else if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113")) {
      EdKeyParameters ed = new EdKeyParameters();
      ed.I(oid);
      ed.s = DerValue.Decode(keyData).Content;
      for (int i = 3; i < info.Count; i++) {
        if (info[i].Tag == 0x81 || info[i].Tag == 0xA1) {
          byte[] publicKey = info[i].Tag == 0x81 ? info[i].Content : info[i][0].Content;
          // a BIT STRING's unused-bits byte, when the key is written with one
          ed.N = publicKey.Length == ed.n() + 1 ? ByteSlicer.T(publicKey, 1, publicKey.Length - 1) : publicKey;
        }
      }
      if (ed.N == null || ed.N.Length == 0) {
        ed.G();
      }
      keyType = 4;
      ecKey = ed;
      hasPrivate = true;
    } else {
      throw new MailProtocolException(500, "Private key could not be parsed.");
    }
  }

  private void LoadPublicKeyInfo(DerValue info) {
    DerValue algorithm = info[0];
    string oid = algorithm[0].OidValue();
    byte[] keyData = BitStringBytes(info[1]);
    algorithmOid = oid;
    if (oid.Equals("1.2.840.113549.1.1.1") || oid.Equals("1.2.840.113549.1.1.10")) {
      DerValue rsa = DerValue.Decode(keyData);
      SetRsa(new RSAParameters { Modulus = rsa[0].UnsignedValue(), Exponent = rsa[1].UnsignedValue() }, false);
    } else if (oid.Equals("1.2.840.10040.4.1")) {
      DerValue parameters = algorithm[1];
      DSAParameters dsa = new DSAParameters();
      dsa.P = parameters[0].UnsignedValue();
      dsa.Q = parameters[1].UnsignedValue();
      dsa.G = Pad(parameters[2].UnsignedValue(), dsa.P.Length);
      dsa.Y = Pad(DerValue.Decode(keyData).UnsignedValue(), dsa.P.Length);
      SetDsa(dsa, false);
    } else if (oid.Equals("1.2.840.10045.2.1")) {
      EdKeyParameters ec = new EdKeyParameters();
      ec.I(algorithm[1].OidValue());
      SetPoint(ec, keyData);
      keyType = 3;
      ecKey = ec;
      hasPrivate = false;
    } else if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113")) {
      EdKeyParameters ed = new EdKeyParameters();
      ed.I(oid);
      ed.N = keyData;
      keyType = 4;
      ecKey = ed;
      hasPrivate = false;
    } else {
      throw new MailProtocolException(500, "Public key could not be parsed.");
    }
  }

  private void LoadRsaPrivate(DerValue rsa) {
    RSAParameters parameters = new RSAParameters();
    parameters.Modulus = rsa[1].UnsignedValue();
    parameters.Exponent = rsa[2].UnsignedValue();
    int size = parameters.Modulus.Length;
    parameters.D = Pad(rsa[3].UnsignedValue(), size);
    parameters.P = Pad(rsa[4].UnsignedValue(), (size + 1) / 2);
    parameters.Q = Pad(rsa[5].UnsignedValue(), (size + 1) / 2);
    parameters.DP = Pad(rsa[6].UnsignedValue(), (size + 1) / 2);
    parameters.DQ = Pad(rsa[7].UnsignedValue(), (size + 1) / 2);
    parameters.InverseQ = Pad(rsa[8].UnsignedValue(), (size + 1) / 2);
    SetRsa(parameters, true);
  }

  internal void SetRsa(RSAParameters parameters, bool isPrivate) {
    keyType = 1;
    algorithmOid = "1.2.840.113549.1.1.1";
    rsaKey = parameters;
    hasPrivate = isPrivate;
  }

  internal void SetDsa(DSAParameters parameters, bool isPrivate) {
    keyType = 2;
    algorithmOid = "1.2.840.10040.4.1";
    dsaKey = parameters;
    hasPrivate = isPrivate;
  }

  // an uncompressed point (04 X Y) of an ECDSA curve
  internal void SetCurveKey(EdKeyParameters key, bool isPrivate) {
    keyType = key.Z() ? 4 : 3;
    ecKey = key;
    hasPrivate = isPrivate;
  }

  // ---- the SubjectPublicKeyInfo encoding of the public part
  internal byte[] EncodePublicKeyInfo() {
    DerValue algorithm;
    byte[] publicKey;
    switch (keyType) {
      case 1:
        algorithm = DerValue.Sequence(DerValue.Oid("1.2.840.113549.1.1.1"), DerValue.Null());
        publicKey = DerValue.Sequence(DerValue.Integer(rsaKey.Modulus), DerValue.Integer(rsaKey.Exponent)).Encode();
        break;
      case 2:
        algorithm = DerValue.Sequence(DerValue.Oid("1.2.840.10040.4.1"),
          DerValue.Sequence(DerValue.Integer(dsaKey.P), DerValue.Integer(dsaKey.Q), DerValue.Integer(dsaKey.G)));
        publicKey = DerValue.Integer(dsaKey.Y).Encode();
        break;
      case 3:
        EcPublicParams ec = EcPublicParams.FromKeyParameters(ecKey);
        algorithm = DerValue.Sequence(DerValue.Oid("1.2.840.10045.2.1"), DerValue.Oid(ec.GetCurveOid()));
        publicKey = ec.GetPublicPoint(false);
        break;
      case 4:
        algorithm = DerValue.Sequence(DerValue.Oid(EcPublicParams.FromKeyParameters(ecKey).GetCurveOid()));
        publicKey = ecKey.N;
        break;
      default:
        throw new MailProtocolException(288, "No key to encode.");
    }
    byte[] bits = new byte[publicKey.Length + 1];
    Buffer.BlockCopy(publicKey, 0, bits, 1, publicKey.Length);
    return DerValue.Sequence(algorithm, new DerValue(0x03, bits)).Encode();
  }

  private static void SetPoint(EdKeyParameters key, byte[] point) {
    int size = (point.Length - 1) / 2;
    key.O = ByteSlicer.T(point, 1, size);
    key.A = ByteSlicer.T(point, 1 + size, size);
  }

  private static byte[] BitStringBytes(DerValue bitString) {
    return bitString.Content.Length == 0 ? ProviderBase.EmptyBytes : ByteSlicer.T(bitString.Content, 1, bitString.Content.Length - 1);
  }

  private static byte[] Pad(byte[] value, int length) {
    if (value.Length >= length) {
      return value;
    }
    byte[] result = new byte[length];
    Buffer.BlockCopy(value, 0, result, length - value.Length, value.Length);
    return result;
  }

  private static BigInteger ToInteger(byte[] unsignedBigEndian) {
    byte[] little = new byte[unsignedBigEndian.Length + 1];
    for (int i = 0; i < unsignedBigEndian.Length; i++) {
      little[i] = unsignedBigEndian[unsignedBigEndian.Length - 1 - i];
    }
    return new BigInteger(little);
  }

  private static byte[] FromInteger(BigInteger value) {
    byte[] little = value.ToByteArray();
    int length = little.Length;
    while (length > 1 && little[length - 1] == 0) {
      length--;
    }
    byte[] result = new byte[length];
    for (int i = 0; i < length; i++) {
      result[i] = little[length - 1 - i];
    }
    return result;
  }
}
}
