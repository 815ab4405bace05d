/*
 * Holds certificates and private keys, parses PKCS#12 archives, and checks a certificate's
 * revocation status over OCSP. KeyStore keeps a list of StoreEntry2 records, each carrying one
 * kind of content. SelectBySubject sets a selected index that the entry-level getters read through
 * GetCurrentEntry. Pkcs12Archive2 parses a PKCS#12 file into parallel lists of certificates and
 * PEM private keys, linked by local key id. It decrypts bags with PBES2 or the PKCS#12
 * password-based ciphers. CheckOcspAsync finds the OCSP responder and the issuer certificate,
 * sends a request, and turns a revoked or unknown status into an exception.
 */
using System;
using System.Threading.Tasks;
using System.Security.Cryptography;

/**************************************************/
namespace BlobStorage
{
  /**************************************************/
  using System;

  /**************************************************/
  internal sealed partial class CertificateBuilder
  {
    /**************************************************/
    internal static async Task<bool> CheckOcspAsync(
      CertificateHandle2 certificate,CertificateHandle2 issuer,
      ObjectList chain,string policy,bool checkOnly)
    {
      // Br's result is read as a flat list of pairs: an OID string at each even index, followed by
      // a UriEntry; an empty list means there is nothing to look up.
      ObjectList ocspAccessList = certificate.Br();
      if (ocspAccessList.Count == 0)
      {
        // When checkOnly is true, each lookup failure before the OCSP response is parsed throws
        // MailException 280; otherwise the method returns false. Mismatched, revoked and unknown
        // responses throw either way.
        if (checkOnly)
          throw new MailException(280,
            "OCSP check failed: OCSP is not supported by the certificate.");
        return false;
      }

      // An empty string means not found; a later match of the same kind overwrites an earlier one,
      // and the loop stops as soon as both URLs are known.
      string ocspUrl = "";
      string caIssuersUrl = "";
      for (int accessIndex = 0; accessIndex < ocspAccessList.Count;
        accessIndex += 2)
      {
        string accessOid = (string)ocspAccessList[accessIndex];
        UriEntry accessLocation = (UriEntry)ocspAccessList[accessIndex + 1];
        // 1.3.6.1.5.5.7.48.1 is the id-ad-ocsp access method and 1.3.6.1.5.5.7.48.2 is
        // id-ad-caIssuers from RFC 5280; only http and https locations are accepted, compared
        // ordinally.
        if (accessOid.Equals("1.3.6.1.5.5.7.48.1") &&
            (accessLocation.t.StartsWith("http://",
              System.StringComparison.Ordinal)
             || accessLocation.t.StartsWith("https://",
               System.StringComparison.Ordinal)))
        {
          ocspUrl = accessLocation.t;
        }
        else
        if (accessOid.Equals("1.3.6.1.5.5.7.48.2")
            && (accessLocation.t.StartsWith("http://",
              System.StringComparison.Ordinal) ||
              accessLocation.t.StartsWith("https://",
                System.StringComparison.Ordinal)))
        {
          caIssuersUrl = accessLocation.t;
        }

        if (ocspUrl.Length > 0 && caIssuersUrl.Length > 0)
        {
          break;
        }
      }

      // A certificate with only a caIssuers entry still has no responder to ask, so it is handled
      // like one without OCSP support.
      if (ocspUrl.Length == 0)
      {
        if (checkOnly)
          throw new MailException(280,
            "OCSP check failed: OCSP is not supported by the certificate.");
        return false;
      }

      // The issuer is found by comparing normalized strings: this certificate's BH value against
      // each candidate's Bk value. Sources are tried in order: chain candidates, then certificates
      // listed in policy, then a download from the caIssuers URL.
      string issuerKeyHash =
        CertificateBuilder.NormalizeDistinguishedName(certificate.BH());
      CertificateHandle2 issuerCertificate = null;
      // Candidates come from issuer.BN and are searched only when the chain holds more than one
      // element; the first whose normalized string matches wins.
      if (chain.Count > 1)
      {
        CertificateHandle2[] issuerCandidates = issuer.BN();
        for (int candidateIndex = 0;
          candidateIndex < issuerCandidates.Length; candidateIndex++)
        {
          CertificateHandle2 candidate = issuerCandidates[candidateIndex];
          string candidateHash =
            CertificateBuilder.NormalizeDistinguishedName(candidate.Bk());
          if (issuerKeyHash.Equals(candidateHash))
          {
            issuerCertificate = candidate;
            break;
          }
        }
      }

      if (issuerCertificate == null && !StringUtil.IsNullOrEmpty(policy))
      {
        // policy is split into separate certificate strings, each loaded with the same constructor
        // arguments as the downloaded issuer below; the same normalized comparison picks the first
        // match.
        string[] candidateUris = CertificateBuilder.SplitCertificates(policy);
        for (int uriIndex = 0; uriIndex < candidateUris.Length; uriIndex++)
        {
          CertificateHandle2 responseCertificate =
            new CertificateHandle2(7, candidateUris[uriIndex], "", "*");
          string responseKey = CertificateBuilder.NormalizeDistinguishedName(
            responseCertificate.Bk());
          if (issuerKeyHash.Equals(responseKey))
          {
            issuerCertificate = responseCertificate;
            break;
          }
        }
      }

      if (issuerCertificate == null && caIssuersUrl.Length > 0)
      {
        // This fetch passes no headers and no body; a null or empty result counts as failure.
        byte[] issuerData = await CertificateBuilder.DownloadBytesAsync(
          caIssuersUrl, null, null);
        if (issuerData == null || issuerData.Length == 0)
        {
          if (checkOnly)
            throw new MailException(280,
              "Failed to get the Issuer from the url: " + caIssuersUrl);
          return false;
        }

        // Downloaded bytes become the issuer directly, without the name comparison applied to the
        // other two sources.
        issuerCertificate = new CertificateHandle2(7, issuerData, "", "*");
      }

      if (issuerCertificate == null)
      {
        if (checkOnly)
          throw new MailException(280,
            "Failed to find the Issuer of the certificate: " +
            certificate.Bk());
        return false;
      }
      // The request is built from the issuer's Bp value and this certificate's Bp value, then
      // encoded by CreateRequest.
      OcspRequestor requestBuilder = new OcspRequestor();
      requestBuilder.SetIssuerCertificate(issuerCertificate.Bp());
      requestBuilder.AddSerialNumber(certificate.Bp());
      byte[] requestBytes = requestBuilder.CreateRequest();
      // Headers are a flat list: a name followed by its value.
      ObjectList requestHeaders = new ObjectList();
      requestHeaders.Add((object)"Content-Type");
      requestHeaders.Add((object)"application/ocsp-request");
      // Unlike the caIssuers fetch, this call passes the encoded request as a body together with
      // the content-type header.
      byte[] responseBytes = await CertificateBuilder.DownloadBytesAsync(
        ocspUrl,requestHeaders,requestBytes);
      if (responseBytes == null || responseBytes.Length == 0)
      {
        if (checkOnly)
          throw new MailException(280,
            "Failed to get a valid response from the OCSP server: " +
            ocspUrl);
        return false;
      }

      requestBuilder.ParseResponse(responseBytes);
      ObjectList singleResponses = requestBuilder.GetResponses();
      // ParseResponse fills GetResponses; any count other than exactly one throws, even when
      // checkOnly is false.
      if (!(singleResponses.Count == 1
          )) throw new MailException(280,
        "OCSP response doesn't match request");
      SingleResponse singleResponse = (SingleResponse)singleResponses[0];
      // Status follows the RFC 6960 CertStatus order: 0 good, 1 revoked, 2 unknown. A revoked
      // status puts the revocation time and reason into the message.
      if (singleResponse.Status != 0)
      {
        if (singleResponse.Status == 1)
          throw new MailException(280,
            "The certificate was revoked. The revocation date is: " +
            singleResponse.RevocationTime + ". Reason: " +
            singleResponse.RevocationReason);
        if (singleResponse.Status == 2)
          throw new MailException(280,"Unknown certificate");
      }

      return true;
    }
  }

