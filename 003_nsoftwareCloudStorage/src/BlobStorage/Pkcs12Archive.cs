/*
 * Opens a PKCS#12 archive: input that is not DER is decoded first, then each content block of the
 * authenticated safe is read either as plain data or after password-based decryption. Safe bags
 * are split into two sets of parallel lists, one with certificates plus their local key ids and
 * friendly names, the other with PEM private keys plus their ids and names. After parsing,
 * Certificate is the first certificate whose local key id has a matching key blob, or the first
 * certificate overall, and PrivateKey is built from that blob. The password field is shared by the
 * decryption helpers, and DecryptWithFallback swaps it temporarily.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage {
internal sealed class Pkcs12Archive {
  // meth
  public void LoadPkcs12(byte[] data, string password) {
    // Null or empty input returns without touching any field, so Certificate and PrivateKey keep
    // their previous values.
    if (data == null || data.Length == 0) {
      return;
    }
    if (!ByteSlicer.IsDer(data)) {
      data = ByteSlicer.DecodeData(1, data);
    }
    this.password = password;
    Pkcs12Pfx pfx = new Pkcs12Pfx();
    pfx.Decode(data);
    Pkcs12AuthenticatedSafe contents = new Pkcs12AuthenticatedSafe();
    // Content blocks that are neither an octet string nor encrypted data are skipped without
    // error.
    if (pfx.AuthSafe.Content.l is OctetStringValue) {
      contents.Decode(((OctetStringValue) pfx.AuthSafe.Content.l).Value);
    }
    for (int i = 0; i < contents.Count(); i++) {
      Pkcs7ContentInfo info = contents.Get(i);
      if (info.Content.l is OctetStringValue) {
        ParseSafeContents(((OctetStringValue) info.Content.l).Value);
      } else if (info.Content.l is Pkcs7EncryptedData) {
        Pkcs7EncryptedData encrypted = (Pkcs7EncryptedData) info.Content.l;
        string algorithm = encrypted.EncryptedContentInfo.v.g.K;
        Asn1StringDecoder parameters = encrypted.EncryptedContentInfo.v.N;
        byte[] decrypted = DecryptWithFallback(encrypted.EncryptedContentInfo.M.Value, algorithm, parameters);
        ParseSafeContents(decrypted);
      }
    }
    // DecryptedData holds the whole PFX after any conversion to DER, not the decrypted bag
    // contents.
    DecryptedData = data;
    Certificate = certs.Count == 0 ? null : new X509CertificateData((CertificateReader) certs[0]);
    if (Certificate == null) {
      // An archive without any certificate bag is rejected even if it holds keys.
      throw new MailProtocolException("error");
    }
    // localKeyIds[i] belongs to certs[i] because both are added in the same step. The first
    // certificate with a matching key blob wins, which replaces the default picked just above.
    for (int i = 0; i < localKeyIds.Count; i++) {
      if (!ByteSlicer.IsEmpty(GetKeyBlob((string) localKeyIds[i]))) {
        Certificate = new X509CertificateData((CertificateReader) certs[i]);
        PrivateKey = new SigningKey();
        CertificateHelper.aX(PrivateKey, GetKeyBlob((string) localKeyIds[i]));
        return;
      }
    }
  }

  /// <summary>
  /// Only acts when loading found no certificate-to-key match; it then uses the first key blob
  /// regardless of its id.
  /// </summary>
  public void AssignDefaultKey() {
    if (PrivateKey == null && keyBlobs.Count > 0) {
      PrivateKey = new SigningKey();
      CertificateHelper.aX(PrivateKey, (string) keyBlobs[0]);
    }
  }

  /// <summary>
  /// Bags of other kinds, including unencrypted key bags, are ignored.
  /// </summary>
  private void ParseSafeContents(byte[] data) {
    SafeBagList bags = new SafeBagList();
    bags.f(data);
    for (int i = 0; i < bags.B(); i++) {
      SafeBag bag = (SafeBag) bags.NM(i);
      if (bag.M.l is CertBagValue) {
        CertBagValue certBag = (CertBagValue) bag.M.l;
        // Only certificate bags of this certificate type are kept; others are dropped.
        if (certBag.n.K.Equals("1.2.840.113549.1.9.22.1")) {
          CertificateReader reader = new CertificateReader();
          reader.f(((CertificateObject) certBag.M.l).Y);
          // A missing attribute is stored as an empty string, which keeps the three certificate
          // lists aligned with each other.
          localKeyIds.Add((object) this.GetAttribute(bag.t.n, "1.2.840.113549.1.9.21"));
          friendlyNames.Add((object) this.GetAttribute(bag.t.n, "1.2.840.113549.1.9.20"));
          certs.Add((object) reader);
        }
      } else if (bag.M.l is EncryptedPrivateKeyInfo) {
        keyLocalKeyIds.Add((object) this.GetAttribute(bag.t.n, "1.2.840.113549.1.9.21"));
        keyFriendlyNames.Add((object) this.GetAttribute(bag.t.n, "1.2.840.113549.1.9.20"));
        // Keys are stored as PEM text labelled PRIVATE KEY, and are later read back through
        // GetKeyBlob.
        keyBlobs.Add((object) ByteSlicer.ToText(ByteSlicer.ToPem(ExtractPrivateKey((EncryptedPrivateKeyInfo) bag.M.l), "PRIVATE KEY")));
      }
    }
  }

  /// <summary>
  /// Only the first value of the first attribute with a matching OID and tag is used. Any other tag
  /// keeps the scan going and ends in "".
  /// </summary>
  private string GetAttribute(ObjectList2 attributes, string oid) {
    for (int i = 0; i < attributes.Count; i++) {
      BagAttributeSet attribute = (BagAttributeSet) attributes[i];
      if (attribute.t.K.Equals(oid)) {
        Asn1StringDecoder value = attribute.b.NM(0);
        byte[] bytes = value.Y;
        // ASN.1 tag 4 (OCTET STRING) ids become uppercase hex; bytes 0x0A 0x1F give "0A1F".
        if (oid.Equals("1.2.840.113549.1.9.21") && value.N == 4) {
          return ByteSlicer.ToUpperHex(bytes, 0, bytes.Length).ToString() ?? "";
        }
        // ASN.1 tag 30 (BMPString) names are decoded as UTF-16BE, and trailing NUL characters are
        // stripped, so "Alice\0" becomes "Alice".
        if (oid.Equals("1.2.840.113549.1.9.20") && value.N == 30) {
          string name = ByteSlicer.GetCharsetString(bytes, "UTF-16BE");
          for (; name.Length > 0 && name[name.Length - 1] == 0; name = ByteSlicer.Slice(name, 0, name.Length - 1)) {
          }
          return name;
        }
      }
    }
    return "";
  }

  /// <summary>
  /// Only an empty or "\0" password gets a second attempt, because archives with no password may
  /// have been built with either form.
  /// </summary>
  private byte[] DecryptWithFallback(byte[] data, string algorithm, Asn1StringDecoder parameters) {
    byte[] result = null;
    Exception firstError = null;
    try {
      result = DecryptData(data, algorithm, parameters);
    } catch (Exception ex) {
      // Any failure with a real password is rethrown at once with no retry.
      if (!(password.Equals("") || password.Equals("\0"))) {
        throw;
      }
      firstError = ex;
    }
    // The retry also runs when the first attempt succeeded but its output fails Asn1Detector.Qw.
    // Example: password "" fails, so it retries with "\0", and a retry whose output passes that
    // check replaces the result and clears the stored error.
    if ((password.Equals("") || password.Equals("\0")) && (result == null || !Asn1Detector.Qw(result))) {
      string savedPassword = password;
      try {
        password = password.Equals("") ? "\0" : "";
        byte[] retry = DecryptData(data, algorithm, parameters);
        if (Asn1Detector.Qw(retry)) {
          result = retry;
          firstError = null;
        }
      } catch (Exception) {
      } finally {
        // The shared password is always restored, even when the retry throws, so later bags are
        // decrypted with the caller's password.
        password = savedPassword;
      }
    }
    // When the retry does not help, the first error is rethrown; a first attempt that did not
    // throw still returns its result.
    if (firstError != null) {
      throw firstError;
    }
    return result;
  }

  private byte[] DecryptData(byte[] data, string algorithm, Asn1StringDecoder parameters) {
    // PBES2 path: salt, iteration count and PRF come from the key-derivation parameters, while the
    // cipher OID and IV come from the scheme.
    if (algorithm.Equals("1.2.840.113549.1.5.13")) {
      Asn1Detector pbes2 = new Asn1Detector(parameters.Y);
      Asn1Detector kdfParams = pbes2.Q(0).Q(1);
      byte[] salt = kdfParams.QT();
      int iterations = kdfParams.k();
      if (kdfParams.Qw() == 2) {
        kdfParams.k();
      }
      string prf = kdfParams.L().QC();
      Asn1Detector scheme = pbes2.Q(1);
      string cipherName = scheme.QC();
      byte[] schemeIv = scheme.QT();
      // Only HMAC-SHA256 is accepted as the PRF, and only the three ciphers mapped below.
      if (prf.Equals("1.2.840.113549.2.9")) {
        prf = "hmacsha256";
      } else {
        // These throws happen outside the try block further down, so they keep their own message
        // instead of the wrong-password one.
        throw new MailProtocolException(271,
          "Cannot open certificate store: The specified hash algorithm is not supported for PBES2, oid=" + prf);
      }
      if (cipherName.Equals("2.16.840.1.101.3.4.1.42")) {
        cipherName = "AES-256-CBC";
      } else if (cipherName.Equals("2.16.840.1.101.3.4.1.2")) {
        cipherName = "AES-128-CBC";
      } else if (cipherName.Equals("1.2.840.113549.3.7")) {
        cipherName = "DES-EDE3-CBC";
      } else {
        throw new MailProtocolException(271,
          "Cannot open certificate store: The specified encryption algorithm is not supported for PBES2, oid=" + cipherName);
      }
      return CertificateHelper.b(data, password, cipherName, salt, false, prf, iterations, schemeIv);
    }
    // Unknown PKCS#12 PBE OIDs leave keyBits at 0, which produces an empty key and ends at the
    // EmptyBytes return.
    int keyBits = 0;
    if (algorithm.Equals("1.2.840.113549.1.12.1.1")) {
      keyBits = 128;
    } else if (algorithm.Equals("1.2.840.113549.1.12.1.2")) {
      keyBits = 40;
    } else if (algorithm.Equals("1.2.840.113549.1.12.1.3")) {
      keyBits = 192;
    } else if (algorithm.Equals("1.2.840.113549.1.12.1.4")) {
      keyBits = 128;
    } else if (algorithm.Equals("1.2.840.113549.1.12.1.5")) {
      keyBits = 128;
    } else if (algorithm.Equals("1.2.840.113549.1.12.1.6")) {
      keyBits = 40;
    }
    byte[] encoded = parameters.c();
    Pkcs12PbeParameters pbeParams = new Pkcs12PbeParameters();
    pbeParams.Decode(encoded);
    Pkcs12KeyDerivation2 kdf = new Pkcs12KeyDerivation2();
    kdf.f(pbeParams.Salt.Value);
    kdf.P("SHA1");
    kdf.r(password);
    // Every failure inside this block, the FIPS rejection included, is rethrown as code 271 with
    // the original exception kept as its inner exception.
    try {
      // The key length in bytes is keyBits / 8, so 40 bits give a 5-byte key and 192 bits give 24
      // bytes; the IV is always 8 bytes.
      byte[] key = kdf.o(pbeParams.Iterations.M, keyBits / 8);
      byte[] iv = kdf.U(pbeParams.Iterations.M, 8);
      ICryptoTransform decryptor = null;
      // These two OIDs go to the RC4 path, which is refused when FIPS-compliant mode is on.
      if (algorithm.Equals("1.2.840.113549.1.12.1.1") || algorithm.Equals("1.2.840.113549.1.12.1.2")) {
        if (ProviderBase.UseFipsCompliantApi) {
          throw new CryptographicException("Error decrypting. RC4 is not supported in FIPS compliance mode.");
        }
        return Rc4Unsupported.Decrypt(data, key);
      }
      SymmetricAlgorithm symmetric;
      if (algorithm.Equals("1.2.840.113549.1.12.1.3") || algorithm.Equals("1.2.840.113549.1.12.1.4")) {
        symmetric = HashHelper.CreateCipher("3des");
        HashHelper.SetPadding(symmetric, PaddingMode.PKCS7);
        HashHelper.SetMode(symmetric, CipherMode.CBC);
        decryptor = symmetric.CreateDecryptor(key, iv);
        return decryptor.TransformFinalBlock(data, 0, data.Length);
      }
      if (algorithm.Equals("1.2.840.113549.1.12.1.5") || algorithm.Equals("1.2.840.113549.1.12.1.6")) {
        symmetric = HashHelper.CreateCipher("rc2");
        HashHelper.SetPadding(symmetric, PaddingMode.PKCS7);
        HashHelper.SetMode(symmetric, CipherMode.CBC);
        // The RC2 key size is set explicitly to keyBits, so both the 40-bit and the 128-bit
        // variants are covered.
        HashHelper.SetKeySize(symmetric, keyBits);
        decryptor = symmetric.CreateDecryptor(key, iv);
        return decryptor.TransformFinalBlock(data, 0, data.Length);
      }
      return ProviderBase.EmptyBytes;
    } catch (Exception ex) {
      throw new MailProtocolException(
        ex,
        271,
        "Cannot open certificate store: The specified password is not correct.");
    }
  }

  /// <summary>
  /// Linear search by local key id; no match returns "", which LoadPkcs12 treats as meaning no key.
  /// </summary>
  public string GetKeyBlob(string localKeyId) {
    for (int i = 0; i < keyLocalKeyIds.Count; i++) {
      string id = (string) keyLocalKeyIds[i];
      if (id.Equals(localKeyId)) {
        return (string) keyBlobs[i];
      }
    }
    return "";
  }

  /// <summary>
  /// Decrypts the bag and rebuilds a minimal PKCS#8 structure for each supported algorithm.
  /// </summary>
  private byte[] ExtractPrivateKey(EncryptedPrivateKeyInfo bag) {
    byte[] decrypted = null;
    Pkcs8PrivateKeyInfo keyInfo;
    if (bag != null) {
      string algorithm = bag.EncryptionAlgorithm.g.K;
      Asn1StringDecoder parameters = bag.EncryptionAlgorithm.N;
      decrypted = DecryptWithFallback(bag.EncryptedData.Value, algorithm, parameters);
    }
    keyInfo = new Pkcs8PrivateKeyInfo();
    try {
      // Any decode failure is turned into code 500.
      keyInfo.Decode(decrypted);
    } catch (Exception) {
      throw new MailProtocolException(500, "Private key could not be parsed.");
    }
    // keyAlgorithm is overwritten by each key bag, so after loading it holds the algorithm of the
    // last key parsed.
    keyAlgorithm = keyInfo.Algorithm.g.K;
    // For RSA only the algorithm OID is copied into a fresh version-0 structure with the key
    // bytes.
    if (keyAlgorithm.Equals("1.2.840.113549.1.1.1")) {
      byte[] rsaKey = ByteSlicer.CopyOf(keyInfo.PrivateKey.Value);
      keyInfo = new Pkcs8PrivateKeyInfo();
      keyInfo.Version.M = 0;
      keyInfo.Algorithm.g.K = keyAlgorithm;
      keyInfo.PrivateKey.Value = rsaKey;
      return ByteSlicer.CopyOf(keyInfo.Encode());
    } else if (keyAlgorithm.Equals("1.2.840.10040.4.1")) {
      byte[] dsaKey = ByteSlicer.CopyOf(keyInfo.PrivateKey.Value);
      Pkcs8PrivateKeyInfo dsaInfo = new Pkcs8PrivateKeyInfo();
      dsaInfo.Version.M = 0;
      // DSA and EC reuse the whole algorithm identifier, which keeps its parameters in the new
      // structure.
      dsaInfo.Algorithm = keyInfo.Algorithm;
      dsaInfo.PrivateKey.Value = dsaKey;
      return ByteSlicer.CopyOf(dsaInfo.Encode());
    } else if (keyAlgorithm.Equals("1.2.840.10045.2.1")) {
      byte[] ecKey = ByteSlicer.CopyOf(keyInfo.PrivateKey.Value);
      Pkcs8PrivateKeyInfo ecInfo = new Pkcs8PrivateKeyInfo();
      ecInfo.Version.M = 0;
      ecInfo.Algorithm = keyInfo.Algorithm;
      ecInfo.PrivateKey.Value = ecKey;
      return ByteSlicer.CopyOf(ecInfo.Encode());
    } else if (keyAlgorithm.Equals("1.3.101.112") || keyAlgorithm.Equals("1.3.101.113")) {
      byte[] edKey = ByteSlicer.CopyOf(keyInfo.PrivateKey.Value);
      Pkcs8PrivateKeyInfo edInfo = new Pkcs8PrivateKeyInfo();
      edInfo.Version.M = 1;
      edInfo.Algorithm = keyInfo.Algorithm;
      edInfo.PrivateKey.Value = edKey;
      // When the bag has no public key, one is derived from the private key bytes, encoded, and
      // stored back before being copied into edInfo.
      if (keyInfo.PublicKey == null || keyInfo.PublicKey.Length == 0) {
        EdKeyParameters edParams = new EdKeyParameters();
        edParams.SetCurve(keyInfo.Algorithm.g.K);
        Asn1Detector privateKeyReader = new Asn1Detector(edKey);
        edParams.PrivateKey = privateKeyReader.QT();
        edParams.ComputePublicKey();
        Asn1Detector publicKeyWriter = new Asn1Detector();
        publicKeyWriter.H(edParams.PublicKey, 129);
        keyInfo.PublicKey = publicKeyWriter.Qx();
      }
      edInfo.PublicKey = keyInfo.PublicKey;
      return ByteSlicer.CopyOf(edInfo.Encode());
    } else {
      // Unsupported key algorithms yield null.
      return null;
    }
  }

  // fields
  public ObjectList2 certs = new ObjectList2();

  /// <summary>
  /// Parallel to certs: entry i holds the local key id of certs[i], or "".
  /// </summary>
  public ObjectList2 localKeyIds = new ObjectList2();

  public ObjectList2 friendlyNames = new ObjectList2();

  /// <summary>
  /// keyBlobs, keyLocalKeyIds and keyFriendlyNames share indexes, one item per encrypted key bag.
  /// </summary>
  public ObjectList2 keyBlobs = new ObjectList2();

  public ObjectList2 keyLocalKeyIds = new ObjectList2();

  public ObjectList2 keyFriendlyNames = new ObjectList2();

  public byte[] DecryptedData = ProviderBase.EmptyBytes;

  public X509CertificateData Certificate = null;

  public SigningKey PrivateKey = null;

  /// <summary>
  /// Set by LoadPkcs12 and swapped only for the duration of a retry in DecryptWithFallback.
  /// </summary>
  private string password = "";

  private string keyAlgorithm = "";
}
}
