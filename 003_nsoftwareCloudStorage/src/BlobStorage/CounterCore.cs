using System;
using System.Security.Cryptography;

namespace BlobStorage {
	/// <summary>
	/// ChaCha20 (RFC 8439) of WideBlockAlgorithm's encryptor and decryptor (QUIC header protection):
	/// 256-bit key, 96-bit nonce (or 64-bit with a 64-bit counter), the keystream XORed over data given in
	/// pieces of any length.
	/// </summary>
	internal sealed class CounterCore {
		private uint[] state = new uint[16];
		private byte[] keystream = new byte[64];
		private int used = 64;
		private bool wideCounter = false;

		// start: key, nonce, initial block counter
		public void a(byte[] key, byte[] nonce, long counter) {
			if (key.Length != 32) throw new CryptographicException("ChaCha20 requires a 256-bit key.");
			state[0] = 0x61707865; state[1] = 0x3320646e; state[2] = 0x79622d32; state[3] = 0x6b206574;
			for (int i = 0; i < 8; i++) state[4 + i] = BitConverter.ToUInt32(key, i * 4);
			wideCounter = nonce.Length == 8;
			if (nonce.Length == 12) {
				state[12] = (uint)counter;
				for (int i = 0; i < 3; i++) state[13 + i] = BitConverter.ToUInt32(nonce, i * 4);
			} else if (nonce.Length == 8) {
				state[12] = (uint)counter;
				state[13] = (uint)(counter >> 32);
				state[14] = BitConverter.ToUInt32(nonce, 0);
				state[15] = BitConverter.ToUInt32(nonce, 4);
			} else {
				throw new CryptographicException("ChaCha20 requires a 96-bit or 64-bit nonce.");
			}
			used = 64;
		}

		// forget the key
		public void a() {
			Array.Clear(state, 0, state.Length);
			Array.Clear(keystream, 0, keystream.Length);
			used = 64;
		}

		// encrypt in place
		public void a(byte[] data) {
			for (int i = 0; i < data.Length; i++) {
				if (used == 64) NextBlock();
				data[i] ^= keystream[used++];
			}
		}

		// decrypt in place
		public void T(byte[] data) {
			a(data);
		}

		private void NextBlock() {
			uint[] x = (uint[])state.Clone();
			for (int round = 0; round < 10; round++) {
				Quarter(x, 0, 4, 8, 12); Quarter(x, 1, 5, 9, 13); Quarter(x, 2, 6, 10, 14); Quarter(x, 3, 7, 11, 15);
				Quarter(x, 0, 5, 10, 15); Quarter(x, 1, 6, 11, 12); Quarter(x, 2, 7, 8, 13); Quarter(x, 3, 4, 9, 14);
			}
			for (int i = 0; i < 16; i++) {
				uint word = unchecked(x[i] + state[i]);
				keystream[i * 4] = (byte)word;
				keystream[i * 4 + 1] = (byte)(word >> 8);
				keystream[i * 4 + 2] = (byte)(word >> 16);
				keystream[i * 4 + 3] = (byte)(word >> 24);
			}
			state[12] = unchecked(state[12] + 1);
			if (wideCounter && state[12] == 0) state[13] = unchecked(state[13] + 1);
			used = 0;
		}

		private static void Quarter(uint[] x, int a, int b, int c, int d) {
			unchecked {
				x[a] += x[b]; x[d] = Rotate(x[d] ^ x[a], 16);
				x[c] += x[d]; x[b] = Rotate(x[b] ^ x[c], 12);
				x[a] += x[b]; x[d] = Rotate(x[d] ^ x[a], 8);
				x[c] += x[d]; x[b] = Rotate(x[b] ^ x[c], 7);
			}
		}

		private static uint Rotate(uint value, int bits) {
			return (value << bits) | (value >> (32 - bits));
		}
	}
}