  /**************************************************/
  /// <exclude/>
  internal sealed class KeyStore
  {
    /**************************************************/
    public KeyStore() {}

    /**************************************************/
    private StoreEntry2 GetCurrentEntry()
    {
      // A selection of -1 or out of range falls back to the first entry, so an unselected store
      // behaves as if entry 0 were chosen. An empty store yields null, which every Has method
      // checks.
      if (selectedIndex >= 0 && selectedIndex < this.entries.Count)
        return (StoreEntry2)this.entries[selectedIndex];
      else
      if (this.entries.Count > 0) return (StoreEntry2)this.entries[0]; else
        return null;
    }

    /**************************************************/
    private StoreEntry2 GetEntry(int index)
    {
      // There is no bounds check; callers pass indexes below entries.Count.
      return (StoreEntry2)this.entries[index];
    }

    /**************************************************/
    public Certificate2 GetCertificate()
    {
      // Fields are tested in a fixed priority, PKCS#12 first and the plain certificate last, so an
      // entry holding several kinds reports only the first one found.
      StoreEntry2 entry = this.GetCurrentEntry();
      if (entry == null) return null; else
      if (entry.pkcs12 != null) return entry.pkcs12.primaryCertificate; else
      if (entry.keyPair != null) return entry.keyPair.certificate; else
      if (entry.dsaEntry != null) return entry.dsaEntry.n; else
      if (entry.ecdsaEntry != null) return entry.ecdsaEntry.K; else
      if (entry.trustEntry != null) return entry.trustEntry.fta; else
        return entry.certificate;
    }

    /**************************************************/
    public void SelectBySubject(string subject)
    {
      // The selection is cleared first. A null, empty or "*" subject, or an empty store, therefore
      // leaves GetCurrentEntry on its first-entry fallback.
      selectedIndex = -1;
      this.subject = subject;
      if (!(subject != null && subject.Length != 0 && !subject.
        Equals("*")) || this.entries.Count == 0
        ) return;
      ObjectList subjects;
      // With a single entry, selection works inside that entry's own certificate lists instead of
      // choosing an entry; each matching branch replaces the entry's current certificate in place.
      if (this.entries.Count == 1)
      {
        if (((StoreEntry2)this.entries[0]).pkcs12 != null)
        {
          Pkcs12Archive2 archive = ((StoreEntry2)this.entries[0]).pkcs12;
          // A negative result from bK is treated as no match and throws MailException 271.
          int index = CertificateBuilder.bK(archive.certificates,subject);
          if (index >= 0)
          {
            // The matching ChainLink becomes primaryCertificate. When its local id is set, the key
            // text GetAlias finds for that id is passed to YH together with primaryKey.
            archive.primaryCertificate =
              new Certificate2((ChainLink)archive.certificates[index]);
            if (!StringUtil.IsNullOrEmpty((string)archive.certLocalIds[index]))
            {
              CertificateBuilder.YH(archive.primaryKey,
                archive.GetAlias((string)archive.certLocalIds[index]));
            }
          }
          else throw new MailException(
            271,"No certificate in the store matches the given subject.");
        }

        // A DSA entry also throws when nothing in its g list matches, and otherwise replaces n.
        if (((StoreEntry2)this.entries[0]).dsaEntry != null)
        {
          DsaEntry dsa = ((StoreEntry2)this.entries[0]).dsaEntry;
          int dsaIndex = CertificateBuilder.bK(dsa.g,subject);
          if (dsaIndex >= 0) dsa.n = new Certificate2((ChainLink)dsa.g[dsaIndex]); else
            throw new MailException(271,
              "No certificate in the store matches the given subject.");
        }

        // A trust entry with no match keeps its current certificate without throwing, unlike the
        // two branches above. On a match, T at the same index supplies the string passed to YH.
        if (((StoreEntry2)this.entries[0]).trustEntry != null)
        {
          BcfksData trust = ((StoreEntry2)this.entries[0]).trustEntry;
          int trustIndex = CertificateBuilder.bK(trust.b,subject);
          if (trustIndex >= 0)
          {
            trust.fta = new Certificate2((ChainLink)trust.b[trustIndex]);
            CertificateBuilder.YH(trust.t,(string)trust.T[trustIndex]);
          }
        }
      }
      else
      {
        // Each entry adds one item per populated field, in the order of these checks; a key-only
        // entry adds a null placeholder so it still occupies a position. The found index is stored
        // as an entry index, so it lines up with entries when each entry contributes exactly one
        // item.
        subjects = new ObjectList();
        for (int entryIndex = 0; entryIndex < this.entries.Count; entryIndex++)
        {
          StoreEntry2 entry = (StoreEntry2)this.entries[entryIndex];
          if (entry.pkcs12 != null)
          {
            subjects.Add((object)entry.pkcs12.primaryCertificate.M);
          }

          if (entry.keyPair != null)
          {
            subjects.Add((object)entry.keyPair.certificate.M);
          }

          if (entry.dsaEntry != null)
          {
            subjects.Add((object)entry.dsaEntry.n.M);
          }

          if (entry.certificate != null)
          {
            subjects.Add((object)entry.certificate.M);
          }

          if (entry.key != null)
          {
            subjects.Add((object)null);
          }

          if (entry.ecdsaEntry != null)
          {
            subjects.Add((object)entry.ecdsaEntry.K);
          }

          if (entry.trustEntry != null)
          {
            subjects.Add((object)entry.trustEntry.fta);
          }
        }

        // A negative result throws but stays in selectedIndex, so later reads fall back to the
        // first entry.
        selectedIndex = CertificateBuilder.bK(subjects,subject);
        if (selectedIndex < 0) throw new MailException(
          271,"No certificate in the store matches the given subject.");
      }
    }

