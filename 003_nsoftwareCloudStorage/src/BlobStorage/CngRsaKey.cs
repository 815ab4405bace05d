namespace BlobStorage {
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// The native BCrypt RSA key implementation. The key can either be an ephemeral
    /// key or derived from a persistent key.
    /// </summary>
    internal sealed class CngRsaKey : AsymmetricAlgorithm, IRsaKeyProvider {
        /// <summary>
        /// Assign a key from RSAParameters
        /// </summary>
        public void LoadParameters(RSAParameters c) {
            this.ImportKeyBlob(c);
        }

        /// <summary>
        /// Retrieve the key
        /// </summary>
        public RSAParameters GetParameters() {
            return this.keyParameters;
        }

        /// <summary>
        /// Retrieve the parameters of a RSA key pair, including the private parameters.
        /// </summary>
        /// <param name="c">Key size for generating a new key pair.</param>
        public RSAParameters GenerateKeyPair(int c) {
            // A key of c bits is generated only when no handle exists yet. Otherwise c is ignored
            // and the current key is exported with its private parts.
            return this.ExportKeyBlob(c, true);
        }

        /// <summary>
        /// Clear the key
        /// </summary>
        public void ResetKey() {
            // After this, GetParameters returns a struct whose array fields are all null.
            if (this.keyHandle != IntPtr.Zero) {
                BCryptNative.b(ref this.keyHandle);
                this.keyHandle = IntPtr.Zero;
            }

            this.keyParameters.D = null;
            this.keyParameters.DP = null;
            this.keyParameters.DQ = null;
            this.keyParameters.Exponent = null;
            this.keyParameters.InverseQ = null;
            this.keyParameters.Modulus = null;
            this.keyParameters.P = null;
            this.keyParameters.Q = null;
        }

        /// <summary>
        /// Assign a key from RSAParameters
        /// </summary>
        /// <param name="c">RSA parameters, which can either be a full private RSA key or a public RSA key.</param>
        public void ImportKeyBlob(RSAParameters c) {
            uint d = 0U;
            // The caller's struct is stored and then normalized in place. The blob below is built
            // from the normalized copy, so Modulus and Exponent must be non-null.
            this.keyParameters = c;
            CipherFactory.NormalizeRsaParameters(ref this.keyParameters);

            IntPtr e = IntPtr.Zero;

            // Delete existed key first.
            if (this.keyHandle != IntPtr.Zero) {
                BCryptNative.b(ref this.keyHandle);
                this.keyHandle = IntPtr.Zero;
            }

            // This is a temporary provider handle used only for the import. The finally block
            // after the import call closes it.
            d = BCryptNative.N(out e, BCryptNative.bak, 0);
            if (d != 0U) {
                this.CheckStatus(d);
            }

            byte[] f;
            string i;
            // The layout follows the parts present. P and Q plus all of DP, DQ, InverseQ and D
            // select the azq layout. P and Q alone select azp. Anything else builds the public azo
            // layout with only exponent and modulus.
            if ((this.keyParameters.P != null) && (this.keyParameters.P.Length != 0)
                && (this.keyParameters.Q != null) && (this.keyParameters.Q.Length != 0)) {
                if ((this.keyParameters.DP != null) && (this.keyParameters.DP.Length != 0)
                    && (this.keyParameters.DQ != null) && (this.keyParameters.DQ.Length != 0)
                    && (this.keyParameters.InverseQ != null) && (this.keyParameters.InverseQ.Length != 0)
                    && (this.keyParameters.D != null) && (this.keyParameters.D.Length != 0)) {
                    f = CngNative.azq;
                    i = CngNative.azy;
                } else {
                    f = CngNative.azp;
                    i = CngNative.H;
                }
            } else {
                f = CngNative.azo;
                i = CngNative.azz;
            }

            // The bit length comes from the modulus byte count: a 256-byte modulus gives 256 << 3
            // = 2048.
            int j = this.keyParameters.Modulus.Length << 3;

            // The header is the 4-byte magic f followed by five 4-byte fields: bit length,
            // exponent length, modulus length, P length and Q length.
            ByteBuffer2 k = new ByteBuffer2();
            k.Append(f);
            k.Append(StringUtil.ToBigEndianBytes(j, 4));
            k.Append(StringUtil.ToBigEndianBytes(this.keyParameters.Exponent.Length, 4));
            k.Append(StringUtil.ToBigEndianBytes(this.keyParameters.Modulus.Length, 4));

            if ((f == CngNative.azp) || (f == CngNative.azq)) {
                k.Append(StringUtil.ToBigEndianBytes(this.keyParameters.P.Length, 4));
                k.Append(StringUtil.ToBigEndianBytes(this.keyParameters.Q.Length, 4));
            } else {
                // The public layout still writes the P and Q length fields, as zeros, so the
                // header keeps the same size in every layout.
                k.Append(new byte[4]);
                k.Append(new byte[4]);
            }

            // Values follow the header in the order exponent, modulus, P, Q, DP, DQ, InverseQ, D.
            // ExportParameters reads them back in this same order.
            k.Append(this.keyParameters.Exponent);
            k.Append(this.keyParameters.Modulus);

            if ((f == CngNative.azp) || (f == CngNative.azq)) {
                k.Append(this.keyParameters.P);
                k.Append(this.keyParameters.Q);

                if (f == CngNative.azq) {
                    k.Append(this.keyParameters.DP);
                    k.Append(this.keyParameters.DQ);
                    k.Append(this.keyParameters.InverseQ);
                    k.Append(this.keyParameters.D);
                }
            }

            // Import key
            try {
                // On success the new key is owned by keyHandle and is freed by ResetKey, a later
                // import, or Dispose.
                d = BCryptNative.u(e, IntPtr.Zero, i, IntPtr.Zero, out this.keyHandle, k.ToArray(), k.GetLength(), 0);
                if (d != 0U) {
                    this.CheckStatus(d);
                }
            } finally {
                // Close the RSA algorithm handle
                BCryptNative.b(ref e);
            }
        }

        /// <summary>
        /// Import RSA key from Windows
        /// </summary>
        /// <param name="c">Key handle</param>
        /// <param name="d">Password; only avaialble when the private key handle is obtained under server/service context.
        /// It could be specified in this method and set to the key, which is necessary for asynchronous operations.</param>
        public void ImportHandle(nint c, string d) {
            // Any existing key is released before the duplicate is made, so if a later step
            // throws, this object holds no usable key.
            nint e = IntPtr.Zero;
            nint f = IntPtr.Zero;
            int i = 0;
            bool j = false;
            uint k = 0U;

            // Delete existed key first.
            if (this.keyHandle != IntPtr.Zero) {
                BCryptNative.b(ref this.keyHandle);
                this.keyHandle = IntPtr.Zero;
            }

            // Duplicate the handle
            if (!KeyHandleNative.a(c, 65537, IntPtr.Zero, ref e, ref i, ref j)) {
                throw new MailException("Inner Error: Cannot acquire this non-exportable private key");
            }

            // If CAPI key, open the CAPI provider and then the internal key
            if (i == -1) {
                // For type -1 the duplicated handle becomes the key handle itself and is freed
                // with it later.
                this.keyHandle = e;
            }
            else if ((i == 2) || (i == 1)) {
                // For types 1 and 2 a key handle is opened from e. Afterwards e is passed to
                // KeyHandleNative.P, and only the opened handle is kept.
                k = BCryptNative.O(ref f, ref this.keyHandle, e, IntPtr.Zero, i, 0);
                if (k != 0U) {
                    this.CheckStatus(k);
                }

                KeyHandleNative.P(e, 0U);
            } else {
                throw new MailException("Inner Error: Unsupported private key handle");
            }

            // If we have the password
            if (d.Length > 0) {
                // The password is sent as UTF-16 with an explicit terminating null character. An
                // empty string skips this step, and d must not be null because d.Length is read.
                byte[] y = System.Text.Encoding.Unicode.GetBytes(d + "\0");
                k = BCryptNative.N(this.keyHandle, BCryptNative.bam, y, y.Length, 0U);
                if (k != 0U) {
                    this.CheckStatus(k);
                }
            }

            // Try to get the parameters
            try {
                // The private export is tried first. If it throws MailException, only the public
                // parameters are read, and a second failure propagates to the caller.
                this.ExportParameters(true, ref this.keyParameters);
            }
            catch (MailException) {
                try {
                    this.ExportParameters(false, ref this.keyParameters);
                }
                catch (MailException ab) {
                    throw ab;
                }
            }
        }

        /// <summary>
        /// Retrieve the parameters of a RSA key pair.
        /// </summary>
        /// <param name="c">Key size for generating a new key pair.</param>
        /// <param name="d">Whether to include private parameters.</param>
        public RSAParameters ExportKeyBlob(int c, bool d) {
            if (this.keyHandle == IntPtr.Zero) {
                this.CreateKey(c);
            }

            this.ExportParameters(d, ref this.keyParameters);
            return this.keyParameters;
        }

        /// <summary>
        /// Export the key.
        /// </summary>
        /// <param name="c">Whether to export the private key.</param>
        /// <param name="d">The exported key will be assigned to this parameter.</param>
        private void ExportParameters(bool c, ref RSAParameters d) {
            uint e = 0U;
            int f = 0;
            string i = c ? "RSAFULLPRIVATEBLOB" : "RSAPUBLICBLOB";

            // The first call passes no buffer and only reports the needed size in f. The second
            // call fills a buffer of that size.
            e = BCryptNative.b(this.keyHandle, IntPtr.Zero, i, IntPtr.Zero, null, 0, out f, 0);
            if (e != 0U) {
                this.CheckStatus(e);
            }

            byte[] j = new byte[f];
            e = BCryptNative.b(this.keyHandle, IntPtr.Zero, i, IntPtr.Zero, j, j.Length, out f, 0);
            if (e != 0U) {
                this.CheckStatus(e);
            }

            d = new RSAParameters();

            string k = "";
            int m = 0;

            // The layout is recognised from the first 4 bytes of the blob. If none match, k stays
            // empty and only the exponent and modulus are read.
            if ((ByteBuffer2.RangeEquals(j, 0, CngNative.azq, m, 4))) {
                k = CngNative.azy;
            } else
                if ((ByteBuffer2.RangeEquals(j, 0, CngNative.azp, m, 4))) {
                k = CngNative.H;
            } else if ((ByteBuffer2.RangeEquals(j, 0, CngNative.azo, m, 4))) {
                k = CngNative.azz;
            }

            // Skip the 4-byte magic. Every header field after it is 4 bytes wide.
            m = m + 4;

            // Key length
            int s = (int)StringUtil.ReadBigEndian(j, m, 4);
            m = m + 4;

            int t = (int)StringUtil.ReadBigEndian(j, m, 4);
            m = m + 4;

            int u = (int)StringUtil.ReadBigEndian(j, m, 4);
            m = m + 4;

            // P and Q lengths are present only in the two private layouts.
            int v = 0;
            int x = 0;
            if ((k == CngNative.azy) || k.Equals(CngNative.H)) {
                v = (int)StringUtil.ReadBigEndian(j, m, 4);
                m = m + 4;
                x = (int)StringUtil.ReadBigEndian(j, m, 4);
                m = m + 4;
            }

            d.Exponent = new byte[t];
            Array.Copy(j, m, d.Exponent, 0, t);
            m += t;

            d.Modulus = new byte[u];
            Array.Copy(j, m, d.Modulus, 0, u);
            m += u;

            if ((k == CngNative.azy) || (k == CngNative.H)) {
                d.P = new byte[v];
                Array.Copy(j, m, d.P, 0, v);
                m += v;

                d.Q = new byte[x];
                Array.Copy(j, m, d.Q, 0, x);
                m += x;

                // The CRT parts are sized from the prime lengths. For a 2048-bit key with 128-byte
                // primes, DP and InverseQ use P's length (128), DQ uses Q's (128), and D uses the
                // modulus length (256).
                if ((k == CngNative.azy)) {
                    d.DP = new byte[v];
                    Array.Copy(j, m, d.DP, 0, v);
                    m += v;

                    d.DQ = new byte[x];
                    Array.Copy(j, m, d.DQ, 0, x);
                    m += x;

                    d.InverseQ = new byte[v];
                    Array.Copy(j, m, d.InverseQ, 0, v);
                    m += v;

                    d.D = new byte[u];
                    Array.Copy(j, m, d.D, 0, u);
                }
            }
        }

        public void CreateKey(int c) {
            uint d = 0U;
            IntPtr e = IntPtr.Zero;

            // Any existing key is replaced by the newly generated one.
            if (this.keyHandle != IntPtr.Zero) {
                BCryptNative.b(ref this.keyHandle);
            }

            try {
                d = BCryptNative.N(out e, BCryptNative.bak, 0);
                if (d != 0U) {
                    this.CheckStatus(d);
                }

                string i = CngRsaKey.AlgorithmName;
                d = BCryptNative.t(e, out this.keyHandle, i, null, 0, 0);
                if (d != 0U) {
                    this.CheckStatus(d);
                }

                // The export policy and length are both set on the handle before BCryptNative.C,
                // which is called last.
                byte[] j = System.BitConverter.GetBytes(BCryptNative.bal);
                d = BCryptNative.N(this.keyHandle, "Export Policy", j, j.Length, 0x80000000U);
                if (d != 0U) {
                    this.CheckStatus(d);
                }

                // A c of zero or less sets no length, so the provider's own default is used.
                if (c > 0) {
                    byte[] u = System.BitConverter.GetBytes(c);
                    d = BCryptNative.N(this.keyHandle, "Length", u, u.Length, 0U);
                    if (d != 0U) {
                        this.CheckStatus(d);
                    }
                }

                d = BCryptNative.C(this.keyHandle, 0);
                if (d != 0U) {
                    this.CheckStatus(d);
                }
            } finally {
                // The temporary provider handle is closed whether or not generation succeeded.
                BCryptNative.b(ref e);
            }
        }

        /// <summary>
        /// Encrypt with PKCS#1 or OAEP padding type
        /// </summary>
        /// <param name="c">Input data</param>
        /// <param name="d">Whether to use OAEP padding</param>
        /// <param name="e">OAEP padding label; required in decryption, optional in encryption.</param>
        /// <param name="f">OAEP padding hash algorithm (i.e. SHA1, SHA256); required in decryption, optional in encryption.</param>
        /// <param name="i">When using OAEP padding, this is used to specify the MGF1 hash algorithm (i.e. SHA1, SHA256); required in decryption, optional in encryption.</param>
        /// <returns>Output data.</returns>
        public byte[] EncryptWithPadding(byte[] c, bool d, byte[] e, string f, string i) {
            byte[] j = null;
            int k = 0;
            uint m = 0U;

            if (this.keyHandle == IntPtr.Zero) {
                throw new MailException("Specified RSA keys are invalid.");
            }

            // For OAEP a null label is passed with length 0. A null or empty hash name becomes
            // SHA1 through NormalizeHashName. As everywhere here, the first call only sizes the
            // output.
            if (d) {
                CngNative.OaepPaddingInfo u = default(CngNative.OaepPaddingInfo);
                u.t = this.NormalizeHashName(f);
                u.a = e;
                u.baj = e == null ? 0 : e.Length;
                m = BCryptNative.p(this.keyHandle, c, c.Length, ref u, null, 0, out k, BCryptNative.bao);
                if (m != 0U) {
                    this.CheckStatus(m);
                }

                j = new byte[k];
                m = BCryptNative.p(this.keyHandle, c, c.Length, ref u, j, j.Length, out k, BCryptNative.bao);
                if (m != 0U) {
                    this.CheckStatus(m);
                }
            } else {
                // PKCS#1 encryption passes no padding-info structure.
                m = BCryptNative.T(this.keyHandle, c, c.Length, IntPtr.Zero, null, 0, out k, BCryptNative.I);
                if (m != 0U) {
                    this.CheckStatus(m);
                }

                j = new byte[k];
                m = BCryptNative.T(this.keyHandle, c, c.Length, IntPtr.Zero, j, j.Length, out k, BCryptNative.I);
                if (m != 0U) {
                    this.CheckStatus(m);
                }
            }

            return j;
        }

        /// <summary>
        /// Decrypt with PKCS#1 or OAEP padding type
        /// </summary>
        /// <param name="c">Input data</param>
        /// <param name="d">Whether to use OAEP padding</param>
        /// <param name="e">OAEP padding label; required in decryption, optional in encryption.</param>
        /// <param name="f">OAEP padding hash algorithm (i.e. SHA1, SHA256); required in decryption, optional in encryption.</param>
        /// <param name="i">When using OAEP padding, this is used to specify the MGF1 hash algorithm (i.e. SHA1, SHA256); required in decryption, optional in encryption.</param>
        /// <returns>Output data.</returns>
        public byte[] DecryptWithPadding(byte[] c, bool d, byte[] e, string f, string i) {
            byte[] j = null;
            int k = 0;
            uint m = 0U;

            if (this.keyHandle == IntPtr.Zero) {
                throw new MailException("Specified RSA keys are invalid.");
            }

            if (d) {
                CngNative.OaepPaddingInfo u = default(CngNative.OaepPaddingInfo);
                u.t = this.NormalizeHashName(f);
                u.a = e;
                // Unlike encryption, the label must be non-null here because e.Length is read
                // directly.
                u.baj = e.Length;
                m = BCryptNative.w(this.keyHandle, c, c.Length, ref u, null, 0, out k, BCryptNative.bao);
                if (m != 0U) {
                    this.CheckStatus(m);
                }

                j = new byte[k];
                m = BCryptNative.w(this.keyHandle, c, c.Length, ref u, j, j.Length, out k, BCryptNative.bao);
                if (m != 0U) {
                    this.CheckStatus(m);
                }
            } else {
                m = BCryptNative.n(this.keyHandle, c, c.Length, IntPtr.Zero, null, 0, out k, BCryptNative.I);
                if (m != 0U) {
                    this.CheckStatus(m);
                }

                j = new byte[k];
                m = BCryptNative.n(this.keyHandle, c, c.Length, IntPtr.Zero, j, j.Length, out k, BCryptNative.I);
                if (m != 0U) {
                    this.CheckStatus(m);
                }
            }

            return j;
        }

        /// <summary>
        /// Sign a hash with PSS or PKCS#1 padding
        /// </summary>
        /// <param name="c">Hash to sign</param>
        /// <param name="d">Hash algorithm name</param>
        /// <param name="e">Whether to use PSS padding</param>
        /// <param name="f">MGF1 hash algorithm</param>
        /// <param name="i">PSS salt length; -1 for the length of the hash.</param>
        public byte[] SignHash(byte[] c, string d, bool e, string f, int i) {
            byte[] j = null;
            uint k = 0U;
            int m = 0;
            if (this.keyHandle == IntPtr.Zero) {
                throw new MailException("Specified RSA keys are invalid.");
            }

            if (e) {
                CngNative.PssPaddingInfo u = default(CngNative.PssPaddingInfo);
                // A salt length of -1 means the hash length: a 32-byte SHA256 hash gives a 32-byte
                // salt.
                if (i == -1) i = c.Length;
                u.K = i;
                u.N = this.NormalizeHashName(d);
                k = BCryptNative.q(this.keyHandle, ref u, c, c.Length, null, 0, out m, BCryptNative.g);
                if (k != 0U) {
                    this.CheckStatus(k);
                }

                j = new byte[m];
                k = BCryptNative.q(this.keyHandle, ref u, c, c.Length, j, j.Length, out m, BCryptNative.g);
                if (k != 0U) {
                    this.CheckStatus(k);
                }
            } else {
                CngNative.PkcsPaddingInfo z = default(CngNative.PkcsPaddingInfo);
                // The hash name is normalized, so "RAW" and unknown names are both passed as an
                // empty string.
                z.K = this.NormalizeHashName(d);
                k = BCryptNative.F(this.keyHandle, ref z, c, c.Length, null, 0, out m, BCryptNative.I);
                if (k != 0U) {
                    this.CheckStatus(k);
                }

                j = new byte[m];
                k = BCryptNative.F(this.keyHandle, ref z, c, c.Length, j, j.Length, out m, BCryptNative.I);
                if (k != 0U) {
                    this.CheckStatus(k);
                }
            }

            return j;
        }

        /// <summary>
        /// Verify a RSA signature
        /// </summary>
        /// <param name="c">Signature</param>
        /// <param name="d">Data</param>
        /// <param name="e">Hash algorithm name for calculating the hash of the data, when the data is not the hash of the content; Hash algorithm name for verification, when the data is hash of the content.</param>
        /// <param name="f">Whether to use PSS padding</param>
        public bool VerifyHash(byte[] c, byte[] d, string e, bool f, string i, int j, bool k) {
            if (this.keyHandle == IntPtr.Zero) {
                throw new MailException("Specified ECC keys are invalid.");
            }

            uint m = 0U;

            if (f) {
                CngNative.PssPaddingInfo u = default(CngNative.PssPaddingInfo);
                // Here -1 takes the length of d, which matches SignHash when d is the same hash
                // that was signed.
                if (j == -1) j = d.Length;
                u.K = System.Convert.ToInt32(j);
                u.N = this.NormalizeHashName(e);
                m = BCryptNative.B(this.keyHandle, ref u, d, d.Length, c, c.Length, BCryptNative.g);
            } else {
                CngNative.PkcsPaddingInfo x = default(CngNative.PkcsPaddingInfo);
                x.K = this.NormalizeHashName(e);
                m = BCryptNative.c(this.keyHandle, ref x, d, d.Length, c, c.Length, BCryptNative.I);
            }

            // Any nonzero status, whether a bad signature or a provider error, is returned as
            // false rather than thrown.
            return m == 0U;
        }

        /// <summary>
        /// Get standard BCrypt hash algorithm name
        /// </summary>
        /// <param name="c">Hash algorithm name</param>
        public string NormalizeHashName(string c) {
            // A null or empty name gives SHA1. Matching is case-insensitive through ToUpper, and
            // "RAW" and unrecognised names both give the empty string.
            if (StringUtil.IsNullOrEmpty(c)) return "SHA1";
            c = c.ToUpper();
            if (c.Equals("SHA1")) return "SHA1";
            else if (c.Equals("SHA256")) return "SHA256";
            else if (c.Equals("SHA384")) return "SHA384";
            else if (c.Equals("SHA512")) return "SHA512";
            else if (c.Equals("RAW")) return "";
            else if (c.Equals("MD2")) return "MD2";
            else if (c.Equals("MD4")) return "MD4";
            else if (c.Equals("MD5")) return "MD5";
            else return "";
        }

        /// <summary>
        /// Check the BCrypt function execution status
        /// </summary>
        /// <param name="c">The return value of a BCrypt calling.</param>
        private void CheckStatus(uint c) {
            // Four status codes get fixed messages. Any other nonzero code is shown in lowercase
            // hex, for example 0x8009002A gives "Inner Error: 0x8009002a".
            if (c == 0U) {
                return;
            } else if (c == 0x80090026U) {
                throw new MailException("Inner Error: The supplied handle is invalid.");
            } else if (c == 0x80090028U) {
                throw new MailException("Inner Error: The buffer supplied to a function was too small.");
            } else if (c == 0x80090029U) {
                throw new MailException("Inner Error: The requested operation is not supported.");
            } else if (c == 0x80090027U) {
                throw new MailException("Inner Error: The parameter is incorrect.");
            } else
                throw new MailException("Inner Error: 0x" + Convert.ToString((long)c, 16));
        }

        /// <summary>
        /// Release resources
        /// </summary>
        protected override void Dispose(bool c) {
            // The handle is zeroed after release, so a second call does nothing.
            if (this.keyHandle != IntPtr.Zero) {
                BCryptNative.b(ref this.keyHandle);
                this.keyHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Retrieve the signature algorithm name
        /// </summary>
        public override string SignatureAlgorithm {
            get {
                return "RSA";
            }
        }

        /// <summary>
        /// Retrieve the key exchange algorithm name
        /// </summary>
        public override string KeyExchangeAlgorithm {
            get {
                return null;
            }
        }

        public override void FromXmlString(string c) {
        }

        public override string ToXmlString(bool c) {
            return "";
        }

        /// <summary>
        /// BCrypt key handle
        /// </summary>
        private IntPtr keyHandle = IntPtr.Zero;

        /// <summary>
        /// The key parameters, so that derived key hanlde can use it without exporting it.
        /// </summary>
        private RSAParameters keyParameters = new RSAParameters();

        private static string AlgorithmName = "RSA";
    }
}
