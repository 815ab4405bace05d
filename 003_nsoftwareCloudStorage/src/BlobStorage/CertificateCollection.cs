/*
 * Holds the certificate and key entries of one opened store and answers questions about whichever
 * entry is currently selected. ImportWithPassword fills the list through
 * CertificateHelper.ParseInputData and records the raw or text form of the input. SelectBySubject
 * then either points selectedIndex at an entry or, when there is a single entry, changes which
 * certificate that entry's inner store exposes. Every Has*, Get* and Export* call goes through
 * CurrentEntry, so it reads the entry chosen by the last selection, or the first entry when
 * nothing is selected. Reset clears all of this state.
 */
using System.Security.Cryptography;

namespace BlobStorage {
internal sealed class CertificateCollection {
  /// <summary>
  /// Falls back to the first entry whenever selectedIndex is out of range; with 3 entries and
  /// selectedIndex -1 this returns entries[0], and with no entries it returns null.
  /// </summary>
  private CertificateEntry CurrentEntry() {
    if (selectedIndex >= 0 && selectedIndex < (entries.Count)) {
      return (CertificateEntry) entries[selectedIndex];
    }
    return (entries.Count > 0) ? (CertificateEntry)entries[0] : null;
  }

  private CertificateEntry EntryAt(int position) {
    return (CertificateEntry) entries[position];
  }

  /// <summary>
  /// Checks the entry's members in a fixed order (Pkcs12, Binding, Chain, Package, Link, then the
  /// bare Certificate), so an entry holding several kinds reports the certificate of the first
  /// non-null one.
  /// </summary>
  public X509CertificateData GetCertificate() {
    CertificateEntry entry = this.CurrentEntry();
    if (entry == null) {
      return null;
    }
    if (entry.Pkcs12 != null) {
      return entry.Pkcs12.Certificate;
    }
    if (entry.Binding != null) {
      return entry.Binding.Certificate;
    }
    if (entry.Chain != null) {
      return entry.Chain.pzo;
    }
    if (entry.Package != null) {
      return entry.Package.b;
    }
    if (entry.Link != null) {
      return entry.Link.pzm;
    }
    return entry.Certificate;
  }

