using System.Security.Cryptography;

namespace BlobStorage {
/// <summary>
/// A key of the key store (KeyStore, Pkcs12Archive2, CertificateBuilder): RSA, DSA, elliptic-curve or
/// EdDSA, public or with its private part; the key material is held and read by a SigningKey.
/// </summary>
internal sealed class AsymmetricKeyPair {
  private SigningKey key = new SigningKey();

  public bool IsRsa() { return key.T(); }

  public bool IsDsa() { return key.e(); }

  public bool IsEc() { return key.a(); }

  public bool IsEcdsa() { return key.a(); }

  public bool IsEdDsa() { return key.r(); }

  public bool H() { return key.T(); }

  public bool S() { return key.e(); }

  public bool f() { return key.a(); }

  public bool HasPrivateKey() { return key.J(); }

  public bool a() { return key.J(); }

  public bool IsPublicOnly() { return !key.J(); }

  // key type: 1 RSA, 2 DSA, 3 elliptic curve, 4 EdDSA
  public int KeyType {
    get { return key.pzs; }
  }

  public RSAParameters GetRsaParameters() { return key.o(); }

  public RSAParameters RsaKey {
    get { return key.o(); }
  }

  public RSAParameters Q() { return key.n().o(); }

  public RSAParameters W() { return key.U(); }

  public DSAParameters GetDsaParameters() { return key.V(); }

  public DSAParameters DsaKey {
    get { return key.V(); }
  }

  public DSAParameters U() { return key.n().V(); }

  public DSAParameters x() { return key.S(); }

  // the elliptic-curve (ECDSA) or EdDSA key
  public EcPublicParams GetEcKey() { return EcPublicParams.FromKeyParameters(key.K); }

  public EcPublicParams EcKey {
    get { return GetEcKey(); }
  }

  public EcPublicParams GetEdKey() { return EcPublicParams.FromKeyParameters(key.K); }

  public EcPublicParams EdKey {
    get { return GetEdKey(); }
  }

  public string av() { return key.YY(); }

  public void SetName(string name) { key.SetName(name); }

  public void Cs(object comment) { key.SetComment(comment); }

  // the public part alone
  public AsymmetricKeyPair aa() {
    AsymmetricKeyPair pair = new AsymmetricKeyPair();
    pair.key = key.n();
    return pair;
  }

  // same public key
  public bool CE(AsymmetricKeyPair other) { return other != null && key.B(other.key); }

  // PKCS#8, PKCS#1 or SubjectPublicKeyInfo encoding
  internal void LoadDer(byte[] der) { key.LoadDer(der); }

  internal SigningKey Key {
    get { return key; }
  }

  // ---- CertStoreManager's keys made by the sync certificate code: a pair holding a SigningKey
  internal static AsymmetricKeyPair FromKey(SigningKey key) {
    AsymmetricKeyPair pair = new AsymmetricKeyPair();
    pair.key = key;
    return pair;
  }
}
}
