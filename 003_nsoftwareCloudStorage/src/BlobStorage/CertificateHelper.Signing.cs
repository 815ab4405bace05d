using System;

namespace BlobStorage
{
    sealed partial class CertificateHelper
    {
        public static SignedCertificate CreateCertificate(SigningKey key, string subject, int serialNumber, int startOffsetDays, int validityDays, CertificateHandle issuer, ObjectList2 extensions, string algorithm)
        {
            string algorithmOid = "";
            int keyType = issuer == null ? key.KeyType : issuer.aZ();
            if (keyType == 1)
            {
                algorithmOid = GetSignatureAlgorithmOid(algorithm);
            }
            else if (keyType == 2)
            {
                algorithmOid = "1.2.840.10040.4.3";
            }
            else if (keyType == 3)
            {
                algorithmOid = GetEcdsaSignatureOid(key.EcKey.CurveId);
            }
            else if (keyType == 4)
            {
                algorithmOid = key.EcKey.GetSignatureAlgorithmOid();
            }
            Version2 version = new Version2();
            version.M = 2;
            SignedCertificate certificate = new SignedCertificate();
            certificate.a.t.l = version;
            certificate.a.a.Y = new BigNumber(1, ByteSlicer.IntToBytes(serialNumber)).ToByteArray();
            if (issuer == null)
            {
                certificate.a.N.K = T(subject);
            }
            else
            {
                SignedCertificate issuerCertificate = new SignedCertificate();
                issuerCertificate.f(issuer.aS());
                certificate.a.N.K = issuerCertificate.a.B.K;
            }
            int[] dateFormat = new int[1];
            certificate.a.qak.a.b = Q(System.DateTime.UtcNow.AddDays(startOffsetDays), dateFormat);
            certificate.a.qak.a.N = dateFormat[0];
            certificate.a.qak.T.b = Q(System.DateTime.UtcNow.AddDays(startOffsetDays).AddDays(validityDays), dateFormat);
            certificate.a.qak.T.N = dateFormat[0];
            certificate.a.B.K = T(subject);
            certificate.a.qal = bS(key);
            certificate.a.qaj.g.K = algorithmOid;
            if (((object)extensions) != null && extensions.Count > 0)
            {
                certificate.a.Extensions.p = true;
                ExtensionCollection extensionList = new ExtensionCollection();
                for (int i = 0; i < extensions.Count; i++)
                {
                    ExtensionItem item = (ExtensionItem)extensions[i];
                    string oid = item.a();
                    ExtensionEntry entry = new ExtensionEntry();
                    entry.t.K = oid;
                    entry.qay.Y = item.H();
                    if (item.S())
                    {
                        entry.q.p = true;
                        entry.q.Y = new byte[] { 255 };
                    }
                    else
                    {
                        entry.q.p = false;
                    }
                    extensionList.Nh(entry);
                }
                certificate.a.Extensions.Y = extensionList.c();
            }
            byte[] toBeSigned = certificate.a.c();
            byte[] signature = null;
            if (issuer != null)
            {
                if (issuer.aZ() == 1)
                {
                    certificate.K.g.K = algorithmOid;
                    System.Security.Cryptography.RSAParameters rsaParameters = (System.Security.Cryptography.RSAParameters)U(issuer);
                    signature = HashHelper.Sign((object)rsaParameters, toBeSigned, GetHashAlgorithmName(algorithmOid));
                }
                else if (issuer.aZ() == 2)
                {
                    certificate.K.g.K = algorithmOid;
                    System.Security.Cryptography.DSAParameters dsaParameters = (System.Security.Cryptography.DSAParameters)o(issuer);
                    byte[] dsaSignature = HashHelper.Sign((object)dsaParameters, toBeSigned, "SHA1");
                    DsaSignatureEncoder dsaEncoder = new DsaSignatureEncoder();
                    dsaEncoder.K.Y = ByteSlicer.T(dsaSignature, 0, dsaSignature.Length / 2);
                    dsaEncoder.Y.Y = ByteSlicer.T(dsaSignature, dsaSignature.Length / 2, dsaSignature.Length / 2);
                    signature = dsaEncoder.c();
                }
                else if (issuer.aZ() == 3)
                {
                    throw new MailProtocolException("ECDSA issuing certificates are not supported.");
                }
                else if (issuer.aZ() == 4)
                {
                    throw new MailProtocolException("EdDSA issuing certificates are not supported.");
                }
            }
            else
            {
                if (key.IsRsa())
                {
                    certificate.K.g.K = algorithmOid;
                    signature = HashHelper.Sign((object)key.GetRsaParameters(), toBeSigned, GetHashAlgorithmName(algorithmOid));
                }
                else if (key.IsDsa())
                {
                    certificate.K.g.K = algorithmOid;
                    byte[] dsaSignature = HashHelper.Sign((object)key.GetDsaParameters(), toBeSigned, "SHA1");
                    DsaSignatureEncoder dsaEncoder = new DsaSignatureEncoder();
                    dsaEncoder.K.Y = ByteSlicer.T(dsaSignature, 0, dsaSignature.Length / 2);
                    dsaEncoder.Y.Y = ByteSlicer.T(dsaSignature, dsaSignature.Length / 2, dsaSignature.Length / 2);
                    signature = dsaEncoder.c();
                }
                else if (key.IsEcdsa())
                {
                    certificate.K.g.K = algorithmOid;
                    byte[] ecdsaSignature = HashHelper.Sign((object)key.GetEcKeyObject(), toBeSigned, GetEcdsaHashName(algorithmOid));
                    EcdsaSignatureEncoder ecdsaEncoder = new EcdsaSignatureEncoder();
                    ecdsaEncoder.Y.Y = HashHelper.TrimLeadingZeros(ByteSlicer.T(ecdsaSignature, 0, ecdsaSignature.Length / 2));
                    ecdsaEncoder.o.Y = HashHelper.TrimLeadingZeros(ByteSlicer.T(ecdsaSignature, ecdsaSignature.Length / 2, ecdsaSignature.Length / 2));
                    signature = ecdsaEncoder.c();
                }
                else if (key.IsEdDsa())
                {
                    certificate.K.g.K = algorithmOid;
                    certificate.K.N.S(false);
                    signature = HashHelper.Sign((object)key.EcKey, toBeSigned, (string)null);
                }
            }
            byte[] bitString = new byte[signature.Length + 1];
            Clock2.T((Array)signature, 0, (Array)bitString, 1, signature.Length);
            certificate.N.Y = bitString;
            return certificate;
        }

