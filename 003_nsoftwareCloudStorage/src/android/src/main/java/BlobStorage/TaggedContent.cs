namespace BlobStorage {
// The [0] EXPLICIT content of a PKCS#7 ContentInfo or PKCS#12 bag, decoded to its type.
internal sealed class TaggedContent {
  // TGG (data), TWW (encrypted data), CertBagValue, TJC (shrouded key bag), CertificateObject or
  // Asn1StringDecoder (any other content)
  public object l = null;
}
}