  /// <summary>
  /// The previous selection is cleared before any check, so a failed lookup still leaves the
  /// collection pointing at its first entry.
  /// </summary>
  public void SelectBySubject(string subject) {
    selectedIndex = -1;
    selectedSubject = subject;
    // A null, empty or "*" subject means no selection, which makes CurrentEntry use the first
    // entry.
    if (!(subject != null && subject.Length != 0 && !subject.Equals("*")) || entries.Count == 0) {
      return;
    }
    // With one entry, selectedIndex stays -1 and the subject instead picks the certificate inside
    // that entry's own store.
    if (entries.Count == 1) {
      if (((CertificateEntry) entries[0]).Pkcs12 != null) {
        Pkcs12Archive archive = ((CertificateEntry) entries[0]).Pkcs12;
        int certIndex = CertificateHelper.aj(archive.certs, subject);
        if (!(certIndex < 0)) {
          archive.Certificate = new X509CertificateData((CertificateReader) archive.certs[certIndex]);
          // The cert at certIndex and its local key id share an index because Pkcs12Archive adds
          // them to certs and localKeyIds together; a cert with no key id keeps the archive's
          // current PrivateKey.
          if (!ByteSlicer.IsEmpty((string) archive.localKeyIds[certIndex])) {
            CertificateHelper.aX(archive.PrivateKey, archive.GetKeyBlob((string) archive.localKeyIds[certIndex]));
          }
        } else {
          throw new MailProtocolException(271, "No certificate in the store matches the given subject.");
        }
      }
      if (((CertificateEntry) entries[0]).Chain != null) {
        Pkcs7Data pkcs7 = ((CertificateEntry) entries[0]).Chain;
        int chainIndex = CertificateHelper.aj(pkcs7.a, subject);
        if (!(chainIndex < 0)) {
          pkcs7.pzo = new X509CertificateData((CertificateReader) pkcs7.a[chainIndex]);
        } else {
          throw new MailProtocolException(271, "No certificate in the store matches the given subject.");
        }
      }
      // Unlike the Pkcs12 and Chain branches, a subject with no match here returns without
      // throwing and leaves the store unchanged.
      if (((CertificateEntry) entries[0]).Link != null) {
        BcfksStore store = ((CertificateEntry) entries[0]).Link;
        int storeIndex = CertificateHelper.aj(store.pzk, subject);
        if (!(storeIndex < 0)) {
          store.pzm = new X509CertificateData((CertificateReader) store.pzk[storeIndex]);
          CertificateHelper.aX(store.t, (string) store.pzl[storeIndex]);
        }
      }
    } else {
      // Each entry adds one candidate per non-null member, and key-only entries add a null so they
      // are still counted in the list.
      ObjectList2 candidates = new ObjectList2();
      for (int i = 0; i < entries.Count; i++) {
        CertificateEntry entry = (CertificateEntry) entries[i];
        if (entry.Pkcs12 != null) {
          candidates.Add((object) entry.Pkcs12.Certificate.t);
        }
        if (entry.Binding != null) {
          candidates.Add((object) entry.Binding.Certificate.t);
        }
        if (entry.Chain != null) {
          candidates.Add((object) entry.Chain.pzo.t);
        }
        if (entry.Certificate != null) {
          candidates.Add((object) entry.Certificate.t);
        }
        if (entry.Key != null) {
          candidates.Add((object) null);
        }
        if (entry.Package != null) {
          candidates.Add((object) entry.Package.b);
        }
        if (entry.Link != null) {
          candidates.Add((object) entry.Link.pzm);
        }
      }
      // The position returned from the candidate list becomes selectedIndex, which CurrentEntry
      // then uses as an index into entries.
      selectedIndex = CertificateHelper.aj(candidates, subject);
      if (selectedIndex < 0) {
        throw new MailProtocolException(271, "No certificate in the store matches the given subject.");
      }
    }
  }

  public byte[] GetPrivateKeyData() {
    // Yields the DecryptedData of the current entry's Pkcs12 archive, or an empty array when that
    // entry has no archive.
    return (!HasBag()) ? ProviderBase.EmptyBytes : this.CurrentEntry().Pkcs12.DecryptedData;
  }

  public byte[] GetCertificateData() {
    return (GetCertificate() == null) ? ProviderBase.EmptyBytes : GetCertificate().T();
  }

  public byte[] GetRawBytes() {
    return rawData;
  }

  public int GetIndex() {
    return inputIndex;
  }

  public bool IsEmpty() {
    return entries.Count == 0;
  }

  public bool HasBag() {
    return this.CurrentEntry() != null && this.CurrentEntry().Pkcs12 != null;
  }

  public bool HasKeyLink() {
    return this.CurrentEntry() != null && this.CurrentEntry().Binding != null;
  }

  public bool HasChain() {
    return this.CurrentEntry() != null && this.CurrentEntry().Chain != null;
  }

  public bool HasCertificateRef() {
    return this.CurrentEntry() != null && this.CurrentEntry().Certificate != null;
  }

  public bool HasKeyRef() {
    return this.CurrentEntry() != null && this.CurrentEntry().Key != null;
  }

  public bool HasPackage() {
    return this.CurrentEntry() != null && this.CurrentEntry().Package != null;
  }

  public bool HasBinding() {
    return this.CurrentEntry() != null && this.CurrentEntry().Link != null;
  }

  /// <summary>
  /// These checks go through GetPrivateKey, so they follow its member precedence rather than that
  /// of GetCertificate.
  /// </summary>
  public bool HasRsaKey() {
    return GetPrivateKey() != null && GetPrivateKey().IsRsa();
  }

  public bool HasDsaKey() {
    return GetPrivateKey() != null && GetPrivateKey().IsDsa();
  }

  public bool HasEcKey() {
    return GetPrivateKey() != null && GetPrivateKey().IsEcdsa();
  }