    /**************************************************/
    public byte[] GetPkcs12Data()
    {
      // Returns Defaults.bbw when there is no current entry or the entry is not PKCS#12. Otherwise
      // it returns the archive's rawData, which Load sets to the DER form.
      return this.GetCurrentEntry() == null ||
        this.GetCurrentEntry().pkcs12 == null ?
        Defaults.bbw : this.GetCurrentEntry().pkcs12.rawData;
    }

    /**************************************************/
    public byte[] GetCertificateData()
    {
      // Encodes whatever GetCertificate picks, so the result follows the same priority and
      // selection.
      return this.GetCertificate() == null ? Defaults.bbw : this.GetCertificate().B();
    }

    /**************************************************/
    public byte[] GetKeyBytes() {return storeBytes;}

    /**************************************************/
    public int GetFormatVersion() {return formatVersion;}

    /**************************************************/
    public bool IsEmpty() {return this.entries.Count == 0;}

    /**************************************************/
    public bool HasPkcs12()
    {
      // Each of these tests one field of the current entry, so several can be true for the same
      // entry; GetKey and GetCertificate decide which one wins.
      return this.GetCurrentEntry() != null && this.GetCurrentEntry().pkcs12 != null;
    }

    /**************************************************/
    public bool HasKeyPair()
    {
      return this.GetCurrentEntry() != null && this.GetCurrentEntry().keyPair != null;
    }

    /**************************************************/
    public bool HasKeyEntry()
    {
      return this.GetCurrentEntry() != null && this.GetCurrentEntry().dsaEntry != null;
    }

    /**************************************************/
    public bool HasCertificateOnly()
    {
      return this.GetCurrentEntry() != null && this.GetCurrentEntry().certificate != null;
    }

    /**************************************************/
    public bool HasKeyOnly()
    {
      return this.GetCurrentEntry() != null && this.GetCurrentEntry().key != null;
    }

    /**************************************************/
    public bool HasEcdsaEntry()
    {
      return this.GetCurrentEntry() != null && this.GetCurrentEntry().ecdsaEntry != null;
    }

    /**************************************************/
    public bool HasTrustEntry()
    {
      return this.GetCurrentEntry() != null && this.GetCurrentEntry().trustEntry != null;
    }

    /**************************************************/
    public bool HasRsaKey()
    {
      // The algorithm tests inspect the key GetKey returns, so they follow its priority order.
      return this.GetKey() != null && this.GetKey().IsRsa();
    }

    /**************************************************/
    public bool HasDsaKey()
    {
      return this.GetKey() != null && this.GetKey().IsDsa();
    }

    /**************************************************/
    public bool HasEcdsaKey()
    {
      return this.GetKey() != null && this.GetKey().IsEc();
    }

    /**************************************************/
    public bool HasEcKey()
    {
      // True whenever a key exists and reports a private part, whatever its algorithm.
      return this.GetKey() != null && this.GetKey().HasPrivateKey();
    }

    /**************************************************/
    public System.Security.Cryptography.RSAParameters ExportRsaPublic()
    {
      // Both RSA exports require GetKey to return an RSA key and throw MailException 288
      // otherwise.
      if (!HasRsaKey()) throw new MailException(288,"Cannot export RSA key.");
      return this.GetKey().GetRsaPublicParameters();
    }

    /**************************************************/
    public System.Security.Cryptography.RSAParameters ExportRsaPrivate()
    {
      if (!HasRsaKey()) throw new MailException(288,"Cannot export RSA key.");
      return this.GetKey().GetRsaPrivateParameters();
    }

    /**************************************************/
    public System.Security.Cryptography.DSAParameters ExportDsaPrivate()
    {
      // Both DSA exports require GetKey to return a DSA key and throw MailException 288 otherwise.
      if (!this.HasDsaKey()) throw new MailException(288,"Cannot export DSA key.");
      return this.GetKey().GetDsaPrivateParameters();
    }

