/*
 * Static IDEA primitives. ExpandKey builds the 52-word encryption schedule and InvertKey the
 * matching decryption schedule. CipherBlock runs eight rounds and an output step in place on an
 * 8-byte block, using 16-bit addition, XOR and Multiply modulo 65537.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class IdeaCore2:IdeaAlgorithm2 {
		private static ushort ReadWord(byte[] data, int offset) {
			return (ushort)(((ushort)(((byte)(data[offset])) << 8) & 65280) | (byte)data[offset + 1]);
		}

		private static void WriteWord(ushort value, byte[] data, int offset) {
			data[offset] = (byte)((byte)(value >> 8));
			data[offset + 1] = (byte)((byte)value);
		}

		/// <summary>
		/// The first key.Length / 2 words come straight from the key, which is eight for 16 bytes.
		/// Each later word joins the low 7 bits of one earlier word, shifted left 9, with the top 9
		/// bits of another. Index 8 uses words 1 and 2, index 14 uses 7 and 0, and index 15 uses 0
		/// and 1.
		/// </summary>
		internal static void ExpandKey(byte[] key, ushort[] subkeys) {
			for (int index = 0; index < subkeys.Length; index++) {
				if (index < key.Length / 2) {
					subkeys[index] = ReadWord(key, index * 2);
				}
else {
					uint first = subkeys[(index + 1) % 8 != 0 ? index - 7 : index - 15] & 65535u;
					uint second = subkeys[(index + 2) % 8 < 2 ? index - 14 : index - 6] & 65535u;
					subkeys[index] = (ushort)((ushort)((first << 9 | second >> 7) & 65535));
				}
			}
			return;
		}

		/// <summary>
		/// Reads the forward schedule from the front while filling the result from the end.
		/// Multiplicative subkeys are replaced by Inverse and additive ones by their negation
		/// modulo 65536. The two additive keys swap places except in the group written at index 0.
		/// </summary>
		internal static void InvertKey(byte[] key, ushort[] subkeys) {
			ushort[] expanded = new ushort[52];
			ExpandKey(key, expanded);
			int source = 0;
			subkeys[48] = Inverse(expanded[source++]);
			subkeys[49] = (ushort)((ushort)(-expanded[source++] & 65535));
			subkeys[50] = (ushort)((ushort)(-expanded[source++] & 65535));
			subkeys[51] = Inverse(expanded[source++]);
			for (int target = 42; !(target < 0); target -= 6) {
				subkeys[target + 4] = expanded[source++];
				subkeys[target + 5] = expanded[source++];
				subkeys[target] = Inverse(expanded[source++]);
				if (target > 0) {
					subkeys[target + 2] = (ushort)((ushort)(-expanded[source++] & 65535));
					subkeys[target + 1] = (ushort)((ushort)(-expanded[source++] & 65535));
				}
else {
					subkeys[1] = (ushort)((ushort)(-expanded[source++] & 65535));
					subkeys[2] = (ushort)((ushort)(-expanded[source++] & 65535));
				}
				subkeys[target + 3] = Inverse(expanded[source++]);
			}
			return;
		}

		internal static void CipherBlock(byte[] block, ushort[] subkeys) {
			int index = 0;
			ushort x1 = ReadWord(block, 0);
			ushort x2 = ReadWord(block, 2);
			ushort x3 = ReadWord(block, 4);
			ushort x4 = ReadWord(block, 6);
			ushort t1, t2;
			// Each of the eight rounds uses six subkeys and the output step uses four more, for 52
			// in all. The output step writes x3 before x2, which undoes the last round's swap.
			for (int round = 8; round > 0; round--) {
				x1 = (ushort)Multiply(x1, subkeys[index++]);
				x2 = (ushort)((x2 + subkeys[index++]) & 65535);
				x3 = (ushort)((x3 + subkeys[index++]) & 65535);
				x4 = (ushort)Multiply(x4, subkeys[index++]);
				t2 = (ushort)((ushort)((ushort)(x1 ^ x3)));
				t2 = (ushort)Multiply(t2, subkeys[index++]);
				t1 = (ushort)((ushort)((t2 + (x2 ^ x4)) & 65535));
				t1 = (ushort)Multiply(t1, subkeys[index++]);
				t2 = (ushort)((ushort)((ushort)(t1 + t2) & 65535));
				x1 = (ushort)((ushort)(x1 ^ t1));
				x4 = (ushort)((ushort)(x4 ^ t2));
				t2 = (ushort)((ushort)(t2 ^ x2));
				x2 = (ushort)((ushort)(x3 ^ t1));
				x3 = t2;
			}
			x1 = (ushort)Multiply(x1, subkeys[index++]);
			WriteWord(x1, block, 0);
			WriteWord((ushort)((ushort)((x3 + subkeys[index++]) & 65535)), block, 2);
			WriteWord((ushort)((ushort)((x2 + subkeys[index++]) & 65535)), block, 4);
			x4 = (ushort)Multiply(x4, subkeys[index]);
			WriteWord(x4, block, 6);
		}

		/// <summary>
		/// Multiplies modulo 65537, with 0 standing for 65536. Decrementing both operands makes the
		/// uint sum equal their true product; the result is then the low half minus the high half,
		/// plus 1 when low does not exceed high. Example: 2 and 3 give 6, while 0 and 0 wrap the
		/// product to 0 and give 1.
		/// </summary>
		private static ushort Multiply(ushort left, ushort right) {
			int difference;
			left = (ushort)((ushort)((left & 65535) - 1) & 65535);
			ushort other = right = (ushort)((ushort)((right & 65535) - 1) & 65535);
			uint product = (uint)(left & 65535) * (uint)(other & 65535) + (uint)(left & 65535) + (uint)(other & 65535) + 1;
			left = (ushort)((ushort)(product & 65535));
			other = (ushort)((ushort)((product >> 16) & 65535));
			difference = (int)(left & 65535) - (int)(other & 65535);
			if ((left & 65535) > (other & 65535)) difference -= 0; else difference -= -1;
			left = (ushort)((ushort)(difference & 65535));
			return left;
		}

		/// <summary>
		/// Extended Euclid modulo 65537, with 0 and 1 returned unchanged. Example: 2 gives 32769,
		/// since 2 × 32769 = 65538.
		/// </summary>
		private static ushort Inverse(ushort value) {
			int modulus = 65537;
			int remainder = value & 65535;
			int previous = 0;
			int current = 1;
			if (remainder <= 1) {
				return value;
			}
			while (true) {
				int next = modulus % remainder;
				int quotient = modulus / remainder;
				if (next == 0) {
					if (current < 0) current += 65537;
					return (ushort)(current & 65535);
				}
				modulus = remainder;
				remainder = next;
				int saved = current;
				current = previous - quotient * current;
				previous = saved;
			}
		}
	}
}