  public bool HasDhKey() {
    return GetPrivateKey() != null && GetPrivateKey().HasPrivateKey();
  }

  public RSAParameters ExportRsaPrivateParameters() {
    // Exporting without a matching key throws code 288 instead of returning empty parameters.
    if (!HasRsaKey()) {
      throw new MailProtocolException(288, "Cannot export RSA key.");
    }
    return GetPrivateKey().GetRsaPrivateParameters();
  }

  public RSAParameters ExportRsaParameters() {
    if (!HasRsaKey()) {
      throw new MailProtocolException(288, "Cannot export RSA key.");
    }
    return GetPrivateKey().GetRsaParameters();
  }

  public DSAParameters ExportDsaPrivateParameters() {
    if (!HasDsaKey()) {
      throw new MailProtocolException(288, "Cannot export DSA key.");
    }
    return GetPrivateKey().GetDsaPrivateParameters();
  }

  public DSAParameters ExportDsaParameters() {
    if (!HasDsaKey()) {
      throw new MailProtocolException(288, "Cannot export DSA key.");
    }
    return GetPrivateKey().GetDsaParameters();
  }

  /// <summary>
  /// Key precedence differs from GetCertificate: a bare Key comes first, then Pkcs12, Binding,
  /// Chain, Certificate, Package and Link.
  /// </summary>
  public SigningKey GetPrivateKey() {
    if (this.HasKeyRef()) {
      return this.CurrentEntry().Key;
    }
    if (HasBag()) {
      return this.CurrentEntry().Pkcs12.PrivateKey;
    }
    if (this.HasKeyLink()) {
      return this.CurrentEntry().Binding.Key;
    }
    if (this.HasChain()) {
      return this.CurrentEntry().Chain.pzo.K;
    }
    if (HasCertificateRef()) {
      return this.CurrentEntry().Certificate.K;
    }
    if (HasPackage()) {
      return this.CurrentEntry().Package.t;
    }
    if (HasBinding()) {
      return this.CurrentEntry().Link.t;
    }
    return null;
  }

  // meth
  public void Reset() {
    // Resets every field to its initial value, including selectedIndex back to -1, so a later
    // import starts from an empty collection.
    entries.Clear();
    selectedSubject = "";
    rawData = ProviderBase.EmptyBytes;
    pemText = "";
    storeInfo.o();
    selectedIndex = -1;
  }

  public void ImportFromText(string text) {
    // The text is converted to UTF-8 bytes and imported with an empty password.
    ImportRaw(ByteSlicer.ToUtf8Bytes(text));
  }

  public void ImportRaw(byte[] data) {
    ImportWithPassword(data, "");
  }

  public void ImportWithPassword(byte[] data, string password) {
    // Single-element arrays serve as output slots that ParseInputData fills with the input index
    // and whether the data was text.
    int[] index = new int[1];
    bool[] isText = new bool[1];
    CertificateHelper.ParseInputData(this, data, password, storeInfo, isText, index);
    inputIndex = index[0];
    // For text input the original string is kept in pemText and rawData is derived from it; for
    // binary input rawData is the caller's own array.
    if (isText[0]) {
      pemText = ByteSlicer.BytesToString(data);
      rawData = CertificateHelper.br(pemText);
    } else {
      rawData = data;
    }
  }

  public void AddEntry(CertificateEntry entry) {
    entries.Add((object) entry);
  }

  /// <summary>
  /// Wraps a standalone key in an entry of its own, so it takes part in selection and in
  /// LinkKeysToCertificates.
  /// </summary>
  public void AddKey(SigningKey key) {
    CertificateEntry entry = new CertificateEntry();
    entry.Key = key;
    entries.Add((object) entry);
  }

  public void RemoveKey(string name) {
    // Only the first key whose name matches exactly is removed; later duplicates stay in the list.
    for (int i = 0; i < entries.Count; i++) {
      CertificateEntry entry = (CertificateEntry) entries[i];
      if (entry.Key != null && entry.Key.GetName().Equals(name)) {
        entries.RemoveAt(i);
        return;
      }
    }
  }

