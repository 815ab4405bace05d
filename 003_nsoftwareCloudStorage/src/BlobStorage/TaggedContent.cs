namespace BlobStorage {
// The [0] EXPLICIT content of a PKCS#7 ContentInfo or PKCS#12 bag, decoded to its type.
internal sealed class TaggedContent {
  // OctetStringValue (data), Pkcs7EncryptedData (encrypted data), CertBagValue, EncryptedPrivateKeyInfo (shrouded key bag), CertificateObject or
  // Asn1StringDecoder (any other content)
  public object l = null;
}
}
