using System.Security.Cryptography;

namespace BlobStorage {
/// <summary>
/// A key of the key store (KeyStore, Pkcs12Archive2, CertificateBuilder): RSA, DSA, elliptic-curve or
/// EdDSA, public or with its private part; the key material is held and read by a SigningKey.
/// </summary>
internal sealed class AsymmetricKeyPair {
  private SigningKey key = new SigningKey();

  public bool IsRsa() { return key.IsRsa(); }

  public bool IsDsa() { return key.IsDsa(); }

  public bool IsEc() { return key.IsEcdsa(); }

  public bool IsEcdsa() { return key.IsEcdsa(); }

  public bool IsEdDsa() { return key.IsEdDsa(); }

  public bool HasPrivateKey() { return key.HasPrivateKey(); }

  public bool IsPublicOnly() { return !key.HasPrivateKey(); }

  // key type: 1 RSA, 2 DSA, 3 elliptic curve, 4 EdDSA
  public int KeyType {
    get { return key.KeyType; }
  }

  public RSAParameters GetRsaParameters() { return key.GetRsaParameters(); }

  public RSAParameters RsaKey {
    get { return key.GetRsaParameters(); }
  }

  public RSAParameters GetRsaPublicParameters() { return key.GetPublicKey().GetRsaParameters(); }

  public RSAParameters GetRsaPrivateParameters() { return key.GetRsaPrivateParameters(); }

  public DSAParameters GetDsaParameters() { return key.GetDsaParameters(); }

  public DSAParameters DsaKey {
    get { return key.GetDsaParameters(); }
  }

  public DSAParameters GetDsaPublicParameters() { return key.GetPublicKey().GetDsaParameters(); }

  public DSAParameters GetDsaPrivateParameters() { return key.GetDsaPrivateParameters(); }

  // the elliptic-curve (ECDSA) or EdDSA key
  public EcPublicParams GetEcKey() { return EcPublicParams.FromKeyParameters(key.EcKey); }

  public EcPublicParams EcKey {
    get { return GetEcKey(); }
  }

  public EcPublicParams GetEdKey() { return EcPublicParams.FromKeyParameters(key.EcKey); }

  public EcPublicParams EdKey {
    get { return GetEdKey(); }
  }

  public string GetName() { return key.GetName(); }

  public void SetName(string name) { key.SetName(name); }

  public void SetComment(object comment) { key.SetComment(comment); }

  // the public part alone
  public AsymmetricKeyPair GetPublicPair() {
    AsymmetricKeyPair pair = new AsymmetricKeyPair();
    pair.key = key.GetPublicKey();
    return pair;
  }

  // same public key
  public bool HasSamePublicKey(AsymmetricKeyPair other) { return other != null && key.HasSamePublicKey(other.key); }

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
