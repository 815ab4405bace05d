/*
 * Parses a TLS ServerHello, checks certificate trust through a certificate manager whose callbacks
 * report back into this code, and builds and checks OCSP requests and responses. ServerHello.Parse
 * reads the fixed fields and raw extensions, and its getters look up the supported_versions and
 * ALPN extensions. OcspCertificateStore hands itself to a CertificateManager, and the
 * FireCertChain and FireCertList callbacks fill its trust status and root-name cache.
 * OcspClient.EncodeRequest builds one CertificateId2 per requested certificate and keeps them in
 * requestIds. ParseResponse decodes the response into SingleResponse2 items, verifies the
 * signature and nonce, and matches each item against those ids. EncodeRequest must therefore run
 * on the same client before ParseResponse.
 */
using System;
using System.Collections;
namespace BlobStorage {
    /// <summary>
    /// Holds one TLS extension as its numeric type and its raw body bytes, without the type and
    /// length prefix.
    /// </summary>
    internal sealed class HelloExtension {
        /// <summary>
        /// Type 43 is supported_versions. In a ServerHello its body is one two-byte big-endian
        /// version, so {0x03, 0x04} gives 0x0304. Any other type returns 0. The body must hold at
        /// least two bytes.
        /// </summary>
        public int GetSupportedVersion() {
            if (Type == 43) {
                return (Data[0] & 0xFF) << 8 | Data[1];
            } else {
                return 0;
            }
        }
        /// <summary>
        /// Type 16 is ALPN: a two-byte list length, then entries that are each a length byte
        /// followed by the name. For the list 00 0C 02 'h' '2' 08 'http/1.1', p starts at 12, the
        /// first entry leaves 9, the second leaves 0, and the result is "h2,http/1.1". Other types
        /// give "".
        /// </summary>
        public string GetAlpnProtocols() {
            if (Type == 16) {
                string s = "";
                PacketBuffer r = new PacketBuffer(Data);
                int p = r.ReadUInt16();
                while (p > 0) {
                    int n = r.ReadByte();
                    if (s.Length > 0)
                        s += ",";
                    s += ByteSlicer.ToText(r.ReadBytes(n));
                    // Each entry uses its one length byte plus its n name bytes, so p reaches
                    // exactly 0 on a well-formed list.
                    p -= n + 1;
                }
                return s;
            } else {
                return "";
            }
        }
        public int Type = 0;
        public byte[] Data = ProviderBase.EmptyBytes;
    }
    internal sealed class ExtensionBlock {
        /// <summary>
        /// Linear search that returns the first extension with the given type, or null when none
        /// matches. It is shared by ServerHello's getters.
        /// </summary>
        public static HelloExtension FindExtension(ObjectList2 list, int type) {
            for (int i = 0; i < list.Count; i++) {
                HelloExtension extension = (HelloExtension)list[i];
                if (extension.Type == type) return extension;
            }
            return null;
        }
        public int ExtensionType = 0;
        public byte[] SessionId = ProviderBase.EmptyBytes;
        public byte[] Random = ProviderBase.EmptyBytes;
        public int[] Groups = new int[0];
        public byte[] KeyShare = new byte[0];
        public ObjectList2 Extensions = new ObjectList2();
    }
    internal sealed class ServerHello {
        /// <summary>
        /// The offset is a one-element array so that the caller's read position moves past this
        /// message. Fields are read in ServerHello order: version, 32-byte random, length-prefixed
        /// session id, cipher suite, compression method.
        /// </summary>
        public void Parse(byte[] data, int[] offset) {
            PacketBuffer reader = new PacketBuffer(data, offset[0], data.Length - offset[0]);
            Version = reader.ReadUInt16();
            Random = reader.ReadBytes(32);
            SessionId = reader.ReadBytes(reader.ReadByte());
            CipherSuite = reader.ReadUInt16();
            CompressionMethod = reader.ReadByte();
            // The extensions block is optional. It is read only when at least its two-byte length
            // remains, so a ServerHello without extensions leaves Extensions empty.
            if (!(reader.GetRemaining() < 2)) {
                int remaining = reader.ReadUInt16();
                while (remaining > 0) {
                    HelloExtension extension = new HelloExtension();
                    extension.Type = reader.ReadUInt16();
                    extension.Data = reader.ReadBytes(reader.ReadUInt16());
                    Extensions.Add(extension);
                    // Each extension uses 2 type bytes, 2 length bytes and its body, so an
                    // extension with a 4-byte body subtracts 8.
                    remaining -= 2 + 2 + extension.Data.Length;
                }
            }
            // The reader started at offset[0], so its position counts bytes consumed by this
            // message and is added to the caller's offset.
            offset[0] += reader.GetPosition();
        }
        /// <summary>
        /// A supported_versions extension overrides the legacy Version field. Without one, the
        /// legacy field is the answer.
        /// </summary>
        public int GetNegotiatedVersion() {
            HelloExtension ext = ExtensionBlock.FindExtension(Extensions, 43);
            return (ext == null) ? Version : ext.GetSupportedVersion();
        }
        /// <summary>
        /// Known codes map to names. Others are shown in decimal, so 0x0305 gives "Unknown (773)".
        /// </summary>
        public string GetVersionName() {
            switch (GetNegotiatedVersion()) {
                case 0x0304: return "TLS1.3";
                case 0x0303: return "TLS1.2";
                case 0x0302: return "TLS1.1";
                case 0x0301: return "TLS1.0";
                case 0x0300: return "SSL3.0";
                default: return "Unknown (" + GetNegotiatedVersion().ToString() + ")";
            }
        }
        public string GetCipherSuiteName() {
            return CipherNames.GetName(CipherSuite);
        }
        /// <summary>
        /// Returns "" when the server sent no ALPN extension. Otherwise it returns the comma-joined
        /// names from GetAlpnProtocols.
        /// </summary>
        public string GetAlpnProtocol() {
            HelloExtension ext = ExtensionBlock.FindExtension(Extensions, 16);
            if (ext == null) return "";
            return ext.GetAlpnProtocols();
        }
        public int Version = 0;
        public byte[] Random = ProviderBase.EmptyBytes;
        public byte[] SessionId = ProviderBase.EmptyBytes;
        public int CipherSuite = 0;
        public byte CompressionMethod = (byte)0;
        public ObjectList2 Extensions = new ObjectList2();
    }
    /// <summary>
    /// Acts as the callback receiver for a CertificateManager. The manager reports chain and store
    /// results through the Fire methods, which set trustStatus and rootCertificates.
    /// </summary>
    internal sealed class OcspCertificateStore : ICertificateManager {
        public void SetSearchMachineStore(bool value) {
            searchMachineStore = value;
        }
        /// <summary>
        /// The flags stay in ignoreFlags after this call, so later plain Search calls use them too.
        /// </summary>
        public int SearchWithFlags(CertificateHandle cert, string caCertFiles, int flags) {
            ignoreFlags = flags;
            return Search(cert, caCertFiles);
        }
        /// <summary>
        /// The return value is whatever trustStatus the FireCertChain callbacks left while
        /// ListCertificateTrust ran. The setup calls come first so the listing sees the CA files,
        /// the store option and the certificate.
        /// </summary>
        public int Search(CertificateHandle cert, string caCertFiles) {
            CertificateManager t = new CertificateManager(this, this, true);
            t.SetCaCertFilePaths(caCertFiles);
            // Concatenating a bool writes "True" or "False" into the option string.
            t.ApplyConfig("SearchMachineStore=" + searchMachineStore);
            t.SetCertificate(cert);
            t.ListCertificateTrust();
            return trustStatus;
        }
        public void SetCertificateList(ObjectList2 list) {
            this.certificateList = list;
        }
        /// <summary>
        /// Builds the root cache only once. Both listings of the "Root" store, with store type 1
        /// then 0, report each certificate through FireCertList. The returned list holds
        /// DER-encoded subject names taken from the cache, not certificates.
        /// </summary>
        public ObjectList2 GetCertificates() {
            if (rootCertificates == null) {
                // The OID map must exist before FireCertList calls EncodeDistinguishedName during
                // the listings.
                InitOidMap();
                CertificateManager t = new CertificateManager(this, this);
                // The table is created before the listings because FireCertList writes into it
                // while they run.
                rootCertificates = new Hashtable();
                t.useInternalApi = true;
                t.SetCertificateData(ByteSlicer.ToBytes("Root"));
                t.SetStoreType(1);
                t.ListStoreCertificates();
                // The manager is reset between the two listings, and the store name is set again
                // so the second pass lists the same store under the other store type.
                t.Reset();
                t.SetCertificateData(ByteSlicer.ToBytes("Root"));
                t.SetStoreType(0);
                t.ListStoreCertificates();
            }
            ObjectList2 r = new ObjectList2();
            IEnumerator m = PlatformUtil.GetDictionaryKeyEnumerator(rootCertificates);
            while (m.MoveNext()) {
                r.Add(PlatformUtil.GetDictionaryValue(rootCertificates, m.Current));
            }
            return r;
        }
        /// <summary>
        /// Once an earlier callback has marked the chain trusted, later callbacks change nothing.
        /// Otherwise the reported status is copied and masked by the ignore flags. Bit 0x20 is then
        /// cleared if certificateList holds either this exact certificate, or a certificate that is
        /// its issuer and whose signature over it verifies.
        /// </summary>
        public void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int status, int trustFlags) {
            if (trusted)
                return;
            this.trustStatus = status;
            // With ignore flag 0x10, a self-issued certificate (subject equal to issuer) has bit
            // 0x20 cleared.
            if (((ignoreFlags & 0x00000010)) == 0x00000010 && certSubject.Equals(certIssuer))
                this.trustStatus = (this.trustStatus) & (~(0x00000020));
            if ((ignoreFlags & 0x00000001) == 0x00000001)
                this.trustStatus = (this.trustStatus) & (~(0x00000001));
            if (certificateList != null && (!trusted)) {
                for (int i = 0; i < certificateList.Count; i++) {
                    CertificateHandle ca = (CertificateHandle)this.certificateList.GetItem(i);
                    // An exception from one list entry is swallowed, and the loop goes on to the
                    // next entry.
                    try {
                        if (IsSameCertificate(certEncoded, certSubject, certIssuer, certSerialNumber, ca)) {
                            trusted = true;
                            this.trustStatus = (this.trustStatus) & (~(0x00000020));
                            break;
                        }
                        // The first entry that names and signs this certificate ends the loop. A
                        // self-signed entry must also verify its own signature before it counts as
                        // trusted, but the loop stops either way.
                        if (ca.GetSubject().Equals(certIssuer) && CertificateHelper.VerifyEncodedCertificate(new CertificateHandle(certEncoded).GetEncoded(), ca.GetEncoded())) {
                            bool valid = true;
                            if (ca.GetSubject().Equals(ca.GetIssuer())) {
                                valid = CertificateHelper.VerifyEncodedCertificate(ca.GetEncoded(), ca.GetEncoded());
                            }
                            if (valid) {
                                trusted = true;
                                this.trustStatus = (this.trustStatus) & (~(0x00000020));
                            }
                            break;
                        }
                    } catch (Exception ) {
                    }
                }
            }
        }
        /// <summary>
        /// Only the first certificate seen for a subject string is kept. The stored value is that
        /// subject re-encoded as a DER name.
        /// </summary>
        public void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey) {
            if (!rootCertificates.ContainsKey(certSubject)) {
                PlatformUtil.SetDictionaryValue(rootCertificates, certSubject, EncodeDistinguishedName(certSubject));
            }
        }
        public void FireError(int errorCode, string description) {
        }
        public void FireKeyList(string keyContainer, int keyType, string algId, int keyLen) {
        }
        public void FireStoreList(string certStore) {
        }
        public void FireLog(int logLevel, string message, string logType) {
        }
        // End of events.
        private byte[] EncodeDistinguishedName(string name) {
            // Parses a "CN=Foo, O=Bar" style string into a DER Name. Spaces are dropped from
            // attribute names but kept inside values. Double quotes are removed and let a value
            // contain commas. A comma or the final character closes an attribute. "CN=Foo, O=Bar"
            // yields CN "Foo" and O "Bar", each in its own SET. An empty string gives an empty
            // SEQUENCE.
            Asn1Detector result = new Asn1Detector();
            CharBuilder attrName = new CharBuilder();
            CharBuilder attrValue = new CharBuilder();
            bool readingName = true;
            bool inQuotes = false;
            bool attrDone = false;
            for (int i = 0; i < name.Length; i++) {
                char ch = name[i];
                if (readingName) {
                    if (ch == '=') {
                        readingName = false;
                    } else if (ch != ' ') {
                        attrName.Append(ch);
                    }
                } else {
                    if (inQuotes) {
                        if (ch == '"') {
                            inQuotes = false;
                        } else {
                            attrValue.Append(ch);
                        }
                    } else {
                        if (ch == '"') {
                            inQuotes = true;
                        } else if (ch == ',') {
                            readingName = true;
                            attrDone = true;
                        } else {
                            attrValue.Append(ch);
                        }
                    }
                    // The last character closes the current attribute only while a value is being
                    // read, so a trailing comma adds no empty attribute.
                    if (i == name.Length - 1) {
                        attrDone = true;
                    }
                    if (attrDone) {
                        Asn1Detector attribute = EncodeAttribute(attrName.GetText(), attrValue.GetText());
                        Asn1Detector set = WrapInSet(attribute);
                        result.AddChild(set);
                        attrValue.SetLength(0);
                        attrName.SetLength(0);
                        attrDone = false;
                    }
                }
            }
            // Tag 48 makes the list of RDN sets a SEQUENCE.
            result.SetTag(48);
            return result.GetEncoded();
        }
        /// <summary>
        /// Tag 49 is SET. Each RDN here holds exactly one attribute.
        /// </summary>
        private Asn1Detector WrapInSet(Asn1Detector attribute) {
            Asn1Detector set = new Asn1Detector();
            set.SetTag(49);
            set.AddChild(attribute);
            return set;
        }
        /// <summary>
        /// Builds SEQUENCE { OID (tag 6), value }, where the value's string tag depends on the OID.
        /// </summary>
        private Asn1Detector EncodeAttribute(string name, string value) {
            Asn1Detector attribute = new Asn1Detector();
            string oid = ResolveOid(name);
            attribute.AddString(oid, 6);
            attribute.AddValue(ByteSlicer.ToUtf8Bytes(value), GetStringTag(oid));
            attribute.WrapSequence();
            return attribute;
        }
        private string ResolveOid(string name) {
            string s = (string)PlatformUtil.GetDictionaryValue(oidMap, name);
            if (s == null) s = name;
            return s;
        }
        /// <summary>
        /// The first listed OIDs are encoded as PrintableString (19), the second group as IA5String
        /// (22), and all others as UTF8String (12).
        /// </summary>
        private int GetStringTag(string oid) {
            if (oid.Equals("2.5.4.6") || oid.Equals("2.5.4.5") ||
                    oid.Equals("1.2.840.113549.1.9.8"))
                return 19;
            else if (oid.Equals("1.2.840.113549.1.9.1") ||
                    oid.Equals("0.9.2342.19200300.100.1.2.25") ||
                    oid.Equals("0.9.2342.19200300.100.1.3") ||
                    oid.Equals("1.2.840.113549.1.9.2"))
                return 22;
            else
                return 12;
        }
        /// <summary>
        /// Maps the short attribute names used in subject strings to dotted OIDs. Lookup is by
        /// exact key, so "cn" does not match "CN".
        /// </summary>
        private void InitOidMap() {
            oidMap = new Hashtable();
            PlatformUtil.SetDictionaryValue(oidMap, "E", "1.2.840.113549.1.9.1");
            PlatformUtil.SetDictionaryValue(oidMap, "DC", "0.9.2342.19200300.100.1.2.25");
            PlatformUtil.SetDictionaryValue(oidMap, "CN", "2.5.4.3");
            PlatformUtil.SetDictionaryValue(oidMap, "C", "2.5.4.6");
            PlatformUtil.SetDictionaryValue(oidMap, "L", "2.5.4.7");
            PlatformUtil.SetDictionaryValue(oidMap, "S", "2.5.4.8");
            PlatformUtil.SetDictionaryValue(oidMap, "STREET", "2.5.4.9");
            PlatformUtil.SetDictionaryValue(oidMap, "O", "2.5.4.10");
            PlatformUtil.SetDictionaryValue(oidMap, "OU", "2.5.4.11");
            PlatformUtil.SetDictionaryValue(oidMap, "T", "2.5.4.12");
            PlatformUtil.SetDictionaryValue(oidMap, "PostalCode", "2.5.4.17");
            PlatformUtil.SetDictionaryValue(oidMap, "SERIALNUMBER", "2.5.4.5");
            PlatformUtil.SetDictionaryValue(oidMap, "UNSTRUCTUREDNAME", "1.2.840.113549.1.9.2");
            PlatformUtil.SetDictionaryValue(oidMap, "UNSTRUCTUREDADDRESS", "1.2.840.113549.1.9.8");
        }
        /// <summary>
        /// Subject, issuer and serial string comparisons come first. Thumbprints are compared only
        /// when all three match. Parsing cert can throw, which FireCertChain catches.
        /// </summary>
        private bool IsSameCertificate(byte[] cert, string subject, string issuer, string serialNumber, CertificateHandle ca) {
            var subject2 = ca.GetSubject();
            var issuer2 = ca.GetIssuer();
            var serialNumber2 = ca.GetSerialNumber();
            if (subject.Equals(subject2) && issuer.Equals(issuer2) && serialNumber.Equals(serialNumber2)) {
                String thumbprint1 = ca.GetThumbprint();
                var c = new CertificateHandle(cert);
                String thumbprint2 = c.GetThumbprint();
                if (thumbprint2 == thumbprint1) return true;
            }
            return false;
        }
        private int trustStatus = 0;
        private System.Collections.Hashtable rootCertificates = null;
        private int ignoreFlags = 0;
        private ObjectList2 certificateList = null;
        private bool trusted = false;
        private bool searchMachineStore = true;
        private System.Collections.Hashtable oidMap;
    }
    internal sealed class OcspClient {
        /// <summary>
        /// Holds SingleResponse2 items in response order. Each ParseResponse call replaces the
        /// list.
        /// </summary>
        public ObjectList2 GetResponses() {
            return responses;
        }
        /// <summary>
        /// New lists are created rather than cleared, so a list returned earlier by GetResponses
        /// keeps its contents.
        /// </summary>
        private void ClearResults() {
            responderId = "";
            producedAt = "";
            responses = new ObjectList2();
            responseExtensions = new ObjectList2();
        }
        /// <summary>
        /// The bytes are copied and stored as the issuer certificate. CreateCertId and
        /// VerifyResponder parse them as a full X.509 certificate.
        /// </summary>
        public void SetIssuerKeyHash(byte[] data) {
            this.issuerCertificate = ByteSlicer.Copy(data);
        }
        /// <summary>
        /// Insertion order sets the request order, which ParseResponse checks one by one against
        /// the responses.
        /// </summary>
        public void AddRequestCertificate(byte[] data) {
            this.requestCertificates.Add(data);
        }
        /// <summary>
        /// Builds OCSPRequest: tbsRequest is SEQUENCE { optional [1] requestor name, list of
        /// Request { CertID }, optional [2] extensions }, wrapped with an optional [0] signature.
        /// requestIds is rebuilt in the same order as the list.
        /// </summary>
        public byte[] EncodeRequest() {
            requestIds.Clear();
            Asn1Detector t = new Asn1Detector();
            t.BeginSequence();
            if (!ByteSlicer.IsEmpty(this.requestorName)) {
                t.BeginContext(161);
                WriteRequestorName(t, this.requestorName);
                t.EndContext();
            }
            t.BeginSequence();
            for (int i = 0; i < this.requestCertificates.Count; i++) {
                t.BeginSequence();
                CertificateId2 b = OcspClient.CreateCertId(this.hashAlgorithm, this.issuerCertificate, (byte[])this.requestCertificates[i]);
                t.AddEncoded(b.Encode());
                requestIds.Add(b);
                t.EndSequence();
            }
            t.EndSequence();
            if (this.requestExtensions.Count > 0) {
                t.BeginContext(162);
                WriteExtensions(t, this.requestExtensions);
                t.EndContext();
            }
            t.EndSequence();
            // The signature covers the finished tbsRequest bytes f, so nothing may be added to t
            // after this point.
            Asn1Detector n = new Asn1Detector();
            n.BeginSequence();
            byte[] f = t.GetEncoded();
            n.AddEncoded(f);
            if (this.signerCertificate != null) {
                n.BeginContext(160);
                WriteSignature(n, f, this.signerCertificate);
                n.EndContext();
            }
            n.EndSequence();
            return n.GetEncoded();
        }
        /// <summary>
        /// Expects "kind:value", with kind matched case-insensitively by prefix. For example,
        /// "email:a@b" gets tag 1 | 0x80 = 0x81, an implicit context tag. Text without a colon, and
        /// the dirname, othername and unknown kinds, throw error 202.
        /// </summary>
        private static void WriteRequestorName(Asn1Detector writer, string s) {
            if (ByteSlicer.IsEmpty(s))
                return;
            int n = s.IndexOf(":");
            if (n < 0) throw new MailProtocolException(202, "Bad format in RequestorName");
            string kind = ByteSlicer.Substring(s, 0, n).ToLower(System.Globalization.CultureInfo.InvariantCulture);
            string value = ByteSlicer.SubstringFrom(s, n + 1);
            int tag = 0;
            GeneralName name = new GeneralName();
            name.Value = value;
            if (kind.StartsWith("email", StringComparison.Ordinal)) {
                tag = 1;
            } else if (kind.StartsWith("uri", StringComparison.Ordinal)) {
                tag = 6;
            } else if (kind.StartsWith("dns", StringComparison.Ordinal)) {
                tag = 2;
            } else if (kind.StartsWith("rid", StringComparison.Ordinal)) {
                tag = 8;
            } else if (kind.StartsWith("ip", StringComparison.Ordinal)) {
                tag = 7;
            } else if (kind.StartsWith("dirname", StringComparison.Ordinal)) {
                // This branch throws right after setting the tag, so the tag is never used.
                tag = 4;
                throw new MailProtocolException(202, kind + " not supported.");
            } else if (kind.StartsWith("othername", StringComparison.Ordinal)) {
                throw new MailProtocolException(202, kind + " not supported.");
            } else {
                throw new MailProtocolException(202, kind + " not supported.");
            }
            name.SetTag(tag | 0x00000080);
            writer.AddEncoded(name.Encode());
        }
        /// <summary>
        /// Writes Signature { algorithm, signature bits, [0] { SEQUENCE holding the signer
        /// certificate } }, signing with SHA1 and the signer's private key. algorithmId is encoded
        /// only after ComputeSignature has received it. MailProtocolException passes through, and
        /// any other failure is wrapped in one.
        /// </summary>
        private static void WriteSignature(Asn1Detector writer, byte[] data, CertificateHandle signer) {
            try {
                SigningOptions algorithmId = new SigningOptions();
                SigningKey key = signer.GetPrivateKey().ToSigningKey();
                byte[] signature = CertificateHelper.ComputeSignature(data, "SHA1", key, algorithmId);
                writer.BeginSequence();
                writer.AddEncoded(algorithmId.Encode());
                writer.AddBits(signature, 3);
                writer.BeginContext(160);
                writer.BeginSequence();
                writer.AddEncoded(signer.GetEncoded());
                writer.EndSequence();
                writer.EndContext();
                writer.EndSequence();
            } catch (MailProtocolException ex) {
                throw ex;
            } catch (Exception ex2) {
                throw new MailProtocolException(ex2);
            }
        }
        /// <summary>
        /// Every request extension is written as non-critical, whatever the item holds.
        /// </summary>
        private static void WriteExtensions(Asn1Detector writer, ObjectList2 items) {
            if (items.Count == 0)
                return;
            ExtensionCollection collection = new ExtensionCollection();
            for (int i = 0; i < items.Count; i++) {
                ExtensionItem item = (ExtensionItem)items[i];
                string oid = item.GetOid();
                ExtensionEntry entry = new ExtensionEntry();
                entry.ExtnId.Value = oid;
                entry.ExtnValue.Data = item.GetValue();
                entry.Critical.Value = (false);
                collection.AddEntry(entry);
            }
            writer.AddEncoded(collection.Encode());
        }
        /// <summary>
        /// Builds an OCSP CertID. The name hash covers the issuer's DER subject, and the key hash
        /// covers the bit-string contents of the issuer's public key. Both use digestAlgorithm, and
        /// the serial comes from the target certificate. Hashing failures become
        /// MailProtocolException.
        /// </summary>
        private static CertificateId2 CreateCertId(string digestAlgorithm, byte[] issuer, byte[] cert) {
            X509CertificateData issuerData = new X509CertificateData(issuer);
            X509CertificateData certData = new X509CertificateData(cert);
            TbsCertificate issuerTbs = issuerData.Certificate.Body.Tbs;
            TbsCertificate certTbs = certData.Certificate.Body.Tbs;
            SigningOptions hashAlgorithmId = new SigningOptions();
            hashAlgorithmId.AlgorithmId.Value = OidRegistry.FromName(digestAlgorithm);
            byte[] nameHash;
            byte[] keyHash;
            try {
                nameHash = HashHelper.ComputeHash(digestAlgorithm, issuerTbs.Subject.Encoded);
                Asn1Detector t = new Asn1Detector(issuerTbs.PublicKeyInfo.KeyData.Encode());
                keyHash = HashHelper.ComputeHash(digestAlgorithm, t.GetBitString());
            } catch (MailProtocolException ex) {
                throw ex;
            } catch (Exception ex2) {
                throw new MailProtocolException(ex2);
            }
            return new CertificateId2(hashAlgorithmId, nameHash, keyHash, certTbs.Serial.Data);
        }
        /// <summary>
        /// Decodes OCSPResponse { status, [0] { responseType, OCTET STRING response } }. Status 0
        /// is success. Codes 1, 2, 3, 5 and 6 get fixed messages, and any other code, such as 4,
        /// gives "Unknown response status: 4". Afterwards the responses must match requestIds in
        /// count and in order.
        /// </summary>
        public void ParseResponse(byte[] data) {
            ClearResults();
            Asn1Detector t = new Asn1Detector(data);
            t.Decode();
            int n = t.GetChild(0).ReadInt();
            if (n != 0) {
                String msg = "Unknown response status: " + n.ToString();
                switch (n) {
                    case 1:
                        msg = "Illegal confirmation request";
                        break;
                    case 2:
                        msg = "Internal error in issuer";
                        break;
                    case 3:
                        msg = "Try again later";
                        break;
                    case 5:
                        msg = "Must sign the request";
                        break;
                    case 6:
                        msg = "Request unauthorized";
                        break;
                }
                throw new MailProtocolException(280, msg);
            }
            if (t.GetChildCount() != 2)
                throw new MailProtocolException(280, "ResponseTypes field is missed");
            // Child 1 is the [0] wrapper, and its child 0 is the ResponseBytes SEQUENCE.
            t = t.GetChild(1).GetChild(0);
            String responseType = t.GetChild(0).ReadOid();
            // The OCTET STRING's content holds the encoded BasicOCSPResponse.
            t = t.GetChild(1).GetContent();
            byte[] b = t.Encoded;
            // Only the basic OCSP response type is accepted.
            if (!responseType.Equals("1.3.6.1.5.5.7.48.1.1"))
                throw new MailProtocolException(280, "Unknown ResponseType: " + responseType);
            ParseBasicResponse(b);
            if (responses.Count != requestIds.Count)
                throw new MailProtocolException(280, "Invalid response");
            for (int i = 0; i < responses.Count; i++) {
                SingleResponse2 single = (SingleResponse2)responses[i];
                if (!single.CertId.Equals(requestIds[i]))
                    throw new MailProtocolException(280, "Invalid response");
            }
        }
        /// <summary>
        /// Decodes BasicOCSPResponse { tbsResponseData, signatureAlgorithm, signature, optional [0]
        /// certs }, then ResponseData { optional [0] version, responderID, producedAt, responses,
        /// optional [1] extensions }. It then checks the nonce, picks the signing certificate and
        /// verifies the signature.
        /// </summary>
        private void ParseBasicResponse(byte[] response) {
            Asn1Detector t = new Asn1Detector(response);
            t.DecodeInner();
            byte[] tbsResponseData = t.GetChild(0).Encoded;
            byte[] signatureAlgorithm = t.GetChild(1).Encoded;
            byte[] signature = t.GetChild(2).Encoded;
            ObjectList2 certs = new ObjectList2();
            if (t.GetChildCount() == 4) {
                t = new Asn1Detector(t.GetChild(3).Encoded);
                t.Decode();
                t = t.GetChild(0);
                for (int i = 0; i < t.GetChildCount(); i++) {
                    certs.Add(t.GetChild(i).Encoded);
                }
            }
            t = new Asn1Detector(tbsResponseData);
            t.Decode();
            int n = 0;
            // A present [0] version shifts every later ResponseData field by one index.
            Asn1Detector version = t.FindTagged(160);
            if (version != null) {
                n = 1;
            }
            if (t.GetChild(n).GetTag() == 161) {
                DistinguishedName name = new DistinguishedName();
                name.Decode(t.GetChild(n).GetChild(0).Encoded);
                // A [1] responder id is stored as a formatted name, and a [2] id as the hex of the
                // key hash. A 20-byte SHA-1 key hash gives 40 hex characters, which the
                // certificate search below relies on.
                responderId = CertificateHelper.FormatName(name.Name);
            } else if (t.GetChild(n).GetTag() == 162) {
                responderId = ByteSlicer.ToHex(t.GetChild(n).GetChild(0).GetOctets());
            } else {
                throw new MailProtocolException(280, "Unknown ResponseID");
            }
            producedAt = ParseTime(t.GetChild(++n).Encoded);
            n++;
            int s = t.GetChild(n).GetChildCount();
            for (int i = 0; i < s; i++) {
                Asn1Detector item = t.GetChild(n).GetChild(i);
                SingleResponse2 single = ParseSingleResponse(item.Encoded);
                responses.Add(single);
            }
            n++;
            // Extensions from an earlier response are dropped. The [1] wrapper's child 0 is the
            // Extensions SEQUENCE.
            this.responseExtensions.Clear();
            if (t.GetChildCount() > n) {
                ExtensionCollection extensions = new ExtensionCollection();
                extensions.Decode(t.GetChild(n).GetChild(0).Encoded);
                this.responseExtensions = CertificateHelper.ToExtensionList(extensions);
            }
            // The nonce is checked only when the request carried one. The response must then echo
            // identical bytes, and a missing nonce fails.
            ExtensionItem requestNonce = FindExtension(requestExtensions, "1.3.6.1.5.5.7.48.1.2");
            if (requestNonce != null) {
                ExtensionItem responseNonce = FindExtension(responseExtensions, "1.3.6.1.5.5.7.48.1.2");
                if (responseNonce == null || !ByteSlicer.AreEqual(requestNonce.GetValue(), responseNonce.GetValue()))
                    throw new MailProtocolException(280, "Invalid response Nonce");
            }
            // Picks the first embedded certificate that matches the responder id: by SHA-1 of its
            // key bits in hex for a 40-character id, and by name containment otherwise.
            // Certificates that fail to parse are skipped.
            byte[] b = null;
            for (int i = 0; i < certs.Count; i++) {
                try {
                    var cert = new X509CertificateData((byte[])certs[i]);
                    if (this.responderId.Length == 40) {
                        var keyHash = HashHelper.ComputeHash("SHA1", cert.Certificate.Body.Tbs.PublicKeyInfo.KeyBits.Data);
                        if (!ByteSlicer.ToHex(keyHash).Equals(this.responderId))
                            continue;
                    } else {
                        var subject = CertificateHelper.FormatName(cert.Certificate.Body.Tbs.Subject.Name);
                        if (!CertificateHelper.IsNameContained(subject, this.responderId))
                            continue;
                    }
                    b = (byte[])certs[i];
                    break;
                } catch (Exception) {
                    continue;
                }
            }
            // A matched responder certificate must pass VerifyResponder. Without a match, the
            // issuer certificate is taken as the signer.
            if (b != null) {
                VerifyResponder(b, this.issuerCertificate);
            } else {
                b = this.issuerCertificate;
            }
            if (b == null)
                throw new MailProtocolException(280, "No certificate founded to verify the signature of the response");
            SigningOptions algorithm = new SigningOptions();
            algorithm.Decode(signatureAlgorithm);
            CertificateHandle signer = new CertificateHandle(b);
            try {
                // The signature is checked over the exact DER tbsResponseData bytes, with the
                // algorithm OID taken from the response. Non-MailProtocolException failures become
                // "Invalid signature value".
                CertificateHelper.VerifySignature(signature, tbsResponseData, algorithm.AlgorithmId.Value, signer);
            } catch (MailProtocolException ex) {
                throw ex;
            } catch (Exception) {
                throw new MailProtocolException(280, "Invalid signature value");
            }
        }
        /// <summary>
        /// Accepts a responder certificate that is byte-identical to the issuer. Otherwise the
        /// responder must carry the OCSP signing extended key usage, be issued by the issuer's
        /// subject, and have its signature verify with the issuer. Every failure inside the try,
        /// including the explicit throws, reaches the caller as "Failed to verify the signing
        /// certificate" with code 280.
        /// </summary>
        private static void VerifyResponder(byte[] responder, byte[] issuer) {
            try {
                var responderCert = new CertificateHandle(responder);
                var issuerCert = new CertificateHandle(issuer);
                if (CertificateHelper.IsNameContained(responderCert.GetSubject(), issuerCert.GetSubject())
                        && ByteSlicer.AreEqual(responderCert.GetEncoded(), issuerCert.GetEncoded())) {
                    return;
                }
                String enhancedKeyUsages = responderCert.GetEnhancedKeyUsage();
                if (!enhancedKeyUsages.Contains("1.3.6.1.5.5.7.3.9"))
                    throw new MailProtocolException(280, "Untrusted certificate is used to sign the response");

                if (!CertificateHelper.IsNameContained(responderCert.GetIssuer(), issuerCert.GetSubject()))
                    throw new MailProtocolException(280, "Untrusted certificate is used to sign the response");

                if (!CertificateHelper.VerifyEncodedCertificate(responderCert.GetEncoded(), issuerCert.GetEncoded()))
                    throw new MailProtocolException(280, "Untrusted certificate is used to sign the response");
            } catch (Exception) {
                throw new MailProtocolException(280, "Failed to verify the signing certificate");
            }
        }
        /// <summary>
        /// Decodes SingleResponse { certID, certStatus, thisUpdate, optional [0] nextUpdate,
        /// optional [1] extensions }. Status tag 0x80 gives good (0), tag 0xA1 gives revoked (1)
        /// with time and optional reason, and tag 0x82 gives unknown (2). Any other tag throws.
        /// </summary>
        private static SingleResponse2 ParseSingleResponse(byte[] singleResponse) {
            SingleResponse2 result = new SingleResponse2();
            Asn1Detector t = new Asn1Detector(singleResponse);
            t.Decode();
            result.CertId = CertificateId2.Decode(t.GetChild(0).Encoded);
            int n = t.GetChild(1).GetTag();
            if (n == 128) {
                result.CertStatus = 0;
            } else if (n == 161) {
                result.CertStatus = 1;
                Asn1Detector revoked = t.GetChild(1);
                revoked.DecodeInner();
                result.RevocationTime = ParseTime(revoked.GetChild(0).Encoded);
                if (revoked.GetChildCount() == 2) {
                    result.RevocationReason = revoked.GetChild(1).ReadInt();
                }
            } else if (n == 130) {
                result.CertStatus = 2;
            } else {
                throw new MailProtocolException(280, "Unknown CertStatus");
            }
            result.ThisUpdate = ParseTime(t.GetChild(2).Encoded);
            // Optional fields are found by tag after thisUpdate, and unrecognized tags are
            // ignored.
            for (int i = 3; i < t.GetChildCount(); i++) {
                if (t.GetChild(i).GetTag() == 160) {
                    result.NextUpdate = ParseTime(t.GetChild(i).GetChild(0).Encoded);
                } else if (t.GetChild(i).GetTag() == 161) {
                    result.Extensions = new ExtensionCollection();
                    result.Extensions.Decode(t.GetChild(i).GetChild(0).Encoded);
                }
            }
            return result;
        }
        /// <summary>
        /// Decodes an ASN.1 time value and returns it as DateValue's formatted string.
        /// </summary>
        private static string ParseTime(byte[] time) {
            // generalize_time
            DateValue value = new DateValue();
            value.Decode(time);
            return value.Format();
        }
        /// <summary>
        /// Returns the first extension whose OID matches exactly, or null. Both nonce lookups use
        /// it.
        /// </summary>
        private ExtensionItem FindExtension(ObjectList2 list, string oid) {
            for (int i = 0; i < list.Count; i++) {
                ExtensionItem item = (ExtensionItem)list[i];
                if (item.GetOid().Equals(oid)) {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Parsed as the issuer certificate for CertIDs, and used as the response signer when no
        /// embedded certificate matches.
        /// </summary>
        private byte[] issuerCertificate = ProviderBase.EmptyBytes;
        private ObjectList2 requestCertificates = new ObjectList2();
        private ObjectList2 certificates = new ObjectList2();
        private ObjectList2 requestExtensions = new ObjectList2();
        /// <summary>
        /// Used both as the digest for CertID hashes and, through OidRegistry, as the algorithm OID
        /// inside each CertID.
        /// </summary>
        private string hashAlgorithm = "sha1";
        /// <summary>
        /// Expected in "kind:value" form. When empty, no requestor name is encoded.
        /// </summary>
        private string requestorName = "";
        /// <summary>
        /// When null, the request goes out unsigned.
        /// </summary>
        private CertificateHandle signerCertificate = null;
        /// <summary>
        /// Either a formatted distinguished name or a hex key hash, depending on the responder id
        /// choice.
        /// </summary>
        private String responderId = "";
        private String producedAt = "";
        private ObjectList2 responses = new ObjectList2();
        private ObjectList2 responseExtensions = new ObjectList2();
        /// <summary>
        /// CertIDs in request order, written by EncodeRequest and compared by ParseResponse.
        /// </summary>
        private ObjectList2 requestIds = new ObjectList2();
    }
    /// <summary>
    /// CertStatus is 0 good, 1 revoked or 2 unknown. Revocation fields are set only for revoked
    /// entries, and RevocationReason stays 0 without a reason. NextUpdate and Extensions stay null
    /// when absent.
    /// </summary>
    internal sealed class SingleResponse2 {
        internal CertificateId2 CertId;
        internal int CertStatus;
        internal string RevocationTime;
        internal int RevocationReason;
        internal string ThisUpdate;
        internal string NextUpdate;
        internal ExtensionCollection Extensions;
    }
    internal sealed class CertificateId2 {
        internal SigningOptions Algorithm = new SigningOptions();
        internal byte[] IssuerNameHash = ProviderBase.EmptyBytes;
        internal byte[] IssuerKeyHash = ProviderBase.EmptyBytes;
        internal byte[] SerialNumber = ProviderBase.EmptyBytes;

        public CertificateId2() {
        }

        public CertificateId2(SigningOptions hashAlgId, byte[] issuerNameHash, byte[] issuerKeyHash,
                byte[] serialNumber) {
            this.Algorithm = hashAlgId;
            this.IssuerNameHash = issuerNameHash;
            this.IssuerKeyHash = issuerKeyHash;
            this.SerialNumber = serialNumber;
        }

        /// <summary>
        /// Encodes CertID as SEQUENCE { AlgorithmIdentifier, OCTET STRING name hash, OCTET STRING
        /// key hash, INTEGER serial }. Tag 4 is OCTET STRING.
        /// </summary>
        public byte[] Encode() {
            Asn1Detector t = new Asn1Detector();
            t.BeginSequence();
            t.AddEncoded(Algorithm.Encode());
            t.AddBytes(IssuerNameHash, 4);
            t.AddBytes(IssuerKeyHash, 4);
            t.AddInteger(SerialNumber);
            t.EndSequence();
            return t.GetEncoded();
        }

        /// <summary>
        /// The serial is taken as the INTEGER's content bytes. Equals compares it byte for byte, so
        /// it must match the form stored by CreateCertId.
        /// </summary>
        public static CertificateId2 Decode(byte[] der) {
            Asn1Detector t = new Asn1Detector(der);
            t.Decode();
            SigningOptions hashAlgorithm = new SigningOptions();
            byte[] algorithmData = t.GetChild(0).Encoded;
            hashAlgorithm.DecodeAt(algorithmData, 0);
            byte[] nameHash = t.GetChild(1).GetOctets();
            byte[] keyHash = t.GetChild(2).GetOctets();
            byte[] serial = t.GetChild(3).GetContent().Encoded;
            return new CertificateId2(hashAlgorithm, nameHash, keyHash, serial);
        }

        /// <summary>
        /// Two ids are equal when the algorithm OID and all three byte arrays match. Algorithm
        /// parameters are not compared.
        /// </summary>
        public override bool Equals(Object o) {
            if (o == this)
                return true;
            if (!(o is CertificateId2))
                return false;
            CertificateId2 other = (CertificateId2)o;
            return Algorithm.AlgorithmId.Value.Equals(other.Algorithm.AlgorithmId.Value)
                    && ByteSlicer.AreEqual(IssuerNameHash, other.IssuerNameHash)
                    && ByteSlicer.AreEqual(IssuerKeyHash, other.IssuerKeyHash)
                    && ByteSlicer.AreEqual(SerialNumber, other.SerialNumber);
        }

        /// <summary>
        /// Returns the reference-based hash, so two Equal ids can hash differently. Keep ids out of
        /// hash-keyed collections that rely on Equals.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
