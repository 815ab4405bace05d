namespace BlobStorage {
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// AES/AES-GCM wrapper class
    /// </summary>
    internal sealed class CngSymmetricFactory : CipherFactoryBase {
        /// <summary>
        /// Initialize the algorithm.
        /// </summary>
        /// <param name="c">Algorithm name: AES/AES-GCM.</param>
        /// <param name="d">Key.</param>
        /// <param name="e">IV, it cannot be NULL.</param>
        /// <param name="f">Whether to decrypt, true for decryption, false for encryption.</param>
        /// <param name="j">The symmetric cipher mode (i.e. CBC, CFB, CTS, ECB, OFB), default is CBC.</param>
        /// <param name="k">The padding type (i.e. PKCS7, ANSIX932, ISO10126, Zeros, None).</param>
        /// <param name="m">Arguments, user can specify block size, feedback size, AES-XTS initial tweak and data unit length.</param>
        public override void Initialize(string c, byte[] d,
        byte[] e, bool f, System.Security.Cryptography.CipherMode j,
        System.Security.Cryptography.PaddingMode k, string m) {
            // Only "aes" and "aes-gcm" are accepted, in any letter case, and only while
            // Defaults.A() is true. Any other name throws CryptographicException.
            this.q = null;
            string p = c.ToLower();
            if (p == "aes" && Defaults.A()) {
                this.q = new CngAesCbc();
            } else if (p == "aes-gcm" && Defaults.A()) {
                this.q = new CngAesGcm();
            }
            else {
                throw new System.Security.Cryptography.CryptographicException("Could not create symmetric algorithm: \"" + c + "\" not supported.");
            }

            long s = 0L;
            int t = 0;

            // m is a comma-separated list of name=value entries, such as
            // "BlockSize=128,FeedbackSize=8". Entries that do not split into two parts are
            // skipped, and m must not be null.
            if (m.Length > 0) {
                string[] z = StringUtil.SplitText(m, ",");
                for (int aa = 0; aa <= z.Length - 1; aa++) {
                    string[] ab = StringUtil.SplitText(z[aa], "=");
                    if (ab.Length != 2) continue;

                    TextBuffer3 ac = new TextBuffer3();
                    TextBuffer3 ad = new TextBuffer3();
                    ac.m(ab[0]);
                    ad.m(ab[1]);

                    if (ac.Z("AESXTSInitialTweak")) {
                        s = ad.x();
                    } else if (ac.Z("AESXTSDataUnitLength")) {
                        t = ad.a();
                    } else if (ac.Z("BlockSize")) {
                        this.q.BlockSize = ad.a();
                    } else if (ac.Z("FeedbackSize")) {
                        this.q.FeedbackSize = ad.a();
                    }
                }
            }

            CipherBase ae = (CipherBase)this.q;
            ae.p(d);
            // An empty IV keeps the one the algorithm already holds, and e must not be null.
            if (e.Length > 0) {
                ae.CO(e);
            }
            // Every defined CipherMode and PaddingMode value is above zero, so any valid value
            // passed here overrides the default.
            if (j > 0) this.q.Mode = j;
            if (k > 0) this.q.Padding = k;

            this.M = f;
            if (f) {
                this.b = this.q.CreateDecryptor();
            } else {
                this.b = this.q.CreateEncryptor();
            }

            // The XTS settings apply only to CngCryptoTransform, and a value of zero means the
            // setting was not given.
            if (this.b is CngCryptoTransform) {
                if (s > 0L) {
                    ((CngCryptoTransform)this.b).SetInitialTweak(s);
                }
                if (t > 0) {
                    ((CngCryptoTransform)this.b).SetDataUnitLength(t);
                }
            }
        }
    }
}
