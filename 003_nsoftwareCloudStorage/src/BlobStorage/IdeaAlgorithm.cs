/*
 * Implements the IDEA block cipher (64-bit blocks, 128-bit key) on top of the shared CipherBase
 * and transform base classes. IdeaAlgorithm creates an IdeaEncryptor or an IdeaDecryptor. Each one
 * expands the key into 52 16-bit subkeys in its constructor, and its ProcessBlock runs
 * IdeaCore.CryptBlock in place on chainBlock. Decryption reuses the same round function with an
 * inverted subkey schedule, except in CFB and OFB. IdeaCore holds the static arithmetic: key
 * expansion and inversion, multiplication modulo 65537 and its inverse.
 */
using System.Security.Cryptography;

namespace BlobStorage
{
	internal class IdeaAlgorithm : CipherBase
	{
		
		public IdeaAlgorithm()
		{
			// Only 128-bit keys and 64-bit blocks are legal; the defaults are CBC with no padding.
			LegalKeySizesValue = new KeySizes[] { new KeySizes( 128, 128, 0 ) };
			LegalBlockSizesValue = new KeySizes[] { new KeySizes( 64, 64, 0 ) };
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}
		
		public override ICryptoTransform CreateDecryptor( byte[] key, byte[] iv ) {
			return new IdeaDecryptor( key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}
		
		public override ICryptoTransform CreateEncryptor( byte[] key, byte[] iv ) {
			return new IdeaEncryptor( key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}
		
		public override void GenerateKey() {
			SetKey( CipherFactory.RandomBytes(KeySizeValue / 8) );
		}
		
		public override void GenerateIV() {
			CO( CipherFactory.RandomBytes(BlockSizeValue / 8) );
		}
		
		public override void SetKey(byte[] key) {
			base.SetKey(key);
		}
	}

	internal sealed class IdeaEncryptor : EncryptTransformBase
	{
		/// <summary>
		/// 8 rounds × 6 subkeys, plus 4 for the output step, makes 52.
		/// </summary>
		private ushort[] subKeys = new ushort[52];

		internal IdeaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
		{

			IdeaCore.ExpandKey(key, subKeys);
			canReuse = true;
			canMultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			IdeaCore.CryptBlock(chainBlock, subKeys);
		}
	}
	
	internal sealed class IdeaDecryptor : DecryptTransformBase
	{
		private ushort[] subKeys = new ushort[52];

		internal IdeaDecryptor (byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
		{
			// CFB and OFB run the block cipher forward in both directions, so decryption needs the
			// encryption schedule; other modes need the inverted one.
			if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB) {
				IdeaCore.ExpandKey(key, this.subKeys);
			}
			else {
				IdeaCore.InvertKey(key, this.subKeys);
			}
			canReuse = true;
			canMultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			IdeaCore.CryptBlock(chainBlock, this.subKeys);
		}
	}

	internal sealed class IdeaCore : IdeaAlgorithm
	{
		private static ushort ReadUInt16(byte[] data, int offset)
		{
			// Big-endian read of two bytes, e.g. {0x12,0x34} → 0x1234.
			return (ushort) ((ushort) (data[offset] << 8) & -256 | data[offset + 1] & 255);
		}

		private static void WriteUInt16(ushort value, byte[] data, int offset)
		{
			data[offset] = (byte) (value >> 8);
			data[offset + 1] = (byte) value;
		}

		internal static void ExpandKey(byte[] key, ushort[] subKeys)
		{
			// The first key.Length/2 subkeys (8 for a 16-byte key) are the key words. Each later
			// group of eight is the previous 128 bits rotated left by 25, taking 9 bits from one
			// earlier word and 7 from the next. Index 8 uses words 1 and 2, index 14 wraps to
			// words 7 and 0, and index 15 uses words 0 and 1.
			for (int index = 0; index < subKeys.Length; index++) {
				if (index < key.Length / 2) {
					subKeys[index] = ReadUInt16(key, index * 2);
				}
				else {
					uint high = (uint) (subKeys[(index + 1) % 8 != 0 ? index - 7 : index - 15] & 65535);
					uint low = (uint) (subKeys[(index + 2) % 8 < 2 ? index - 14 : index - 6] & 65535);
					subKeys[index] = (ushort) ((high << 9 | low >> 7) & 65535u);
				}
			}
		}

		internal static void InvertKey(byte[] key, ushort[] subKeys)
		{
			ushort[] expanded = new ushort[52];
			IdeaCore.ExpandKey(key, expanded);
			int position = 0;
			// Decryption keys run the schedule backwards: multiplication keys become inverses mod
			// 65537, addition keys become negatives mod 65536, and the two multiply-add keys of
			// each round are copied unchanged.
			subKeys[48] = IdeaCore.MultiplicativeInverse(expanded[position++]);
			subKeys[49] = (ushort) (-expanded[position++] & 65535);
			subKeys[50] = (ushort) (-expanded[position++] & 65535);
			subKeys[51] = IdeaCore.MultiplicativeInverse(expanded[position++]);

			// In the inner rounds the two addition keys swap places (round+2 takes the earlier
			// one), matching the swap of x2 and x3 in CryptBlock; the last round written, at slot
			// 0, keeps them in order, like the output step.
			for (int round = 42; round >= 0; round -= 6) {
				subKeys[round + 4] = expanded[position++];
				subKeys[round + 5] = expanded[position++];
				subKeys[round] = IdeaCore.MultiplicativeInverse(expanded[position++]);
				if (round > 0) {
					subKeys[round + 2] = (ushort) (-expanded[position++] & 65535);
					subKeys[round + 1] = (ushort) (-expanded[position++] & 65535);
				}
				else {
					subKeys[1] = (ushort) (-expanded[position++] & 65535);
					subKeys[2] = (ushort) (-expanded[position++] & 65535);
				}
				subKeys[round + 3] = IdeaCore.MultiplicativeInverse(expanded[position++]);
			}
		}

		internal static void CryptBlock(byte[] block, ushort[] subKeys)
        {
            ushort x1 = ReadUInt16(block, 0);
            ushort x2 = ReadUInt16(block, 2);
            ushort x3 = ReadUInt16(block, 4);
            ushort x4 = ReadUInt16(block, 6);
            int keyIndex = 0;
            ushort mixed, temp;
            // Each round uses six subkeys: multiply, add, add, multiply, then two in the
            // multiply-add layer; the swap of x2 and x3 at the end of the round is undone by the
            // output step below.
            for (int round = 8; round > 0; round--)
            {
                x1 = Multiply(x1, subKeys[keyIndex++]);
                x2 = (ushort)((x2 + subKeys[keyIndex++]) & 65535);
                x3 = (ushort)((x3 + subKeys[keyIndex++]) & 65535);
                x4 = Multiply(x4, subKeys[keyIndex++]);
                temp = (ushort)(x1 ^ x3);
                temp = Multiply(temp, subKeys[keyIndex++]);
                mixed = (ushort)((temp + (x2 ^ x4)) & 65535);
                mixed = Multiply(mixed, subKeys[keyIndex++]);
                temp = (ushort)((mixed + temp) & 65535);
                x1 ^= mixed;
                x4 ^= temp;
                temp ^= x2;
                x2 = (ushort)(x3 ^ mixed);
                x3 = temp;
            }
            x1 = Multiply(x1, subKeys[keyIndex++]);
            WriteUInt16(x1, block, 0);
            // x3 goes to bytes 2–3 and x2 to bytes 4–5, reversing the swap left by the final
            // round.
            WriteUInt16((ushort)((x3 + subKeys[keyIndex++]) & 65535), block, 2);
            WriteUInt16((ushort)((x2 + subKeys[keyIndex++]) & 65535), block, 4);
            x4 = Multiply(x4, subKeys[keyIndex]);
            WriteUInt16(x4, block, 6);
        }

		private static ushort Multiply(ushort left, ushort right)
		{
		 	// Multiplication modulo 65537 in which 0 stands for 65536. Subtracting 1 and re-adding
		 	// it gives the full product left·right in 32 bits, and its low and high halves reduce
		 	// as low − high, plus 1 when low ≤ high. E.g. 0 × 2 is 65536·2 = 131072, with low 0
		 	// and high 2, giving 65535. For 0 × 0 the product 2^32 wraps to 0 and the result is 1.
		 	left = (ushort) ((left & 65535) - 1 & 65535);
		 	ushort other = (ushort) ((right & 65535) - 1 & 65535);
		 	uint product = (uint)((left & 65535) * (other & 65535) + (left & 65535) + (other & 65535) + 1);
		 	left = (ushort) (product & 65535);
		 	other = (ushort) (product >> 16 & 65535);
		 	int difference = (left & 65535) - (other & 65535);
		 	int borrow;
		 	if ((left & 65535) > (other & 65535)) borrow = 0; else borrow = 1;
		 	left = (ushort) ((difference + borrow) & 65535);
		 	return left;
		}

		private static ushort MultiplicativeInverse(ushort value) {
        	int modulus = 65537;
			int divisor = (value & 65535);
			int previous = 0;
			int current = 1;
			// 0 (standing for 65536, which is −1 mod 65537) and 1 are their own inverses.
			if (divisor <= 1) return value;
			// Extended Euclid on 65537 and the value, tracking only the value's coefficient; e.g.
			// for 2 the loop ends with −32768, which is lifted to 32769, and 2·32769 = 65538 ≡ 1.
			while (true) {
				int quotient;
				int remainder = modulus % divisor;
				quotient = modulus / divisor;
				if (remainder == 0) {
					if (current < 0) current += 65537;
					return (ushort) (current & 65535);
				}
				modulus = divisor;
				divisor = remainder;
				int saved = current;
				current = previous - quotient * current;
				previous = saved;
			}
        }
    }
    
}
