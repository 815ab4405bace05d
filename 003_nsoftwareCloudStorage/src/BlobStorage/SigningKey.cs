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

  public bool IsRsa() {
    return keyType == 1;
  }

  public bool IsDsa() {
    return keyType == 2;
  }

  public bool IsEcdsa() {
    return keyType == 3;
  }

  public bool IsEdDsa() {
    return keyType == 4;
  }

  public bool HasPrivateKey() {
    return hasPrivate;
  }

  public int KeyType {
    get { return keyType; }
  }

  // RSA private parameters
  public RSAParameters GetRsaPrivateParameters() {
    if (!hasPrivate) {
      throw new MailProtocolException(288, "Cannot export RSA key.");
    }
    return rsaKey;
  }

  // RSA parameters as held (with the private part when present)
  public RSAParameters GetRsaParameters() {
    return rsaKey;
  }

  public object RsaKeyObject {
    get { return rsaKey; }
  }

  public DSAParameters GetDsaPrivateParameters() {
    if (!hasPrivate) {
      throw new MailProtocolException(288, "Cannot export DSA key.");
    }
    return dsaKey;
  }

  public DSAParameters GetDsaParameters() {
    return dsaKey;
  }

  public object DsaKeyObject {
    get { return dsaKey; }
  }

  // elliptic-curve or EdDSA key (curve, public point, private value)
  public EdKeyParameters EcKey {
    get { return ecKey; }
  }

  public object GetEcKeyObject() {
    return ecKey;
  }

  public string GetName() {
    return name;
  }

  public void SetName(string value) {
    name = value ?? "";
  }

  public void SetComment(object value) {
    comment = value;
  }

  // the public part alone
  public SigningKey GetPublicKey() {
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
      key.ecKey.CurveId = ecKey.CurveId;
      key.ecKey.PublicKey = ecKey.PublicKey;
      key.ecKey.PointX = ecKey.PointX;
      key.ecKey.PointY = ecKey.PointY;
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
  public bool HasSamePublicKey(SigningKey other) {
    if (other == null || other.keyType != keyType) {
      return false;
    }
    switch (keyType) {
      case 1:
        return SameBytes(rsaKey.Modulus, other.rsaKey.Modulus) && SameBytes(rsaKey.Exponent, other.rsaKey.Exponent);
      case 2:
        return SameBytes(dsaKey.Y, other.dsaKey.Y) && SameBytes(dsaKey.P, other.dsaKey.P);
      case 3:
        return ecKey.CurveId == other.ecKey.CurveId && SameBytes(ecKey.PointX, other.ecKey.PointX) && SameBytes(ecKey.PointY, other.ecKey.PointY);
      case 4:
        return ecKey.CurveId == other.ecKey.CurveId && SameBytes(ecKey.PublicKey, other.ecKey.PublicKey);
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
    return ecKey == null ? null : EcCurve.ForGroup(ecKey.CurveId == 0 ? 23 : ecKey.CurveId == 1 ? 24 : ecKey.CurveId == 2 ? 25 : -1);
  }
  public BigNumber GetD() { return ecKey == null ? null : Number(ecKey.PrivateValue); }
  public BigNumber GetPrivateValue() { return GetD(); }
  public EcPoint GetPoint() { return ecKey == null ? null : new EcPoint(Number(ecKey.PointX), Number(ecKey.PointY)); }
  public EcPoint GetPublicPoint() { return GetPoint(); }
  public EcDomainParameters GetDomainParameters() { return new EcDomainParameters(); }

  // ---- the other key formats of the certificate stores

  // PKCS#1 / SEC1 private keys: 1 RSA PRIVATE KEY, 2 DSA PRIVATE KEY, 3 EC PRIVATE KEY
  internal void LoadTypedPrivateKey(int type, byte[] der) {
    DerValue key = DerValue.Decode(der);
    if (type == 1) {
      LoadRsaPrivate(key);
    } else if (type == 2) {
      DSAParameters dsa = new DSAParameters();
      dsa.P = key[1].UnsignedValue();
      dsa.Q = key[2].UnsignedValue();
      dsa.G = Pad(key[3].UnsignedValue(), dsa.P.Length);
      dsa.Y = Pad(key[4].UnsignedValue(), dsa.P.Length);
      dsa.X = Pad(key[5].UnsignedValue(), dsa.Q.Length);
      SetDsa(dsa, true);
    } else if (type == 3) {
      EdKeyParameters ec = new EdKeyParameters();
      ec.PrivateValue = key[1].Content;
      for (int i = 2; i < key.Count; i++) {
        if (key[i].Tag == 0xA0) {
          ec.SetCurve(key[i][0].OidValue());
        } else if (key[i].Tag == 0xA1) {
          SetPoint(ec, BitStringBytes(key[i][0]));
        }
      }
      SetCurveKey(ec, true);
      algorithmOid = "1.2.840.10045.2.1";
    } else {
      throw new MailProtocolException(500, "Private key could not be parsed.");
    }
  }

  // PKCS#8 EncryptedPrivateKeyInfo: PBES2 (PBKDF2 with HMAC-SHA256, AES-CBC or DES-EDE3-CBC) or
  // PKCS#12 PBE with SHA-1 and 3DES
  internal void LoadEncryptedPrivateKeyInfo(byte[] der, string password) {
    DerValue info = DerValue.Decode(der);
    string algorithm = info[0][0].OidValue();
    byte[] encrypted = info[1].Content;
    byte[] plain;
    try {
      if (algorithm.Equals("1.2.840.113549.1.5.13")) {
        DerValue kdf = info[0][1][0];
        DerValue scheme = info[0][1][1];
        DerValue kdfParams = kdf[1];
        string prf = "hmacsha1";
        for (int i = 2; i < kdfParams.Count; i++) {
          if (kdfParams[i].Tag == 0x30 && kdfParams[i][0].OidValue().Equals("1.2.840.113549.2.9")) {
            prf = "hmacsha256";
          }
        }
        string cipherOid = scheme[0].OidValue();
        string cipher = cipherOid.Equals("2.16.840.1.101.3.4.1.42") ? "AES-256-CBC" : cipherOid.Equals("2.16.840.1.101.3.4.1.2") ? "AES-128-CBC" : cipherOid.Equals("1.2.840.113549.3.7") ? "DES-EDE3-CBC" : null;
        if (cipher == null) {
          throw new MailProtocolException(271, "Cannot open certificate store: The specified encryption algorithm is not supported for PBES2, oid=" + cipherOid);
        }
        plain = CertificateHelper.b(encrypted, password, cipher, kdfParams[0].Content, false, prf, kdfParams[1].IntValue(), scheme[1].Content);
      } else if (algorithm.Equals("1.2.840.113549.1.12.1.3")) {
        DerValue parameters = info[0][1];
        Pkcs12KeyDerivation2 derivation = new Pkcs12KeyDerivation2();
        derivation.f(parameters[0].Content);
        derivation.P("SHA1");
        derivation.r(password);
        int iterations = parameters[1].IntValue();
        using (SymmetricAlgorithm tripleDes = HashHelper.CreateCipher("3des")) {
          plain = tripleDes.CreateDecryptor(derivation.o(iterations, 24), derivation.U(iterations, 8)).TransformFinalBlock(encrypted, 0, encrypted.Length);
        }
      } else {
        throw new MailProtocolException(271, "Cannot open certificate store: Unknown algorithm identifer \"" + algorithm + "\".");
      }
    } catch (CryptographicException ex) {
      throw new MailProtocolException(ex, 271, "Cannot open certificate store: The specified password is not correct.");
    }
    LoadDer(plain);
  }

  // an SSH public key blob (RFC 4253 / RFC 5656 / RFC 8709): ssh-rsa, ssh-dss, ecdsa-sha2-*, ssh-ed25519
  internal void LoadSshPublicKey(byte[] blob) {
    int position = 0;
    string type = System.Text.Encoding.ASCII.GetString(SshString(blob, ref position));
    if (type.Equals("ssh-rsa")) {
      byte[] exponent = SshString(blob, ref position);
      byte[] modulus = SshString(blob, ref position);
      SetRsa(new RSAParameters { Modulus = Unsigned(modulus), Exponent = Unsigned(exponent) }, false);
    } else if (type.Equals("ssh-dss")) {
      DSAParameters dsa = new DSAParameters();
      dsa.P = Unsigned(SshString(blob, ref position));
      dsa.Q = Unsigned(SshString(blob, ref position));
      dsa.G = Pad(Unsigned(SshString(blob, ref position)), dsa.P.Length);
      dsa.Y = Pad(Unsigned(SshString(blob, ref position)), dsa.P.Length);
      SetDsa(dsa, false);
    } else if (type.StartsWith("ecdsa-sha2-", StringComparison.Ordinal)) {
      string curve = System.Text.Encoding.ASCII.GetString(SshString(blob, ref position));
      EdKeyParameters ec = new EdKeyParameters();
      ec.SetCurve(curve.Equals("nistp256") ? "1.2.840.10045.3.1.7" : curve.Equals("nistp384") ? "1.3.132.0.34" : "1.3.132.0.35");
      SetPoint(ec, SshString(blob, ref position));
      SetCurveKey(ec, false);
    } else if (type.Equals("ssh-ed25519")) {
      EdKeyParameters ed = new EdKeyParameters();
      ed.SetCurve("1.3.101.112");
      ed.PublicKey = SshString(blob, ref position);
      SetCurveKey(ed, false);
    } else {
      throw new MailProtocolException(500, "Unsupported SSH key type: " + type);
    }
  }

  private static byte[] SshString(byte[] data, ref int position) {
    if (position + 4 > data.Length) {
      throw new MailProtocolException(500, "The SSH key is truncated.");
    }
    int length = (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
    position += 4;
    if (length < 0 || position + length > data.Length) {
      throw new MailProtocolException(500, "The SSH key is truncated.");
    }
    byte[] value = ByteSlicer.T(data, position, length);
    position += length;
    return value;
  }

  private static byte[] Unsigned(byte[] mpint) {
    int start = 0;
    while (start < mpint.Length - 1 && mpint[start] == 0) {
      start++;
    }
    return ByteSlicer.T(mpint, start, mpint.Length - start);
  }

  // the private part of a PuTTY key (its public part already read): RSA d, p, q, iqmp; DSA x;
  // ECDSA d; Ed25519 the private key
  internal void LoadPuttyPrivate(byte[] blob) {
    int position = 0;
    if (keyType == 1) {
      RSAParameters rsa = rsaKey;
      int size = rsa.Modulus.Length;
      rsa.D = Pad(Unsigned(SshString(blob, ref position)), size);
      rsa.P = Pad(Unsigned(SshString(blob, ref position)), (size + 1) / 2);
      rsa.Q = Pad(Unsigned(SshString(blob, ref position)), (size + 1) / 2);
      rsa.InverseQ = Pad(Unsigned(SshString(blob, ref position)), (size + 1) / 2);
      BigInteger d = ToInteger(rsa.D);
      rsa.DP = Pad(FromInteger(d % (ToInteger(rsa.P) - 1)), (size + 1) / 2);
      rsa.DQ = Pad(FromInteger(d % (ToInteger(rsa.Q) - 1)), (size + 1) / 2);
      SetRsa(rsa, true);
    } else if (keyType == 2) {
      DSAParameters dsa = dsaKey;
      dsa.X = Pad(Unsigned(SshString(blob, ref position)), dsa.Q.Length);
      SetDsa(dsa, true);
    } else if (keyType == 3) {
      ecKey.PrivateValue = Unsigned(SshString(blob, ref position));
      hasPrivate = true;
    } else if (keyType == 4) {
      ecKey.PrivateKey = SshString(blob, ref position);
      hasPrivate = true;
    }
  }

  // an OpenSSH private key (openssh-key-v1) that is not encrypted
  internal void LoadOpenSshPrivateKey(byte[] data) {
    byte[] magic = System.Text.Encoding.ASCII.GetBytes("openssh-key-v1\0");
    for (int i = 0; i < magic.Length; i++) {
      if (data.Length <= i || data[i] != magic[i]) {
        throw new MailProtocolException(500, "Not an OpenSSH private key.");
      }
    }
    int position = magic.Length;
    string cipher = System.Text.Encoding.ASCII.GetString(SshString(data, ref position));
    SshString(data, ref position);
    SshString(data, ref position);
    if (!cipher.Equals("none")) {
      throw new MailProtocolException(271, "Cannot open certificate store: encrypted OpenSSH private keys (" + cipher + ", bcrypt) are not supported.");
    }
    position += 4;
    LoadSshPublicKey(SshString(data, ref position));
    byte[] section = SshString(data, ref position);
    int inner = 8;
    string type = System.Text.Encoding.ASCII.GetString(SshString(section, ref inner));
    if (type.Equals("ssh-rsa")) {
      SshString(section, ref inner);
      SshString(section, ref inner);
      byte[] d = SshString(section, ref inner);
      byte[] iqmp = SshString(section, ref inner);
      byte[] p = SshString(section, ref inner);
      byte[] q = SshString(section, ref inner);
      System.IO.MemoryStream blob = new System.IO.MemoryStream();
      foreach (byte[] part in new byte[][] { d, p, q, iqmp }) {
        blob.Write(new byte[] { (byte) (part.Length >> 24), (byte) (part.Length >> 16), (byte) (part.Length >> 8), (byte) part.Length }, 0, 4);
        blob.Write(part, 0, part.Length);
      }
      LoadPuttyPrivate(blob.ToArray());
    } else if (type.Equals("ssh-ed25519")) {
      SshString(section, ref inner);
      ecKey.PrivateKey = ByteSlicer.T(SshString(section, ref inner), 0, 32);
      hasPrivate = true;
    } else if (type.StartsWith("ecdsa-sha2-", StringComparison.Ordinal)) {
      SshString(section, ref inner);
      SshString(section, ref inner);
      ecKey.PrivateValue = Unsigned(SshString(section, ref inner));
      hasPrivate = true;
    } else {
      throw new MailProtocolException(500, "Unsupported SSH key type: " + type);
    }
  }

  // a JSON Web Key (RFC 7517): kty RSA, EC or OKP
  internal void LoadJwk(string json) {
    string kty = JsonField(json, "kty");
    if (kty == null) {
      throw new MailProtocolException(500, "Not a JSON web key.");
    }
    if (kty.Equals("RSA")) {
      RSAParameters rsa = new RSAParameters();
      rsa.Modulus = JsonBytes(json, "n");
      rsa.Exponent = JsonBytes(json, "e");
      bool isPrivate = JsonField(json, "d") != null;
      if (isPrivate) {
        int size = rsa.Modulus.Length;
        rsa.D = Pad(JsonBytes(json, "d"), size);
        rsa.P = Pad(JsonBytes(json, "p"), (size + 1) / 2);
        rsa.Q = Pad(JsonBytes(json, "q"), (size + 1) / 2);
        rsa.DP = Pad(JsonBytes(json, "dp"), (size + 1) / 2);
        rsa.DQ = Pad(JsonBytes(json, "dq"), (size + 1) / 2);
        rsa.InverseQ = Pad(JsonBytes(json, "qi"), (size + 1) / 2);
      }
      SetRsa(rsa, isPrivate);
    } else if (kty.Equals("EC") || kty.Equals("OKP")) {
      string crv = JsonField(json, "crv") ?? "";
      EdKeyParameters key = new EdKeyParameters();
      key.SetCurve(crv.Equals("P-256") ? "1.2.840.10045.3.1.7" : crv.Equals("P-384") ? "1.3.132.0.34" : crv.Equals("P-521") ? "1.3.132.0.35" : crv.Equals("Ed25519") ? "1.3.101.112" : crv.Equals("Ed448") ? "1.3.101.113" : crv);
      bool isPrivate = JsonField(json, "d") != null;
      if (kty.Equals("EC")) {
        key.PointX = JsonBytes(json, "x");
        key.PointY = JsonBytes(json, "y");
        key.PrivateValue = isPrivate ? JsonBytes(json, "d") : null;
      } else {
        key.PublicKey = JsonBytes(json, "x");
        key.PrivateKey = isPrivate ? JsonBytes(json, "d") : null;
      }
      SetCurveKey(key, isPrivate);
    } else {
      throw new MailProtocolException(500, "Unsupported JSON web key type: " + kty);
    }
  }

  private static string JsonField(string json, string name) {
    System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(json, "\"" + name + "\"\\s*:\\s*\"([^\"]*)\"");
    return match.Success ? match.Groups[1].Value : null;
  }

  private static byte[] JsonBytes(string json, string name) {
    string value = JsonField(json, name);
    if (value == null) {
      throw new MailProtocolException(500, "The JSON web key has no " + name + ".");
    }
    value = value.Replace('-', '+').Replace('_', '/');
    return Convert.FromBase64String(value + new string('=', (4 - value.Length % 4) % 4));
  }

  // an XML key (RSAKeyValue or DSAKeyValue, base64 elements)
  internal void LoadXmlKey(string xml) {
    if (xml.IndexOf("<RSAKeyValue>", StringComparison.Ordinal) >= 0) {
      RSAParameters rsa = new RSAParameters();
      rsa.Modulus = XmlBytes(xml, "Modulus");
      rsa.Exponent = XmlBytes(xml, "Exponent");
      bool isPrivate = XmlBytes(xml, "D") != null;
      if (isPrivate) {
        int size = rsa.Modulus.Length;
        rsa.D = Pad(XmlBytes(xml, "D"), size);
        rsa.P = Pad(XmlBytes(xml, "P"), (size + 1) / 2);
        rsa.Q = Pad(XmlBytes(xml, "Q"), (size + 1) / 2);
        rsa.DP = Pad(XmlBytes(xml, "DP"), (size + 1) / 2);
        rsa.DQ = Pad(XmlBytes(xml, "DQ"), (size + 1) / 2);
        rsa.InverseQ = Pad(XmlBytes(xml, "InverseQ"), (size + 1) / 2);
      }
      SetRsa(rsa, isPrivate);
    } else if (xml.IndexOf("<DSAKeyValue>", StringComparison.Ordinal) >= 0) {
      DSAParameters dsa = new DSAParameters();
      dsa.P = XmlBytes(xml, "P");
      dsa.Q = XmlBytes(xml, "Q");
      dsa.G = XmlBytes(xml, "G");
      dsa.Y = XmlBytes(xml, "Y");
      dsa.X = XmlBytes(xml, "X");
      SetDsa(dsa, dsa.X != null);
    } else {
      throw new MailProtocolException(500, "Not an XML key.");
    }
  }

  private static byte[] XmlBytes(string xml, string name) {
    System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(xml, "<" + name + ">([^<]*)</" + name + ">");
    return match.Success ? Convert.FromBase64String(match.Groups[1].Value.Trim()) : null;
  }

  // ---- writing: PEM text of the key (PKCS#8 PRIVATE KEY, or PUBLIC KEY when public)
  internal string ExportPem() {
    if (!hasPrivate) {
      return ByteSlicer.ToText(ByteSlicer.ToPem(EncodePublicKeyInfo(), "PUBLIC KEY"));
    }
    DerValue algorithm;
    DerValue privateKey;
    switch (keyType) {
      case 1:
        algorithm = DerValue.Sequence(DerValue.Oid("1.2.840.113549.1.1.1"), DerValue.Null());
        privateKey = DerValue.Sequence(DerValue.Integer(0), DerValue.Integer(rsaKey.Modulus), DerValue.Integer(rsaKey.Exponent),
          DerValue.Integer(rsaKey.D), DerValue.Integer(rsaKey.P), DerValue.Integer(rsaKey.Q), DerValue.Integer(rsaKey.DP),
          DerValue.Integer(rsaKey.DQ), DerValue.Integer(rsaKey.InverseQ));
        break;
      case 2:
        algorithm = DerValue.Sequence(DerValue.Oid("1.2.840.10040.4.1"),
          DerValue.Sequence(DerValue.Integer(dsaKey.P), DerValue.Integer(dsaKey.Q), DerValue.Integer(dsaKey.G)));
        privateKey = DerValue.Integer(dsaKey.X);
        break;
      case 3:
        EcPublicParams ec = EcPublicParams.FromKeyParameters(ecKey);
        algorithm = DerValue.Sequence(DerValue.Oid("1.2.840.10045.2.1"), DerValue.Oid(ec.GetCurveOid()));
        byte[] point = ec.GetPublicPoint(false);
        byte[] bits = new byte[point.Length + 1];
        Buffer.BlockCopy(point, 0, bits, 1, point.Length);
        privateKey = DerValue.Sequence(DerValue.Integer(1), DerValue.OctetString(EcPublicParams.PadToLength(ecKey.PrivateValue, EcPublicParams.GetFieldSize(ecKey.CurveId))),
          new DerValue(0xA1, new DerValue(0x03, bits)));
        break;
      case 4:
        algorithm = DerValue.Sequence(DerValue.Oid(EcPublicParams.FromKeyParameters(ecKey).GetCurveOid()));
        privateKey = DerValue.OctetString(ecKey.PrivateKey);
        break;
      default:
        throw new MailProtocolException(288, "No key to encode.");
    }
    byte[] info = DerValue.Sequence(DerValue.Integer(0), algorithm, DerValue.OctetString(privateKey.Encode())).Encode();
    return ByteSlicer.ToText(ByteSlicer.ToPem(info, "PRIVATE KEY"));
  }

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
      ec.SetCurve(algorithm[1].OidValue());
      ec.PrivateValue = ecPrivate[1].Content;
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
      ed.SetCurve(oid);
      ed.PrivateKey = DerValue.Decode(keyData).Content;
      for (int i = 3; i < info.Count; i++) {
        if (info[i].Tag == 0x81 || info[i].Tag == 0xA1) {
          byte[] publicKey = info[i].Tag == 0x81 ? info[i].Content : info[i][0].Content;
          // a BIT STRING's unused-bits byte, when the key is written with one
          ed.PublicKey = publicKey.Length == ed.GetPublicKeyLength() + 1 ? ByteSlicer.T(publicKey, 1, publicKey.Length - 1) : publicKey;
        }
      }
      if (ed.PublicKey == null || ed.PublicKey.Length == 0) {
        ed.ComputePublicKey();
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
      ec.SetCurve(algorithm[1].OidValue());
      SetPoint(ec, keyData);
      keyType = 3;
      ecKey = ec;
      hasPrivate = false;
    } else if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113")) {
      EdKeyParameters ed = new EdKeyParameters();
      ed.SetCurve(oid);
      ed.PublicKey = keyData;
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
    keyType = key.IsEdDsa() ? 4 : 3;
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
        publicKey = ecKey.PublicKey;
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
    key.PointX = ByteSlicer.T(point, 1, size);
    key.PointY = ByteSlicer.T(point, 1 + size, size);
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

  // ---- certificate manager: the key's kind
  public bool IsEllipticCurve() { return IsEcdsa() || IsEdDsa(); }
}
}
