/*
 * Groups the key, certificate, archive, binding, chain, package and store objects for one entry;
 * every reference starts null except Data.
 */
namespace BlobStorage {
internal sealed class CertificateEntry {
  // fields
  public SigningKey Key = (SigningKey) null;
  public X509CertificateData Certificate = null;
  public Pkcs12Archive Pkcs12 = null;
  public KeyBinding Binding = null;
  public Pkcs7Data Chain = null;
  public SecurityKeyData Package = null;
  public BcfksStore Link = null;
  public byte[] Data = ProviderBase.EmptyBytes;
}
}
