namespace BlobStorage {
// PKCS#12 SafeContents ::= SEQUENCE OF SafeBag
internal sealed class SafeBagList {
  private readonly ObjectList2 bags = new ObjectList2();

  public void f(byte[] data) {
    bags.Clear();
    DerValue sequence = DerValue.Decode(data);
    for (int i = 0; i < sequence.Count; i++) {
      SafeBag bag = new SafeBag();
      bag.Read(sequence[i]);
      bags.Add((object) bag);
    }
  }

  public int B() {
    return bags.Count;
  }

  public SafeBag NM(int index) {
    return (SafeBag) bags[index];
  }

  // ---- CertificateHelper: a bag added
  public void Nh(SafeBag bag) {
    bags.Add((object) bag);
  }
}
}
