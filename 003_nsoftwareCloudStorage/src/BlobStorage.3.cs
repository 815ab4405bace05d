/*
 * Reads a PKCS#12 store from raw bytes or from a file path, decrypts its bag contents with the
 * store password, and collects certificates into the inherited Certificates list and key bags into
 * the private keyEntries list. Load must run first: it records Password, StoreData and
 * InputFormat, then calls ParseStore, which walks the outer safe contents and passes each plain or
 * decrypted block to ParseSafeBags. Key lookups match a caller string against each entry's local
 * key id through FindKeyEntry, and the key methods decrypt the key bag again on every call.
 * DecryptData wraps DecryptWithPassword and retries an empty password in its other form. The
 * shared keyAlgorithm field is overwritten by each key decoding and read right afterwards by
 * GetPrivateKeyPem.
 */
using System;
using BlobStorage;

namespace BlobStorage {
    internal sealed class Pkcs12Store : FileCertStore
    {
        /// <summary>
        /// Algorithm OID of the key most recently decoded by ExtractPrivateKeyInfo, GetKeyType or
        /// GetPrivateKey; GetPrivateKeyPem reads it right after ExtractPrivateKeyInfo sets it.
        /// </summary>
        private string keyAlgorithm = "";
        /// <summary>
        /// StoreEntry items in bag order; FindKeyEntry returns the first match in this order, and
        /// both GetKeyType and the fallback read index 0.
        /// </summary>
        private ObjectList keyEntries = new ObjectList();
        /// <summary>
        /// When true, FindKeyEntry returns the first key entry if no local key id matches, so
        /// ContainsKey then answers true for any serial number once one key was parsed.
        /// </summary>
        public bool AllowFallback = false;
        protected internal Pkcs12Store() { }

        /// <summary>
        /// The flag is stored as AllowFallback, so a store built with true pairs every lookup with
        /// its first key.
        /// </summary>
        protected internal Pkcs12Store(bool onlyParseCertificates) {
            AllowFallback = onlyParseCertificates;
        }

        /// <summary>
        /// Replaces Password, StoreData and InputFormat before parsing, so Save later writes back
        /// to the same place. With inputFormat 2 the buffer holds a file path rather than store
        /// bytes; an unreadable or empty file, or otherwise an empty buffer, leaves the store empty
        /// without an error.
        /// </summary>
        public override void Load(int inputFormat, byte[] buffer, string password) {
            Password = password;
            StoreData = StringUtil.CopyBytes(buffer);
            InputFormat = inputFormat;
            if (inputFormat == 2) {
                byte[] data = CertificateBuilder.LoadFileBytes(StringUtil.BytesToString(buffer));
                if (data == null || data.Length == 0) {
                    return;
                }
                // Parsing continues on the file contents, while StoreData still keeps the path
                // bytes that Save needs.
                buffer = data; //set new buffer for parsing
            }
            else if(buffer.Length == 0) {
                return;
            }

            // Input not recognised as DER is passed through StringUtil.Decode with mode 1 before
            // parsing.
            if (!StringUtil.IsDer(buffer)) {
                //quick check for DER format
                buffer = StringUtil.Decode(1, buffer);
            }
            try {
                ParseStore(buffer);
            }
            catch (MailException e) {
                // Code 4001 errors, such as RC2 or RC4 refused in FIPS mode, keep their own
                // message; every other parse or decrypt failure is wrapped in one generic message,
                // because a wrong password and a damaged file fail the same way here.
                if (e.GetCode() == 4001) //Not supported
                    throw e;
                else
                    throw new MailException(e, "Cannot open certificate store: Invalid format or the specified password is not correct.");
            }
        }

        /// <summary>
        /// Only outer content held as an octet string is read, so any other content type leaves the
        /// list empty and the store ends up with no entries. Each inner entry is either plain bag
        /// data or encrypted data decrypted with the store password, and both feed ParseSafeBags.
        /// </summary>
        private void ParseStore(byte[] buffer) {
            AuthenticatedSafe parser = new AuthenticatedSafe();
            parser.Decode(buffer);
            var contentInfo = parser.ContentInfo;

            //Step 1 - parse content type data
            BagList safeContents = new BagList();
            if (contentInfo.Content.Value is OctetStringHolder) {
                safeContents.Decode(((OctetStringHolder)contentInfo.Content.Value).Data);
            }
            for (int i = 0; i < safeContents.GetCount(); i++) {
                SafeBagEntry sb = (SafeBagEntry)safeContents.GetItem(i);
                if (sb.Content.Value is OctetStringHolder) {
                    ParseSafeBags(((OctetStringHolder)sb.Content.Value).Data);
                }
                else if (sb.Content.Value is EncryptedDataHolder) {
                    EncryptedDataHolder encContents = (EncryptedDataHolder)sb.Content.Value;
                    // The algorithm OID and its parameters choose the decryption scheme inside
                    // DecryptWithPassword.
                    string encryptAlg = encContents.EncryptedContent.Algorithm.Oid.Value;
                    byte[] result = DecryptData(encContents.EncryptedContent.EncryptedData.Data, encryptAlg, encContents.EncryptedContent.Algorithm.Parameters);
                    ParseSafeBags(result);
                }
            }
        }