    /**************************************************/
    public System.Security.Cryptography.DSAParameters ExportDsaPublic()
    {
      if (!this.HasDsaKey()) throw new MailException(288,"Cannot export DSA key.");
      return this.GetKey().GetDsaPublicParameters();
    }

    /**************************************************/
    public AsymmetricKeyPair GetKey()
    {
      // The priority differs from GetCertificate. A bare key comes first, then PKCS#12, key pair,
      // DSA entry, a plain certificate's v value, ECDSA and trust entries. Null is returned when
      // nothing applies.
      if (this.HasKeyOnly())
      {
        return this.GetCurrentEntry().key;
      }
      else
      if (HasPkcs12())
      {
        return this.GetCurrentEntry().pkcs12.primaryKey;
      }
      else
      if (HasKeyPair())
      {
        return this.GetCurrentEntry().keyPair.key;
      }
      else
      if (HasKeyEntry())
      {
        return this.GetCurrentEntry().dsaEntry.n.v;
      }
      else
      if (HasCertificateOnly())
      {
        // This is the same value LinkPrivateKeys compares public keys against.
        return this.GetCurrentEntry().certificate.v;
      }
      else
      if (this.HasEcdsaEntry())
      {
        return this.GetCurrentEntry().ecdsaEntry.t;
      }
      else
      if (this.HasTrustEntry())
      {
        return this.GetCurrentEntry().trustEntry.t;
      }

      return null;
    }

    /**************************************************/
    public void Reset()
    {
      // Clears entries, the imported bytes and text, the friendly name and the selection.
      this.entries.Clear();
      this.subject = "";
      storeBytes = Defaults.bbw;
      storeText = "";
      friendlyName.L();
      selectedIndex = -1;
    }

    /**************************************************/
    public void ImportBase64(string data) {this.ImportData(ByteSlicer.GetDefaultBytes(data));}

    /**************************************************/
    public void ImportData(byte[] data) {this.ImportWithPassword(data,"");}

    /**************************************************/
    public void ImportWithPassword(byte[] data,string password)
    {
      // One-element arrays act as out parameters. ParseInputData adds entries to this store and
      // reports whether the input was text and which format version it had.
      int[] version = new int[1];
      bool[] isText = new bool[1];
      CertificateBuilder.ParseInputData(this,data,password,this.friendlyName,isText,version);
      formatVersion = version[0];
      // For text input, storeText keeps the decoded string and storeBytes becomes what
      // CertificateBuilder.Rp returns for it; binary input is stored as given.
      if (isText[0])
      {
        storeText = ByteSlicer.GetDefaultString(data);
        storeBytes = CertificateBuilder.Rp(storeText);
      }
      else
      {
        storeBytes = data;
      }
    }

    /**************************************************/
    public void AddEntry(StoreEntry2 entry) {this.entries.Add((object)entry);}

    /**************************************************/
    public void AddKey(AsymmetricKeyPair key)
    {
      // Wraps a bare key in its own entry, which HasKeyOnly and GetKey then pick before any other
      // field.
      StoreEntry2 entry = new StoreEntry2();
      entry.key = key;
      this.entries.Add((object)entry);
    }

    /**************************************************/
    public void RemoveKey(string name)
    {
      // Only the first entry whose key's GetName equals name is removed, and returning right away
      // avoids stepping over shifted indexes. Entries without a key are skipped, and an unknown
      // name changes nothing.
      for (int index = 0; index < this.entries.Count; index++)
      {
        StoreEntry2 entry = (StoreEntry2)this.entries[index];
        if (entry.key != null && entry.key.GetName().Equals(name))
        {
          this.entries.RemoveAt(index);
          return;
        }
      }
    }

    /**************************************************/
    public AsymmetricKeyPair FindKey(string name)
    {
      // The first match wins; null is returned when no key has that name.
      for (int index = 0; index < this.entries.Count; index++)
      {
        StoreEntry2 entry = (StoreEntry2)this.entries[index];
        if (entry.key != null && entry.key.GetName().Equals(name)) return entry.key;
      }

      return null;
    }

    /**************************************************/
    public ObjectList GetCertificates()
    {
      // This ignores the selection and walks every entry. Each entry contributes through one
      // branch, chosen in this order. Archive, DSA and trust entries add every certificate in
      // their lists, wrapped in new Certificate2 objects; the others add their stored certificate
      // object.
      ObjectList list = new ObjectList();
      for (int index = 0; index < this.entries.Count; index++)
      {
        StoreEntry2 entry = (StoreEntry2)this.entries[index];
        if (entry.pkcs12 != null)
        {
          for (int certIndex = 0; certIndex < entry.pkcs12.certificates.Count; certIndex++)
          {
            list.Add((object)new Certificate2((ChainLink)entry.pkcs12.certificates[certIndex]));
          }
        }
        else
        if (entry.dsaEntry != null)
        {
          for (int dsaIndex = 0; dsaIndex < entry.dsaEntry.g.Count; dsaIndex++)
          {
            list.Add((object)new Certificate2((ChainLink)entry.dsaEntry.g[dsaIndex]));
          }
        }
        else
        if (entry.certificate != null)
        {
          list.Add((object)entry.certificate);
        }
        else
        if (entry.keyPair != null)
        {
          list.Add((object)entry.keyPair.certificate);
        }
        else
        if (entry.ecdsaEntry != null && entry.ecdsaEntry.K != null)
        {
          list.Add((object)entry.ecdsaEntry.K);
        }
        else
        if (entry.trustEntry != null)
        {
          for (int trustIndex = 0; trustIndex < entry.trustEntry.b.Count; trustIndex++)
          {
            list.Add((object)new Certificate2((ChainLink)entry.trustEntry.b[trustIndex]));
          }
        }
      }

      return list;
    }

    /**************************************************/
    public string GetFriendlyName() {return this.friendlyName.T();}

