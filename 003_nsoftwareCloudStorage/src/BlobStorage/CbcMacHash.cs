using System;
using System.Security.Cryptography;
namespace BlobStorage
{
	/// <summary>
	/// HashAlgorithm that computes a CBC-MAC: input is chained through a CBC encryptor and the
	/// encrypted last block is the hash. The buffer holds the newest bytes not yet encrypted, never
	/// more than one block.
	/// </summary>
	internal sealed class CbcMacHash : HashAlgorithm 
	{
		private CipherBase algorithm;
		private ICryptoTransform encryptor;
		private byte[] key;
		private byte[] iv;
		private byte[] buffer;
		private int bufferCount;

		private CbcMacHash() 
		{
		}

		/// <summary>
		/// Defaults are a 16-byte zero IV, zero padding and a hash size of P()/2.
		/// </summary>
		public CbcMacHash(CipherBase symmAlg, byte[] rgbKey) 
			: this(symmAlg, rgbKey, new byte[16], symmAlg.P()/2, PaddingMode.Zeros) 
		{
		}

		/// <summary>
		/// Mode and padding are set on the algorithm object that is passed in, so the caller's
		/// instance keeps CBC and this padding afterwards.
		/// </summary>
		public CbcMacHash(CipherBase symmAlg, byte[] rgbKey, byte[] rgbIV, int hashSizeValue, PaddingMode paddingType) 
		{
			HashSizeValue = hashSizeValue;
			algorithm = symmAlg;
			algorithm.Mode = CipherMode.CBC; // Override whatever mode the symmetric algorithm was set to use. CBC-MAC mandates CBC mode.
			algorithm.Padding = paddingType;
			key = rgbKey;
			iv = rgbIV;
			// The buffer holds P()/8 bytes. It is encrypted only when it is full and more input
			// arrives, so the last block always reaches TransformFinalBlock in HashFinal.
			buffer = new byte[symmAlg.P() / 8];
			// Must run after key and iv are assigned, because it creates the encryptor from them.
			Initialize();
		}

		/// <summary> 
		/// Initialize(): reset the state by zeroing the temp storage area and creating the encryptor 
		/// </summary> 

		public override void Initialize() 
		{
			//reset the number of bytes 
			bufferCount = 0;

			// Clear tempBuffer
			for(int i=0; i<buffer.Length; i++)
				buffer[i] = 0;
			
			// Create encryptor if one doesn't already exist that we
			// can reuse. But only if the transform claims to be reusable
			// since reuse may not guarantee determinate results if the 
			// transform was obtained from the algorithm in the past, and
			// the algorithm's state has since changed.
			if(encryptor==null || !encryptor.CanReuseTransform) 
				encryptor = algorithm.CreateEncryptor(key, iv);
		}

		/// <summary>
		/// Feeds one byte outside the HashAlgorithm pipeline. A full buffer is flushed only when
		/// the next byte comes, which keeps the last block for HashFinal.
		/// </summary>
		public void AddByte(byte b) 
		{
			// If the tempBuffer is full then encrypt
			if (bufferCount == buffer.Length) 
			{
				try 
				{
					// Encrypts in place. The buffer contents are then scratch, because the
					// chaining state lives in the encryptor between calls.
					encryptor.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
				} 
				catch(Exception e) 
				{
					// The new exception's message is the original's full ToString(), including its
					// stack trace.
					throw new CryptographicException(e.ToString());
				}
				bufferCount = 0;
			}
			
			buffer[bufferCount++] = b;
		}

		/// <summary> 
		/// HashCore: run the input through the CBC encryptor block by block,
		/// keeping the last (possibly partial) block in the temp buffer for HashFinal
		/// </summary> 
		protected override void HashCore(byte[] rgb, int ib, int cb) 
		{
			// Fill up the tempBuffer
			int bufferSize = buffer.Length;
			// Example with a 16-byte buffer holding 5 bytes and cb = 30: 11 bytes fill the buffer
			// and it is encrypted, one 16-byte block is encrypted straight from rgb, and 3 bytes
			// stay buffered.
			int bytes = bufferSize - bufferCount;
			// Strict '>' means input that exactly fills the buffer stays unencrypted for
			// HashFinal.
			if(cb > bytes) 
			{
	
				System.Array.Copy(rgb,ib,buffer,bufferCount,bytes);
				
				try 
				{
					encryptor.TransformBlock(buffer, 0, bufferSize, buffer, 0);
				} 
				catch(Exception e) 
				{
					throw new CryptographicException(e.ToString());
				}

				// Reset the count
				bufferCount = 0;

				// Update the blockSize and input buffer offset
				cb -= bytes;
				ib += bytes;

				// Hash whole blocks
				while (cb > bufferSize) 
				{

					// Hash one block
					try 
					{
						encryptor.TransformBlock(rgb, ib, bufferSize, buffer, 0);
					}
					catch(Exception e)
					{
						throw new CryptographicException(e.ToString());
					}
					// Update the blockSize and input buffer offset
					cb -= bufferSize;
					ib += bufferSize;
				}
			}

			// Copy the bytes to tempBuffer
			System.Array.Copy(rgb, ib, buffer, bufferCount, cb);

			// After non-empty input bufferCount is between 1 and buffer.Length.
			bufferCount += cb;
		}

		/// <summary> 
		/// HashFinal: pass the temp buffer through one last final block 
		/// and return the encrypted result, cut to one block when the buffer was full 
		/// </summary> 

		protected override byte[] HashFinal() 
		{
			byte[] encryptedTempBufferByteArray;

			// Encrypt the tempBuffer
			try 
			{
				// The final transform pads the partial block with the padding mode set in the
				// constructor.
				encryptedTempBufferByteArray = encryptor.TransformFinalBlock(buffer, 0, bufferCount);
			}
			catch(Exception e) 
			{
				throw new CryptographicException(e.ToString());
			}

			// A full block may come back followed by an added padding block, so only the first
			// P()/8 bytes are kept.
			if (bufferCount == algorithm.P()/8) 
			{
				byte[] result = new byte[algorithm.P()/8];
				System.Array.Copy(encryptedTempBufferByteArray, 0, result, 0, result.Length);

				encryptedTempBufferByteArray = result;
			}

			// reinitialize TempBuffer - we just nuked its contents
			Initialize();

			return encryptedTempBufferByteArray;
		}
	}
}