        /// <summary>
        /// Sorts each bag by the type of its decoded value: an AttributeTypeValue is a certificate
        /// bag and is kept only for the certificate type OID compared below, while KeyBag and
        /// CertBag values become StoreEntry items. Bags of any other type are skipped.
        /// </summary>
        private void ParseSafeBags(byte[] buffer) {
            SafeBagList2 safeBags = new SafeBagList2();
            safeBags.Decode(buffer);
            for (int i = 0; i < safeBags.GetCount(); i++) {
                SafeBag2 safeBag = (SafeBag2)safeBags.GetItem(i);
                if (safeBag.BagValue.Value is AttributeTypeValue) {
                    //cert
                    AttributeTypeValue cb = (AttributeTypeValue)safeBag.BagValue.Value;
                    // Certificate bags of any other certificate type are dropped without an error.
                    if (cb.Type.Value.Equals("1.2.840.113549.1.9.22.1")) {
                        ChainLink certificate = new ChainLink();
                        certificate.Decode(((CertificateData2)cb.Content.Value).Data);
                        ExtensionEntry officialCertificate = new ExtensionEntry();
                        // This local key id is what WriteEntries passes to ContainsKey to flag the
                        // certificates that have a matching key.
                        officialCertificate.LocalKeyId = GetAttribute(safeBag.Attributes.Items, "1.2.840.113549.1.9.21");
                        officialCertificate.FriendlyName = GetAttribute(safeBag.Attributes.Items, "1.2.840.113549.1.9.20");
                        officialCertificate.Certificate = certificate;
                        Certificates.Add(officialCertificate);
                    }
                }
                else if (safeBag.BagValue.Value is KeyBag) {
                    StoreEntry key = new StoreEntry();
                    key.LocalKeyId = GetAttribute(safeBag.Attributes.Items, "1.2.840.113549.1.9.21"); //localID
                    key.FriendlyName = GetAttribute(safeBag.Attributes.Items, "1.2.840.113549.1.9.20"); //localName
                    key.KeyBag = (KeyBag)safeBag.BagValue.Value;
                    keyEntries.Add(key);
                }
                else if (safeBag.BagValue.Value is CertBag) {
                    StoreEntry key = new StoreEntry();
                    key.LocalKeyId = GetAttribute(safeBag.Attributes.Items, "1.2.840.113549.1.9.21"); //localID
                    key.FriendlyName = GetAttribute(safeBag.Attributes.Items, "1.2.840.113549.1.9.20"); //localName
                    key.CertBag = (CertBag)safeBag.BagValue.Value;
                    keyEntries.Add(key);
                }
            }
        }

