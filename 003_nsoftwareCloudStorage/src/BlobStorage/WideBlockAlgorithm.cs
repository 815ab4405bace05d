/*
 * Cipher with a 512-bit block and a 256-bit key, whose encrypt and decrypt transforms pass every
 * buffer to a CounterCore. Both transforms set passThrough, so TransformBlock and
 * TransformFinalBlock give the whole input to TransformDirect and ProcessBlock in one call. The
 * mode and padding handed to them do not change the data path.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class WideBlockAlgorithm : CipherBase {
		private long startCounter = 0L;

		public WideBlockAlgorithm() : base() {
			LegalKeySizesValue = new KeySizes[]{new KeySizes(256,256,0)};
			LegalBlockSizesValue = new KeySizes[]{new KeySizes(512,512,0)};
			BlockSizeValue = 512;
			FeedbackSizeValue = BlockSizeValue;
			KeySizeValue = 256;
			PaddingValue = PaddingMode.None;
		}

		public void SetStartCounter(long _aSeq) {
			startCounter = _aSeq;
		}

		public override byte[] IV {
			get {
				return GetIV();
			}
			set { 
				SetIV(value);
			}
		}

		public override void SetIV(byte[] aIV) {
			// The IV is cloned on set, so later changes to the caller's array do not affect it;
			// GetIV returns the stored array itself.
			IVValue = (byte[]) aIV.Clone();
		}

		public override byte[] GetIV() {
			return IVValue;
		}

		public override void GenerateKey() {
			p(CipherFactory.RandomBytes(KeySizeValue/8));
		}

		public override void GenerateIV() {
			// The generated IV is one block long, 64 bytes.
			SetIV(CipherFactory.RandomBytes(BlockSizeValue/8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
			return new WideDecryptor(rgbKey,rgbIV,ModeValue,PaddingValue,startCounter);
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
			return new WideEncryptor(rgbKey,rgbIV,ModeValue,PaddingValue,startCounter);
		}
	}

	internal sealed class WideEncryptor : EncryptTransformBase {
		private CounterCore core = new CounterCore();
		internal WideEncryptor(byte[] rgbKey, byte[] rgbIV, CipherMode cipherModeValue, PaddingMode paddingModeValue,long aSeq) : base(rgbIV,64,64,cipherModeValue,paddingModeValue,64) {
			core.a(rgbKey,rgbIV,aSeq);
			passThrough = true;
			canReuse = true;
			canMultiBlock = true;
		}
		/// <summary>
		/// Repeats the constructor's setup call on the existing core with a new key, IV and start
		/// counter, after a parameterless call on that core.
		/// </summary>
		public void Reinitialize(byte[] rgbKey, byte[] rgbIV, long aSeq) {
			core.a();
			core.a(rgbKey,rgbIV,aSeq);
		}
		protected override void ProcessBlock() {
			core.a(chainBlock);
		}
	}

	internal sealed class WideDecryptor : DecryptTransformBase {
		private CounterCore core = new CounterCore();
		/// <summary>
		/// Uses the same 64-byte block and setup as the encryptor; only ProcessBlock differs,
		/// calling the core's other method.
		/// </summary>
		internal WideDecryptor(byte[] rgbKey, byte[] rgbIV, CipherMode cipherModeValue, PaddingMode paddingModeValue, long aSeq) : base(rgbIV, 64, 64, cipherModeValue, paddingModeValue, 64) {
			core.a(rgbKey,rgbIV,aSeq);
			passThrough = true;
			canReuse = true;
			canMultiBlock = true;
		}
		protected override void ProcessBlock() {
			core.T(chainBlock);
		}
	}
}