        public static CertificationRequest CreateCertificationRequest(SigningKey key, string subject, string algorithm, ObjectList2 extensions)
        {
            CertificationRequest request = new CertificationRequest();
            request.b.q.M = 0;
            request.b.K.K = T(subject);
            request.b.t = bS(key);
            request.n.g.K = GetSignatureAlgorithmOid(algorithm);
            if (((object)extensions) != null && extensions.Count > 0)
            {
                request.b.b.p = true;
                ((RequestExtensions)request.b.b).n = extensions;
            }
            if (key.IsDsa())
            {
                request.n.g.K = "1.2.840.10040.4.3";
                request.n.N.S(false);
            }
            if (key.IsEcdsa())
            {
                request.n.g.K = GetEcdsaSignatureOid(key.EcKey.CurveId);
                request.n.N.S(false);
            }
            else if (key.IsEdDsa())
            {
                request.n.g.K = key.EcKey.GetSignatureAlgorithmOid();
                request.n.N.S(false);
            }
            byte[] requestInfo = request.b.c();
            byte[] signature = null;
            byte[] bitString;
            if (key.IsRsa())
            {
                signature = HashHelper.Sign((object)key.RsaKeyObject, requestInfo, GetHashAlgorithmName(request.n.g.K));
            }
            else if (key.IsDsa())
            {
                byte[] dsaSignature = HashHelper.Sign((object)key.DsaKeyObject, requestInfo, "SHA1");
                DsaSignatureEncoder dsaEncoder = new DsaSignatureEncoder();
                dsaEncoder.K.Y = ByteSlicer.T(dsaSignature, 0, dsaSignature.Length / 2);
                dsaEncoder.Y.Y = ByteSlicer.T(dsaSignature, dsaSignature.Length / 2, dsaSignature.Length / 2);
                signature = dsaEncoder.c();
            }
            else if (key.IsEcdsa())
            {
                byte[] ecdsaSignature = HashHelper.Sign((object)key.EcKey, requestInfo, GetEcdsaHashName(request.n.g.K));
                EcdsaSignatureEncoder ecdsaEncoder = new EcdsaSignatureEncoder();
                ecdsaEncoder.Y.Y = HashHelper.TrimLeadingZeros(ByteSlicer.T(ecdsaSignature, 0, ecdsaSignature.Length / 2));
                ecdsaEncoder.o.Y = HashHelper.TrimLeadingZeros(ByteSlicer.T(ecdsaSignature, ecdsaSignature.Length / 2, ecdsaSignature.Length / 2));
                signature = ecdsaEncoder.c();
            }
            else if (key.IsEdDsa())
            {
                signature = HashHelper.Sign((object)key.EcKey, requestInfo, (string)null);
            }
            bitString = new byte[signature.Length + 1];
            Clock2.T((Array)signature, 0, (Array)bitString, 1, signature.Length);
            request.t.Y = bitString;
            return request;
        }

