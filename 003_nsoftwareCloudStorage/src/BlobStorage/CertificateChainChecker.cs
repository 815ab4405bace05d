using System;
using System.Collections;

namespace BlobStorage {
  internal sealed class CertificateChainChecker : CertEventSink {

    public CertificateChainChecker() {
    }
    /* *
     * A flag indicating whether the search of the Machine Store should be
     * performed.  This defaults to true.
     * */
    public void SetSearchMachineStore(bool searchMachine) {
      searchMachineStore = searchMachine;
    }
    public int CheckChainWithFlags(CertificateHandle2 cert, string caCertPaths, int flags) {
      certFlags = flags;
      return CheckChain(cert, caCertPaths);
    }
    public int CheckChain(CertificateHandle2 cert, string caCertPaths) {
      resolved = false;
      trustStatus = 0;
      CertStoreManager store = new CertStoreManager(this, this, true);
      store.SetCaCertFilePaths(caCertPaths);
      TaskHelper.H<string>(store.ConfigureAsync("SearchMachineStore=" + searchMachineStore.ToString()));
      store.SetCurrentCert(cert);
      TaskHelper.H<string>(store.EvaluateChain());
      return trustStatus;
    }
    public void SetCertList(ObjectList certs) {
      this.certList = certs;
    }
    public ObjectList GetCertList() {
      if (storeCerts == null) {
        InitOidMap();
        CertStoreManager store = new CertStoreManager(this, this);
        storeCerts = new Hashtable();
        store.useInternalApi = true;
        store.SetCertData(StringUtil.Pd("Root"));
        store.SetStoreLocation(1);
        TaskHelper.H<string>(store.ListStoreCerts());
        TaskHelper.a(store.InitializeAsync());
        store.SetCertData(StringUtil.Pd("Root"));
        store.SetStoreLocation(0);
        TaskHelper.H<string>(store.ListStoreCerts());
      }

      ObjectList ret = new ObjectList();
      IEnumerator ie = storeCerts.Keys.GetEnumerator();
      while (ie.MoveNext()) 
        ret.Add(storeCerts[ie.Current]);
      return ret;
    }
    private int trustStatus = 0;
    private Hashtable storeCerts = null;
    private int certFlags = 0;
    private ObjectList certList = null;
    private bool resolved = false;
    private bool searchMachineStore = true;

