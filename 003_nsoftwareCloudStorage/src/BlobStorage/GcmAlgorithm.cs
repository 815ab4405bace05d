/*
 * AEAD cipher with a 128-bit block, keys of 128 to 256 bits in 64-bit steps (default 256), and
 * nonces of 64 or 96 bits. Its encryptor and decryptor each own a GcmCore and set passThrough. The
 * base TransformBlock therefore sends each whole buffer through TransformDirect to ProcessBlock,
 * which swaps chainBlock for the core's output. TransformFinalBlock, the tag and the expected tag
 * go straight to the core, and the startCounter value is passed to every transform created after
 * it is set.
 */
using System.Security.Cryptography;
namespace BlobStorage {
	internal sealed class GcmAlgorithm : AeadAlgorithmBase {
		private long startCounter = 0L;
		private bool resetIVOnReset = false;

		public GcmAlgorithm() {
			LegalBlockSizesValue = new KeySizes[]{new KeySizes(128,128,0)};
			LegalKeySizesValue = new KeySizes[]{new KeySizes(128,256,64)};
			fjk = new KeySizes[]{new KeySizes(128,128,64)};
			KeySizeValue = 256;
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			resetIVOnReset = false;
			U(BlockSizeValue); 
		}

		protected override bool IsValidNonceSize(int aNumBits)
		{
			return (aNumBits==64 || aNumBits==96);
		}
	
		public override void GenerateKey() {
			p(CipherFactory.RandomBytes(KeySizeValue / 8));
		}

		/// <summary>
		/// Produces 12 random bytes, the 96-bit nonce size that IsValidNonceSize accepts.
		/// </summary>
		public override void GenerateIV() {
			SetIV(CipherFactory.RandomBytes(12));
		}

		public void SetStartCounter(long _aSeq) {
			startCounter = _aSeq;
		}

		public override IFinalTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV, byte[] rgbAAD) {
			// resetIVOnReset is passed on to the core, and this class only ever sets it to false.
			return new GcmEncryptor(rgbKey, rgbIV, rgbAAD, r(), startCounter, resetIVOnReset);
		}

		public override IFinalTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV, byte[] rgbAAD, byte[] rgbTag) {
			return new GcmDecryptor(rgbKey, rgbIV, rgbAAD, rgbTag, startCounter, resetIVOnReset);
		}
		internal sealed class GcmEncryptor : EncryptTransformBase, IFinalTransform
		{
			private GcmCore core = new GcmCore();
			/// <summary>
			/// The base arguments give a 16-byte block, CBC and no padding, but passThrough means
			/// the mode and padding are never applied to data.
			/// </summary>
			internal GcmEncryptor(byte[] aKey,byte[] aIV,byte[] aAAD,int aIVSize,long aSeq, bool resetIVOnReset) : base(aIV,16,16,CipherMode.CBC,PaddingMode.None,16)
			{
				canReuse = true;
				canMultiBlock = true;
				passThrough = true;
				core.Start(aKey,aIV,aAAD,null,aIVSize,aSeq,true);
				core.SetResetOnFinal(resetIVOnReset);
			}

			public override void ProcessBlocks(byte[] aPlaintext,byte[] aCiphertext,int cb)
			{
				core.ProcessMessage(aPlaintext,aCiphertext,null,cb);
			}

			protected override void ProcessBlock()
			{
				// chainBlock is replaced rather than filled, so TransformDirect copies out
				// whatever array the core returns.
				chainBlock = core.EncryptUpdate(chainBlock);
			}

			public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				return core.Final(inputBuffer,inputOffset,inputCount);
			}

			public byte[] ReadOutput()
			{
				return core.GetTag();
			}

			/// <summary>
			/// Only the decryptor accepts an expected tag; on the encryptor this always throws.
			/// </summary>
			public void SetAuthData(byte[] aTag)
			{
				throw new MailException("Encrypt cannot set tag.");
			}
		}

		internal sealed class GcmDecryptor : DecryptTransformBase, IFinalTransform {
			private GcmCore core = new GcmCore();
			internal GcmDecryptor(byte[] aKey, byte[] aIV, byte[] aAAD, byte[] aTag, long aSeq, bool resetIVOnReset) : base(aIV,16,16,CipherMode.CBC,PaddingMode.None,16) {
				canReuse = true;
				canMultiBlock = true;
				passThrough = true;
				core.Start(aKey,aIV,aAAD,aTag,16,aSeq,false);
				core.SetResetOnFinal(resetIVOnReset);
			}

			public override void ProcessBlocks(byte[] aPlaintext,byte[] aCiphertext,byte[] aOrigTag,int cb) {
				core.ProcessMessage(aPlaintext,aCiphertext,aOrigTag,cb);
			}

			protected override void ProcessBlock()
			{
				chainBlock = core.DecryptUpdate(chainBlock);
			}

			public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
				return core.Final(inputBuffer,inputOffset,inputCount);
			}

			public byte[] ReadOutput() {
				return core.GetTag();
			}

			public void SetAuthData(byte[] aTag) {
				core.SetExpectedTag(aTag);
			}
		}
	}
}
