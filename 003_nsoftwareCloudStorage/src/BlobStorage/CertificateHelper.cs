/*
 * Turns raw bytes, a file path or text into entries of a CertificateCollection, and checks a
 * certificate against its chain, trust list, revocation sources, host name and allowed signature
 * algorithms. ParseInputData first checks whether short input names a file, then tries PEM blocks,
 * then ASN.1 containers after optional Base64 decoding, then XML, PPK, JWK, OpenSSH public key
 * lines and a headerless SSH2 public key, stopping at the first that succeeds or at a few specific
 * failures. VerifyCertificateChain joins the PEM chain into one handle, asks OcspCertificateStore
 * about trust, runs OCSP and CRL checks chosen by flag bits, and then matches host name and
 * signature algorithm. CheckCrl fetches each HTTP distribution point through DownloadBytes and
 * looks for the CRL issuer in the chain or the trusted PEM list. Secondary results travel back
 * through one-element arrays that the caller allocates.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.IO;

namespace BlobStorage
{
	internal sealed partial class CertificateHelper
	{
        /// <summary>
        /// Reads PPK-style text into the caller's two tables and then judges the header set. Each
        /// "Name: value" line goes into headers; a Public-Lines or Private-Lines header makes the
        /// loop read that many following lines, trim them and join them into blocks under "Public"
        /// or "Private". Version 3 needs Encryption, Comment, Public-Lines, Private-Lines and
        /// Private-MAC, a listed key type, and either "none" or "aes256-cbc" with all five
        /// key-derivation headers. Versions 1 and 2 need the same headers and type but no
        /// derivation headers. Both tables are filled even when the result is false.
        /// </summary>
        public static bool IsValidPuttyKey(string text, Hashtable headers, Hashtable blocks)
        {
            int position = 0;
            int length = text.Length;
            // A one-element array lets ReadLine hand back the line text while its return value
            // gives the position to resume from.
            String[] line = new String[] { "" };

            while (position < length)
            {
                position = ReadLine(text, position, line);
                // Trimming removes surrounding spaces and any carriage return, so header names and
                // block lines compare and concatenate without stray whitespace.
                line[0] = line[0].Trim();

                // Lines without a colon, such as blank lines, are skipped. Only the first colon
                // splits, so "Comment: a:b" yields name "Comment" and value "a:b".
                if (line[0].Contains(":"))
                {
                    int colon = line[0].IndexOf(":", StringComparison.Ordinal);
                    string name = ByteSlicer.Slice(line[0], 0, colon).Trim();
                    string value = ByteSlicer.SliceFrom(line[0], colon+1).Trim();

                    // The header is stored before the block handling, so Public-Lines and
                    // Private-Lines also keep their count strings in headers for the checks below.
                    PlatformUtil.SetDictionaryValue(headers, name, value);                    

                    if (name.Equals("Public-Lines"))
                    {
                        // Int32.Parse throws a FormatException on a non-numeric count, which
                        // leaves the method by exception rather than returning false.
                        int lineCount = Int32.Parse(value);
                        string publicData = "";

                        // The counted lines are consumed here and never reach the header parser,
                        // so Base64 data that happens to contain a colon cannot be mistaken for a
                        // header.
                        for (int i = 0; i < lineCount; i++)
                        {
                          position = ReadLine(text, position, line);
                          line[0] = line[0].Trim();
                          publicData += line[0];
                        }
                        PlatformUtil.SetDictionaryValue(blocks, "Public", publicData);
                    }

                    if (name.Equals("Private-Lines"))
                    {
                        int lineCount = Int32.Parse(value);
                        string privateData = "";

                        for (int i = 0; i < lineCount; i++)
                        {
                          position = ReadLine(text, position, line);
                          line[0] = line[0].Trim();
                          privateData += line[0];
                        }
                        PlatformUtil.SetDictionaryValue(blocks, "Private", privateData);
                    }
                }
            }

            // Version 3 is tested first, so a text carrying both a version 3 header and an older
            // one is judged by the stricter version 3 rules.
            if (headers.ContainsKey("PuTTY-User-Key-File-3"))
            {
                // The condition fails if any of the four core headers or Private-MAC is absent,
                // returning false before the type and encryption are read.
                if (!(headers.ContainsKey("Encryption") && headers.ContainsKey("Comment") && headers.ContainsKey("Public-Lines") && headers.ContainsKey("Private-Lines")) || !(headers.ContainsKey("Private-MAC")))
                {
                    return false;
                }
                
                string Type = (string)(PlatformUtil.GetDictionaryValue(headers, "PuTTY-User-Key-File-3"));
                // The key type is the value of the version header, for example
                // "PuTTY-User-Key-File-3: ssh-ed25519"; names are compared case-sensitively.
                if (!(Type.Equals("ssh-rsa") || Type.Equals("ssh-dsa") || Type.Equals("ssh-dss") || Type.Equals("ssh-ed25519") || Type.Equals("ssh-ed448")
                    || Type.Equals("ecdsa-sha2-nistp256") || Type.Equals("ecdsa-sha2-nistp384") || Type.Equals("ecdsa-sha2-nistp521")))
                {
                    return false;
                }

                string Encryption = (string)(PlatformUtil.GetDictionaryValue(headers, "Encryption"));
                // An encrypted version 3 key must name its key derivation and all Argon2
                // parameters; any Encryption value other than "aes256-cbc" or "none" falls through
                // to the final false.
                if (Encryption.Equals("aes256-cbc"))
                {
                    return headers.ContainsKey("Key-Derivation") && headers.ContainsKey("Argon2-Memory") && headers.ContainsKey("Argon2-Passes") && headers.ContainsKey("Argon2-Parallelism") && headers.ContainsKey("Argon2-Salt");
                }
                else if (Encryption.Equals("none"))
                {
                    // OK for any of the parameters to be included or not
                    return true;
                }
            }
            else if (headers.ContainsKey("PuTTY-User-Key-File-1") || headers.ContainsKey("PuTTY-User-Key-File-2"))
            {
                if (!(headers.ContainsKey("Encryption") && headers.ContainsKey("Comment") && headers.ContainsKey("Public-Lines") && headers.ContainsKey("Private-Lines")) || !(headers.ContainsKey("Private-MAC")))
                {
                    return false;
                }

                // When both version 1 and version 2 headers are present, the version 1 value
                // supplies the key type.
                string Type = headers.ContainsKey("PuTTY-User-Key-File-1") ? (string)(PlatformUtil.GetDictionaryValue(headers, "PuTTY-User-Key-File-1")) : (string)(PlatformUtil.GetDictionaryValue(headers, "PuTTY-User-Key-File-2"));
                if (!(Type.Equals("ssh-rsa") || Type.Equals("ssh-dsa") || Type.Equals("ssh-dss") || Type.Equals("ssh-ed25519") || Type.Equals("ssh-ed448")
                    || Type.Equals("ecdsa-sha2-nistp256") || Type.Equals("ecdsa-sha2-nistp384") || Type.Equals("ecdsa-sha2-nistp521")))
                {
                    return false;
                }

                string Encryption = (string)(PlatformUtil.GetDictionaryValue(headers, "Encryption"));
                // Older versions carry no derivation headers, so the encryption name alone decides
                // acceptance.
                if (Encryption.Equals("aes256-cbc") || Encryption.Equals("none"))
                {
                    return true;
                }
            }

            // Reached when no version header exists or the Encryption value is neither of the
            // accepted names.
            return false;
        }

        /// <summary>
        /// Shorthand for callers that need no log and no report of file origin or detected format.
        /// </summary>
        public static void ParseInputData(CertificateCollection collection, byte[] data, string password)
        {
            ParseInputData(collection, data, password, null, null, null);
        }

        /// <summary>
        /// Fills collection from data by trying parsers in a fixed order. fromFile[0] reports
        /// whether data was read from a file and format[0] receives a code that FormatName can turn
        /// into a name; both arrays are optional. Parsers inside try blocks fail silently apart
        /// from the log, but exceptions from the PEM branch or from reading a file reach the
        /// caller. Most parsers return after adding their entries, and the PEM branch returns
        /// whenever ParsePem succeeds, whatever its tags.
        /// </summary>
        public static void ParseInputData(CertificateCollection collection, byte[] data, string password, TextBuffer log, bool[] fromFile, int[] format)
        {
            // The collection is reset before any entry is added, and the recursive PFX call below
            // relies on this to start again from its own input.
            collection.Reset();

            // Stays true unless the input turns out to name a file; it selects the higher code of
            // each format pair, for example 7 for PEM bytes given directly and 6 for PEM read from
            // a file.
            bool isBlob = true;
            
            // Defaults are written first so callers see false and 0 if nothing matches.
            if (fromFile != null) fromFile[0] = false;
            if (format != null) format[0] = 0;

            // Only inputs shorter than 1024 bytes are considered as a possible path; longer inputs
            // go straight to content parsing.
            if (data.Length < 1024)
                {
                    string fileName = ByteSlicer.ToFileName(data);
	                if (new FileFormatDetector(fileName).IsFileFormat()) {
	                    if (log != null) log.Append("Input data is in file format.\r\n");
	                    // From here on data holds the file contents, so every later parser and
	                    // every stored entry works on those bytes instead of the path.
	                    data = ReadFileBytes(fileName);
	                    if (fromFile != null) fromFile[0] = true;
	                    isBlob = false;
	                }
                }

                // This text is used by the PEM, XML, PPK, JWK and OpenSSH attempts, while the
                // ASN.1 and headerless SSH attempts work on data.
                string text = ByteSlicer.ToText(data);

                ObjectList2 xmlCertificates = new ObjectList2();
                ObjectList2 xmlKeys = new ObjectList2();
                // The three PEM lists are parallel: index i in tags, headers and bodies describes
                // one armored block.
                ObjectList2 pemTags = new ObjectList2();
                ObjectList2 pemHeaders = new ObjectList2();
                ObjectList2 pemBodies = new ObjectList2();

                // A PEM success ends the method at the return below, so the later parsers never
                // see PEM text even if every tag was unknown.
                if (ParsePem(text, pemTags, pemHeaders, pemBodies)) {
                    if (log != null) log.Append("Parsed PEM input data successfully.\r\n");

                    // These remember the last certificate and last RSA, DSA, EC or PKCS#8 private
                    // key, so a certificate and key given together can be combined after the loop.
                    X509CertificateData certificate = null;
                    SigningKey privateKey = null;

                    for (int i = 0; i < pemTags.Count; i++) {
                        // A fresh key object per block keeps the key of one block from leaking
                        // into another.
                        SigningKey key = new SigningKey();
                        String tag = (String)pemTags[i];
                        Hashtable headers = (Hashtable)pemHeaders[i];
                        byte[] body = (byte[])pemBodies[i];

                        if (log != null) log.Append("current tag: " + tag + "\r\n");

                        if (tag.Equals("PKCS7")) {
                            Pkcs7Data pkcs7 = new Pkcs7Data();
                            pkcs7.Load(body);

                            // PKCS7 uses codes 11 and 12, which FormatName reports as P7B; the
                            // entry keeps the whole input rather than just this block.
                            if (format != null) format[0] = isBlob ? 12 : 11;

                            CertificateEntry entry = new CertificateEntry();
                            entry.Chain = pkcs7;
                            entry.Data = data;
                            collection.AddEntry(entry);
                        } else if (tag.Equals("CERTIFICATE")) {
                            X509CertificateData x509 = new X509CertificateData(body);

                            if (format != null) format[0] = isBlob ? 7 : 6;

                            CertificateEntry entry = new CertificateEntry();
                            entry.Certificate = x509;
                            // The decoded body is re-armored as a CERTIFICATE block so entry.Data
                            // holds PEM for this certificate alone.
                            entry.Data = ByteSlicer.ToPem(body, "CERTIFICATE");
                            collection.AddEntry(entry);

                            certificate = x509;
                        } else if (tag.Equals("SSH2 ENCRYPTED PRIVATE KEY")) {
                            // SSH2 and OpenSSH private keys are not recorded in privateKey, so
                            // they take no part in the certificate pairing after the loop.
                            ParseSsh2PrivateKey(key, body, password);

                            if (format != null) format[0] = isBlob ? 7 : 6;

                            CertificateEntry entry = new CertificateEntry();
                            entry.Key = key;
                            entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                            collection.AddEntry(entry);
                        } else if (tag.Equals("SSH2 PUBLIC KEY")) {
                            ParseSsh2PublicKey(key, body);

                            if (format != null) format[0] = isBlob ? 7 : 6;

                            CertificateEntry entry = new CertificateEntry();
                            entry.Key = key;
                            entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                            // Public key entries store a copy of the raw block body as the key
                            // comment.
                            entry.Key.SetComment(ByteSlicer.Clone(body));
                            collection.AddEntry(entry);
                        } else if (tag.Equals("OPENSSH PRIVATE KEY")) {
                            ParseOpenSshPrivateKey(key, body, password);

                            if (format != null) format[0] = isBlob ? 7 : 6;

                            CertificateEntry entry = new CertificateEntry();
                            entry.Key = key;
                            entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                            collection.AddEntry(entry);
                        } else if (tag.Equals("ENCRYPTED PRIVATE KEY") || tag.Equals("PRIVATE KEY")) {
                            // Plain and encrypted PKCS#8 share a parser; the fourth argument tells
                            // it whether the body must be decrypted with password.
                            ParsePkcs8Key(key, body, false, tag.Equals("ENCRYPTED PRIVATE KEY"), password);

                            if (format != null) format[0] = isBlob ? 7 : 6;

                            CertificateEntry entry = new CertificateEntry();
                            entry.Key = key;
                            entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                            collection.AddEntry(entry);

                            privateKey = key;
                        } else if (tag.Equals("PUBLIC KEY")) {
                            // The body is wrapped back into PEM text because ParsePublicKey takes
                            // text, not bytes.
                            ParsePublicKey(key, ByteSlicer.ToText(ByteSlicer.ToPem(body, "PUBLIC KEY")));

                            if (format != null) format[0] = isBlob ? 7 : 6;

                            CertificateEntry entry = new CertificateEntry();
                            entry.Key = key;
                            entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                            entry.Key.SetComment(ByteSlicer.Clone(body));
                            collection.AddEntry(entry);
                        } else {
                            string cipher = null;
                            byte[] iv = null;

                            // A DEK-Info header in the form "cipher,hexIV", for example
                            // "DES-EDE3-CBC,0123456789ABCDEF", gives the cipher name and the hex
                            // IV, which is passed through ByteSlicer.Resize with a length of 8.
                            // Without it, cipher and iv stay null for DecryptPemBody.
                            if (headers != null && PlatformUtil.GetDictionaryValue(headers, "DEK-Info") != null) {
                                string[] dekInfo = ByteSlicer.Split((string)PlatformUtil.GetDictionaryValue(headers, "DEK-Info"), ",", true);
                                cipher = dekInfo[0];
                                iv = ByteSlicer.Resize(8, ByteSlicer.FromHex(dekInfo[1]));
                            }

                            if (tag.Equals("RSA PRIVATE KEY")) {
                                // Decryption must happen before parsing; the second argument of
                                // ParsePrivateKey follows the tag, 1 for RSA, 2 for DSA and 3 for
                                // EC.
                                body = DecryptPemBody(body, password, cipher, iv, false);
                                ParsePrivateKey(key, 1, body);

                                if (format != null) format[0] = isBlob ? 7 : 6;

                                CertificateEntry entry = new CertificateEntry();
                                entry.Key = key;
                                entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                                collection.AddEntry(entry);

                                privateKey = key;
                            } else if (tag.Equals("DSA PRIVATE KEY")) {
                                body = DecryptPemBody(body, password, cipher, iv, false);
                                ParsePrivateKey(key, 2, body);

                                if (format != null) format[0] = isBlob ? 7 : 6;

                                CertificateEntry entry = new CertificateEntry();
                                entry.Key = key;
                                entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                                collection.AddEntry(entry);

                                privateKey = key;
                            } else if (tag.Equals("EC PRIVATE KEY")) {
                                body = DecryptPemBody(body, password, cipher, iv, false);
                                ParsePrivateKey(key, 3, body);

                                if (format != null) format[0] = isBlob ? 7 : 6;

                                CertificateEntry entry = new CertificateEntry();
                                entry.Key = key;
                                entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                                collection.AddEntry(entry);

                                privateKey = key;
                            } else if (tag.Equals("RSA PUBLIC KEY")) {
                                // The same re-armoring as for PUBLIC KEY, keeping the original tag
                                // so ParsePublicKey sees the RSA form.
                                ParsePublicKey(key, ByteSlicer.ToText(ByteSlicer.ToPem(body, "RSA PUBLIC KEY")));

                                if (format != null) format[0] = isBlob ? 7 : 6;

                                CertificateEntry entry = new CertificateEntry();
                                entry.Key = key;
                                entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                                entry.Key.SetComment(ByteSlicer.Clone(body));
                                collection.AddEntry(entry);
                            } else if (tag.Equals("DSA PUBLIC KEY")) {
                                ParsePublicKey(key, ByteSlicer.ToText(ByteSlicer.ToPem(body, "DSA PUBLIC KEY")));

                                if (format != null) format[0] = isBlob ? 7 : 6;

                                CertificateEntry entry = new CertificateEntry();
                                entry.Key = key;
                                entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                                entry.Key.SetComment(ByteSlicer.Clone(body));
                                collection.AddEntry(entry);
                            } else if (tag.Equals("EC PUBLIC KEY")) {
                                ParsePublicKey(key, ByteSlicer.ToText(ByteSlicer.ToPem(body, "EC PUBLIC KEY")));

                                if (format != null) format[0] = isBlob ? 7 : 6;

                                CertificateEntry entry = new CertificateEntry();
                                entry.Key = key;
                                entry.Data = ByteSlicer.ToBytes(ExportKeyText(key));
                                entry.Key.SetComment(ByteSlicer.Clone(body));
                                collection.AddEntry(entry);
                            } else if (tag.Equals("SECURITY KEY")) {
                                SecurityKeyData securityKey = new SecurityKeyData();
                                // The security key loads from the whole input text, not from this
                                // block's body, and its format code 20 does not depend on isBlob.
                                securityKey.Load(text, password);

                                if (format != null) format[0] = 20;

                                CertificateEntry entry = new CertificateEntry();
                                entry.Package = securityKey;
                                entry.Data = data;
                                collection.AddEntry(entry);
                            } else {
                                // Unknown tags are only logged; parsing continues with the next
                                // block.
                                if (log != null) log.Append("Unknown PEM tag (" + tag + ") was ignored.\r\n");
                            }
                        }
                    }

                    // Exactly one certificate block plus one private key block is packed into a
                    // PKCS#12 archive protected by password and parsed again, so the collection
                    // ends up holding the archive form. The recursive call receives no format
                    // array, so the PEM code is set here afterwards.
                    if (pemTags.Count == 2 && certificate != null && privateKey != null) {
                        byte[] pfx = BuildPkcs12(certificate.Raw.Data, password, privateKey, null);
                        ParseInputData(collection, pfx, password);

                        if (format != null) format[0] = isBlob ? 7 : 6;
                    } else if (certificate != null && privateKey != null) {
                        if (collection.LinkKeysToCertificates()) {
                            if (format != null) format[0] = isBlob ? 7 : 6;
                        }
                    }

                    return;
                } else if (IsBase64(text)) {
                    data = ByteSlicer.FromBase64(text);
                }

                // ASN.1 input is tried as PFX, then X.509, then PKCS7, then BCFKS, returning at
                // the first that loads.
                if (Asn1Detector.IsAsn1(data, true)) {
                    try {
                        Pkcs12Archive pkcs12 = new Pkcs12Archive();
                        pkcs12.LoadPkcs12(data, password);

                        if (format != null) format[0] = isBlob ? 3 : 2;

                        CertificateEntry entry = new CertificateEntry();
                        entry.Pkcs12 = pkcs12;
                        entry.Data = data;
                        collection.AddEntry(entry);

                        if (log != null) log.Append("Successfully parsed ASN.1 input data as PFX certificate.\r\n");
                        return;
                    } catch (Exception ex) {
                        if (log != null) log.Append("Parsing ASN.1 input data as PFX certificate failed: " + MailProtocolException.DescribeError(ex) + "\r\n");

                        // A PFX failure carrying error code 500 stops all further attempts,
                        // reporting the PFX format with no entry added.
                        if (ex is MailProtocolException && ((MailProtocolException)ex).GetErrorCode() == 500) {
                            if (format != null) format[0] = isBlob ? 3 : 2;
                            return;
                        }
                    }

                    try {
                        // A DER certificate is stored as a PEM-armored copy, the same form the PEM
                        // branch uses.
                        X509CertificateData x509 = new X509CertificateData(data);

                        if (format != null) format[0] = isBlob ? 7 : 6;

                        CertificateEntry entry = new CertificateEntry();
                        entry.Certificate = x509;
                        entry.Data = ByteSlicer.ToPem(data, "CERTIFICATE");
                        collection.AddEntry(entry);

                        if (log != null) log.Append("Successfully parsed ASN.1 input data as X509 certificate.\r\n");
                        return;
                    } catch (Exception ex) {
                        if (log != null) log.Append("Parsing ASN.1 input data as X509 certificate failed: " + MailProtocolException.DescribeError(ex) + "\r\n");
                    }

                    try {
                        Pkcs7Data pkcs7 = new Pkcs7Data();
                        pkcs7.Load(data);

                        if (format != null) format[0] = isBlob ? 12 : 11;

                        CertificateEntry entry = new CertificateEntry();
                        entry.Chain = pkcs7;
                        entry.Data = data;
                        collection.AddEntry(entry);

                        if (log != null) log.Append("Successfully parsed ASN.1 input data as P7B certificate.\r\n");
                        return;
                    } catch (Exception ex) {
                        if (log != null) log.Append("Parsing ASN.1 input data as P7B certificate failed: " + MailProtocolException.DescribeError(ex) + "\r\n");
                    }
                    
                    try
                    {
                        BcfksStore bcfks = new BcfksStore();
                        // The BCFKS store is opened with password and kept in entry.Link, using
                        // codes 21 and 22.
                        bcfks.Load(data, password);

                        if (format != null) format[0] = isBlob ? 22 : 21;

                        CertificateEntry entry = new CertificateEntry();
                        entry.Link = bcfks;
                        entry.Data = data;
                        collection.AddEntry(entry);
                
                        if (log != null) log.Append("Successfully parsed ASN.1 input data as PFX certificate.\r\n");
                        return;
                    }			
                    catch (Exception ex)
                    {
                        if (log != null) log.Append("Parsing ASN.1 input data as BCFKS certificate failed: " + MailProtocolException.DescribeError(ex) + "\r\n");
                    }
                } // if Asn1Detector.IsAsn1

                try {
                    // If ParseXml returns without throwing, XML is final: the format is set and
                    // the method returns even when both lists came back empty.
                    ParseXml(text, xmlCertificates, xmlKeys);

                    if (format != null) format[0] = isBlob ? 17 : 16;

                    for (int i = 0; i < xmlCertificates.Count; i++) {
                        CertificateEntry entry = new CertificateEntry();
                        entry.Certificate = (X509CertificateData)xmlCertificates[(i)];
                        // Certificates are stored as PEM built from their encoded form, keys as
                        // exported key text.
                        entry.Data = ByteSlicer.ToPem(entry.Certificate.GetEncoded(), "CERTIFICATE");
                        collection.AddEntry(entry);
                    }

                    for (int i = 0; i < xmlKeys.Count; i++) {
                        CertificateEntry entry = new CertificateEntry();
                        entry.Key = (SigningKey)xmlKeys[(i)];
                        entry.Data = ByteSlicer.ToBytes(ExportKeyText(entry.Key));
                        collection.AddEntry(entry);
                    }

                    if (log != null) log.Append("Successfully parsed ASCII input data as XML.\r\n");
                    return;
                } catch (Exception ex) {
                    if (log != null) log.Append("Parsing input data as XML failed: " + MailProtocolException.DescribeError(ex) + "\r\n");
                }

                try {
                    SigningKey puttyKey = new SigningKey();
                    // ParsePuttyKey signals failure by throwing, which moves control to the catch
                    // and then to the JWK attempt.
                    ParsePuttyKey(puttyKey, text, password);

                    if (format != null) format[0] = isBlob ? 15 : 14;

                    CertificateEntry entry = new CertificateEntry();
                    entry.Key = puttyKey;
                    entry.Data = ByteSlicer.ToBytes(ExportKeyText(puttyKey));
                    collection.AddEntry(entry);

                    if (log != null) log.Append("Successfully parsed ASCII input data as PPK.\r\n");
                    return;
                } catch (Exception ex) {
                    if (log != null) log.Append("Parsing input data as PPK failed: " + MailProtocolException.DescribeError(ex) + "\r\n");

                    // A PPK failure whose description equals CachedProvider ends parsing with the
                    // PPK format reported and no entry added.
                    if (MailProtocolException.DescribeError(ex).Equals(CachedProvider)) {
                        if (format != null) format[0] = isBlob ? 15 : 14;
                        if (log != null) log.Append("Parsing PPK failed: " + CachedProvider + "\r\n");
                        return;
                    }
                }

                try {
                    SigningKey jwk = new SigningKey();
                    // ParseJwk also signals failure by throwing, after which the OpenSSH line
                    // parser runs.
                    ParseJwk(jwk, text);

                    if (format != null) format[0] = isBlob ? 19 : 18;

                    CertificateEntry entry = new CertificateEntry();
                    entry.Key = jwk;
                    entry.Data = ByteSlicer.ToBytes(ExportKeyText(jwk));
                    collection.AddEntry(entry);

                    if (log != null) log.Append("Successfully parsed ASCII input data as JWK.\r\n");
                    return;
                } catch (Exception ex) {
                    if (log != null) log.Append("Parsing input data as JWK failed: " + MailProtocolException.DescribeError(ex) + "\r\n");
                }

                // SSH-1, SSH-2 public keys
                try {
                    // Text starting with "ssh-" that contains line breaks is treated as several
                    // keys, one per line, for example "ssh-rsa A c1\r\nssh-ed25519 B c2" gives two
                    // lines; otherwise the whole text is one candidate.
                    String[] lines = new String[] { text };
                    if (text.StartsWith("ssh-", StringComparison.Ordinal) && (text.Contains("\n") || text.Contains("\r"))) {
                        // CRLF and lone CR are both turned into LF so a single separator splits
                        // the lines.
                        text = text.Replace("\r\n", "\n").Replace("\r", "\n");
                        lines = ByteSlicer.Tokenize(text, "\n", true, false);
                    }

                    for (int i = 0; i < lines.Length; i++) {
                        text = lines[i];

                        SigningKey sshKey = new SigningKey();
                        // A line that fails to parse throws out of the loop; entries added for
                        // earlier lines stay in the collection and the headerless attempt still
                        // runs.
                        ParseOpenSshPublicKey(sshKey, text);
                        
                        // FormatName reports both 10 and 13 as SSH Public Key; here 10 is used for
                        // direct input and 13 for file input.
                        if (format != null) format[0] = isBlob ? 10 : 13;

                        CertificateEntry entry = new CertificateEntry();
                        entry.Key = sshKey;
                        entry.Data = ByteSlicer.ToBytes(ExportKeyText(sshKey));

                        // When a line has at least two space-separated tokens, the second token
                        // becomes the key's comment.
                        string[] parts = ByteSlicer.Tokenize(text, " ", true, false);
                        if (parts.Length >= 2) {
                            // get the comment from the file
                            entry.Key.SetComment(ByteSlicer.ToBytes(parts[1]));
                        }

                        collection.AddEntry(entry);

                        if (log != null) log.Append("Successfully parsed ASCII input data as OpenSSH public key.\r\n");
                    }

                    return;
                } catch (Exception ex) {
                    if (log != null) log.Append("Parsing input data as OpenSSH public key failed: " + MailProtocolException.DescribeError(ex) + "\r\n");
                }

                try {
                    SigningKey rawKey = new SigningKey();
                    // The headerless attempt parses the raw data bytes, not the text.
                    ParseSsh2PublicKey(rawKey, data);

                    if (format != null) format[0] = isBlob ? 10 : 13;

                    CertificateEntry entry = new CertificateEntry();
                    entry.Key = rawKey;
                    entry.Data = ByteSlicer.ToBytes(ExportKeyText(rawKey));
                    collection.AddEntry(entry);

                    if (log != null) log.Append("Successfully parsed ASCII input data as SSH public key without header.\r\n");
                    return;
                } catch (Exception ex) {
                    if (log != null) log.Append("Parsing input data as SSH public key without header failed: " + MailProtocolException.DescribeError(ex) + "\r\n");
                }

                // Reaching this point means no parser succeeded, and the method returns without
                // throwing; the caller learns this only from the collection and the log.
                if (log != null) log.Append("All attempts to parse the input data failed.\n");
        }

        /// <summary>
        /// Tests whether text, after leading whitespace, is Base64 with optional whitespace between
        /// runs, at most two trailing '=' characters, and only whitespace after them. The count of
        /// alphabet and padding characters must be a positive multiple of four. Examples:
        /// "QUJD\nREVG" counts 8 and passes, "QUI=" counts 4 and passes, "QUJ" counts 3 and fails,
        /// and empty or whitespace-only text fails. URL-safe characters such as '-' or '_' fail.
        /// </summary>
        public static bool IsBase64(string text)
        {
            int position = 0;
            int length = text.Length;
            char c = ' ';
            int count;

            position = SkipWhitespace(text, position);

            if (position >= length)
            {
                return false;
            }

            count = 0;

            while (true)
            {
                // Consumes a run of alphabet characters, stopping at the first character outside
                // the set and leaving it in c.
                while (position < length)
                {
                    c = text[position];
                    if (
                        c == '+' ||
                        c == '/' ||
                        c >= '0' && c <= '9' ||
                        c >= 'a' && c <= 'z' ||
                        c >= 'A' && c <= 'Z')
                    {
                        position++;
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }

                if (position >= length)
                {
                    break;
                }

                // Whitespace between runs is skipped and the outer loop resumes with the next run.
                if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
                {
                    while (position < length && (text[position] == ' ' || text[position] == '\t' || text[position] == '\r' || text[position] == '\n'))
                    {
                        position++;
                        if (position < length) c = text[position];
                    }

                    if (position >= length)
                    {
                        break;
                    }
                }
                else if (c == '=')
                {
                    // Padding ends the scan; the first '=' and an optional second one count toward
                    // the total, while a third '=' is left for the final test to reject.
                    position++;
                    count++;
                    if (position < length && text[position] == '=')	
                    {
                        position++;
                        count++;
                    }
    
                    break;
                }
                else
                {
                    // Any other character, for example '-', means the text is not Base64.
                    return false;
                }
            }

            position = SkipWhitespace(text, position);

            // After padding only whitespace may follow, so "QU==QUJD" fails because text remains
            // after the '='.
            return (position >= length && count > 0 && count % 4 == 0);
        }

        // Converts a certificate format number into a string representation.
        
        public static string FormatName(int format)
        {
            // Codes come in pairs where the higher one marks data given directly and the lower one
            // data read from a file, for example 7 and 6 for PEM. Any other code yields "Unknown".
            switch(format)
            {
                case 0: return "User";
                case 1: return "Machine";
                case 2: 
                case 3: return "PFX";
                case 4: 
                case 5: return "JKS";
                case 6: 
                case 7: return "PEM";
                case 8: 
                case 9: return "Public Key";
                case 11: 
                case 12: return "P7B";
                case 10:
                case 13: return "SSH Public Key";
                case 14:
                case 15: return "PPK";
                case 16:
                case 17: return "XML";
                case 18:
                case 19: return "JWK";
                case 21:
                case 22: return "BCFKS";
                case 99: return "Auto";
            }
            return "Unknown";
        }

        /// <summary>
        /// Cuts PEM text at each BEGIN CERTIFICATE marker, so each part starts at its marker and
        /// runs to the next one. Text before the first marker becomes its own part, and text with
        /// no marker returns one part holding all of it. For a 1000-character string with markers
        /// at 0 and 500, the parts are [0,500) and [500,1000).
        /// </summary>
        public static string[] SplitPemCertificates(string pem)
        {
	        StringList2 parts = new StringList2();
            
            int start = 0;
            int index = 0;

            while (true)
            {
                // The search is ordinal and starts at index, which is moved one past each hit so
                // the same marker is not found twice.
                index = pem.IndexOf("-----" + "BEGIN CERTIFICATE" + "-----", index, StringComparison.Ordinal);

                // A marker at the current start, such as one at 0, adds nothing; the part is only
                // closed when the next marker is found.
                if (index > start)
                {
                    parts.Add(ByteSlicer.Slice(pem, start, index));
                    start = index;
                }
                else if (index < 0)
                {
                    if (start >= 0)
                    {
                        parts.Add(ByteSlicer.SliceFrom(pem, start));
                    }
                    break;
                }

                index = index + 1;
            }

            return parts.ToArray();
        }

        // Http requestor.
        
        private static byte[] DownloadBytes(string url, ObjectList2 headers, byte[] body)
        {
           // Sends GET when body is null and POST otherwise, following redirects. headers is a
           // flat list of name and value pairs at even and odd positions; Content-Type goes to the
           // ContentType property because HttpWebRequest does not accept it through Headers.Add.
           // Every exception is swallowed, so failures and non-200 responses give an empty array
           // rather than null.
           System.Net.HttpWebRequest request = null;
           System.Net.HttpWebResponse response = null;
            System.IO.MemoryStream result = new System.IO.MemoryStream();
            try {
                request = (System.Net.HttpWebRequest)WebRequest.Create(url);
                request.Method = (body == null ? "GET" : "POST");
                request.AllowAutoRedirect = true;

                if (headers != null) {
                    for (int i = 0; i < headers.Size(); i += 2) {
                        string name = (string)headers.ItemAt(i);
                        if (ByteSlicer.EqualsIgnoreCase(name, "Content-Type")) {
                            request.ContentType = (string)headers.ItemAt(i + 1);
                        } else {
                            request.Headers.Add((string)headers.ItemAt(i), (string)headers.ItemAt(i + 1));
                        }
                    }
                }

                if (body != null) {
                    Stream requestStream = request.GetRequestStream();
                    requestStream.Write(body, 0, body.Length);
                }
                // GetResponse throws a WebException for error status codes, which the empty catch
                // turns into an empty result.
                response = (System.Net.HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK) {
                    Stream responseStream = response.GetResponseStream();
                    byte[] buffer = new byte[4096];
                    // The response is read in 4096-byte chunks until Read returns 0, so bodies of
                    // any length are collected whole.
                    int read = responseStream.Read(buffer, 0, buffer.Length);
                    while (read > 0) {
                        result.Write(buffer, 0, read);
                        read = responseStream.Read(buffer, 0, buffer.Length);
                    }
                }
            } catch {
            } finally {
                if (response != null) response.Close();
            }

	        return result.ToArray();
        }

        /// <summary>
        /// Shorthand with no excluded roots and with the machine store searched.
        /// </summary>
        public static uint VerifyCertificateChain(CertificateHandle certificate, ObjectList2 chain, string trustedCerts, string validationOptions, int checkFlags, string hostName, string allowedAlgorithms, String[] errorText, String[] statusText, int revocationFlags)
        {
            return VerifyCertificateChain(certificate, chain, trustedCerts, "", validationOptions, checkFlags, hostName, allowedAlgorithms, errorText, statusText, revocationFlags, true);
        }

        /// <summary>
        /// Returns a status code and writes a message into statusText[0]; errorText[0] is set only
        /// when an exception escapes the trust and revocation checks. chain holds PEM strings, with
        /// chain[0] treated as the certificate itself and later entries as intermediates. The
        /// checks run in order validity, trust, revocation, host name and signature algorithm, and
        /// a failure in the first three prevents the host name check.
        /// </summary>
        public static uint VerifyCertificateChain(CertificateHandle certificate, ObjectList2 chain, string trustedCerts, string excludedRoots, string validationOptions, int checkFlags, string hostName, string allowedAlgorithms, String[] errorText, String[] statusText, int revocationFlags, bool useMachineStore)
        {
            uint result = HostNameMatcher.Ok;

            statusText[0] = "OK";

            // Bit 1 of checkFlags skips the validity period check; a certificate outside its
            // period skips trust, revocation and host name checks, since they run only while
            // result is Ok.
            if ((checkFlags & 1) == 0) {
                int validity = certificate.CheckValidity();
                if (validity != 0) {
                        statusText[0] = "A required certificate is not within its validity period.";
                        result = HostNameMatcher.NotTimeValid;
                }
            }

            string chainText = "";

            bool skipLast = false;

            // excludedRoots is a comma-separated list of thumbprints; if the last chain entry's
            // thumbprint equals one exactly, that entry is left out of the joined chain text.
            if (chain.Count > 0 && !ByteSlicer.IsEmpty(excludedRoots)) {
                String[] thumbprints = ByteSlicer.SplitOn(excludedRoots, ",");
                CertificateHandle last = new CertificateHandle(9, (String)chain[(chain.Count - 1)], "", "*");
                for (int i = 0; i < thumbprints.Length; i++){
                    if (last.GetThumbprint().Equals(thumbprints[i])) {
                        skipLast = true;
                        break;
                    }
                }
            }

            // Entries are joined with CRLF into one PEM text so the whole chain can be loaded as a
            // single handle.
            for (int i = 0; i < chain.Count; i++)
            {
                if (i == chain.Count - 1 & skipLast)
                {
                    break;
                }

                if (chainText.Length > 0)
                {
                    chainText = chainText + "\r\n";
                }
                chainText = chainText + (string)chain[i];
            }

            try
            {
                OcspCertificateStore store = new OcspCertificateStore();
                store.SetSearchMachineStore(useMachineStore);

                CertificateHandle chainHandle = certificate;
                // With one chain entry, or nothing left after exclusion, the certificate's own
                // handle is used for the store search.
                if (chain.Count > 1 && chainText.Length > 0) {
                    chainHandle = new CertificateHandle(9, chainText, "", certificate.GetSubject());
                }

                if (result == HostNameMatcher.Ok) {

                    // A non-empty trusted PEM list is split per certificate and handed to the
                    // store for the search.
                    if (!ByteSlicer.IsEmpty(trustedCerts)) {
                        string[] trusted = SplitPemCertificates(trustedCerts);
                        ObjectList2 trustedList = new ObjectList2();
                        for (int i = 0; i < trusted.Length; i++) {
                            CertificateHandle handle = new CertificateHandle(7, trusted[i], "", "*");
                            trustedList.Add(handle);
                        }
                        store.SetCertificateList(trustedList);
                    }

                    // A nonzero search result marks the chain Untrusted, but revocation checks
                    // still run and an exception from them replaces this result.
                    if (store.SearchWithFlags(chainHandle, validationOptions, checkFlags) != 0) {
                        result = HostNameMatcher.Untrusted;
                        statusText[0] = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                    }

                    try {
                        // revocationFlags bits 4 and 8 enable OCSP, with 8 making it strict; bits
                        // 1 and 2 enable CRL, with 2 making the leaf check strict. For example,
                        // flags 6 run non-strict OCSP and a strict CRL check on the leaf.
                        if ((revocationFlags & 4) != 0 || (revocationFlags & 8) != 0) {
                            bool strictOcsp = (revocationFlags & 8) != 0;
                            CheckOcspStatus(certificate, chainHandle, chain, trustedCerts, strictOcsp);
                        }

                        if ((revocationFlags & 1) != 0 || (revocationFlags & 2) != 0)
                        {
                            bool strictCrl = (revocationFlags & 2) != 0;

                            // Server certificate
                            CheckCrl(certificate, 0, chainHandle, chain, trustedCerts, strictCrl);

                            // intermediate certificates
                            for (int i = 1; i < chain.Count; i++)
                            {
                                // Intermediates are checked with required false, so a missing CRL
                                // for them does not fail the chain, while a revoked serial or bad
                                // CRL signature still throws.
                                CertificateHandle intermediate = new CertificateHandle(9, (string)chain[i], "", "*");
                                CheckCrl(intermediate, i, chainHandle, chain, trustedCerts, false);
                            }

                            // root certificates
                            if (!ByteSlicer.IsEmpty(trustedCerts))
                            {
                                string[] roots = SplitPemCertificates(trustedCerts);

                                // Trusted parts from index 1 on are checked, each passing its own
                                // index as chainIndex.
                                for (int i = 1; i < roots.Length; i++)
                                {
                                    CertificateHandle root = new CertificateHandle(9, roots[i], "", "*");
                                    CheckCrl(root, i, chainHandle, chain, trustedCerts, false);
                                }
                            }
                        }
                    } catch (MailProtocolException ex) {
                        // A MailProtocolException from any revocation check sets both the numeric
                        // result and the status text from the exception.
                        result = (uint)ex.GetErrorCode();
                        statusText[0] = ex.GetErrorText();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner revocation try, such as in the store search, end up
                // here with result 275.
                errorText[0] = "Error verifying certificate chain: " + MailProtocolException.DescribeError(ex);
                result = 275;
            }
            if (result == HostNameMatcher.Ok) {

                // check the SAN DNSNames
                if (!ByteSlicer.IsEmpty(hostName) && !HostNameMatcher.MatchesSubject(certificate.GetSubject(),hostName) && !HostNameMatcher.MatchesAltNames(certificate.GetSubjectAltNames(),hostName)) {
                    // With a host name given, it must match either the subject or one of the
                    // subject alternative names.
                    result = 275;
                    statusText[0] = "Server name does not match server certificate";
                }
            }
            // This check runs whatever the earlier result was, and its 280 returns replace any
            // earlier result.
            if (!ByteSlicer.IsEmpty(allowedAlgorithms) && certificate != null && certificate.GetSignatureAlgorithm() != null) {
                string algorithm = certificate.GetSignatureAlgorithm().Trim();
                bool supported = true;
                // Each known algorithm name maps to a hash and key type pair tested against
                // allowedAlgorithms; for example "RSA_SHA256RSA" with allowed "sha256-rsa" is
                // supported.
                if (ByteSlicer.EqualsIgnoreCase(algorithm, "sha1RSA"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha1", "rsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "DATA_STRUCTURE"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha1", "dsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "dsa-with-sha256"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha256", "dsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "RSA_MD5"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "md5", "rsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "RSA_MD5RSA"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "md5", "rsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "RSA_SHA1RSA"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha1", "rsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "RSA_SHA256RSA"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha256", "rsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "RSA_SHA384RSA"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha384", "rsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "RSA_SHA512RSA"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha512", "rsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "RSA_SHA224RSA"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha224", "rsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "ECDSA_SHA1"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha1", "ecdsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "ECDSA_SHA224"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha224", "ecdsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "ECDSA_SHA256"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha256", "ecdsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "ECDSA_SHA384"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha384", "ecdsa");
                else if (ByteSlicer.EqualsIgnoreCase(algorithm, "ECDSA_SHA512"))
                    supported = MatchesSignatureAlgorithm(allowedAlgorithms, "sha512", "ecdsa");
                else {
                    // A name missing from the mapping is refused at once, even if
                    // allowedAlgorithms would allow everything.
                    statusText[0] = "Unrecognized server certificate signature algorithm (" + algorithm + ").";
                    return 280;
                }

                if (!supported) {
                    statusText[0] = "Unsupported certificate signature algorithm (" + algorithm + "). Supported signature algorithms: " + allowedAlgorithms;
                    return 280;
                }
            }

            return result;
        }
        // Verifies the certificate against the CRL created by the CA.		
        
        public static bool CheckCrl(CertificateHandle certificate, int chainIndex, CertificateHandle chainHandle, ObjectList2 chain, String trustedCerts, bool required)
        {
            // Checks certificate against the CRL of each HTTP or HTTPS distribution point in turn.
            // When required is false, a missing distribution point, failed download or unknown
            // issuer returns false at once, skipping the remaining points; when true, these throw
            // MailProtocolException 280. A bad CRL signature or a listed serial throws in both
            // cases.
            ObjectList2 distributionPoints = certificate.GetCrlDistributionPoints();
            
            if (distributionPoints.Count == 0) {
                if (required)
                    throw new MailProtocolException(280, "CRL check failed: CRL is not supported by the certificate.");
                return false;
            }

            for (int i = 0; i < distributionPoints.Count; i++)
            {
                // Points are trimmed before the scheme test, so leading spaces do not cause a
                // point to be skipped.
                string url = ((String)distributionPoints[i]).Trim();
                
                if (!url.StartsWith("http://", StringComparison.Ordinal) && !url.StartsWith("https://", StringComparison.Ordinal)) {
                    // Only HTTP protocol is supported
                    continue;
                }
                CrlInfo crl = new CrlInfo();
                // DownloadBytes returns an empty array on any network failure or non-200 status,
                // which the next test treats as no response.
                byte[] response = DownloadBytes(url, null, null);

                if (response == null || response.Length == 0) {
                    if (required)
                        throw new MailProtocolException(280, "Failed to get a valid response from the CRL server: " + url);
                    return false;
                }

                crl.Load(response);

                CertificateHandle issuer = null;

                // The chain is searched from chainIndex onward, so the certificate's own position
                // and later entries are candidates, matching the normalized subject to the CRL
                // issuer name exactly.
                if (chain.Count > 1)    // uses the cert chain 
                {
                    CertificateHandle[] chainCerts = chainHandle.GetChain();

                    for (int k = chainIndex; k < chainCerts.Length; k++) {
                        CertificateHandle candidate = chainCerts[k];
                        string issuerName = NormalizeDistinguishedName(candidate.GetSubject());

                        if (crl.IssuerName.Equals(issuerName)) {
                            // The candidate is rebuilt from its encoded bytes into a standalone
                            // handle for signature checking.
                            issuer = new CertificateHandle(7, candidate.GetEncoded(), "", "*");
                            break;
                        }
                    }
                }

                // The trusted PEM list is searched only when the chain gave no issuer.
                if (issuer == null && !ByteSlicer.IsEmpty(trustedCerts)) {
                    // uses trustedCaCerts
                    string[] trusted = SplitPemCertificates(trustedCerts);

                    for (int k = 0; k < trusted.Length; k++) {
                        CertificateHandle candidate = new CertificateHandle(7, trusted[k], "", "*");
                        string issuerName = NormalizeDistinguishedName(candidate.GetSubject());

                        if (crl.IssuerName.Equals(issuerName)) {
                            issuer = candidate;
                            break;
                        }
                    }
                }

                if (issuer == null) {
                    if (required)
                        throw new MailProtocolException(280, "CRL check failed: the CRL issuer certificate was not found.");
                    return false;
                }

                // The CRL signature is checked with the issuer's key, and a mismatch throws even
                // when required is false.
                if (issuer != null && !VerifySignature(crl.SignedData, crl.Signature, crl.SignatureAlgorithm, issuer)) {
                    throw new MailProtocolException(280, "Server CRL cert signature mismatched.");
                }

                if (crl.RevokedSerials.Count > 0) {
                    // The certificate serial is turned into bytes and compared byte by byte with
                    // each revoked serial; the revocation date at the same index goes into the
                    // message.
                    byte[] serial = ByteSlicer.SerialToBytes(certificate.GetSerialNumber());
                    for (int k = 0; k < crl.RevokedSerials.Count; k++) {
                        if (BytesEqual((byte[])crl.RevokedSerials[k], serial)) {
                            throw new MailProtocolException(280, "The certificate was revoked. The revocation date is: " + crl.RevocationDates[k]);
                        }
                    }
                }
            }

            // Reached after every HTTP point has been fetched, verified and found not to list the
            // serial.
            return true;
        }
        
        /// <summary>
        /// allowed is a comma-separated list of "hash-key" entries, compared case-insensitively,
        /// where "all" on either side is a wildcard. The hash and key must match within the same
        /// entry: with "sha256-rsa,sha1-ecdsa", the pair sha1 and rsa fails even though each half
        /// appears somewhere. Entries without exactly two dash-separated parts are ignored, and
        /// "all-rsa" accepts any RSA hash.
        /// </summary>
        private static bool MatchesSignatureAlgorithm(string allowed, string hash, string keyType)
        {
            string[] entries = ByteSlicer.Tokenize(allowed, ",", true, true);
            bool hashOk = false;
            bool keyOk = false;
            for (int i = 0; i < entries.Length; i++)
            {
                string[] pair = ByteSlicer.Tokenize(entries[i], "-", true, true);
                if (pair.Length == 2)
                {
                    string entryHash = pair[0].Trim().ToLower(CultureInfo.InvariantCulture);
                    string entryKey = pair[1].Trim().ToLower(CultureInfo.InvariantCulture);
                    // Both flags are cleared per entry so a hash from one entry cannot pair with a
                    // key type from another.
                    hashOk = false;
                    keyOk = false;
                    if (!hashOk)
                    {
                        // An entry hash matches only when it is one of the listed names and equals
                        // hash; any other name, such as "sha3", never matches except through
                        // "all".
                        if (entryHash.Equals("none") && entryHash.Equals(hash))
                            hashOk = true;
                        else if (entryHash.Equals("md5") && entryHash.Equals(hash))
                            hashOk = true;
                        else if (entryHash.Equals("sha1") && entryHash.Equals(hash))
                            hashOk = true;
                        else if (entryHash.Equals("sha224") && entryHash.Equals(hash))
                            hashOk = true;
                        else if (entryHash.Equals("sha256") && entryHash.Equals(hash))
                            hashOk = true;
                        else if (entryHash.Equals("sha384") && entryHash.Equals(hash))
                            hashOk = true;
                        else if (entryHash.Equals("sha512") && entryHash.Equals(hash))
                            hashOk = true;
                        else if (entryHash.Equals("all"))
                            hashOk = true;
                    }
                    if (!keyOk)
                    {
                        // The key side follows the same rule with its own fixed list of names.
                        if (entryKey.Equals("anonymous") && entryKey.Equals(keyType))
                            keyOk = true;
                        else if (entryKey.Equals("rsa") && entryKey.Equals(keyType))
                            keyOk = true;
                        else if (entryKey.Equals("dsa") && entryKey.Equals(keyType))
                            keyOk = true;
                        else if (entryKey.Equals("ecdsa") && entryKey.Equals(keyType))
                            keyOk = true;
                        else if (entryKey.Equals("all"))
                            keyOk = true;
                    }
                    // Stopping at the first full match keeps both flags true for the return.
                    if (hashOk && keyOk)
                        break;
                }
            }
            return hashOk && keyOk;
        }
    }
}
