/*
 * Builds a configured encryptor or decryptor from an algorithm name, a key, an IV, a mode, a
 * padding and a comma-separated Name=Value options string. It picks the algorithm class and
 * applies the BlockSize and FeedbackSize options. It then sets the key, IV, mode and padding and
 * creates the transform, passing XTS tweak settings to it when it is a CngCryptoTransform.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage
{

	internal sealed class SymmetricCipherTransform : SymmetricAlgorithmBase
	{
		/// <summary>
		/// CipherMode defines no members at 6 or 7, so these casts name modes outside the
		/// enumeration, which the AES selection below checks for.
		/// </summary>
		private const CipherMode XtsMode = (CipherMode) 6;
		private const CipherMode CtrMode = (CipherMode) 7;
		
		public SymmetricCipherTransform() {}
		
		public override void Configure(string algorithm, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding, string options)
		{
			q = null;
			    	
			String name = algorithm.ToLower();
            if (name.Equals("aes")) {
            	// AES goes to CngAesCbc when Defaults.A() is true and any listed case holds;
            	// otherwise an instance of SymmetricAlgorithmBase.a is created through reflection.
            	if (Defaults.A() &&
            			(SymmetricAlgorithmBase.a == null ||
            				(CipherMode.CFB == mode && ! options.Contains("FeedbackSize=8")) ||
            				(CipherMode.CFB == mode && options.Contains("FeedbackSize=8") && PaddingMode.None == padding) ||
            				(XtsMode == mode) ||
            				(CtrMode == mode) ||
            				PaddingMode.Zeros == padding
            			)) {
            		q = new CngAesCbc();
            	}
            	else {
            		q = (SymmetricAlgorithm) Activator.CreateInstance(SymmetricAlgorithmBase.a);
            	}
            }
            else if (name.Equals("3des") || name.Equals("tripledes")) {
                this.q = new TripleDESCryptoServiceProvider();
            }
            else if (name.Equals("aes-gcm") && Defaults.A()) {
            	q = new CngAesGcm();
            }

			if (q == null) {
				throw new CryptographicException("Could not create symmetric algorithm: \"" + algorithm + "\" not supported.");
			}

			long initialTweak = 0;
			int dataUnitLength = 0;
			// options must be non-null; entries that don't split into exactly two parts are
			// skipped.
			if (options.Length > 0) {
				string[] pairs = StringUtil.SplitText(options, ",");
				for (int index = 0; index < pairs.Length; index++) {
					string[] pair = StringUtil.SplitText(pairs[index], "=");
					if (pair.Length != 2) {
						continue;
					}
                    TextBuffer3 optionName = new TextBuffer3();
					TextBuffer3 optionValue = new TextBuffer3();
					optionName.m(pair[0]);
					optionValue.m(pair[1]);
					if (optionName.Z("AESXTSInitialTweak")) {
						initialTweak = optionValue.x();
					}
					else if (optionName.Z("AESXTSDataUnitLength")) {
						dataUnitLength = optionValue.a();
					}
					else if (optionName.Z("BlockSize")) {
						q.BlockSize = optionValue.a();
					}
					else if (optionName.Z("FeedbackSize")) {
						q.FeedbackSize = optionValue.a();
					}
				}
			}

			// Options are applied before the IV, so a BlockSize change can't discard an IV set
			// here; an empty IV leaves the algorithm's own value.
			if (q is CipherBase) {
				((CipherBase) q).SetKey(key);
				if (iv.Length != 0) {
					((CipherBase) q).CO(iv);
				}
			}
			else {
				q.Key = key;
				if (iv.Length != 0) {
					q.IV = iv;
				}
			}
			// A mode or padding of 0 leaves the algorithm's default in place, since neither
			// enumeration uses 0.
			if (0 < (int) mode) {
				q.Mode = mode;
			}
			if (0 < (int) padding) {
				q.Padding = padding;
			}
			
			M = decrypt;
			if (decrypt) {
				b = q.CreateDecryptor();
			}
			else {
				b = q.CreateEncryptor();
			}
			// Tweak and data-unit settings apply only to a CngCryptoTransform, and only when they
			// are positive.
			if (b is CngCryptoTransform) {
				if (initialTweak > 0) {
					((CngCryptoTransform) b).SetInitialTweak(initialTweak);
				}
				if (dataUnitLength > 0) {
					((CngCryptoTransform) b).SetDataUnitLength(dataUnitLength);
				}
			}
		}
	}

}
