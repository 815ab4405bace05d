/*
 * Builds one encryptor or decryptor for AES, 3DES or AES-GCM from a name, key, IV, mode, padding
 * and a comma-separated option string. The steps run in order: pick the algorithm, apply options,
 * set key and IV, set mode and padding, then create the transform. BlockSize and FeedbackSize
 * options are therefore in effect when the transform is built.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class SymmetricTransformFactory:TripleDesCipherProvider {
		public override void InitializeTransform(String algorithmName, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding, String options) {
			algorithm = null;
			String name = algorithmName.ToLower();
			if (name.Equals("aes")) {
				// On Windows, AES uses ManagedAesAlgorithm when padding is Zeros, when C is null,
				// when the mode value is 6 or 7, or when CFB is requested without FeedbackSize=8
				// or with FeedbackSize=8 and no padding. In every other case, and on any other OS,
				// an instance of C is created.
				if (ProviderBase.IsWindowsOs() && (!(!(C == null) && (CipherMode.CFB != mode || options.Contains("FeedbackSize=8")) && (CipherMode.CFB != mode || !options.Contains("FeedbackSize=8") || PaddingMode.None != padding) && ((CipherMode)6 != mode && (CipherMode)7 != mode)) || PaddingMode.Zeros == padding)) {
					algorithm = new ManagedAesAlgorithm();
				}
else {
					algorithm = (SymmetricAlgorithm)Activator.CreateInstance(C);
				}
			}
else if (name.Equals("3des") || name.Equals("tripledes")) {
				algorithm = new TripleDESCryptoServiceProvider();
			}
else if (name.Equals("aes-gcm") && ProviderBase.IsWindowsOs()) {
				algorithm = new TlsSettings();
			}
			if (algorithm == null) {
				throw new CryptographicException("Could not create symmetric algorithm: \"" + algorithmName + "\" not supported.");
			}
			long initialTweak = 0;
			int dataUnitLength = 0;
			// Each comma-separated entry must split into exactly name and value; other entries are
			// skipped.
			if (options.Length > 0) {
				String[] settings = ByteSlicer.gM(options, ",");
				for (int index = 0; index < settings.Length; index++) {
					String[] pair = ByteSlicer.gM(settings[index], "=");
					if (!(pair.Length == 2)) {
						continue;
					}
					TextBuffer settingName = new TextBuffer();
					TextBuffer settingValue = new TextBuffer();
					settingName.k(pair[0]);
					settingValue.k(pair[1]);
					if (settingName.No("AESXTSInitialTweak")) {
						initialTweak = settingValue.U();
					}
else if (settingName.No("AESXTSDataUnitLength")) {
						dataUnitLength = settingValue.P();
					}
else if (settingName.No("BlockSize")) {
						algorithm.BlockSize = settingValue.P();
					}
else if (settingName.No("FeedbackSize")) {
						algorithm.FeedbackSize = settingValue.P();
					}
				}
			}
			if (algorithm is SymmetricCipherBase) {
				((SymmetricCipherBase)algorithm).pM(key);
				// An empty IV leaves the algorithm's own IV in place.
				if (iv.Length != 0) {
					((SymmetricCipherBase)algorithm).pu(iv);
				}
			}
else {
				algorithm.Key = key;
				if (iv.Length != 0) {
					algorithm.IV = iv;
				}
			}
			// A zero mode or padding value keeps the algorithm's current setting.
			if (mode > 0) {
				algorithm.Mode = mode;
			}
			if (padding > 0) {
				algorithm.Padding = padding;
			}
			g = decrypt;
			if (decrypt) {
				v = algorithm.CreateDecryptor();
			}
else {
				v = algorithm.CreateEncryptor();
			}
			if (v is ExtendedCryptoTransform) {
				// Tweak and data-unit length go only to ExtendedCryptoTransform instances, and
				// only when they are positive.
				if (initialTweak > 0) {
					((ExtendedCryptoTransform)v).c(initialTweak);
				}
				if (dataUnitLength > 0) {
					((ExtendedCryptoTransform)v).B(dataUnitLength);
				}
			}
		}
	}
}
