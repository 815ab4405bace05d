using System;
using System.Security.Cryptography;

namespace BlobStorage {
    /// <summary>
    /// SHAKE256 (FIPS 202) as a HashAlgorithm of EdwardsDsa's Ed448: the output length in bits is set with
    /// a(bits) (912 for the 114-byte Ed448 hashes, 512 for the Ed448ph prehash).
    /// </summary>
    internal class ShakeDigest : HashAlgorithm {
        private const int Rate = 136;

        private static readonly ulong[] RoundConstants = {
            0x0000000000000001UL, 0x0000000000008082UL, 0x800000000000808AUL, 0x8000000080008000UL,
            0x000000000000808BUL, 0x0000000080000001UL, 0x8000000080008081UL, 0x8000000000008009UL,
            0x000000000000008AUL, 0x0000000000000088UL, 0x0000000080008009UL, 0x000000008000000AUL,
            0x000000008000808BUL, 0x800000000000008BUL, 0x8000000000008089UL, 0x8000000000008003UL,
            0x8000000000008002UL, 0x8000000000000080UL, 0x000000000000800AUL, 0x800000008000000AUL,
            0x8000000080008081UL, 0x8000000000008080UL, 0x0000000080000001UL, 0x8000000080008008UL };

        private static readonly int[] Rotations = {
            0, 1, 62, 28, 27, 36, 44, 6, 55, 20, 3, 10, 43, 25, 39, 41, 45, 15, 21, 8, 18, 2, 61, 56, 14 };

        private readonly ulong[] state = new ulong[25];
        private readonly byte[] block = new byte[Rate];
        private int blockLength;

        public ShakeDigest() {
            HashSizeValue = 912;
        }

        // output length in bits
        public void a(int bits) {
            HashSizeValue = bits;
        }

        public override void Initialize() {
            Array.Clear(state, 0, state.Length);
            blockLength = 0;
        }

        protected override void HashCore(byte[] data, int offset, int count) {
            for (int i = 0; i < count; i++) {
                block[blockLength++] = data[offset + i];
                if (blockLength == Rate) {
                    Absorb();
                }
            }
        }

        protected override byte[] HashFinal() {
            Array.Clear(block, blockLength, Rate - blockLength);
            block[blockLength] ^= 0x1F;
            block[Rate - 1] ^= 0x80;
            Absorb();
            byte[] output = new byte[HashSizeValue / 8];
            for (int done = 0; done < output.Length; ) {
                for (int i = 0; i < Rate && done < output.Length; i++, done++) {
                    output[done] = (byte)(state[i / 8] >> (8 * (i % 8)));
                }
                if (done < output.Length) Permute();
            }
            return output;
        }

        private void Absorb() {
            for (int i = 0; i < Rate; i++) {
                state[i / 8] ^= (ulong)block[i] << (8 * (i % 8));
            }
            blockLength = 0;
            Permute();
        }

        private static ulong Rotate(ulong value, int count) {
            return count == 0 ? value : (value << count) | (value >> (64 - count));
        }

        // Keccak-f[1600]
        private void Permute() {
            ulong[] c = new ulong[5];
            ulong[] b = new ulong[25];
            for (int round = 0; round < 24; round++) {
                for (int x = 0; x < 5; x++) c[x] = state[x] ^ state[x + 5] ^ state[x + 10] ^ state[x + 15] ^ state[x + 20];
                for (int x = 0; x < 5; x++) {
                    ulong d = c[(x + 4) % 5] ^ Rotate(c[(x + 1) % 5], 1);
                    for (int y = 0; y < 25; y += 5) state[y + x] ^= d;
                }
                for (int x = 0; x < 5; x++) {
                    for (int y = 0; y < 5; y++) {
                        b[y + 5 * ((2 * x + 3 * y) % 5)] = Rotate(state[x + 5 * y], Rotations[x + 5 * y]);
                    }
                }
                for (int y = 0; y < 25; y += 5) {
                    for (int x = 0; x < 5; x++) state[y + x] = b[y + x] ^ (~b[y + (x + 1) % 5] & b[y + (x + 2) % 5]);
                }
                state[0] ^= RoundConstants[round];
            }
        }
    }
}
