namespace BlobStorage {
// An OBJECT IDENTIFIER value in dotted form.
internal sealed class Asn1Oid {
  public string K = "";

  internal DerValue ToDer() {
    return DerValue.Oid(K);
  }
}
}