        public static string SignCertificationRequest(byte[] requestData, int serialNumber, int startOffsetDays, int validityDays, CertificateHandle issuer, string algorithm)
        {
            string text = ByteSlicer.ToText(requestData);
            byte[] encoded = ag(text, "NEW CERTIFICATE REQUEST");
            if (encoded == null)
                encoded = ag(text, "CERTIFICATE REQUEST");
            if (encoded == null)
                encoded = requestData;
            CertificationRequest request = new CertificationRequest();
            try
            {
                request.f(encoded);
            }
            catch (MailProtocolException ex)
            {
                throw new MailProtocolException(271, "Invalid CSR. " + MailProtocolException.DescribeError(ex));
            }
            SigningKey key = new SigningKey();
            Xh(key, request.b.t);
            string subject = e(request.b.K.K);
            ObjectList2 extensions = Yp(Yn(request.b.b));
            try
            {
                SignedCertificate certificate = CreateCertificate(key, subject, serialNumber, startOffsetDays, validityDays, issuer, extensions, algorithm);
                return ByteSlicer.ToText(ByteSlicer.ToPem(certificate.c(), "CERTIFICATE"));
            }
            catch (System.Exception ex)
            {
                throw new MailProtocolException(288, "Sign CSR failed. " + MailProtocolException.DescribeError(ex));
            }
        }

        public static bool VerifyEncodedCertificate(byte[] certificateData, byte[] issuerData)
        {
            CertificateReader reader = new CertificateReader();
            reader.f(certificateData);
            return VerifyCertificate(reader.N, new CertificateHandle(issuerData));
        }

        public static bool VerifyCertificate(SignedCertificate certificate, CertificateHandle issuer)
        {
            return VerifySignature(certificate.N.Y, certificate.a.c(), certificate.K.g.K, issuer);
        }

