using System;
using System.Collections;

namespace BlobStorage {
/// <summary>
/// The certificate building, key and revocation helpers the async certificate store manager (CertStoreManager)
/// calls, done by the sync certificate manager's code (CertificateHelper) on the async code's types: a key
/// pair (AsymmetricKeyPair) holds the sync code's SigningKey, a key store (KeyStore) is read into the sync
/// code's CertificateCollection, chains are handed over as ObjectList2.
/// </summary>
internal sealed partial class CertificateBuilder {
  internal static int DecodeKeyUsage(byte[] extension) { return CertificateHelper.DecodeKeyUsage(extension); }

  internal static string KeyUsageToString(int flags) { return CertificateHelper.FormatKeyUsage(flags); }

  internal static string DecodeExtendedKeyUsage(byte[] extension) { return CertificateHelper.FormatExtendedKeyUsage(extension); }

  internal static byte[] EncodeExtendedKeyUsage(string usage) { return CertificateHelper.EncodeExtendedKeyUsage(usage); }

  internal static string DecodeSubjectAltNames(byte[] extension) { return CertificateHelper.FormatSubjectAltNames(extension); }

  internal static GeneralNames ParseSubjectAltNames(string names) { return CertificateHelper.ParseSubjectAltNames(names); }

  internal static byte[] DecodePem(string pem, string label) { return CertificateHelper.DecodePem(pem, label); }

  internal static byte[] LoadFileBytes(string path) { return CertificateHelper.ReadFile(path); }

  internal static CertificateHandle2 ParseCertificate(string text, string[] result) { return CertificateHelper.ParseCertificate(text, result); }

  internal static string GetKeyDescription(AsymmetricKeyPair key) { return CertificateHelper.FormatKey(key.Key); }

  internal static void LoadKey(AsymmetricKeyPair key, string text) { CertificateHelper.LoadKey(key.Key, text); }

  internal static void ImportKeyBlob(AsymmetricKeyPair key, byte[] blob, bool publicOnly, bool exchange, string password) { CertificateHelper.LoadKeyBlob(key.Key, blob, publicOnly, exchange, password); }

  internal static string ExportPrivateKeyPem(AsymmetricKeyPair key, string password) { return CertificateHelper.ExportPrivateKey(key.Key, password); }

  internal static string ExportPublicKeyPem(AsymmetricKeyPair key) { return CertificateHelper.ExportPublicKey(key.Key); }

  // the store's certificates and key in the format asked (X509, PEM keys, PFX, JWK...)
  internal static byte[] Export(KeyStore store, string format, bool includeKey, string password, Hashtable options) {
    CertificateCollection collection = new CertificateCollection();
    ObjectList certificates = store.GetCertificates();
    for (int i = 0; i < certificates.Count; i++) {
      CertificateEntry entry = new CertificateEntry();
      byte[] encoded = ((Certificate2)certificates[i]).B();
      entry.Certificate = new X509CertificateData(encoded);
      entry.Data = ByteSlicer.ToPem(encoded, "CERTIFICATE");
      collection.AddEntry(entry);
    }
    AsymmetricKeyPair key = store.GetKey();
    if (key != null && key.HasPrivateKey()) {
      CertificateEntry entry = new CertificateEntry();
      entry.Key = key.Key;
      entry.Data = ByteSlicer.ToBytes(key.Key.ExportPem());
      collection.AddEntry(entry);
      collection.LinkKeysToCertificates();
    }
    return CertificateHelper.Export(collection, format, includeKey, password, options);
  }

  // ---- OcspRequestor.cs: an OCSP response's extensions as CustomExtension (ExtensionItem)
  internal static ObjectList ToExtensionList(ExtensionList extensions) { return CertificateHelper.ToExtensionList(extensions); }

  private static ObjectList2 ToList2(ObjectList list) {
    if (list == null || list is ObjectList2) return (ObjectList2)list;
    ObjectList2 result = new ObjectList2();
    for (int i = 0; i < list.Count; i++) result.Add(list[i]);
    return result;
  }
}
}
