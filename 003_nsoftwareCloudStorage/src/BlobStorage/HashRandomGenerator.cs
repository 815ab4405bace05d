/*
 * A Hash_DRBG-style generator over the hash from HashHelper.CreateHash("sha256"). The first
 * non-empty request seeds a 55-byte state and constant from SecureRandomSource entropy through
 * HashDerive. Each request then produces output with HashGen and advances the state, and a reseed
 * runs once the counter passes its limit or when predictionResistance is set. GetBytes,
 * GetNonZeroBytes and GenerateRandom all lead into Generate, so every caller shares one state and
 * counter.
 */
using System;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class HashRandomGenerator:RandomNumberGenerator {
		private HashAlgorithm hash;
		private int seedLength;
		private int entropyLength;
		private byte[] nonce;
		private byte[] personalization;
		private bool predictionResistance;
		private byte[] state;
		private byte[] constant;
		private Int64 reseedCounter;
		private SecureRandomSource entropySource = null;

		public HashRandomGenerator() {
			hash = HashHelper.CreateHash("sha256");
			// Seed length in bits; 440 / 8 gives the 55-byte state and constant.
			seedLength = 440;
			entropyLength = 32;
			nonce = null;
			personalization = null;
			predictionResistance = false;
			reseedCounter = 0;
		}

		/// <summary>
		/// Each zero byte is replaced by fresh single-byte draws until it is nonzero, and each draw
		/// advances the shared state.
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
			GenerateRandom(data, null);
		}

		public void GenerateRandom(byte[] data, byte[] additionalInput) {
			// Empty buffers return before any seeding. Any failure inside, including the size
			// check, is rethrown as MailProtocolException carrying only the message.
			if (data.Length != 0) {
				try {
					if (entropySource == null) {
						this.Instantiate();
					}
					this.Generate(data, additionalInput);
				}
				catch (Exception ex) {
					throw new MailProtocolException(ex.Message);
				}
			}
		}

		private void Instantiate() {
			entropySource = new SecureRandomSource();
			byte[] entropy = this.GetEntropy();
			this.UpdateState(entropy, nonce, personalization, null);
		}

		private void Reseed(byte[] additionalInput) {
			byte[] entropy = this.GetEntropy();
			// Derives the new state from the byte 1, the old state, fresh entropy and the caller's
			// additional input; UpdateState then also resets the counter.
			this.UpdateState(one, state, entropy, additionalInput);
		}

		private void Generate(byte[] data, byte[] additionalInput) {
			int bits = data.Length * 8;
			// Caps a single request at 524288 bits, which is 65536 bytes.
			if (bits > 524288) {
				throw new CryptographicException("Invalid data length");
			}
			if (reseedCounter > 281474976710656L || predictionResistance) {
				Reseed(additionalInput);
			}
			byte[] prefix = new byte[1];
			// With additional input, hash(2 || state || input) is added into the state before
			// output is produced.
			if (additionalInput != null) {
				prefix[0] = 2;
				hash.Initialize();
				hash.TransformBlock(prefix, 0, 1, null, 0);
				hash.TransformBlock(state, 0, state.Length, null, 0);
				hash.TransformFinalBlock(additionalInput, 0, additionalInput.Length);
				HashHelper.GetHashValue(hash);
				AddTo(state, HashHelper.GetHashValue(hash));
			}
			HashGen(data);
			// After output, the state is advanced by hash(3 || state), then the constant, then the
			// low 32 bits of the counter in big-endian order, and the counter is incremented.
			prefix[0] = 3;
			hash.Initialize();
			hash.TransformBlock(prefix, 0, 1, null, 0);
			hash.TransformFinalBlock(state, 0, state.Length);
			byte[] counter = new byte[]{(byte)(reseedCounter >> 24), (byte)(reseedCounter >> 16), (byte)(reseedCounter >> 8), (byte)reseedCounter};
			AddTo(state, HashHelper.GetHashValue(hash));
			AddTo(state, constant);
			AddTo(state, counter);
			reseedCounter++;
		}

		/// <summary>
		/// Replaces the state from up to four inputs, derives the constant from a zero byte plus
		/// the new state, and restarts the counter at 1.
		/// </summary>
		private void UpdateState(byte[] first, byte[] second, byte[] third, byte[] fourth) {
			state = this.HashDerive(first, second, third, fourth);
			constant = this.HashDerive(zeroByte, state, null, null);
			reseedCounter = 1;
		}

		private byte[] GetEntropy() {
			byte[] entropy = new byte[entropyLength];
			entropySource.NextBytes(entropy);
			return entropy;
		}

		/// <summary>
		/// Hashes a copy of the state and adds 1 to the copy after each digest, so the state itself
		/// stays unchanged until Generate updates it. With a 32-byte digest, a 40-byte request
		/// takes 32 bytes and then the remaining 8.
		/// </summary>
		private void HashGen(byte[] output) {
			int length = output.Length;
			int hashLength = HashHelper.GetHashSize(hash) / 8;
			int blocks = (length + hashLength - 1) / hashLength;
			byte[] data = new byte[state.Length];
			Array.Copy(state, 0, data, 0, state.Length);
			hash.Initialize();
			int offset = 0;
			for (int block = 0; !(block > blocks); block++) {
				int count;
				if (hashLength + offset > length) count = length - offset; else count = hashLength;
				Array.Copy(hash.ComputeHash(data), 0, output, offset, count);
				offset += count;
				AddTo(data, one);
			}
		}

		/// <summary>
		/// Hashes a counter byte, the 4-byte big-endian seed length and the non-null inputs once
		/// per output block. For 55 bytes with a 32-byte digest that is two hashes, with counters 1
		/// and 2, keeping 32 and then 23 bytes.
		/// </summary>
		private byte[] HashDerive(byte[] first, byte[] second, byte[] third, byte[] fourth) {
			byte counter = 1;
			int hashLength = HashHelper.GetHashSize(hash) / 8;
			int blocks = ((seedLength / 8) + hashLength - 1) / hashLength;
			int offset = 0;
			byte[] header = new byte[5];
			byte[] result = new byte[seedLength / 8];
			for (int block = 1; !(block > blocks); block++) {
				header[0] = counter;
				header[1] = (byte)(seedLength >> 24);
				header[2] = (byte)(seedLength >> 16);
				header[3] = (byte)(seedLength >> 8);
				header[4] = (byte)seedLength;
				hash.Initialize();
				hash.TransformBlock(header, 0, 5, null, 0);
				if (first != null) hash.TransformBlock(first, 0, first.Length, null, 0);
				if (second != null) hash.TransformBlock(second, 0, second.Length, null, 0);
				if (third != null) hash.TransformBlock(third, 0, third.Length, null, 0);
				if (fourth != null) hash.TransformBlock(fourth, 0, fourth.Length, null, 0);
				int count;
				if (hashLength + offset > result.Length) count = result.Length - offset; else count = hashLength;
				hash.TransformFinalBlock((new byte[0]), 0, 0);
				Array.Copy(HashHelper.GetHashValue(hash), 0, result, offset, count);
				offset += count;
				counter++;
			}
			return result;
		}

		/// <summary>
		/// Adds addend into target as big-endian unsigned integers with the addend right-aligned,
		/// carrying upward and dropping any carry out of the top byte; addend must not be longer
		/// than target. Example: {0x00, 0xFF} plus {0x01} becomes {0x01, 0x00}.
		/// </summary>
		private void AddTo(byte[] target, byte[] addend) {
			int carry = 0;
			int sum;
			for (int index = 1; !(index > addend.Length); index++) {
				sum = (target[target.Length - index] & 255) + (addend[addend.Length - index] & 255) + carry;
				if (sum > 255) carry = (1); else carry = (0);
				target[target.Length - index] = (byte)sum;
			}
			for (int index = addend.Length + 1; !(index > target.Length); index++) {
				sum = (target[target.Length - index] & (Int32) 255) + carry;
				if (sum > 255) carry = (1); else carry = (0);
				target[target.Length - index] = (byte)sum;
			}
		}

		/// <summary>
		/// zeroByte feeds the constant derivation in UpdateState; one is the leading input in
		/// Reseed and the increment in HashGen.
		/// </summary>
		static byte[] zeroByte = new byte[1];
		static byte[] one = new byte[]{1};
	}
}