        public static bool VerifySignature(byte[] signature, byte[] data, string algorithm, CertificateHandle certificate)
        {
            if (certificate.aZ() == 1)
            {
                System.Security.Cryptography.RSAParameters rsaParameters = (System.Security.Cryptography.RSAParameters)U(certificate);
                ByteBuffer buffer = new ByteBuffer(signature, 1, signature.Length - 1);
                return HashHelper.Verify((object)rsaParameters, buffer.ToArray(), data, GetHashAlgorithmName(algorithm));
            }
            else if (certificate.aZ() == 2)
            {
                System.Security.Cryptography.DSAParameters dsaParameters = (System.Security.Cryptography.DSAParameters)o(certificate);
                DsaSignatureEncoder asn1 = new DsaSignatureEncoder();
                asn1.gp(signature, 1);
                int width = dsaParameters.Q.Length - ((dsaParameters.Q[0] == 0) ? 1 : 0);
                byte[] rawSignature = new byte[width * 2];
                Clock2.T((Array)asn1.K.Y, 0, (Array)rawSignature, width - asn1.K.Y.Length, asn1.K.Y.Length);
                Clock2.T((Array)asn1.Y.Y, 0, (Array)rawSignature, width * 2 - asn1.Y.Y.Length, asn1.Y.Y.Length);
                return HashHelper.Verify((object)dsaParameters, rawSignature, data, "SHA1");
            }
            else if (certificate.aZ() == 3)
            {
                EdKeyParameters keyParameters = (EdKeyParameters)S(certificate);
                ByteBuffer buffer = new ByteBuffer(signature, 1, signature.Length - 1);
                return HashHelper.Verify((object)keyParameters, buffer.ToArray(), data, GetEcdsaHashName(algorithm));
            }
            else if (certificate.aZ() == 4)
            {
                EdKeyParameters keyParameters = (EdKeyParameters)V(certificate);
                ByteBuffer buffer = new ByteBuffer(signature, 1, signature.Length - 1);
                return HashHelper.Verify((object)keyParameters, buffer.ToArray(), data, (string)null);
            }
            else return false;
        }
        public static byte[] ComputeSignature(byte[] data, string algorithm, SigningKey key, SigningOptions options)
        {
            if (((object)options) == null)
                options = new SigningOptions();
            options.g.K = algorithm;
            if (key.IsRsa())
            {
            	return HashHelper.Sign((object)key.GetRsaParameters(), data, GetHashAlgorithmName(algorithm));
            }
            else if (key.IsDsa())
            {
                byte[] signatureBytes = HashHelper.Sign((object)key.GetDsaParameters(), data, "SHA1");
                DsaSignatureEncoder encoder = new DsaSignatureEncoder();
                encoder.K.Y = ByteSlicer.T(signatureBytes, 0, signatureBytes.Length / 2);
                encoder.Y.Y = ByteSlicer.T(signatureBytes, signatureBytes.Length / 2, signatureBytes.Length / 2);
                return encoder.c();
            }
            else if (key.IsEcdsa())
            {
                byte[] signatureBytes = HashHelper.Sign((object)key.GetEcKeyObject(), data, GetEcdsaHashName(algorithm));
                EcdsaSignatureEncoder encoder = new EcdsaSignatureEncoder();
                encoder.Y.Y = HashHelper.TrimLeadingZeros(ByteSlicer.T(signatureBytes, 0, signatureBytes.Length / 2));
                encoder.o.Y = HashHelper.TrimLeadingZeros(ByteSlicer.T(signatureBytes, signatureBytes.Length / 2, signatureBytes.Length / 2));
                return encoder.c();
            }
            else if (key.IsEdDsa())
            {
                options.N.S(false);
                return HashHelper.Sign((object)key.EcKey, data, (string)null);
            }
            else throw new MailProtocolException(202, "Unknown Key type to used to calculate signature");
        }
        private static string GetHashAlgorithmName(string oid)
        {
            if (oid.Equals("1.2.840.113549.1.1.2"))
            {
                return "MD2";
            }
            else if (oid.Equals("1.2.840.113549.1.1.4"))
            {
                return "MD5";
            }
            else if (oid.Equals("1.2.840.113549.1.1.5") || oid.Equals("1.3.14.3.2.29"))
            {
                return "SHA1";
            }
            else if (oid.Equals("1.2.840.113549.1.1.11"))
            {
                return "SHA256";
            }
            else if (oid.Equals("1.2.840.113549.1.1.12"))
            {
                return "SHA384";
            }
            else if (oid.Equals("1.2.840.113549.1.1.13"))
            {
                return "SHA512";
            }
            else if (oid.Equals("1.2.840.113549.1.1.14"))
            {
                return "SHA224";
            }
            else
            {
                throw new System.Security.Cryptography.CryptographicException("Unsupported hash.");
            }
        }

        private static string GetEcdsaHashName(string oid)
        {
            if (oid.Equals("1.2.840.10045.4.1"))
            {
                return "SHA1";
            }
            else if (oid.Equals("1.2.840.10045.4.3.2"))
            {
                return "SHA256";
            }
            else if (oid.Equals("1.2.840.10045.4.3.3"))
            {
                return "SHA384";
            }
            else if (oid.Equals("1.2.840.10045.4.3.4"))
            {
                return "SHA512";
            }
            else if (oid.Equals("1.2.840.10045.4.3.1"))
            {
                return "SHA224";
            }
            else
            {
                throw new System.Security.Cryptography.CryptographicException("Unsupported hash.");
            }
        }

