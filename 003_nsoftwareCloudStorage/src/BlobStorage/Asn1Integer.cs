namespace BlobStorage {
// A small INTEGER value (a version or an iteration count).
internal sealed class Asn1Integer {
  public int M = 0;
}
}