        /// <summary>
        /// Returns the first value of the first attribute whose type matches id, formatted by id:
        /// for the local key id an octet string (tag 4) becomes text through StringUtil.ToHex, and
        /// for the friendly name a BMPString (tag 30) is decoded as UTF-16BE. A matching attribute
        /// with any other tag is passed over and the search goes on; with no match the result is
        /// "", so entries without the attribute get an empty id.
        /// </summary>
        private string GetAttribute(ObjectList attributes, string id) {
            for (int j = 0; j < attributes.Count; j++) {
                Attribute3 attribute = (Attribute3)attributes[j];
                if (attribute.Type.Value.Equals(id)) {
                    Asn1Element dr = attribute.Values.GetItem(0);
                    byte[] attrVal = dr.Data;
                    if (id.Equals("1.2.840.113549.1.9.21") && dr.Tag == 4) {
                        return StringUtil.ToHex(attrVal, 0, attrVal.Length).ToString() ?? "";
                    }
                    else if (id.Equals("1.2.840.113549.1.9.20") && dr.Tag == 30) {
                        string unicodeStr = StringUtil.GetString(attrVal, "UTF-16BE");
                        //remove null padding
                        for (; unicodeStr.Length > 0 && unicodeStr[unicodeStr.Length - 1] == 0; unicodeStr = StringUtil.Substring(unicodeStr, 0, unicodeStr.Length - 1)) {
                        }
                        return unicodeStr;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Scans every certificate and keeps the last one that matches, so "*" yields the last
        /// certificate in list order. A subject matches when its normalized form appears inside the
        /// certificate's normalized subject; a certificate whose encoding equals cloudKey byte for
        /// byte also matches. Returns null when nothing matches.
        /// </summary>
        public override string GetCertificateString(string subject, byte[] cloudKey) {
            ExtensionEntry officialCert = null;
            for (int i = 0; i < Certificates.Count; i++) {
                ExtensionEntry c = (ExtensionEntry)Certificates[i];
                if (subject.Equals("*")) {
                    officialCert = c;
                }
                else if (CertificateBuilder.NormalizeDistinguishedName(FileCertStore.GetSubject(c.Certificate)).IndexOf(CertificateBuilder.NormalizeDistinguishedName(subject), StringComparison.Ordinal) > -1) {
                    officialCert = c;
                }
                if (StringUtil.BytesEqual(cloudKey, GetEncoded(c.Certificate))) {
                    officialCert = c;
                }
            }
            if (officialCert == null) {
                return null;
            }
            return FileCertStore.GetCertificateText(officialCert.Certificate);
        }

        /// <summary>
        /// Calls DecryptWithPassword once; for a password of "" or "\0", a failure or a result that
        /// is not ASN.1 leads to one retry with the other of these two forms, and the retry result
        /// is kept only if it is ASN.1. Any other password, and any 4001 error, is rethrown at
        /// once. If both empty forms fail, the first error is thrown; if the first call returned
        /// data and the retry fails, that first data is returned.
        /// </summary>
        private byte[] DecryptData(byte[] data, string encryptAlg, Asn1Element param) {
            //empty password can be null byte or empty string. Try both
            byte[] result = null;
            MailException firstError = null;
            try {
                result = DecryptWithPassword(data, encryptAlg, param);
            }
            catch (MailException e) {
                if (e.GetCode() == 4001 || !(Password.Equals("") || Password.Equals("\0"))) throw;
                firstError = e;
            }
            if ((Password.Equals("") || Password.Equals("\0")) && (firstError != null || !SignatureWriter.IsAsn1(result))) {
                string initpass = Password;
                try {
                    // DecryptWithPassword reads the Password field rather than an argument, so the
                    // field is swapped here and restored in the finally block.
                    Password = Password.Equals("") ? "\0" : "";
                    byte[] testResult = DecryptWithPassword(data, encryptAlg, param);
                    if (SignatureWriter.IsAsn1(testResult)) {
                        result = testResult;
                        firstError = null;
                    }
                }
                catch (Exception) {
                    //ignore exception
                }
                finally {
                    Password = initpass;
                }
            }
            if (firstError != null) throw firstError;
            return result;
        }

        /// <summary>
        /// Handles two families: PBES2, whose parameters name a key derivation and a cipher, and
        /// the older PKCS#12 PBE OIDs, where the OID alone fixes the cipher and key length and the
        /// key and IV come from Pkcs12KeyDerivation with SHA1. Unsupported PBES2 choices throw code
        /// 271; an unrecognised OID outside PBES2 yields Defaults.EmptyBytes, which DecryptData
        /// handles like a bad result when the password is empty.
        /// </summary>
        private byte[] DecryptWithPassword(byte[] data, string encryptAlg, Asn1Element param) {
            if(encryptAlg.Equals("1.2.840.113549.1.5.13")){
                // PBES2
                SignatureWriter sp = new SignatureWriter(param.Data);
                // Child 0's second child holds the salt, the iteration count, an optional integer
                // and the PRF algorithm; child 1 holds the cipher OID followed by its IV.
                SignatureWriter fnp = sp.GetChild(0).GetChild(1);
                byte[] salt = fnp.GetBytes();
                int itcnt = fnp.GetInt();
                // An INTEGER (tag 2) after the iteration count is read and discarded so that the
                // PRF identifier is reached next.
                if(fnp.PeekTag() == 2){
                    fnp.GetInt();
                }
                string prfAlg = fnp.Next().GetOid();
                SignatureWriter fnn = sp.GetChild(1);
                string encAlg = fnn.GetOid();
                byte[] iv = fnn.GetBytes();

                // Only the OID mapped here to HMAC-SHA256 is accepted as the PRF; any other
                // throws.
                if(prfAlg.Equals("1.2.840.113549.2.9")){
                    prfAlg = "hmacsha256";
                }
                else {
                    throw new MailException(271, "Cannot open certificate store: The specified hash algorithm is not supported for PBES2, oid=" + prfAlg);
                }

                if(encAlg.Equals("2.16.840.1.101.3.4.1.42")){
                    encAlg = "AES-256-CBC";
                }
                else if(encAlg.Equals("2.16.840.1.101.3.4.1.2")){
                    encAlg = "AES-128-CBC";
                }
                else if(encAlg.Equals("1.2.840.113549.3.7")){
                    encAlg = "DES-EDE3-CBC";
                }
                else {
                    throw new MailException(271, "Cannot open certificate store: The specified encryption algorithm is not supported for PBES2, oid=" + encAlg);
                }

                // The Password field is passed here too, so the empty-password retry in
                // DecryptData also covers PBES2 data.
                return CertificateBuilder.DecryptWithCipher(data, Password, encAlg, salt, false, prfAlg, itcnt, iv);
            }

            // Key length in bits for the legacy PBE OIDs, e.g. 192 gives a 24-byte 3DES key and 40
            // a 5-byte key; it stays 0 for any other OID.
            int to_use = 0;
            if (encryptAlg.Equals("1.2.840.113549.1.12.1.1"))
                to_use = 128;
            else if (encryptAlg.Equals("1.2.840.113549.1.12.1.2"))
                to_use = 40;
            else if (encryptAlg.Equals("1.2.840.113549.1.12.1.3"))
                to_use = 192;
            else if (encryptAlg.Equals("1.2.840.113549.1.12.1.4"))
                to_use = 128;
            else if (encryptAlg.Equals("1.2.840.113549.1.12.1.5"))
                to_use = 128;
            else if (encryptAlg.Equals("1.2.840.113549.1.12.1.6"))
                to_use = 40;

            // The parameters are encoded again and decoded as AlgorithmIdentifier2 to reach the
            // salt and the iteration count.
            byte[] encodedParams = param.Encode();
            AlgorithmIdentifier2 pbeParams = new AlgorithmIdentifier2();
            pbeParams.Decode(encodedParams);
            Pkcs12KeyDerivation pbeKdf = new Pkcs12KeyDerivation();
            pbeKdf.SetSalt(pbeParams.Salt.Data);
            pbeKdf.SetHashAlgorithm("SHA1");

            pbeKdf.SetPassword(Password);
            try {
                // The key is to_use / 8 bytes, e.g. 128 bits gives 16; the IV is always 8 bytes,
                // the block size of both 3DES and RC2.
                byte[] key = pbeKdf.DeriveKey(pbeParams.Iterations.Value, to_use / 8);
                byte[] iv = pbeKdf.DeriveIv(pbeParams.Iterations.Value, 8);
                System.Security.Cryptography.ICryptoTransform decryptor = null;
                // The RC4 OIDs use the derived key directly as a stream cipher, so the IV goes
                // unused; in FIPS mode these and RC2 throw 4001, which passes through the catch
                // below unchanged.
                if (encryptAlg.Equals("1.2.840.113549.1.12.1.1") || encryptAlg.Equals("1.2.840.113549.1.12.1.2")) {
                    //rc4 decrypt
                    if(Defaults.FipsMode) throw new MailException(4001, "Error decrypting. RC4 is not supported in FIPS compliance mode.");
                    return Rc4Unsupported.Decrypt(data, key);
                }
                else if (encryptAlg.Equals("1.2.840.113549.1.12.1.3") || encryptAlg.Equals("1.2.840.113549.1.12.1.4")) {
                    //3des
                    System.Security.Cryptography.SymmetricAlgorithm dpe_tdes = CipherFactory.Create("3des");
                    CipherFactory.SetPadding(dpe_tdes, System.Security.Cryptography.PaddingMode.PKCS7);
                    CipherFactory.SetMode(dpe_tdes, System.Security.Cryptography.CipherMode.CBC);
                    decryptor = dpe_tdes.CreateDecryptor(key, iv);
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
                else if (encryptAlg.Equals("1.2.840.113549.1.12.1.5") || encryptAlg.Equals("1.2.840.113549.1.12.1.6")) {
                    //rc2
                    if(Defaults.FipsMode) throw new MailException(4001, "Error decrypting. RC2 is not supported in FIPS compliance mode.");
                    System.Security.Cryptography.SymmetricAlgorithm dpe_rc2 = CipherFactory.Create("rc2");
                    CipherFactory.SetPadding(dpe_rc2, System.Security.Cryptography.PaddingMode.PKCS7);
                    CipherFactory.SetMode(dpe_rc2, System.Security.Cryptography.CipherMode.CBC);
                    // The effective key size must equal the OID's key length, e.g. 40 for the
                    // 40-bit variant, or decryption yields different bytes.
                    CipherFactory.SetEffectiveKeySize(dpe_rc2, to_use);
                    decryptor = dpe_rc2.CreateDecryptor(key, iv);
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }

                // unknown algorithm
                return Defaults.EmptyBytes;
            }
            catch (Exception e) {
                // Code 4001 is rethrown as it is so Load keeps its message; every other failure,
                // including a padding error from a wrong key, becomes code 271.
                if (e is MailException && ((MailException)e).GetCode() == 4001) throw (MailException)e;
                //likely this error occured because the password is wrong
                throw new MailException(e, 271 /* reading file */, "Cannot open certificate store: The specified password is not correct.");
            }
        }

        public override void Delete(string data) {
            // does not apply to PKCS12
            throw new MailException(702, "Not implemented.");
        }

        /// <summary>
        /// Compares sn with each entry's local key id by exact string equality and returns the
        /// first match in bag order. Entries whose id attribute was absent have the id "", so an
        /// empty sn matches them.
        /// </summary>
        private StoreEntry FindKeyEntry(string sn) {
            for (int i = 0; i < keyEntries.Count; i++) {
                StoreEntry c = (StoreEntry)keyEntries[i];
                if (c.LocalKeyId.Equals(sn)) {
                    return c;
                }
            }
            if (AllowFallback && keyEntries.Count > 0) return (StoreEntry)keyEntries[0]; // we're only parsing one cert anyways...
            return null;
        }

        /// <summary>
        /// Returns PEM text labelled PRIVATE KEY for the five key algorithms that
        /// ExtractPrivateKeyInfo rebuilds, and "" for any other algorithm. A missing key and any
        /// failure during decryption or encoding both come out as code 289.
        /// </summary>
        public override string GetPrivateKeyPem(string serialNumber) {
            StoreEntry privateKey = FindKeyEntry(serialNumber);
            if (privateKey == null) {
                throw new MailException(289, "Unable to parse private key");
            }

            // convert format to PEM
            try {
                byte[] pkcs8 = ExtractPrivateKeyInfo(privateKey.KeyBag, privateKey.CertBag);
                if (keyAlgorithm.Equals("1.2.840.113549.1.1.1") ||
                    keyAlgorithm.Equals("1.2.840.10040.4.1") ||
                    keyAlgorithm.Equals("1.2.840.10045.2.1") ||
                    keyAlgorithm.Equals("1.3.101.112") ||
                    keyAlgorithm.Equals("1.3.101.113")) {
                    return StringUtil.BytesToText(StringUtil.ToPem(pkcs8, "PRIVATE KEY"));
                }
                return "";
            } catch (Exception) {
                throw new MailException(289, "Unable to parse private key");
            }
        }

        /// <summary>
        /// Builds a PrivateKeyInfo encoding from an encrypted key bag, decrypted through
        /// DecryptData, or from an unencrypted one, then rebuilds it per algorithm. RSA gets
        /// version 0 and only the algorithm OID; DSA and EC keep version 0 and the whole algorithm
        /// identifier; the two Edwards-curve OIDs get version 1 plus a public key. Other algorithms
        /// return null, and keyAlgorithm is set in every case.
        /// </summary>
        private byte[] ExtractPrivateKeyInfo(KeyBag pkg, CertBag plain) {
            byte[] data = null;
            if (pkg != null) {
                string encryptAlg = pkg.Algorithm.Oid.Value;
                Asn1Element param = pkg.Algorithm.Parameters;
                data = DecryptData(pkg.EncryptedData.Data, encryptAlg, param);
            }
            else if (plain != null) {
                data = plain.Encode();
            }

            PrivateKeyInfo pk8 = new PrivateKeyInfo();
            pk8.Decode(data);
            keyAlgorithm = pk8.Algorithm.Oid.Value;

            if (keyAlgorithm.Equals("1.2.840.113549.1.1.1")) {
                byte[] privateKey = StringUtil.CopyBytes(pk8.PrivateKey.Data);
                pk8 = new PrivateKeyInfo();
                pk8.Version.Value = 0;
                pk8.Algorithm.Oid.Value = keyAlgorithm;
                pk8.PrivateKey.Data = privateKey;
                return StringUtil.CopyBytes(pk8.Encode());
            }
            else if (keyAlgorithm.Equals("1.2.840.10040.4.1")) {
                byte[] privateKey = StringUtil.CopyBytes(pk8.PrivateKey.Data);
                PrivateKeyInfo pk8NoParams = new PrivateKeyInfo();
                pk8NoParams.Version.Value = 0;
                pk8NoParams.Algorithm = pk8.Algorithm;
                pk8NoParams.PrivateKey.Data = privateKey;
                return StringUtil.CopyBytes(pk8NoParams.Encode());
            }
            else if(keyAlgorithm.Equals("1.2.840.10045.2.1")){
                byte[] privateKey = StringUtil.CopyBytes(pk8.PrivateKey.Data);
                PrivateKeyInfo pk8No = new PrivateKeyInfo();
                pk8No.Version.Value = 0;
                pk8No.Algorithm = pk8.Algorithm;
                pk8No.PrivateKey.Data = privateKey;
                return StringUtil.CopyBytes(pk8No.Encode());
            }
            else if (keyAlgorithm.Equals("1.3.101.112") || keyAlgorithm.Equals("1.3.101.113") ) {
                byte[] privateKey = StringUtil.CopyBytes(pk8.PrivateKey.Data);
                PrivateKeyInfo pk8Ed = new PrivateKeyInfo();
                pk8Ed.Version.Value = 1;
                pk8Ed.Algorithm = pk8.Algorithm;
                pk8Ed.PrivateKey.Data = privateKey;
                // When the decoded key has no public key, the inner private key octets are read
                // and EcPublicParams derives the public key, which is wrapped with tag 129 and
                // stored back into pk8 before being copied.
                if(pk8.PublicKey == null || pk8.PublicKey.Length == 0){
                    //convert private to public key
                    EcPublicParams pkeyInfo = new EcPublicParams();
                    pkeyInfo.SetAlgorithm(pk8.Algorithm.Oid.Value);
                    SignatureWriter pkey = new SignatureWriter(privateKey);
                    pkeyInfo.PrivateKeyBytes = pkey.GetBytes();
                    pkeyInfo.ComputePublicKey();
                    SignatureWriter bitStr = new SignatureWriter();
                    bitStr.AddTagged(pkeyInfo.PublicKeyBytes, 129);
                    pk8.PublicKey = bitStr.ToArray();
                }
                pk8Ed.PublicKey = pk8.PublicKey;
                return StringUtil.CopyBytes(pk8Ed.Encode());
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// True whenever FindKeyEntry finds an entry, including the first-entry fallback.
        /// </summary>
        public override bool ContainsKey(string serialNumber) {
            return FindKeyEntry(serialNumber) != null;
        }


        /// <summary>
        /// Returns the friendly name decoded by GetAttribute, or "" when no entry is found or the
        /// attribute was absent.
        /// </summary>
        public override string GetFriendlyName(string serialNumber) {
            StoreEntry kp = FindKeyEntry(serialNumber);
            return kp == null ? "" : kp.FriendlyName;
        }

        /// <summary>
        /// Looks only at the first key entry, decrypting it if it is encrypted, and maps its
        /// algorithm to 1 for RSA, 2 for DSA, 3 for EC and 4 for the two Edwards-curve OIDs; no
        /// entries or any other algorithm give -1. Decryption errors are not caught here, so they
        /// reach the caller as the MailException from DecryptData.
        /// </summary>
        public override int GetKeyType() {
            if(keyEntries.Count > 0) {
                StoreEntry pkco = (StoreEntry)keyEntries[0];
                byte[] data = null;
                PrivateKeyInfo pk8 = pkco.CertBag;
                if (pkco.KeyBag != null) {
                    string encryptAlg = pkco.KeyBag.Algorithm.Oid.Value;
                    Asn1Element param = pkco.KeyBag.Algorithm.Parameters;

                    data = DecryptData(pkco.KeyBag.EncryptedData.Data, encryptAlg, param);
                    pk8 = new PrivateKeyInfo();
                    pk8.Decode(data);
                }
                keyAlgorithm = pk8.Algorithm.Oid.Value;
                if (keyAlgorithm.Equals("1.2.840.113549.1.1.1")) {
                    return 1;
                }
                else if (keyAlgorithm.Equals("1.2.840.10040.4.1")) {
                    return 2;
                }
                else if (keyAlgorithm.Equals("1.2.840.10045.2.1")) {
                    return 3;
                }
                else if (keyAlgorithm.Equals("1.3.101.112") || keyAlgorithm.Equals("1.3.101.113")) {
                    return 4;
                }
            }
            return -1;
        }

        /// <summary>
        /// Decodes the matching entry into a key object: for RSA all eight components are read from
        /// the inner key and passed to the RSA engine, for DSA the algorithm parameters and the
        /// private value are combined, and EC and Edwards-curve keys are imported from the
        /// PrivateKeyInfo bytes and wrapped with KeyProvider. Returns null for other algorithms;
        /// any failure, decryption included, becomes code 289.
        /// </summary>
        public override PrivateKeyResult GetPrivateKey(string serialNumber) {
            StoreEntry privateKey = FindKeyEntry(serialNumber);
            if (privateKey == null) {
                throw new MailException(289, "Unable to parse private key");
            }

            try {
                byte[] data = null;
                PrivateKeyInfo pk8 = null;
                if (privateKey.KeyBag != null) {
                    string encryptAlg = privateKey.KeyBag.Algorithm.Oid.Value;
                    Asn1Element param = privateKey.KeyBag.Algorithm.Parameters;

                    data = DecryptData(privateKey.KeyBag.EncryptedData.Data, encryptAlg, param);
                }
                else if (privateKey.CertBag != null) {
                    pk8 = privateKey.CertBag;
                    data = pk8.Encode();
                }
                // For an unencrypted entry pk8 is already set and data holds its encoding for the
                // EC and Edwards branches; for an encrypted one both come from the decrypted
                // bytes.
                if(pk8 == null) {
                    pk8 = new PrivateKeyInfo();
                    pk8.Decode(data);
                }

                keyAlgorithm = pk8.Algorithm.Oid.Value;

                if (keyAlgorithm.Equals("1.2.840.113549.1.1.1")) {
                    RsaPrivateKey pk_rsa = new RsaPrivateKey();
                    pk_rsa.Decode(pk8.PrivateKey.Data);

                    BigNumber Mod = new BigNumber(1, pk_rsa.Modulus.Data);
                    BigNumber PubExp = new BigNumber(1, pk_rsa.PublicExponent.Data);
                    BigNumber D = new BigNumber(1, pk_rsa.PrivateExponent.Data);
                    BigNumber p = new BigNumber(1, pk_rsa.Prime1.Data);
                    BigNumber q = new BigNumber(1, pk_rsa.Prime2.Data);
                    BigNumber dp = new BigNumber(1, pk_rsa.Exponent1.Data);
                    BigNumber dq = new BigNumber(1, pk_rsa.Exponent2.Data);
                    BigNumber iqmp = new BigNumber(1, pk_rsa.Coefficient.Data);

                    KeyParameters spec = new RsaKeyParameters(Mod, PubExp, D, p, q, dp, dq, iqmp);
                    AsymmetricAlgorithm2 eng = CertificateBuilder.GetAlgorithm("RSA");

                    return eng.GeneratePrivate(spec);
                }
                else if (keyAlgorithm.Equals("1.2.840.10040.4.1")) {
                    DsaPrivateKey pbi = new DsaPrivateKey();
                    pbi.Decode(pk8.Algorithm.Parameters.Encode());

                    DsaParameters obj_x = new DsaParameters(); //sequence
                    obj_x.Decode(pk8.PrivateKey.Data);

                    BigNumber p = new BigNumber(1, obj_x.Data);
                    BigNumber g = new BigNumber(1, pbi.Prime.Data);
                    BigNumber q = new BigNumber(1, pbi.SubPrime.Data);
                    BigNumber j = new BigNumber(1, pbi.Base.Data);

                    KeyParameters spec = new DsaKeyParameters(p, g, q, j);
                    AsymmetricAlgorithm2 eng = CertificateBuilder.GetAlgorithm("DSA");

                    return eng.GeneratePrivate(spec);
                }
                else if (keyAlgorithm.Equals("1.2.840.10045.2.1")) {
                    //ECDSA
                    AsymmetricKeyPair eng = new AsymmetricKeyPair();
                    // The import receives the whole PrivateKeyInfo encoding, not just the inner
                    // key, with the same type number that GetKeyType returns for this algorithm.
                    CertificateBuilder.ImportPrivateKey(eng, 3, data);

                    return CertificateBuilder.CreateKeyContainer(eng, KeyProvider).GetPrivateKey();
                }
                else if (keyAlgorithm.Equals("1.3.101.112") || keyAlgorithm.Equals("1.3.101.113")) {
                    AsymmetricKeyPair eng = new AsymmetricKeyPair();
                    CertificateBuilder.ImportPrivateKey(eng, 4, data); // ED25519 or ED448
                    return CertificateBuilder.CreateKeyContainer(eng, KeyProvider).GetPrivateKey();
                }

                //no private key support
                return null;
            }
            catch (Exception) {
                throw new MailException(289, "Unable to parse private key");
            }
        }

        /// <summary>
        /// Reports each certificate to the callback as PEM with its subject, issuer and serial
        /// number, plus whether a key entry matches its local key id; with AllowFallback set, that
        /// flag is true for every certificate once any key exists.
        /// </summary>
        public override void WriteEntries(CertStoreManager callback) {
            //for each certificate
            for (int i = 0; i < Certificates.Count; i++) {
                ChainLink cert = ((ExtensionEntry)Certificates[i]).Certificate;
                callback.AddCertListEntry(StringUtil.ToPem(GetEncoded(cert), "CERTIFICATE"), FileCertStore.GetSubject(cert), GetIssuer(cert), GetSerialNumber(cert),
                    ContainsKey(((ExtensionEntry)Certificates[i]).LocalKeyId));
            }
        }

        /// <summary>
        /// SortByChainOrder is applied to the certificate list before matching, so which match
        /// comes last depends on that order. The last hit is kept as in GetCertificateString, but
        /// here the subject is compared as a raw substring with no normalization.
        /// </summary>
        public override CertificateResult GetCertificate(string subject, byte[] cloudKey) {
            ExtensionEntry officialCert = null;
            CertificateBuilder.SortByChainOrder(Certificates);
            for (int i = 0; i < Certificates.Count; i++) {
                ExtensionEntry c = (ExtensionEntry)Certificates[i];
                if (subject.Equals("*")) {
                    officialCert = c;
                }
                else if (FileCertStore.GetSubject(c.Certificate).IndexOf(subject, StringComparison.Ordinal) > -1) {
                    officialCert = c;
                }
                if (StringUtil.BytesEqual(cloudKey, GetEncoded(c.Certificate))) {
                    officialCert = c;
                }
            }

            if (officialCert == null) {
                return null;
            }
            else {
                return CreateCertificateResult(officialCert.Certificate);
            }
        }

        /// <summary>
        /// Builds the output blob with the store's current Password. If the store came from a path
        /// (InputFormat 2), StoreData still holds that path and the blob is written to the file;
        /// otherwise the blob replaces StoreData. Any failure is rethrown as code 291.
        /// </summary>
        public override void Save(string outputFormat, int saveOption, int keyEncryptionAlg, int macAlg, CertificateHandle2 macEncType, CertMatch signatureOpt, ObjectList encryptionList, string unusedPassword, int keyEncIterationCount, string keyPassword, string cng) {
            try {
                byte[] swdr = CertificateBuilder.CreateEncryptedKeyBlob(outputFormat, saveOption, Password, keyEncryptionAlg, macAlg, macEncType, signatureOpt, encryptionList, keyEncIterationCount, keyPassword, cng);
                if (InputFormat == 2) {
                    FileSink plResult = new FileSink(StringUtil.BytesToString(StoreData));
                    plResult.Write(swdr);
                    plResult.Close();
                }
                else {
                    StoreData = StringUtil.CopyBytes(swdr);
                }
                return;
            }
            catch (Exception e) {
                throw new MailException(291 /* saving certificate store */, MailException.DescribeError(e));
            }
        }
    }

    /// <summary>
    /// Holds one key bag found by ParseSafeBags, which sets either KeyBag or CertBag but not both;
    /// LocalKeyId links it to the certificate that has the same id.
    /// </summary>
    internal sealed class StoreEntry
    {
        internal string LocalKeyId = "";
        internal string FriendlyName = "";
        internal KeyBag KeyBag = null;
        internal CertBag CertBag = null;
        public StoreEntry() { LocalKeyId = ""; FriendlyName = ""; KeyBag = null; CertBag = null; }
    }
}