    /**************************************************/
    public void ResolveCertificate()
    {
      // Only PKCS#12 entries are touched; EnsurePrimaryKey fills primaryKey from the first private
      // key when Load linked none by local id.
      if (HasPkcs12()) this.GetCurrentEntry().pkcs12.EnsurePrimaryKey();
    }

    /**************************************************/
    public bool LinkPrivateKeys()
    {
      // Pairs each entry holding a private key with every certificate-only entry whose public key
      // matches. A matching certificate entry receives a new KeyCertificatePair and loses its
      // certificate field, so it cannot match again; the key entry stays in the list. Returns true
      // if at least one pair was formed.
      bool linked = false;
      for (int keyIndex = 0; keyIndex < this.entries.Count; keyIndex++)
      {
        if (this.GetEntry(keyIndex).key != null && this.GetEntry(keyIndex).key.HasPrivateKey())
        {
          // Matching compares the key's public half against each certificate's v value.
          AsymmetricKeyPair publicKey = this.GetEntry(keyIndex).key.GetPublicPair();
          for (int certIndex = 0; certIndex < this.entries.Count; certIndex++)
          {
            if (this.GetEntry(certIndex).certificate != null && this.GetEntry(
              certIndex).certificate.v.HasSamePublicKey(publicKey))
            {
              KeyCertificatePair pair = new KeyCertificatePair();
              pair.key = this.GetEntry(keyIndex).key;
              pair.certificate = this.GetEntry(certIndex).certificate;
              this.GetEntry(certIndex).keyPair = pair;
              this.GetEntry(certIndex).certificate = null;
              linked = true;
            }
          }
        }
      }

      return linked;
    }

    /**************************************************/
    private ObjectList entries = new ObjectList();

    /**************************************************/
    private string subject = "";

    /**************************************************/
    private byte[] storeBytes = Defaults.bbw;

    /**************************************************/
    private string storeText = "";

    /**************************************************/
    private TextBuffer3 friendlyName = new TextBuffer3();

    /**************************************************/
    private int selectedIndex = -1;

    /**************************************************/
    private int formatVersion = -1;
  }

  /**************************************************/
  internal sealed class StoreEntry2
  {
    /// <summary>
    /// A bare key, set by AddKey; RemoveKey, FindKey and LinkPrivateKeys look only at this field.
    /// </summary>
    public AsymmetricKeyPair key = null;

    /// <summary>
    /// A certificate without a key; LinkPrivateKeys clears it when it moves the certificate into
    /// keyPair.
    /// </summary>
    public Certificate2 certificate = null;

    /// <summary>
    /// A parsed archive whose primaryCertificate and primaryKey stand for this entry in the
    /// getters.
    /// </summary>
    public Pkcs12Archive2 pkcs12 = null;

    /// <summary>
    /// A certificate joined with its private key by LinkPrivateKeys.
    /// </summary>
    public KeyCertificatePair keyPair = null;

    /// <summary>
    /// SelectBySubject and GetCertificates search its g list; SelectBySubject replaces n on a
    /// match.
    /// </summary>
    public DsaEntry dsaEntry = null;

    public EcdsaEntry ecdsaEntry = null;

    /// <summary>
    /// SelectBySubject searches b, replaces fta and reads T at the matching index.
    /// </summary>
    public BcfksData trustEntry = null;

    public byte[] rawData = Defaults.bbw;
  }

  /**************************************************/
  internal sealed class KeyCertificatePair
  {
    /// <summary>
    /// Taken from a certificate-only entry by LinkPrivateKeys.
    /// </summary>
    public Certificate2 certificate = null;

    /// <summary>
    /// The private key whose public half matched certificate.
    /// </summary>
    public AsymmetricKeyPair key = null;
  }

  /**************************************************/
  /// <exclude/>
  internal sealed class Pkcs12Archive2
  {
    /**************************************************/
    public void Load(byte[] data,string password)
    {
      // Null or empty input returns without error and leaves the archive empty.
      if (data == null || data.Length == 0) return;
      // Input not recognised as DER is first passed through StringUtil.Decode, so rawData below
      // always holds the decoded form.
      if (!ByteSlicer.IsDer(data)) {data = StringUtil.Decode(1,data);}
      // Stored before parsing because DecryptWithFallback and DecryptData read it while the bags
      // are decrypted.
      this.password = password;
      AuthenticatedSafe authSafe = new AuthenticatedSafe();
      authSafe.P(data);
      BagList bagList = new BagList();
      // Bags are read only when the outer content is an octet string; otherwise the list stays
      // empty and the certificate check below throws.
      if (authSafe.b.R.W is OctetStringHolder)
      {
        bagList.P(((OctetStringHolder)authSafe.b.R.W).fpj);
      }
      // Each content item is either plain data, parsed directly, or encrypted data, decrypted with
      // its algorithm identifier first; items of other kinds are skipped.
      for (int bagIndex = 0; bagIndex < bagList.V(); bagIndex++)
      {
        SafeBagEntry entry = (SafeBagEntry)bagList.U(bagIndex);
        if (entry.R.W is OctetStringHolder)
        {
          this.ParseSafeContents(((OctetStringHolder)entry.R.W).fpj);
        }
        else
        if (entry.R.W is EncryptedDataHolder)
        {
          EncryptedDataHolder encrypted = (EncryptedDataHolder)entry.R.W;
          string algorithmOid = encrypted.t.N.M.M;
          Asn1Element parameters = encrypted.t.N.ixd;
          byte[] decrypted = this.DecryptWithFallback(encrypted.t.v.fpj,algorithmOid,parameters);
          this.ParseSafeContents(decrypted);
        }
      }

      this.rawData = data;
      // The first certificate found becomes primary whichever one has a key; an archive without
      // certificates throws.
      this.primaryCertificate = this.certificates.Count == 0 ?
        null : new Certificate2((ChainLink)this.certificates[0]);
      if (this.primaryCertificate == null) throw new MailException("error");
      // The first certificate whose local id matches a key's local id supplies primaryKey; without
      // a match, primaryKey stays null until EnsurePrimaryKey.
      for (int idIndex = 0; idIndex < this.certLocalIds.Count; idIndex++)
      {
        if (!StringUtil.IsNullOrEmpty(this.GetAlias((string)this.certLocalIds[idIndex])))
        {
          this.primaryKey = new AsymmetricKeyPair();
          CertificateBuilder.YH(this.primaryKey,this.GetAlias((string)this.certLocalIds[idIndex]));
          return;
        }
      }
    }

