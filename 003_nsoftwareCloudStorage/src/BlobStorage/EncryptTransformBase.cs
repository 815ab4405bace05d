/*
 * Encryption versions of the block-mode routines. Each drives an abstract ProcessBlock that
 * enciphers chainBlock in place and writes the chained result back to initVector, so consecutive
 * TransformBlock calls form one stream. TransformFinalBlock pads the tail according to paddingMode
 * and runs the chosen mode over the result. It rejects a partial block when padding is None,
 * except in CFB, OFB and mode value 6. CTS finishes through TransformCtsFinal, and pass-through
 * transforms through TransformDirect. In counter mode, keystreamOffset lets one keystream block be
 * split across calls.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage 
{
	internal abstract class EncryptTransformBase : CipherTransformBase
	{
		protected abstract void ProcessBlock();

		protected EncryptTransformBase(byte[] _rgbIV, int _aBlockSize, int _aFeedbackSize, CipherMode cipherMode, PaddingMode paddingType, int _bitSizeOfx) 
			: base(_rgbIV,_aBlockSize,_aFeedbackSize,cipherMode,paddingType,_bitSizeOfx)
		{
		}

		#region Cipher operations

		/// <summary>
		/// Each whole block is enciphered on its own, so the input must be a multiple of blockSize.
		/// </summary>
		protected override void TransformEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			while(inputCount > 0) 
			{
				System.Array.Copy(inputBuffer, inputOffset, chainBlock, 0, this.blockSize);
				inputOffset += this.blockSize;
				ProcessBlock();
				System.Array.Copy(chainBlock, 0, outputBuffer, outputOffset, this.blockSize);
				outputOffset += this.blockSize;
				inputCount -= this.blockSize;
			}
		}
		
		/// <summary>
		/// chainBlock starts as the IV and then always holds the last ciphertext block, so XORing
		/// the next plaintext into it gives the CBC input. Copying it back to initVector at the end
		/// lets the next call continue the chain.
		/// </summary>
		protected override void TransformCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(initVector, 0, chainBlock, 0, this.blockSize);

			while(inputCount > 0) 
			{
				// Move the input to the tempBuffer
				for (int j=0; j<this.blockSize; j++) 
				{
					chainBlock[j] ^= inputBuffer[inputOffset++];
				}

				ProcessBlock();

				// copy out to output array
				System.Array.Copy(chainBlock, 0, outputBuffer, outputOffset, this.blockSize);
				outputOffset += this.blockSize;
				inputCount -= this.blockSize;
			}

			// Keep a copy of the cipherBlock for the next message
			System.Array.Copy(chainBlock, 0, initVector, 0, this.blockSize);
		}

		/// <summary>
		/// Keystream comes from applying ProcessBlock repeatedly, starting from initVector, and is
		/// XORed with the input. Unused bytes of a short final block are discarded.
		/// </summary>
		protected override void TransformOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(initVector, 0, chainBlock, 0, this.blockSize);
			while(inputCount > 0) 
			{
				ProcessBlock();
				
				// Move the input to the tempBuffer
				int length = Math.Min(inputCount, this.blockSize);
				for (int j=0; j<length; j++, inputCount--) 
					outputBuffer[outputOffset++] = (byte)(chainBlock[j] ^ inputBuffer[inputOffset++]);
			}

			// Keep a copy of the cipherBlock for the next message
			System.Array.Copy(chainBlock, 0, initVector, 0, this.blockSize);
		}
		
		/// <summary>
		/// Byte-wise output feedback: the register is saved, processed and its first byte XORed
		/// with one input byte. The register is then shifted left one byte with the processed byte
		/// appended.
		/// </summary>
		protected override void TransformOfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(initVector, 0, chainBlock, 0, this.blockSize);
			byte[] temp = new byte[this.blockSize];
			while(inputCount > 0) 
			{
				System.Array.Copy(chainBlock, 0, temp, 0, this.blockSize);
				ProcessBlock();
				outputBuffer[outputOffset++] = (byte)(chainBlock[0] ^ inputBuffer[inputOffset++]);
				inputCount--;
				chainBlock[this.blockSize-1] = chainBlock[0];
				System.Array.Copy(temp, 1, chainBlock, 0, this.blockSize-1);
			}

			// Keep a copy of the cipherBlock for the next message
			System.Array.Copy(chainBlock, 0, initVector, 0, this.blockSize);
		}

		/// <summary>
		/// Byte-wise cipher feedback: the output byte b is both written out and appended to the
		/// shifted register, so ciphertext feeds the next step.
		/// </summary>
		protected override void TransformCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(this.initVector, 0, chainBlock, 0, this.blockSize);
			byte[] temp = new byte[blockSize];
			while(inputCount > 0) 
			{
				System.Array.Copy(chainBlock, 0, temp, 0, this.blockSize);
				ProcessBlock();
				byte b = (byte)(chainBlock[0] ^ inputBuffer[inputOffset++]);
				chainBlock[this.blockSize-1] = b;
				outputBuffer[outputOffset++] = b;
				inputCount--;
				System.Array.Copy(temp, 1, chainBlock, 0, this.blockSize-1);
			}

			// Keep a copy of the cipherBlock for the next message
			System.Array.Copy(chainBlock, 0, initVector, 0, this.blockSize);
		}

		/// <summary>
		/// Cipher feedback: each keystream byte is XORed with plaintext and replaced by the
		/// resulting ciphertext byte, forming the register for the next ProcessBlock. A short final
		/// block leaves a mix of ciphertext and keystream in the saved register.
		/// </summary>
		protected override void TransformCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(this.initVector, 0, chainBlock, 0, this.blockSize);
			while(inputCount > 0) 
			{
				ProcessBlock();

				// Move the input to the tempBuffer
				int length = Math.Min(inputCount, this.blockSize);
				for (int j=0; j<length; j++, inputCount--) 
				{
					byte b = (byte)(chainBlock[j] ^ inputBuffer[inputOffset++]);
					chainBlock[j] = b;
					outputBuffer[outputOffset++] = b;
				}
			}

			// Keep a copy of the cipherBlock for the next message
			System.Array.Copy(chainBlock, 0, initVector, 0, this.blockSize);
		}

		// Transform the whole buffer at once
		protected override void TransformDirect(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) 
		{
			// chainBlock is replaced by an array the size of the input so ProcessBlock handles the
			// whole buffer in one call.
			if ((chainBlock == null) || (chainBlock.Length != inputCount)) 
				chainBlock = new byte[inputCount];

			System.Array.Copy(inputBuffer, inputOffset, chainBlock, 0, inputCount);
			ProcessBlock();
			System.Array.Copy(chainBlock, 0, outputBuffer, outputOffset, inputCount);
		}

		/// <summary>
		/// Finishes CBC ciphertext stealing. With blockSize 16 and 20 bytes held after
		/// TransformCtsBlocks, the first held block is CBC-encrypted into saveBlock, which
		/// TransformCbc also leaves in initVector. The 4 tail bytes are zero-padded to a block and
		/// encrypted, chained on saveBlock, into finalBlock. The output is the earlier ciphertext,
		/// then finalBlock, then the first 4 bytes of saveBlock, so its length equals the plaintext
		/// length.
		/// </summary>
		protected override byte[] TransformCtsFinal(byte[] inputBuffer, int inputOffset, int inputCount) 
		{
			// Copy the last block to the output array (maybe should move around instead?)
			byte[] outputBuffer = new byte[inputCount + this.ctsBufferLength];

			// First encrypt all the whole blocks
			int lengthToEncrypt = TransformCtsBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, 0);

			if (this.ctsBufferLength <= this.blockSize) 
				throw new Exception("CTS require the plaintext to be longer than one block.");

			// Save the temporary previous ciphar block
			byte[] saveBlock = new byte[this.blockSize];
			TransformCbc(ctsBuffer, 0, this.blockSize, saveBlock, 0);

			// Pad the plaintext block with trailing zeros
			for (int i = this.ctsBufferLength; i < ctsBuffer.Length; i++) 
				ctsBuffer[i] = 0;

			byte[] finalBlock = new byte[this.blockSize];
			TransformCbc(ctsBuffer, this.blockSize, this.blockSize, finalBlock, 0);

			byte[] returnBuffer = new byte[lengthToEncrypt + this.ctsBufferLength];
			System.Array.Copy(outputBuffer, 0, returnBuffer, 0, lengthToEncrypt);
			System.Array.Copy(finalBlock, 0, returnBuffer, lengthToEncrypt, finalBlock.Length);
			System.Array.Copy(saveBlock, 0, returnBuffer, lengthToEncrypt + finalBlock.Length, this.ctsBufferLength - this.blockSize);

			return returnBuffer;
		}

		/// <summary>
		/// keystreamOffset keeps the position inside the current keystream block across calls, so a
		/// new block is made only when it is 0. With blockSize 16: 10 bytes use keystream 0 to 9
		/// and set the offset to 10. A following 10 bytes first use 10 to 15, increment the counter
		/// and reset the offset, then make a new block for the last 4, leaving the offset at 4.
		/// </summary>
		protected override void TransformCtr(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			while(inputCount > 0) 
			{
				if(this.keystreamOffset == 0) 
				{
					System.Array.Copy(initVector, 0, chainBlock, 0, this.blockSize);
					ProcessBlock();
				}

				int start = this.keystreamOffset;
				int length	= this.blockSize - start;
				if (length > inputCount) 
				{
					length = inputCount;
					keystreamOffset += length;
				} 
				else 
				{
					// The counter advances as soon as the block's keystream will be used up;
					// chainBlock already holds that keystream, so the XOR below is unaffected.
					IncrementCounter(initVector);
					this.keystreamOffset = 0;
				}

				int end = start + length;
				for (int i=start; i<end; i++) 
				{
					outputBuffer[outputOffset++] = (byte)(chainBlock[i] ^ inputBuffer[inputOffset++]);
				}

				inputCount -= length;
			}
		}

		#endregion

		#region GCM support
		public virtual void ProcessBlocks(byte[] aPlaintext, byte[] aCiphertext, int cb)
		{
		}
		#endregion

		/// <summary>
		/// Pads and encrypts the last data. When padding is not None, paddingBytes is always 1 to
		/// blockSize, so aligned input gains a full extra block; for example, 32 bytes with
		/// blockSize 16 become 48. OFB skips padding and accepts any length.
		/// </summary>
		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			if((inputOffset + inputCount) > inputBuffer.Length)
				throw new Exception("Offset and length combination goes beyond bounds of array.");

			if(passThrough)	// AEAD cipher mode
			{
				byte[] outputBuffer = new byte[inputCount];
				TransformDirect(inputBuffer, inputOffset, inputCount, outputBuffer, 0);
				return outputBuffer;
			}

			if (this.cipherMode == CipherMode.CTS) 
				return TransformCtsFinal(inputBuffer, inputOffset, inputCount);

			int finalBytes = inputCount % this.blockSize;

			if (!(this.cipherMode == CipherMode.OFB))
			{
				if (finalBytes > 0 && this.paddingMode == PaddingMode.None && this.cipherMode != CipherMode.CFB && this.cipherMode != (CipherMode)6) 
					throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");

				if(paddingMode != PaddingMode.None)
				{
					int paddingBytes = this.blockSize - finalBytes;
					if(paddingBytes > 0)
					{
						byte[] newInBuffer = new byte[inputCount + paddingBytes];
						System.Array.Copy(inputBuffer, inputOffset, newInBuffer, 0, inputCount);

						// PKCS7 fills every padding byte with the count. ANSIX923 uses zeros
						// except for the last byte, which holds the count, and ISO10126 uses
						// random bytes except for that last byte. Zeros uses zeros throughout. For
						// example, 13 bytes with blockSize 16 under PKCS7 gain 03 03 03.
						byte paddingValue = 0;
						switch(paddingMode)
						{
							case PaddingMode.PKCS7:
							case PaddingMode.ANSIX923:
							case PaddingMode.ISO10126:
								paddingValue = (byte)paddingBytes;
								break;
							case PaddingMode.Zeros:
								paddingValue = 0;
								break;
						}

						byte[] rand = null;
						if(paddingMode == PaddingMode.ISO10126)
						{
							if(!Defaults.AllowWeakAlgorithms)		// Don't support ISO10126 (non-repeatable as output does not include already-determined pad.)
								throw new MailException(702, "ISO10126 is deprecated.");
							rand = CipherFactory.RandomBytes(this.blockSize);
						}

						for (int i = inputCount; i < inputCount + paddingBytes; i++) 
						{
							byte newPadValue = paddingValue;

							if (i < inputCount + paddingBytes - 1) 
							{
								if (paddingMode == PaddingMode.ANSIX923) 
									newPadValue = 0;

								if (paddingMode == PaddingMode.ISO10126) 
									newPadValue = rand[i%blockSize];
							}

							newInBuffer[i] = newPadValue;
						}

						// The padded copy replaces the caller's buffer, so the mode routines see a
						// whole number of blocks.
						inputBuffer = newInBuffer;
						inputOffset = 0;
						inputCount += paddingBytes;

					}
				}
			}
			
			// In every non-CTS mode the output is the same length as the possibly padded input.
			byte[] outputBuffer2 = new byte[inputCount];
			
			TransformByMode(inputBuffer, inputOffset, inputCount, outputBuffer2, 0);
			
			return outputBuffer2;
		}
	}
}
