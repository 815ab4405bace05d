namespace BlobStorage {
// PKCS#12 AuthenticatedSafe ::= SEQUENCE OF ContentInfo
internal sealed class TJG {
  private readonly ObjectList2 items = new ObjectList2();

  public void f(byte[] data) {
    items.Clear();
    DerValue sequence = DerValue.Decode(data);
    for (int i = 0; i < sequence.Count; i++) {
      TGW info = new TGW();
      info.Read(sequence[i]);
      items.Add((object) info);
    }
  }

  public int B() {
    return items.Count;
  }

  public TGW NM(int index) {
    return (TGW) items[index];
  }
}
}
