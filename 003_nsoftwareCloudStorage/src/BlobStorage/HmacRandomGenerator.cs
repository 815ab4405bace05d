/*
 * Deterministic random byte generator built on SHA-256. On first use, a 55-byte state (seedLength
 * 440 bits) is seeded from 32 bytes of entropy. Output is produced by hashing successive
 * increments of that state. After each request, the state is advanced by adding a hash, a derived
 * constant and the request counter. Generate instantiates on demand, reseeds when needed and
 * rethrows any failure as a MailException carrying only the message; DeriveSeed stretches its
 * inputs to the state length, and AddInto does the big-endian modular additions that every state
 * update relies on.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace BlobStorage
{

	internal sealed class HmacRandomGenerator : RandomNumberGenerator
	{
		public HmacRandomGenerator() {
			this.hash = CipherFactory.CreateHash("sha256");
			// 440 bits is 55 bytes of state; each entropy request is 32 bytes.
			seedLength = 440;
			entropyLength = 32;
			nonce = null;
			personalization = null;
			// With prediction resistance off, reseeding happens only once the counter passes its
			// limit.
			predictionResistance = false;
			reseedCounter = 0;
		}
		
		private HashAlgorithm hash;
		private int seedLength;
		private int entropyLength;
		private byte[] nonce;
		private byte[] personalization;
		private bool predictionResistance;
		/// <summary>
		/// state and constant are both 55 bytes from DeriveSeed and change together in UpdateSeed.
		/// </summary>
		private byte[] state;
		private byte[] constant;
		private Int64 reseedCounter;
		private RandomSource entropySource = null;
		private static byte[] ZeroByte = new byte[1];
		private static byte[] OneByte = new byte[] { 1 };
		
		/// <summary>
		/// Fills the buffer, then replaces each zero byte with fresh single bytes until it is
		/// nonzero.
		/// </summary>
		public override void GetNonZeroBytes(byte[] data) {
			GetBytes(data);
			byte[] single = new byte[1];
			for (int i = 0; i < data.Length; i++) {
				while (data[i] == 0) {
					GetBytes(single);
					data[i] = single[0];
				}
			}
		}
		
		public override void GetBytes(byte[] data) {
			this.Generate(data, null);
		}
		
		public void Generate(byte[] output, byte[] additionalInput)
		{
			// Empty requests return before instantiation, so they draw no entropy.
			if (output.Length == 0) {
				return;
			}  	
			try
			{
				// entropySource doubles as the instantiated flag, so the first non-empty request
				// seeds the state.
				if (entropySource == null)
				{
					this.Instantiate();
				}
				GenerateBytes(output, additionalInput);
			}
			catch (Exception e)
			{
				throw new MailException(e.Message);
			}
		}
		
		private void Instantiate()
		{
			entropySource = new RandomSource();
			byte[] entropy = GetEntropy();
			// nonce and personalization are null, and DeriveSeed skips null inputs, so the seed
			// comes from the entropy alone.
			this.UpdateSeed(entropy, nonce, personalization, null);
		}

		private void Reseed(byte[] additionalInput)
		{
			byte[] entropy = GetEntropy();
			// The new seed mixes a 0x01 prefix, the current state, fresh entropy and any
			// additional input.
			this.UpdateSeed(OneByte, state, entropy, additionalInput);
		}
		
		private void GenerateBytes(byte[] output, byte[] additionalInput)
		{
			int bits = output.Length * 8;
			// Caps one request at 65536 bytes (524288 bits).
			if (bits > 524288) {
				throw new CryptographicException("Invalid data length");
			}
			if (reseedCounter > 281474976710656L || predictionResistance) {
				this.Reseed(additionalInput);
			}
			byte[] prefix = new byte[1];
			// Additional input is folded in as hash(0x02 || state || input), which is added to the
			// state before any output is made.
			if (additionalInput != null) {
				prefix[0] = 2;
				this.hash.Initialize();
				this.hash.TransformBlock(prefix, 0, 1, null, 0);
				this.hash.TransformBlock(state, 0, state.Length, null, 0);
				this.hash.TransformFinalBlock(additionalInput, 0, additionalInput.Length);
				CipherFactory.GetHash(this.hash);
				this.AddInto(state, CipherFactory.GetHash(this.hash));
			}
			// Output is hashed from a copy of the state, and the state stays unchanged until the
			// update below.
			this.HashGen(output);
			prefix[0] = 3;
			this.hash.Initialize();
			this.hash.TransformBlock(prefix, 0, 1, null, 0);
			this.hash.TransformFinalBlock(state, 0, state.Length);
			// The lowest four bytes of the counter, big-endian, are added after the hash and the
			// constant.
			byte[] counter = new byte[] { (byte) (reseedCounter >> 24), (byte) (reseedCounter >> 16), (byte) (reseedCounter >> 8), (byte) reseedCounter };
			this.AddInto(state, CipherFactory.GetHash(this.hash));
			this.AddInto(state, constant);
			this.AddInto(state, counter);
			reseedCounter += 1; 
		}
		
		private void UpdateSeed(byte[] first, byte[] second, byte[] third, byte[] fourth)
		{
			state = this.DeriveSeed(first, second, third, fourth);
			// The constant is derived from 0x00 || state and is refreshed only when the state is
			// reseeded.
			constant = this.DeriveSeed(ZeroByte, state, null, null);
			reseedCounter = 1;
		}

		private byte[] GetEntropy()
		{
			byte[] entropy = new byte[entropyLength];
			entropySource.NextBytes(entropy);
			return entropy;
		}
		
		
		private void HashGen(byte[] output)
        {
            int length = output.Length;
            int digestLength = CipherFactory.GetHashSize(this.hash) / 8;
            // Number of digests needed, rounded up, e.g. 40 bytes with a 32-byte digest needs 2;
            // each digest is taken of the working copy, which is incremented by 1 after each one.
            int blocks = (length + digestLength - 1) / digestLength;
            byte[] data = new byte[state.Length];
            Array.Copy(state, 0, data, 0, state.Length);
            this.hash.Initialize();
            int offset = 0;
            for (int block = 0; block <= blocks; block++) {
                int count = digestLength + offset > length ? length - offset : digestLength;
                Array.Copy(this.hash.ComputeHash(data), 0, output, offset, count);
                offset += count;
                this.AddInto(data, OneByte);
            }
        }
		
		private byte[] DeriveSeed(byte[] first, byte[] second, byte[] third, byte[] fourth)
        {
            byte counter = 1;
            int digestLength = CipherFactory.GetHashSize(this.hash) / 8;
            // For 55 bytes with a 32-byte digest, (55+31)/32 = 2 blocks, copying 32 bytes and then
            // 23.
            int blocks = (seedLength / 8 + digestLength - 1) / digestLength;
            int offset = 0;
            byte[] header = new byte[5];
            byte[] result = new byte[seedLength / 8];
            for (int block = 1; block <= blocks; block++) {
                header[0] = counter;
                // Each block hashes the counter byte and seedLength as a 32-bit big-endian number,
                // then the non-null inputs in order.
                header[1] = (byte) (seedLength >> 24);
                header[2] = (byte) (seedLength >> 16);
                header[3] = (byte) (seedLength >> 8);
                header[4] = (byte) seedLength;
                this.hash.Initialize();
                this.hash.TransformBlock(header, 0, 5, null, 0);
                if (first != null) this.hash.TransformBlock(first, 0, first.Length, null, 0);
                if (second != null) this.hash.TransformBlock(second, 0, second.Length, null, 0);
                if (third != null) this.hash.TransformBlock(third, 0, third.Length, null, 0);
                if (fourth != null) this.hash.TransformBlock(fourth, 0, fourth.Length, null, 0);
                int count = digestLength + offset > result.Length ? result.Length - offset : digestLength;
                this.hash.TransformFinalBlock(Defaults.bbw, 0, 0);
                Array.Copy(CipherFactory.GetHash(this.hash), 0, result, offset, count);
                offset += count;
                counter += 1;
            }
            return result;
        }
		
		/// <summary>
		/// Adds addend into target as big-endian unsigned numbers modulo 256^target.Length; carries
		/// ripple through the higher bytes and any final carry is dropped, e.g. {0x00,0xFF} +
		/// {0x01} becomes {0x01,0x00}. addend must not be longer than target.
		/// </summary>
		private void AddInto(byte[] target, byte[] addend)
        {
            int carry = 0;
            for (int position = 1; position <= addend.Length; position += 1) {
                int sum = (int) target[target.Length - position] + (int) addend[addend.Length - position] + carry;
                carry = sum > 255 ? 1 : 0;
                target[target.Length - position] = (byte) sum;
            }
            for (int position = addend.Length + 1; position <= target.Length; position += 1) {
                int sum = (int) target[target.Length - position] + carry;
                carry = sum > 255 ? 1 : 0;
                target[target.Length - position] = (byte) sum;
            }
        }
	}

}
