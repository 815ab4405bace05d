namespace BlobStorage {
// PKCS#12 AuthenticatedSafe ::= SEQUENCE OF ContentInfo
internal sealed class Pkcs12AuthenticatedSafe {
  private readonly ObjectList2 items = new ObjectList2();

  public void Decode(byte[] data) {
    items.Clear();
    DerValue sequence = DerValue.Decode(data);
    for (int i = 0; i < sequence.Count; i++) {
      Pkcs7ContentInfo info = new Pkcs7ContentInfo();
      info.Read(sequence[i]);
      items.Add((object) info);
    }
  }

  public int Count() {
    return items.Count;
  }

  public Pkcs7ContentInfo Get(int index) {
    return (Pkcs7ContentInfo) items[index];
  }
}
}