        private static string GetEcdsaSignatureOid(int curve)
        {
            switch (curve)
            {
                case 0:
                case 10:
                case 9:
                case 8:
                case 7:
                case 11:
                case 12:
                case 13:
                case 14:
                case 18:
                case 19:
                case 20:
                case 21:
                    return "1.2.840.10045.4.3.2";
                case 1:
                case 15:
                case 22:
                case 16:
                case 23:
                    return "1.2.840.10045.4.3.3";
                case 2:
                case 17:
                case 24:
                    return "1.2.840.10045.4.3.4";
            }
            throw new System.Security.Cryptography.CryptographicException("Unsupported algorithm.");
        }
        public static string GetSignatureAlgorithmOid(string name)
        {
            if (((object)name == null) || !(name.Length > 0))
            {
                return "1.2.840.113549.1.1.5";
            }
            string upper = name.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            if (upper.IndexOf("MD2", System.StringComparison.Ordinal) >= 0)
                return "1.2.840.113549.1.1.2";
            if (upper.IndexOf("MD5", System.StringComparison.Ordinal) >= 0)
                return "1.2.840.113549.1.1.4";
            if (upper.IndexOf("SHA1", System.StringComparison.Ordinal) >= 0 || upper.IndexOf("SHA-1", System.StringComparison.Ordinal) >= 0)
                return "1.2.840.113549.1.1.5";
            if (upper.IndexOf("SHA256", System.StringComparison.Ordinal) >= 0 || upper.IndexOf("SHA-256", System.StringComparison.Ordinal) >= 0)
                return "1.2.840.113549.1.1.11";
            if (upper.IndexOf("SHA384", System.StringComparison.Ordinal) >= 0 || upper.IndexOf("SHA-384", System.StringComparison.Ordinal) >= 0)
                return "1.2.840.113549.1.1.12";
            if (upper.IndexOf("SHA512", System.StringComparison.Ordinal) >= 0 || upper.IndexOf("SHA-512", System.StringComparison.Ordinal) >= 0)
                return "1.2.840.113549.1.1.13";
            if (upper.IndexOf("SHA224", System.StringComparison.Ordinal) >= 0 || upper.IndexOf("SHA-224", System.StringComparison.Ordinal) >= 0)
                return "1.2.840.113549.1.1.14";
            return name;
        }
        private static byte[] DecryptPkcs12Data(byte[] data, string algorithmOid, byte[] salt, int iterations, string password)
        {
            int keyBits = 40;
            if (algorithmOid.Equals("1.2.840.113549.1.12.1.1"))
            {
                keyBits = 128;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
            {
                keyBits = 40;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.3"))
            {
                keyBits = 192;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
            {
                keyBits = 128;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.5"))
            {
                keyBits = 128;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
            {
                keyBits = 40;
            }
            Pkcs12KeyDerivation2 derivation = new Pkcs12KeyDerivation2();
            derivation.f(salt);
            derivation.P("SHA1");
            derivation.r(password);
            try
            {
                byte[] key = derivation.o(iterations, keyBits / 8);
                byte[] iv = derivation.U(iterations, 8);
                if (algorithmOid.Equals("1.2.840.113549.1.12.1.1") || algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
                {
                    if (ProviderBase.UseFipsCompliantApi)
                        throw new MailProtocolException(271, "Cannot open certificate store: RC4 is not supported in FIPS compliance mode.");
                    return Rc4Stub.EncryptRc4(data, key);
                }
                else if (algorithmOid.Equals("1.2.840.113549.1.12.1.3") || algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
                {
                    System.Security.Cryptography.SymmetricAlgorithm cipher = HashHelper.CreateCipher("tripledes");
                    HashHelper.SetMode(cipher, System.Security.Cryptography.CipherMode.CBC);
                    HashHelper.SetPadding(cipher, System.Security.Cryptography.PaddingMode.PKCS7);
                    System.Security.Cryptography.ICryptoTransform transform = cipher.CreateDecryptor(key, iv);
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
                else if (algorithmOid.Equals("1.2.840.113549.1.12.1.5") || algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
                {
                    if (ProviderBase.UseFipsCompliantApi)
                        throw new MailProtocolException(271, "Cannot open certificate store: RC2 is not supported in FIPS compliance mode.");
                    return Rc2Encryptor2.EncryptRc2(data, key, iv, keyBits);
                }
                return ProviderBase.EmptyBytes;
            }
            catch (MailProtocolException mex)
            {
                throw new MailProtocolException(271, mex.GetErrorText());
            }
            catch (System.Exception)
            {
                throw new MailProtocolException(271, "Cannot open certificate store: The specified password is not correct.");
            }
        }
        private static byte[] EnsurePositiveInteger(byte[] value)
        {
            if (value[0] >= 0x80)
            {
                byte[] temp = new byte[value.Length + 1];
                Clock2.T((Array)value, 0, (Array)temp, 1, value.Length);
                return temp;
            }
            else
            {
                return value;
            }
        }
        private static void AddCertificateBag(SafeBagList bags, BagAttributeSet attributes, CertificateObject certificate)
        {
            CertBagValue bagValue = new CertBagValue();
            bagValue.n.K = "1.2.840.113549.1.9.22.1";
            bagValue.M.l = certificate;
            SafeBag bag = new SafeBag();
            bag.N.K = "1.2.840.113549.1.12.10.1.3";
            bag.M.l = bagValue;
            if (((object)attributes) != null)
            {
                bag.t.Nh(attributes);
            }
            bags.Nh(bag);
        }
        private static byte[] ComputeHmacSha1(byte[] data, byte[] salt, string password)
        {
            Pkcs12KeyDerivation2 derivation = new Pkcs12KeyDerivation2();
            derivation.f(salt);
            derivation.P("SHA1");
            derivation.r(password);
            try
            {
                byte[] key = derivation.P(1, 20);
                System.Security.Cryptography.KeyedHashAlgorithm hmac = HashHelper.CreateHmac("HMACSHA1");
                HashHelper.SetHmacKey(hmac, key);
                return hmac.ComputeHash(data);
            }
            catch (System.Exception)
            {
                throw new MailProtocolException(222, "The specified password is not correct.");
            }
        }
        private static string ReadDistinguishedNameToken(TextBuffer input)
        {
            TextBuffer token = new TextBuffer();
            input.Trim();
            if (input.e() == 0)
                return null;
            if (input.CharAt(0) == '=' || input.CharAt(0) == ',')
            {
                token.CopyFrom(input);
                token.Slice(0, 1);
                input.SliceFrom(1);
                return token.n();
            }
            else if (input.CharAt(0) == '\"')
            {
                int pos = 1;
                while (pos < input.e())
                {
                    if (input.CharAt(pos) == '\\')
                    {
                        pos++;
                    }
                    else if (input.CharAt(pos) == '\"')
                    {
                        token.CopyFrom(input);
                        token.Slice(0, pos + 1);
                        input.SliceFrom(pos + 1);
                        return token.n();
                    }
                    pos++;
                }
                return null;
            }
            else
            {
                int pos = 0;
                while (pos < input.e())
                {
                    if (input.CharAt(pos) == '\\')
                    {
                        pos++;
                    }
                    else if (input.CharAt(pos) == ',' || input.CharAt(pos) == '=')
                    {
                        token.CopyFrom(input);
                        token.Slice(0, pos);
                        input.SliceFrom(pos);
                        return token.n();
                    }
                    pos++;
                }
                token.CopyFrom(input);
                input.o();
                return token.n();
            }
        }
        public static string NormalizeDistinguishedName(string name)
        {
            string result = "";
            try
            {
                ObjectList2 keys = new ObjectList2();
                ObjectList2 values = new ObjectList2();
                TextBuffer input = new TextBuffer();
                input.k(name);

                while (input.e() > 0)
                {
                    string key = ReadDistinguishedNameToken(input);
                    string value = ReadDistinguishedNameToken(input);
                    if (((object)value) == null || !value.Equals("="))
                        return name;
                    value = ReadDistinguishedNameToken(input);
                    if (key.ToUpper(System.Globalization.CultureInfo.InvariantCulture).StartsWith("OID.", System.StringComparison.Ordinal) && IsOidString(ByteSlicer.SubstringFrom(key, 4)))
                        key = ByteSlicer.SubstringFrom(key, 4);
                    if (IsOidString(key) && AttributeAliases.ContainsKey(key))
                        key = J(key);
                    keys.Add(key.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
                    values.Add(value);
                    string separator = ReadDistinguishedNameToken(input);
                    if (((object)separator) == null && input.e() == 0)
                    {
                        break;
                    }
                    if (!separator.Equals(","))
                        return name;
                }
                for (int i = 0; i < keys.Count; i++)
                {
                    if (((string)keys[i]).Equals("S"))
                        keys.V("ST", i);
                    if (((string)keys[i]).Equals("EMAIL"))
                        keys.V("E", i);
                    if (((string)keys[i]).Equals("EMAILADDRESS"))
                        keys.V("E", i);
                    if (((string)keys[i]).Equals("TITLE"))
                        keys.V("T", i);
                    if (((string)values[i]).StartsWith("#", System.StringComparison.Ordinal))
                    {
                        string hex = ByteSlicer.SubstringFrom((string)values[i], 1);
                        Asn1StringDecoder decoder = new Asn1StringDecoder();
                        decoder.H(false);
                        decoder.f(ByteSlicer.FromHex(hex));
                        hex = a(decoder);
                        values.V(hex, i);
                    }
                }
                for (int i = 0; i < keys.Count; i++)
                {
                    for (int j = keys.Count - 1; j > i; j--)
                    {
                        string previousKey = (string)keys[j - 1];
                        string currentKey = (string)keys[j];
                        string previousValue = (string)values[j - 1];
                        string currentValue = (string)values[j];
                        if ((string.Compare(previousKey, currentKey, System.StringComparison.Ordinal) > 0 || (string.Compare(previousKey, currentKey, System.StringComparison.Ordinal) == 0 && string.Compare(previousValue, currentValue, System.StringComparison.Ordinal) > 0)))
                        {
                            keys.V(currentKey, j - 1);
                            values.V(currentValue, j - 1);
                            keys.V(previousKey, j);
                            values.V(previousValue, j);
                        }
                    }
                }
                for (int i = 0; i < keys.Count; i++)
                {
                    if (result.Length > 0)
                        result += ",";
                    result += keys[i] + "=" + values[i];
                }
            }
            catch (System.Exception)
            {
                result = name;
            }
            return result;
        }
        public static bool IsNameContained(string name, string container)
        {
            if (container.IndexOf(name, System.StringComparison.Ordinal) >= 0)
            {
                return true;
            }
            name = NormalizeDistinguishedName(name);
            container = NormalizeDistinguishedName(container);
            return container.IndexOf(name, System.StringComparison.Ordinal) >= 0;
        }
        public static bool IsOidString(string value)
        {
            int digits = 0;
            int dots = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c >= '0' && c <= '9')
                {
                    digits++;
                }
                else if (c == '.')
                {
                    if (digits == 0)
                        return false;
                    digits = 0;
                    dots++;
                }
                else
                {
                    return false;
                }
            }
            return dots > 0 && digits > 0;
        }
        public static string GetSignatureAlgorithmName(string oid)
        {
            if (oid.Equals("1.3.14.3.2.29"))
            {
                return "sha1RSA";
            }
            else if (oid.Equals("1.2.840.113549.1.1.5"))
            {
                return "RSA_SHA1RSA";
            }
            else if (oid.Equals("1.2.840.10040.4.3"))
            {
                return "DATA_STRUCTURE";
            }
            else if (oid.Equals("1.2.840.113549.1.1.4"))
            {
                return "RSA_MD5";
            }
            else if (oid.Equals("1.2.840.10045.4.1"))
            {
                return "ECDSA_SHA1";
            }
            else if (oid.Equals("1.2.840.10045.4.3.1"))
            {
                return "ECDSA_SHA224";
            }
            else if (oid.Equals("1.2.840.10045.4.3.2"))
            {
                return "ECDSA_SHA256";
            }
            else if (oid.Equals("1.2.840.10045.4.3.3"))
            {
                return "ECDSA_SHA384";
            }
            else if (oid.Equals("1.2.840.10045.4.3.4"))
            {
                return "ECDSA_SHA512";
            }
            else if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113"))
            {
                return "EdDSA";
            }
            else if (oid.Equals("1.2.840.113549.1.1.10"))
            {
                return "RSASSA_PSS";
            }
            return YS(oid);
        }
    }
}