  public SigningKey FindKey(string name) {
    // Returns the first key entry whose name matches exactly, or null when there is none.
    for (int i = 0; i < entries.Count; i++) {
      CertificateEntry entry = (CertificateEntry) entries[i];
      if (entry.Key != null && entry.Key.GetName().Equals(name)) {
        return entry.Key;
      }
    }
    return null;
  }

  /// <summary>
  /// Each entry contributes from its first non-null member only, in the order Pkcs12, Chain,
  /// Certificate, Binding, Package, Link. Store-backed entries add a new wrapper for every
  /// certificate they hold, not just the selected one, and key-only entries add nothing.
  /// </summary>
  public ObjectList2 GetCertificates() {
    ObjectList2 result = new ObjectList2();
    for (int i = 0; i < entries.Count; i++) {
      CertificateEntry entry = (CertificateEntry) entries[i];
      if (entry.Pkcs12 != null) {
        for (int k = 0; k < entry.Pkcs12.certs.Count; k++) {
          result.Add((object) new X509CertificateData((CertificateReader) entry.Pkcs12.certs[k]));
        }
      } else if (entry.Chain != null) {
        for (int k = 0; k < entry.Chain.a.Count; k++) {
          result.Add((object) new X509CertificateData((CertificateReader) entry.Chain.a[k]));
        }
      } else if (entry.Certificate != null) {
        result.Add((object) entry.Certificate);
      } else if (entry.Binding != null) {
        result.Add((object) entry.Binding.Certificate);
      } else if (entry.Package != null && entry.Package.b != null) {
        result.Add((object) entry.Package.b);
      } else if (entry.Link != null) {
        for (int k = 0; k < entry.Link.pzk.Count; k++) {
          result.Add((object) new X509CertificateData((CertificateReader) entry.Link.pzk[k]));
        }
      }
    }
    return result;
  }

  public string GetStoreName() {
    return storeInfo.n();
  }

  public void FinalizeKey() {
    // Only a Pkcs12 entry that has no private key yet receives the archive's first key blob.
    if (HasBag()) {
      this.CurrentEntry().Pkcs12.AssignDefaultKey();
    }
  }

  /// <summary>
  /// Compares every private-key entry with every certificate entry, so n entries take about n*n
  /// checks. A key whose public part matches several certificates is bound to each of them.
  /// </summary>
  public bool LinkKeysToCertificates() {
    bool linked = false;
    for (int i = 0; i < entries.Count; i++) {
      if ((this.EntryAt(i).Key != null) && (this.EntryAt(i).Key.HasPrivateKey())) {
        SigningKey publicKey = this.EntryAt(i).Key.GetPublicKey();
        for (int k = 0; k < entries.Count; k++) {
          if ((this.EntryAt(k).Certificate != null) && (this.EntryAt(k).Certificate.K.HasSamePublicKey(publicKey))) {
            KeyBinding binding = new KeyBinding();
            binding.Key = this.EntryAt(i).Key;
            binding.Certificate = this.EntryAt(k).Certificate;
            // Moving the certificate into a KeyBinding and nulling Certificate makes that entry
            // report HasKeyLink instead of HasCertificateRef; the key's own entry stays in the
            // list.
            this.EntryAt(k).Binding = binding;
            this.EntryAt(k).Certificate = null;
            linked = true;
          }
        }
      }
    }
    return linked;
  }

  // fields
  private ObjectList2 entries = new ObjectList2();

  private string selectedSubject = "";

  private byte[] rawData = ProviderBase.EmptyBytes;

  private string pemText = "";

  private TextBuffer storeInfo = new TextBuffer();

  /// <summary>
  /// -1 means no selection, so CurrentEntry falls back to the first entry.
  /// </summary>
  private int selectedIndex = -1;

  /// <summary>
  /// Set from the index ParseInputData writes during each import.
  /// </summary>
  private int inputIndex = -1;
}
}
