/*
 * Shared state and dispatch for block-cipher transforms that implement ICryptoTransform.
 * Subclasses supply the per-mode block routines. TransformBlock trims the input to whole blocks
 * where the mode needs it and hands it to TransformByMode, which picks a routine from cipherMode
 * and feedbackSize; when passThrough is set, mode handling is skipped and the buffer goes to
 * TransformDirect instead. The protected fields carry chaining state between calls: initVector
 * holds the running IV or counter, chainBlock is the working block, ctsBuffer keeps held-back tail
 * bytes for CTS, and keystreamOffset marks a position inside a counter keystream block.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	internal abstract class CipherTransformBase : ICryptoTransform
	{
		public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);

		// Cipher operations
		protected abstract void TransformEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void TransformCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void TransformOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void TransformOfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void TransformCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void TransformCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void TransformDirect(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract byte[] TransformCtsFinal(byte[] inputBuffer, int inputOffset, int inputCount);
		protected abstract void TransformCtr(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		
		protected bool canReuse = false;
		protected bool canMultiBlock = false;
		/// <summary>
		/// blockSize is in bytes, since the subclasses copy blockSize bytes per step; the GCM
		/// transforms pass 16 and the wide transforms pass 64.
		/// </summary>
		protected int blockSize = 0;
		protected int outBlockSize = 0;
		protected int feedbackSize = 0;
		protected byte[] chainBlock = null;
		protected byte[] initVector = null;
		protected CipherMode cipherMode = CipherMode.ECB;
		protected PaddingMode paddingMode = PaddingMode.None;
		protected bool passThrough = false;
		protected byte[] ctsBuffer = null;		// CTS
		protected int ctsBufferLength = 0;		// CTS
		protected int keystreamOffset = 0;		// CTR

		private bool disposed = false;		// Disposed

		#region Constructors

		/// <summary>
		/// The parameters do not map by name: _aFeedbackSize becomes outBlockSize, the reported
		/// OutputBlockSize, and _bitSizeOfx becomes feedbackSize, which selects the 8-bit OFB and
		/// CFB routines when it equals 8.
		/// </summary>
		protected CipherTransformBase(byte[] _rgbIV, int _aBlockSize, int _aFeedbackSize, CipherMode _cipherMode, PaddingMode _paddingMode, int _bitSizeOfx)
		{
			blockSize = _aBlockSize;
			outBlockSize = _aFeedbackSize;
			feedbackSize = _bitSizeOfx;
			cipherMode = _cipherMode;
			paddingMode = _paddingMode;
			// The IV is cloned because the mode routines overwrite initVector with chaining state,
			// so the caller's array is left unchanged; a null IV stays null.
			initVector = (_rgbIV != null) ? (byte[])_rgbIV.Clone() : null;
			chainBlock = new byte[blockSize];

			ctsBuffer = new byte[blockSize*2];
			ctsBufferLength = 0;
			keystreamOffset = 0;
		}

		#endregion

		#region ICryptoTransform methods

		// Determines if multiple block can be transformed at once
		public virtual bool SupportsReuse()
		{
			return canReuse;
		}
		public virtual bool SupportsMultiBlock()
		{
			return canMultiBlock;
		}

		// Determine the expected input & output block sizes
		public virtual int GetBlockSize()
		{
			return blockSize;
		}
		public virtual int GetOutputBlockSize()
		{
			return outBlockSize;
		}
		public virtual bool CanReuseTransform
		{
			get {
				return SupportsReuse();
			}
		}
		public virtual bool CanTransformMultipleBlocks
		{
			get{
				return SupportsMultiBlock();
			}
		}
		public virtual int InputBlockSize
		{
			get{
				return GetBlockSize();
			}
		}
		public virtual int OutputBlockSize
		{
			get{
				return GetOutputBlockSize();
			}
		}

		/// <summary>
		/// Only sets the disposed flag, and only once; both Dispose and the finalizer come here,
		/// and overrides can release more when disposing is true.
		/// </summary>
		protected virtual void DisposeResources(bool disposing)
		{
			if(disposed) 
				return;	//  Only reclaim if not already disposed

			disposed = true;
			return;
		}

		~CipherTransformBase() 
		{
			DisposeResources(false);
		}

		public void Dispose() 
		{
			DisposeResources(true);
		}

		// Perform the transform
		public virtual int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Bounds are checked before any cipher work; the output check uses inputCount because
			// the block modes write as many bytes as they read.
			if(inputOffset + inputCount > inputBuffer.Length)
				throw new Exception("Input offset and length combination goes beyond bounds of array.");

			if(outputOffset + inputCount > outputBuffer.Length)
				throw new Exception("Output offset and length combination goes beyond bounds of array.");

			// With passThrough set there is no block trimming and no mode dispatch, so the whole
			// buffer goes to TransformDirect in one call and is reported as fully consumed.
			if(passThrough)	// AEAD cipher mode
			{
				TransformDirect(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				return inputCount;
			}

			// CBC, CBC-MAC, etc.
			if((cipherMode!=CipherMode.CFB) && (cipherMode!=CipherMode.OFB) && ((cipherMode!=(CipherMode)6) || (paddingMode!=PaddingMode.None)))
				inputCount = (inputCount / this.blockSize) * this.blockSize;

			// Except for CFB, OFB, and mode value 6 with no padding, the count has been cut to
			// whole blocks. For example, blockSize 16 and inputCount 40 transform 32 bytes and
			// return 32, leaving the last 8 for the caller to pass again.
			return TransformByMode(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		}

		/// <summary>
		/// Returns the number of bytes written. Every mode except CTS reports inputCount, and an
		/// unrecognised mode writes nothing but still returns inputCount.
		/// </summary>
		public int TransformByMode(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			if(cipherMode == CipherMode.ECB)	// ECB
			{
				TransformEcb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				return inputCount;
			}

			if(cipherMode == CipherMode.CBC)	// CBC
			{
				TransformCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				return inputCount;
			}

			if(cipherMode == CipherMode.OFB)	// OFB
			{
				if(feedbackSize == 8)
					TransformOfb8(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				else
					TransformOfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);

				return inputCount;
			}

			if(cipherMode == CipherMode.CFB)	// CFB
			{
				if(feedbackSize == 8)
					TransformCfb8(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				else
					TransformCfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);

				return inputCount;
			}

			// CTS can write fewer bytes than it receives because it holds back the tail, so its
			// own count is returned.
			if(cipherMode == CipherMode.CTS)	// CTS (Cipher Text Stealing).
				return TransformCtsBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);

			if(cipherMode == (CipherMode)6)	// CTR (Counter).
			{
				TransformCtr(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				return inputCount;
			}

			return inputCount;
		}

		/// <summary>
		/// Runs whole blocks through CBC while keeping the last one to two blocks in ctsBuffer for
		/// TransformCtsFinal. With blockSize 16, ctsBufferLength 0 and inputCount 40, the loop
		/// stops at cryptoCount 16, transforms those 16 bytes and leaves 24 buffered. With 20 input
		/// bytes nothing is transformed, all 20 are buffered and 0 is returned.
		/// </summary>
		protected int TransformCtsBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) 
		{
			int cryptoCount = 0;

			// Optimized path for regular CBC mode in CBC-CTS mode.
			while ((this.ctsBufferLength + inputCount - cryptoCount) > (2 * this.blockSize)) 
				cryptoCount += this.blockSize;

			if (cryptoCount > 0) 
			{
				// Held-back bytes go first in tempInput so that earlier data is processed before
				// the new input.
				byte[] tempInput = new byte[this.ctsBufferLength + inputCount];
				System.Array.Copy(ctsBuffer, 0, tempInput, 0, this.ctsBufferLength);
				System.Array.Copy(inputBuffer, inputOffset, tempInput, this.ctsBufferLength, inputCount);

				TransformCbc(tempInput, 0, cryptoCount, outputBuffer, outputOffset);

				this.ctsBufferLength = tempInput.Length - cryptoCount;
				System.Array.Copy(tempInput, cryptoCount, ctsBuffer, 0, this.ctsBufferLength);
			} 
			else 
			{
				System.Array.Copy(inputBuffer, inputOffset, ctsBuffer, this.ctsBufferLength, inputCount);
				this.ctsBufferLength += inputCount;
			}

			return cryptoCount;
		}

		/// <summary>
		/// Treats the array as a big-endian counter: the last byte is incremented, and a carry
		/// moves left only when a byte wraps to zero. For example, {0x00,0xFF} becomes {0x01,0x00},
		/// and all-0xFF bytes wrap to all zeros.
		/// </summary>
		protected void IncrementCounter(byte[] counter) 
		{
			for (int i = counter.Length - 1; i >= 0; i--) 
			{
				counter[i] = (byte)((counter[i] + 1) & 0xff);
				if (counter[i] != 0) 
					break;
			}
		}

		#endregion
	}
}
