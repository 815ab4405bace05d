/*
 * Decryption versions of the block-mode routines, all built around one abstract ProcessBlock that
 * transforms chainBlock in place. Each routine loads input into chainBlock, or uses chainBlock as
 * a keystream register, calls ProcessBlock, and combines the result with the chaining data in
 * initVector. It then updates initVector so the next call continues the same stream.
 * TransformFinalBlock checks the length, runs the chosen mode over the whole input and strips
 * padding, throwing CryptographicException when the padding is not valid. The CTS finish rebuilds
 * the last two blocks from the bytes held in ctsBuffer.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage 
{
	internal abstract class DecryptTransformBase : CipherTransformBase
	{
		protected abstract void ProcessBlock();
		
		protected DecryptTransformBase(byte[] _rgbIV, int _aBlockSize, int _aFeedbackSize, CipherMode cipherMode, PaddingMode paddingType, int _bitSizeOfx) 
			: base(_rgbIV,_aBlockSize,_aFeedbackSize,cipherMode,paddingType,_bitSizeOfx)
		{
		}

		#region Cipher operations

		/// <summary>
		/// Expects a multiple of blockSize, which TransformBlock ensures by trimming; each block is
		/// decrypted on its own with no chaining.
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
		/// initVector holds the previous ciphertext block. After ProcessBlock, the result is XORed
		/// with it, and each byte is then replaced with the current ciphertext byte from
		/// inputBuffer. The XOR therefore uses the old value before it is overwritten.
		/// </summary>
		protected override void TransformCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			while(inputCount > 0) 
			{
				System.Array.Copy(inputBuffer, inputOffset, chainBlock, 0, this.blockSize);

				ProcessBlock();

				// Move the input to the tempBuffer
				for (int j=0; j<this.blockSize; j++) 
				{
					chainBlock[j] ^= initVector[j];
					initVector[j] = inputBuffer[inputOffset++];
				}

				// copy out to output array
				System.Array.Copy(chainBlock, 0, outputBuffer, outputOffset, this.blockSize);
				outputOffset += this.blockSize;
				inputCount -= this.blockSize;
			}
		}

		/// <summary>
		/// Output feedback: starting from initVector, chainBlock is passed through ProcessBlock
		/// again and again, and each result is XORed with up to one block of input. A short final
		/// block uses only its first bytes. The last processed block is saved to initVector, so the
		/// next call starts a fresh block from it.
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
		/// Byte-wise output feedback: for each byte the register is saved in temp, processed, and
		/// its first byte is XORed with the input. The register is then shifted left one byte,
		/// taking temp bytes 1 to n-1 and appending the processed first byte.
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
				// The new last byte is written before the copy below refills positions 0 to n-2
				// from the saved register.
				chainBlock[this.blockSize-1] = chainBlock[0];
				System.Array.Copy(temp, 1, chainBlock, 0, this.blockSize-1);
			}

			// Keep a copy of the cipherBlock for the next message
			System.Array.Copy(chainBlock, 0, initVector, 0, this.blockSize);
		}

		/// <summary>
		/// Byte-wise cipher feedback for decryption: the register shifts as in OFB8, but the
		/// appended byte is the incoming ciphertext byte, not the output.
		/// </summary>
		protected override void TransformCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(initVector, 0, chainBlock, 0, this.blockSize);
			byte[] temp = new byte[this.blockSize];
			while(inputCount > 0) 
			{
				System.Array.Copy(chainBlock, 0, temp, 0, this.blockSize);
				ProcessBlock();

				byte b = (byte)(chainBlock[0] ^ inputBuffer[inputOffset]);	// Save input
				chainBlock[this.blockSize-1] = inputBuffer[inputOffset++];
				outputBuffer[outputOffset++] = b;					// Output saved input

				inputCount--;
				System.Array.Copy(temp, 1, chainBlock, 0, this.blockSize-1);
			}

			// Keep a copy of the cipherBlock for the next message
			System.Array.Copy(chainBlock, 0, initVector, 0, this.blockSize);
		}

		/// <summary>
		/// Cipher feedback: after each ProcessBlock the keystream bytes are XORed with ciphertext,
		/// and the ciphertext bytes replace them in chainBlock to form the next register. b is
		/// computed first because chainBlock[j] is overwritten.
		/// </summary>
		protected override void TransformCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(initVector, 0, chainBlock, 0, this.blockSize);
			while(inputCount > 0) 
			{
				ProcessBlock();

				// Move the input to the tempBuffer
				int length = Math.Min(inputCount, this.blockSize);
				for (int j=0; j<length; j++, inputCount--) 
				{
					byte b = (byte)(chainBlock[j] ^ inputBuffer[inputOffset]);	// Save input
					chainBlock[j] = inputBuffer[inputOffset++];
					outputBuffer[outputOffset++] = b;					// Output saved input
				}
			}

			// Keep a copy of the cipherBlock for the next message
			System.Array.Copy(chainBlock, 0, initVector, 0, this.blockSize);
		}

		// Transform the whole buffer at once
		protected override void TransformDirect(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) 
		{
			// Resizes chainBlock to the whole input so ProcessBlock sees every byte at once; this
			// replaces the block-sized array made by the constructor.
			if ((chainBlock == null) || (chainBlock.Length != inputCount)) 
				chainBlock = new byte[inputCount];

			System.Array.Copy(inputBuffer, inputOffset, chainBlock, 0, inputCount);
			ProcessBlock();
			System.Array.Copy(chainBlock, 0, outputBuffer, outputOffset, inputCount);
		}

		/// <summary>
		/// Finishes CBC ciphertext stealing. TransformCtsBlocks first decrypts all but the last one
		/// to two blocks, and those held bytes must exceed one block. With blockSize 16 and 20
		/// bytes held: the first held block is decrypted using the 4 tail bytes plus 12 zeros as
		/// its chain value, giving dn. The tail plus dn bytes 4 to 15 form a block, which is
		/// decrypted with the saved chain value to give cn. The result is the earlier plaintext,
		/// then cn, then the first 4 bytes of dn.
		/// </summary>
		protected override byte[] TransformCtsFinal(byte[] inputBuffer, int inputOffset, int inputCount) 
		{
			// Copy the last block to the output array (maybe should move around instead?)
			byte[] outputBuffer = new byte[inputCount + this.ctsBufferLength];

			int lengthToDecrypt = TransformCtsBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, 0);

			if (this.ctsBufferLength <= this.blockSize) 
				throw new Exception("CTS require the cipher text to be longer than one block.");

			byte[] saveBlock = new byte[this.blockSize];
			// initVector is saved because the next TransformCbc call overwrites it, and the second
			// decryption needs the original chain value.
			System.Array.Copy(initVector, 0, saveBlock, 0, this.blockSize);

			// Generate the last plaintext block
			System.Array.Copy(ctsBuffer, this.blockSize, initVector, 0, this.ctsBufferLength - this.blockSize);
			for (int i=this.ctsBufferLength - this.blockSize; i<this.blockSize; i++) initVector[i] = 0;

			byte[] dn = new byte[this.blockSize];
			TransformCbc(ctsBuffer, 0, this.blockSize, dn, 0);

			// Restore the previous cipher block
			System.Array.Copy(saveBlock, 0, initVector, 0, this.blockSize);

			byte[] temp = new byte[this.blockSize];
			System.Array.Copy(ctsBuffer, this.blockSize, temp, 0, this.ctsBufferLength - this.blockSize);
			System.Array.Copy(dn, this.ctsBufferLength - this.blockSize, temp, this.ctsBufferLength - this.blockSize, (2 * this.blockSize) - this.ctsBufferLength);

			byte[] cn = new byte[this.blockSize];
			TransformCbc(temp, 0, this.blockSize, cn, 0);

			byte[] returnBuffer = new byte[lengthToDecrypt + this.ctsBufferLength];
			System.Array.Copy(outputBuffer, 0, returnBuffer, 0, lengthToDecrypt);
			System.Array.Copy(cn, 0, returnBuffer, lengthToDecrypt, cn.Length);
			System.Array.Copy(dn, 0, returnBuffer, lengthToDecrypt + cn.Length, this.ctsBufferLength - this.blockSize);

			return returnBuffer;
		}
		
		/// <summary>
		/// Counter mode: for each step the counter in initVector is copied into chainBlock,
		/// processed into keystream and XORed with up to one block of input. The counter is
		/// incremented after every step, including a short final one, and unused keystream bytes
		/// are not kept between calls.
		/// </summary>
		protected override void TransformCtr(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			while(inputCount > 0) 
			{
				System.Array.Copy(initVector, 0, chainBlock, 0, this.blockSize);
				ProcessBlock();

				int length = this.blockSize;
				if (inputCount < this.blockSize) 
					length = inputCount;

				for (int j = 0; j < length; j++) 
				{
					outputBuffer[outputOffset++] = (byte)(chainBlock[j] ^ inputBuffer[inputOffset++]);
				}

				inputCount -= length;
				IncrementCounter(initVector);
			}
		}

		#endregion

		#region GCM support
		public virtual void ProcessBlocks(byte[] aPlaintext, byte[] aCiphertext, byte[] aOrigTag, int cb)
		{
		}
		#endregion
		
		/// <summary>
		/// Decrypts the last data and removes padding. Whole blocks are required except for OFB,
		/// and for CFB and mode value 6 when padding is None. OFB output is never unpadded.
		/// </summary>
		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			if((inputOffset + inputCount) > inputBuffer.Length)
				throw new Exception("Offset and length combination goes beyond bounds of array.");

			if(passThrough)	// AEAD cipher mode
			{
				byte[] btResult = new byte[inputCount];
				TransformDirect(inputBuffer, inputOffset, inputCount, btResult, 0);
				return btResult;
			}

			if (this.cipherMode == CipherMode.CTS) 
				return TransformCtsFinal(inputBuffer, inputOffset, inputCount);

			bool fCheckForCompleteBlocks = true;
			if(this.cipherMode == CipherMode.OFB)
				fCheckForCompleteBlocks = false;
			else if(this.cipherMode == CipherMode.CFB && this.paddingMode == PaddingMode.None)
				fCheckForCompleteBlocks = false;
			else if(this.cipherMode == (CipherMode)6 && this.paddingMode == PaddingMode.None)
				fCheckForCompleteBlocks = false;

			if(fCheckForCompleteBlocks && inputCount % blockSize != 0)
				throw new Exception("Length must be a multiple of InputBlockSize.");


			// The output starts at the full input length and is shortened once the padding length
			// is known.
			byte[] outputBuffer = new byte[inputCount];

			TransformByMode(inputBuffer, inputOffset, inputCount, outputBuffer, 0);

			if (!(this.cipherMode == CipherMode.OFB)) {
				int paddingBytes = 0;
				switch (paddingMode) {
					case PaddingMode.PKCS7:
					case PaddingMode.ANSIX923:
					case PaddingMode.ISO10126:
						// For length-byte paddings the count comes from the last byte. It must be
						// 1 to blockSize and no larger than the output, and only PKCS7 also checks
						// every padding byte. For example, with blockSize 16 an output ending 03
						// 03 03 loses 3 bytes. An empty output gives -1 and so throws.
						paddingBytes = outputBuffer.Length > 0 ? outputBuffer[outputBuffer.Length - 1] : -1;
						if (paddingBytes < 1 || paddingBytes > blockSize || paddingBytes > outputBuffer.Length)
							paddingBytes = -1;
						else if (paddingMode == PaddingMode.PKCS7 && !PadBytesMatch(outputBuffer, paddingBytes))
							paddingBytes = -1;
						break;
					case PaddingMode.Zeros:
						// Zeros padding strips every trailing zero byte, so zero bytes at the end
						// of the real plaintext are removed too, and an all-zero output becomes
						// empty.
						while (outputBuffer.Length > paddingBytes && outputBuffer[outputBuffer.Length - (1 + paddingBytes)] == 0) {
							paddingBytes++;
						}
						break;
					default: // PaddingMode.None
						break;
				}
				// Any negative count from the checks above ends in this exception instead of
				// returning unpadded data.
				if (paddingBytes < 0 || paddingBytes > outputBuffer.Length) {
					throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect."); 
				}
				if (paddingBytes > 0) {
					byte[] newOutputBuffer = new byte[outputBuffer.Length - paddingBytes];
					Array.Copy(outputBuffer, 0, newOutputBuffer, 0, newOutputBuffer.Length);
					outputBuffer = newOutputBuffer;
				}
			}
			
			return outputBuffer;
		}

		/// <summary>
		/// True when the last count bytes of buffer all equal count.
		/// </summary>
		private static bool PadBytesMatch(byte[] buffer, int count)
		{
			for (int i = 1; i <= count; i++)
				if (buffer[buffer.Length - i] != count)
					return false;
			return true;
		}
	}
}