    /**************************************************/
    public void EnsurePrimaryKey()
    {
      // Falls back to the first private key; does nothing when a key is already set or none was
      // parsed.
      if (this.primaryKey == null && this.privateKeys.Count > 0)
      {
        this.primaryKey = new AsymmetricKeyPair();
        CertificateBuilder.YH(this.primaryKey,(string)this.privateKeys[0]);
      }
    }

    /**************************************************/
    private void ParseSafeContents(byte[] data)
    {
      // Appends to parallel lists that share indexes: certificates, certLocalIds and
      // certFriendlyNames form one group, and privateKeys, keyLocalIds and keyFriendlyNames the
      // other, which GetAlias relies on.
      SafeBagList2 bags = new SafeBagList2();
      bags.P(data);
      for (int bagIndex = 0; bagIndex < bags.V(); bagIndex++)
      {
        SafeBag2 bag = (SafeBag2)((bags.U(bagIndex)));
        if (bag.P.W is AttributeTypeValue)
        {
          AttributeTypeValue certBag = (AttributeTypeValue)bag.P.W;
          // 1.2.840.113549.1.9.22.1 is the PKCS#9 x509Certificate type; certificate bags of any
          // other type are ignored.
          if (certBag.b.M.Equals("1.2.840.113549.1.9.22.1"))
          {
            ChainLink certificate = new ChainLink();
            certificate.P(((CertificateData)certBag.t.W).fpj);
            // 1.2.840.113549.1.9.21 is localKeyId and 1.2.840.113549.1.9.20 is friendlyName; a
            // missing attribute is stored as an empty string so the lists stay aligned.
            this.certLocalIds.Add((object)this.GetAttributeValue(bag.ixb.fpp,
              "1.2.840.113549.1.9.21"));
            this.certFriendlyNames.Add((object)this.GetAttributeValue(bag.ixb.fpp,
              "1.2.840.113549.1.9.20"));
            this.certificates.Add((object)certificate);
          }
        }
        else
        if (bag.P.W is KeyBag)
        {
          // Key bags go through ExtractPrivateKey and are kept as PEM text under the PRIVATE KEY
          // label.
          this.keyLocalIds.Add((object)this.GetAttributeValue(bag.ixb.fpp,
            "1.2.840.113549.1.9.21"));
          this.keyFriendlyNames.Add((object)this.GetAttributeValue(bag.ixb.fpp,
            "1.2.840.113549.1.9.20"));
          this.privateKeys.Add((object)ByteSlicer.GetDefaultString(ByteSlicer.ToPem(
            this.ExtractPrivateKey((KeyBag)bag.P.W),"PRIVATE KEY")));
        }
      }
    }

    /**************************************************/
    private string GetAttributeValue(ObjectList attributes,string oid)
    {
      // Returns the value of the first attribute with this OID and a handled encoding; anything
      // else yields an empty string.
      for (int index = 0; index < attributes.Count; index++)
      {
        Attribute3 attribute = (Attribute3)attributes[index];
        if (attribute.b.M.Equals(oid))
        {
          Asn1Element value = attribute.n.U(0);
          byte[] bytes = value.fpj;
          // A localKeyId held in an OCTET STRING (tag 4) is read as a big-endian integer and
          // written in decimal, so bytes 00 00 00 01 become "1". Certificate and key ids are
          // compared only in this string form.
          if (oid.Equals("1.2.840.113549.1.9.21") && value.N == 4)
          {
            return StringUtil.ReadBigEndianInt(bytes,0,bytes.Length).ToString() ?? "";
          }
          // A friendlyName held in a BMPString (tag 30) is decoded as UTF-16BE, and trailing NUL
          // characters are removed one at a time, so "Key\0\0" becomes "Key".
          if (oid.Equals("1.2.840.113549.1.9.20") && value.N == 30)
          {
            string name = StringUtil.GetCharsetString(bytes,"UTF-16BE");
            for (; name.Length > 0 && name[name.Length - 1] == 0;
              name = ByteSlicer.Slice(name,0,name.Length - 1))
            {
            }

            return name;
          }
        }
      }

      return "";
    }

    /**************************************************/
    private byte[] DecryptWithFallback(byte[] data,string algorithmOid,Asn1Element parameters)
    {
      // An empty password and a single NUL character count as interchangeable blanks. With a blank
      // password, a failed or rejected first result triggers one retry with the other blank, and
      // the field is restored afterwards. Example: "" throws, the retry with "\0" passes the Ty
      // check, so those bytes are returned and the first error is dropped.
      byte[] result = null;
      System.Exception firstError = null;
      try
      {
        result = this.DecryptData(data,algorithmOid,parameters);
      }
      catch (System.Exception ex)
      {
        // With a non-blank password, the first error propagates unchanged.
        if (!(this.password.Equals("") || this.password.Equals("\0"))) throw;
        firstError = ex;
      }
      if ((this.password.Equals("") || this.password.Equals("\0"))
          && (firstError != null || !SignatureWriter.Ty(result))) {
        string savedPassword = this.password;
        try
        {
          this.password = this.password.Equals("")
            ? "\0" : "";
          byte[] retry = this.DecryptData(data,algorithmOid,parameters);
          if (SignatureWriter.Ty(retry)) {result = retry; firstError = null;}
        }
        catch (System.Exception)
        {
        }
        finally
        {
          this.password = savedPassword;
        }
      }

      // The first exception is rethrown only when the retry did not succeed; when the first call
      // returned bytes that failed the check and the retry also failed, those first bytes are
      // returned.
      if (firstError != null) throw firstError;
      return result;
    }