    public void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int status, int trustFlags) {
      if (resolved) return;
      trustStatus = status;

      if ((certFlags&16) == 16) {
        if (certSubject.Equals(certIssuer))
          trustStatus &= ~32;
      }
      if ((certFlags&1) == 1)
        trustStatus &= ~1;
      if (this.certList != null && !resolved) {
        for (int i=0; i<this.certList.Count; i++) {
          CertificateHandle2 cert = (CertificateHandle2)certList.r(i);
          try {
            if (MatchesCandidate(certEncoded, certSubject, certIssuer, certSerialNumber, cert)) {
              resolved = true;
              trustStatus &= ~32;
              break;
            }
            else if (cert.Bk().Equals(certIssuer)) {
              if (CertificateBuilder.VerifyCertificate(new CertificateHandle2(certEncoded).Bp(), cert.Bp())) {
                bool ok = true;
                if (cert.Bk().Equals(cert.BH()))   
                  ok = CertificateBuilder.VerifyCertificate(cert.Bp(), cert.Bp());
                if (ok) {
                  resolved = true;
                  trustStatus &= ~32;
                }
                break;
              }
            }
          }
          catch (Exception) {}
        }
      }
    }
    public void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey) {
      if (!storeCerts.ContainsKey(certSubject))
        storeCerts[certSubject] = EncodeDistinguishedName(certSubject);
    }
    public void FireError(int errorCode, string description) {
    }
    public void FireKeyList(string keyContainer, int keyType, string algId, int keyLength) {
    }
    public void FireStoreList(string certStore) {
    }
    public void FireLog(int logLevel, string message, string logType) {
    }

    private byte[] EncodeDistinguishedName(string certData) {
      SignatureWriter sequence = new SignatureWriter();
      HeaderWriter idName = new HeaderWriter();
      HeaderWriter idValue = new HeaderWriter();
      bool firstPass = true;
      bool insideQuote = false;
      bool saveValue = false;
      for (int i=0; i < certData.Length; i++) {
        char c = certData[i];
        if (firstPass) {
          if (c == '=') {
            firstPass = false;
          }
          else if (c != ' ') {
            idName.pq(c);
          }
        }
        else {
          if (insideQuote) {
            if (c == '"') {
              insideQuote = false;
            }
            else {
              idValue.pq(c);
            }
          }
          else {
            if (c == '"') {
              insideQuote = true;
            }
            else if (c == ',') {
              firstPass = true;
              saveValue = true;
            }
            else {
              idValue.pq(c);
            }
          }
          if (i == (certData.Length-1)) {
            saveValue = true;
          }

          if (saveValue) { 
            SignatureWriter s = EncodeAttribute(idName.I(), idValue.I());
            SignatureWriter s2 = WrapInSet(s);
            sequence.TE(s2);
            idValue.pF(0);
            idName.pF(0);
            saveValue = false;
          }
        }
      }
      sequence.Q(48);
      return sequence.Tm();
    }

    private SignatureWriter WrapInSet(SignatureWriter attribute) {
      SignatureWriter set = new SignatureWriter();
      set.Q(49);
      set.TE(attribute);
      return set;
    }

    private SignatureWriter EncodeAttribute(string name, string value) { 
      SignatureWriter attribute = new SignatureWriter();
      string oid = LookupOid(name);
      attribute.d(oid, 6);
      attribute.W(ByteSlicer.GetDefaultBytes(value), GetStringTag(oid));
      attribute.Tn();
      return attribute;
    }
    private Hashtable oidMap;
    private string LookupOid(string name) {
      string oid = (string)oidMap[name];
      if (oid == null) oid = name;
      return oid;
    }
    private int GetStringTag(string oid) { 
      if (oid.Equals("2.5.4.6") || oid.Equals("2.5.4.5") || oid.Equals("1.2.840.113549.1.9.8"))
        return 19;
      if (oid.Equals("1.2.840.113549.1.9.1") || oid.Equals("0.9.2342.19200300.100.1.2.25") || 
          oid.Equals("0.9.2342.19200300.100.1.3") || oid.Equals("1.2.840.113549.1.9.2")) 
        return 22;
      return 12;
    }
    private void InitOidMap() {
      oidMap = new Hashtable();
      oidMap["E"] = "1.2.840.113549.1.9.1";
      oidMap["DC"] = "0.9.2342.19200300.100.1.2.25";
      oidMap["CN"] = "2.5.4.3";
      oidMap["C"] = "2.5.4.6";
      oidMap["L"] = "2.5.4.7";
      oidMap["S"] = "2.5.4.8";
      oidMap["STREET"] = "2.5.4.9";
      oidMap["O"] = "2.5.4.10";
      oidMap["OU"] = "2.5.4.11";
      oidMap["T"] = "2.5.4.12";
      oidMap["PostalCode"] = "2.5.4.17";
      oidMap["SERIALNUMBER"] = "2.5.4.5";
      oidMap["UNSTRUCTUREDNAME"] = "1.2.840.113549.1.9.2";
      oidMap["UNSTRUCTUREDADDRESS"] = "1.2.840.113549.1.9.8";
    }
    private bool MatchesCandidate(byte[] subjectData, string subject, string issuer, string serialNumber, CertificateHandle2 certCandidate) {
      string candidateSubject = certCandidate.Bk();
      string candidateIssuer = certCandidate.BH();
      string candidateSerial = certCandidate.cE();
      if (subject.Equals(candidateSubject) && issuer.Equals(candidateIssuer) &&
          serialNumber.Equals(candidateSerial)) {
        string candidateHash = certCandidate.cY();
        string subjectHash = new CertificateHandle2(subjectData).cY();
        if (subjectHash == candidateHash) return true;
      }
      return false;
    }
  }
}
