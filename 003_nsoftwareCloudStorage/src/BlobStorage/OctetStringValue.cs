namespace BlobStorage {
// An OCTET STRING value (PKCS#7 data content, encrypted content, a salt).
internal sealed class OctetStringValue {
  public byte[] Value = ProviderBase.EmptyBytes;
}
}