    /**************************************************/
    private byte[] DecryptData(byte[] data,string algorithmOid,Asn1Element parameters)
    {
      int keyBits;
      byte[] encodedParams;
      AlgorithmIdentifier2 algorithm;
      Pkcs12KeyDerivation derivation;
      // 1.2.840.113549.1.5.13 is PBES2, whose parameters hold a key-derivation part followed by a
      // cipher part.
      if (algorithmOid.Equals("1.2.840.113549.1.5.13"))
      {
        SignatureWriter pbesParams = new SignatureWriter(parameters.fpj);
        SignatureWriter kdfParams = pbesParams.T(0).T(1);
        byte[] salt = kdfParams.o();
        int iterations = kdfParams.W();
        // PBKDF2 parameters may carry an optional key length between the iteration count and the
        // PRF; that value is read and dropped so the next read reaches the PRF identifier.
        if (kdfParams.TP() == 2)
        {
          kdfParams.W();
        }

        string hashName = kdfParams.G().Ta();

        SignatureWriter cipherParams = pbesParams.T(1);
        string cipherName = cipherParams.Ta();
        byte[] iv = cipherParams.o();
        // Only hmacWithSHA256 (1.2.840.113549.2.9) is accepted as the PRF; any other throws
        // MailException 271.
        if (hashName.Equals("1.2.840.113549.2.9"))
        {
          hashName = "hmacsha256";
        }
        else
        {
          throw new MailException(271,
            "Cannot open certificate store: The specified " +
            "hash algorithm is not supported for PBES2, oid=" + hashName);
        }

        // The cipher OID maps to AES-256-CBC, AES-128-CBC or DES-EDE3-CBC; any other throws.
        if (cipherName.Equals("2.16.840.1.101.3.4.1.42"))
        {
          cipherName = "AES-256-CBC";
        }
        else
        if (cipherName.Equals("2.16.840.1.101.3.4.1.2"))
        {
          cipherName = "AES-128-CBC";
        }
        else
        if (cipherName.Equals("1.2.840.113549.3.7"))
        {
          cipherName = "DES-EDE3-CBC";
        }
        else
        {
          throw new MailException(271,
            "Cannot open certificate store: The specified " +
            "encryption algorithm is not supported for PBES2, oid=" +
            cipherName);
        }

        // Uses the current password, which DecryptWithFallback may have swapped for the other
        // blank value.
        return CertificateBuilder.DecryptWithCipher(data,this.password,cipherName,salt,false,hashName,iterations,iv);
      }
      else
      {
        // The PKCS#12 OIDs 1.2.840.113549.1.12.1.1 to .6 fix the key size: 128 or 40 bits for RC4,
        // 192 or 128 for triple DES, 128 or 40 for RC2. An unrecognised OID keeps 0 and ends at
        // the Defaults.bbw return at the bottom.
        keyBits = 0;
        if (algorithmOid.Equals("1.2.840.113549.1.12.1.1"))
        {
          keyBits = 128;
        }
        else
        if (algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
        {
          keyBits = 40;
        }
        else
        if (algorithmOid.Equals("1.2.840.113549.1.12.1.3"))
        {
          keyBits = 192;
        }
        else
        if (algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
        {
          keyBits = 128;
        }
        else
        if (algorithmOid.Equals("1.2.840.113549.1.12.1.5"))
        {
          keyBits = 128;
        }
        else
        if (algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
        {
          keyBits = 40;
        }

        // The parameters are re-encoded and parsed as an algorithm identifier whose parts feed the
        // key derivation, along with the SHA1 name and the password.
        encodedParams = parameters.n();
        algorithm = new AlgorithmIdentifier2();
        algorithm.P(encodedParams);
        derivation = new Pkcs12KeyDerivation();
        derivation.I(algorithm.M.fpj);
        derivation.B("SHA1");
        derivation.c(this.password);
        try
        {
          // The key length is keyBits / 8, so 192 bits gives 24 bytes and 40 bits gives 5; the IV
          // is always 8 bytes.
          byte[] key = derivation.a(algorithm.N.M,keyBits / 8);
          byte[] ivBytes = derivation.H(algorithm.N.M,8);
          System.Security.Cryptography.ICryptoTransform transform = null;
          if (algorithmOid.Equals("1.2.840.113549.1.12.1.1") ||
              algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
          {
            // When Defaults.bce is set, RC4 is refused with a CryptographicException, which the
            // catch below reports as the wrong-password error.
            if (Defaults.bce) throw new
              System.Security.Cryptography.CryptographicException(
              "Error decrypting. RC4 is not " +
              "supported in FIPS compliance mode.");
            return Rc4Unsupported.Decrypt(data,key);
          }
          else
          {
            System.Security.Cryptography.SymmetricAlgorithm cipher;
            // Triple DES and RC2 both decrypt in CBC mode with PKCS7 padding; RC2 also gets its
            // key size set to keyBits.
            if (algorithmOid.Equals("1.2.840.113549.1.12.1.3") ||
                algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
            {
              cipher = CipherFactory.CreateSymmetric(
                "3des");
              CipherFactory.SetPadding(cipher,
                System.Security.Cryptography.PaddingMode.PKCS7);
              CipherFactory.SetMode(cipher,
                System.Security.Cryptography.CipherMode.CBC);
              transform = cipher.CreateDecryptor(
                key,ivBytes);
              return transform.TransformFinalBlock(data,0,data.Length);
            }
            else
            if (algorithmOid.Equals("1.2.840.113549.1.12.1.5") ||
                algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
            {
              cipher = CipherFactory.CreateSymmetric(
                "rc2");
              CipherFactory.SetPadding(cipher,
                System.Security.Cryptography.PaddingMode.PKCS7);
              CipherFactory.SetMode(cipher,
                System.Security.Cryptography.CipherMode.CBC);
              CipherFactory.SetKeySize(cipher,keyBits);
              transform = cipher.CreateDecryptor(
                key,ivBytes);
              return transform.TransformFinalBlock(data,0,data.Length);
            }
          }
        }
        catch (System.Exception ex)
        {
          // Every failure in derivation or decryption, including a padding error from a wrong
          // password, becomes MailException 271 with the original as the inner exception.
          throw new MailException(ex,271,
            "Cannot open certificate store: The specified " +
            "password is not correct.");
        }
      }

      return Defaults.bbw;
    }

    /**************************************************/
    public string GetAlias(string localId)
    {
      // Maps a local id to the PEM key at the same index; the first match wins. An empty result
      // means no key, which callers test with IsNullOrEmpty.
      for (int index = 0; index < this.keyLocalIds.Count; index++)
      {
        string id = (string)this.keyLocalIds[index];
        if (id.Equals(localId)) return (string)this.privateKeys[index];
      }

      return "";
    }

    /**************************************************/
    private byte[] ExtractPrivateKey(KeyBag keyBag)
    {
      byte[] decrypted = null;
      PrivateKeyInfo keyInfo;
      // A null bag leaves decrypted null, so the parse below fails and raises MailException 500.
      if (keyBag != null)
      {
        string algorithmOid = keyBag.T.M.M;
        Asn1Element parameters = keyBag.T.ixd;
        decrypted = this.DecryptWithFallback(keyBag.t.fpj,algorithmOid,parameters);
      }

      keyInfo = new PrivateKeyInfo();
      try
      {
        keyInfo.P(decrypted);
      }
      catch (System.Exception)
      {
        throw new MailException(500,"Private key could not be parsed.");
      }

      // The OID of the decrypted PrivateKeyInfo chooses how the key is re-encoded and is kept in
      // keyAlgorithm.
      this.keyAlgorithm = keyInfo.g.M.M;

      // rsaEncryption is rebuilt with t.M set to 0 and only the algorithm OID copied, so algorithm
      // parameters are not carried over.
      if (this.keyAlgorithm.Equals("1.2.840.113549.1.1.1"))
      {
        byte[] rsaKey = ByteSlicer.CopyOf(keyInfo.ixw.fpj);
        keyInfo = new PrivateKeyInfo();
        keyInfo.t.M = 0;
        keyInfo.g.M.M = this.keyAlgorithm;
        keyInfo.ixw.fpj = rsaKey;
        return ByteSlicer.CopyOf(keyInfo.n());
      }
      else
      if (this.keyAlgorithm.Equals("1.2.840.10040.4.1"))
      {
        // DSA here, and EC (1.2.840.10045.2.1) below, keep the whole algorithm identifier g, so
        // domain parameters or the curve survive the rebuild.
        byte[] dsaKey = ByteSlicer.CopyOf(keyInfo.ixw.fpj);

        PrivateKeyInfo dsaInfo = new PrivateKeyInfo();
        dsaInfo.t.M = 0;
        dsaInfo.g = keyInfo.g;
        dsaInfo.ixw.fpj = dsaKey;
        return ByteSlicer.CopyOf(dsaInfo.n());
      }
      else
      if (this.keyAlgorithm.Equals("1.2.840.10045.2.1"))
      {
        byte[] ecKey = ByteSlicer.CopyOf(keyInfo.ixw.fpj);

        PrivateKeyInfo ecInfo = new PrivateKeyInfo();
        ecInfo.t.M = 0;
        ecInfo.g = keyInfo.g;
        ecInfo.ixw.fpj = ecKey;
        return ByteSlicer.CopyOf(ecInfo.n());
      }
      else
      if (this.keyAlgorithm.Equals("1.3.101.112") || this.keyAlgorithm.Equals(
        "1.3.101.113"))
      {
        byte[] edKey = ByteSlicer.CopyOf(keyInfo.ixw.fpj);
        PrivateKeyInfo edInfo = new PrivateKeyInfo();
        edInfo.t.M = 1;
        edInfo.g = keyInfo.g;
        edInfo.ixw.fpj = edKey;
        // When the source has no public key, one is derived from the private key bytes through
        // EcPublicParams and written by publicWriter.f with 129 before being copied into the new
        // structure.
        if (keyInfo.ixx == null || keyInfo.ixx.Length == 0)
        {
          EcPublicParams publicParams = new EcPublicParams();
          publicParams.n(keyInfo.g.M.M);
          SignatureWriter keyReader = new SignatureWriter(edKey);
          publicParams.fla = keyReader.o();
          publicParams.L();
          SignatureWriter publicWriter = new SignatureWriter();
          publicWriter.f(publicParams.fkz,129);
          keyInfo.ixx = publicWriter.Tm();
        }

        edInfo.ixx = keyInfo.ixx;
        return ByteSlicer.CopyOf(edInfo.n());
      }
      else
      {
        // Any other algorithm yields null.
        return null;
      }
    }

    /**************************************************/
    public ObjectList certificates = new ObjectList();

    /**************************************************/
    public ObjectList certLocalIds = new ObjectList();

    /**************************************************/
    public ObjectList certFriendlyNames = new ObjectList();

    /**************************************************/
    public ObjectList privateKeys = new ObjectList();

    /**************************************************/
    public ObjectList keyLocalIds = new ObjectList();

    /**************************************************/
    public ObjectList keyFriendlyNames = new ObjectList();

    /**************************************************/
    public byte[] rawData = Defaults.bbw;

    /**************************************************/
    public Certificate2 primaryCertificate = null;

    /**************************************************/
    public AsymmetricKeyPair primaryKey = null;

    /**************************************************/
    private string password = "";

    /**************************************************/
    private string keyAlgorithm = "";
  }
}
