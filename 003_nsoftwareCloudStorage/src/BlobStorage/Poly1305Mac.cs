/*
 * Computes a Poly1305 tag, a 16-byte authenticator built from a 32-byte key. SetKey splits the key
 * into a clamped multiplier r and an addend s. Update feeds message bytes: whole 16-byte blocks go
 * straight into the accumulator h, and any tail waits in buffer until more data or Finish arrives.
 * Finish pads the tail, reduces h modulo 2^130-5, adds s modulo 2^128 and stores the tag, which
 * GetTag returns. Reset clears r and s as well, so SetKey must run again afterwards.
 */
using System;

namespace BlobStorage
{
	internal sealed class Poly1305Mac
	{
		public Poly1305Mac()
		{
			Reset();
		}

		/// <summary>
		/// Key bytes 16..31 as little-endian words, added to the reduced accumulator to form the
		/// tag.
		/// </summary>
		private uint[] s = new uint[4];

		/// <summary>
		/// Key bytes 0..15 as little-endian words after clamping, used as the multiplier for every
		/// block.
		/// </summary>
		private uint[] r = new uint[4];

		/// <summary>
		/// A 130-bit accumulator held as five 32-bit limbs; h[4] carries bits 128 and up.
		/// </summary>
		private uint[] h = new uint[5];

		/// <summary>
		/// Count of bytes, from 0 to 15, waiting in buffer for a full block.
		/// </summary>
		private int leftover = 0;

		private byte[] buffer = new byte[16];

		private byte[] finish = new byte[0];

		public void Reset()
		{
			leftover = 0;
			int leftover_ = 0;
			leftover_ = 0;
			while (leftover_ < 16)
			{
				buffer[leftover_] = 0;
				leftover_++;
			}
			leftover_ = 0;
			while (leftover_ < 4)
			{
				r[leftover_] = (s[leftover_] = 0U);
				leftover_++;
			}
			leftover_ = 0;
			while (leftover_ < 5)
			{
				h[leftover_] = 0U;
				leftover_++;
			}
			finish = new byte[0];
		}

		public void ResetState()
		{
			Reset();
		}

		/// <summary>
		/// Reads bytes 0..15 into r and 16..31 into s, so the key needs at least 32 bytes. Always
		/// returns 0.
		/// </summary>
		public int SetKey(byte[] assigned_key)
		{
			this.LoadWords(assigned_key, 0, 16, r);
			this.LoadWords(assigned_key, 16, 16, s);
			this.ClampKey();
			return 0;
		}
		public void Update(byte[] buffer_in, int start, int count)
		{
			this.ProcessMessage(buffer_in, start, count, this);
		}

		public void Finish()
		{
			finish = this.ComputeTag(this);
		}

		public byte[] GetTag()
		{
			return finish;
		}

		/// <summary>
		/// Tops up a partly filled buffer first, then hashes whole blocks from the message and
		/// saves the tail. Example: with leftover 10 and mlen 20, 6 bytes fill and flush the
		/// buffer, and the other 14 bytes become the new leftover.
		/// </summary>
		private void ProcessMessage(byte[] message, int moff, int mlen, Poly1305Mac cls)
		{
			if (message == null)
			{
				throw new ArgumentNullException("data");
			}
			if (mlen == 0)
			{
				return;
			}
			if (cls.leftover > 0)
			{
				int num = 16 - cls.leftover;
				if (mlen >= num)
				{
					Array.Copy(message, moff, cls.buffer, cls.leftover, num);
					this.ProcessBlocks(cls.buffer, 16, 0, 1u, cls);
					moff += num;
					mlen -= num;
				}
				else
				{
					Array.Copy(message, moff, cls.buffer, cls.leftover, mlen);
					cls.leftover += mlen;
					return;
				}
			}
			// Splits the rest into whole blocks and a tail of mlen % 16 bytes that waits in
			// buffer.
			int num2 = mlen % 16;
			mlen -= num2;
			if (mlen >= 16)
			{
				this.ProcessBlocks(message, mlen, moff, 1u, cls);
				moff += mlen;
			}
			if (num2 > 0)
			{
				Array.Copy(message, moff, cls.buffer, 0, num2);
			}
			cls.leftover = num2;
		}

		private byte[] ComputeTag(Poly1305Mac cls)
		{
			uint[] array = new uint[5];
			ulong carry;
			// A partial last block gets a 0x01 byte and zero fill, then is processed with
			// finalBlockP 0 because its high bit is already in the data.
			if (cls.leftover > 0)
			{
				cls.buffer[cls.leftover++] = 1;
				int num = cls.leftover;
				while (num < 16)
				{
					cls.buffer[num] = 0;
					num++;
				}
				this.ProcessBlocks(cls.buffer, 16, 0, 0u, cls);
			}
			// Computes g = h + 5 in array. If g reaches 2^130, then h is at least p = 2^130-5 and
			// h - p equals the low 130 bits of g.
			array[0] = (uint)(carry = (cls.h[0] & 4294967295uL) + 5uL);
			array[1] = (uint)(carry = (cls.h[1] & 4294967295uL) + (carry >> 32));
			array[2] = (uint)(carry = (cls.h[2] & 4294967295uL) + (carry >> 32));
			array[3] = (uint)(carry = (cls.h[3] & 4294967295uL) + (carry >> 32));
			array[4] = cls.h[4] + (uint)(carry >> 32);
			// array[4] >> 2 is 0 or 1, so the mask is all ones when g overflowed and zero
			// otherwise. The select then runs without a branch. Example: h = p+2 gives g =
			// 2^130+2, and h becomes 2.
			uint num2 = 0u - (array[4] >> 2);
			array[0] &= num2;
			array[1] &= num2;
			array[2] &= num2;
			array[3] &= num2;
			num2 = ~num2;
			cls.h[0] = ((cls.h[0] & num2) | array[0]);
			cls.h[1] = ((cls.h[1] & num2) | array[1]);
			cls.h[2] = ((cls.h[2] & num2) | array[2]);
			cls.h[3] = ((cls.h[3] & num2) | array[3]);
			// Adds s with carries through four limbs, dropping the final carry and h[4], which
			// gives a result modulo 2^128.
			cls.h[0] = (uint)(carry = (cls.h[0] & 4294967295uL) + (cls.s[0] & 4294967295uL));
			cls.h[1] = (uint)(carry = (cls.h[1] & 4294967295uL) + (carry >> 32) + (cls.s[1] & 4294967295uL));
			cls.h[2] = (uint)(carry = (cls.h[2] & 4294967295uL) + (carry >> 32) + (cls.s[2] & 4294967295uL));
			cls.h[3] = (uint)(carry = (cls.h[3] & 4294967295uL) + (carry >> 32) + (cls.s[3] & 4294967295uL));
			cls.finish = ToBytes(cls.h);
			return cls.finish;
		}

		/// <summary>
		/// Writes h[0..3] as 16 little-endian bytes; h[4] is ignored.
		/// </summary>
		private byte[] ToBytes(uint[] h)
		{
			byte[] array = new byte[16];
			uint num = 0u;
			uint num2 = 0u;
			while (num2 < 16u)
			{
				array[(int)num2++] = (byte)(h[(int)num] & 255u);
				array[(int)num2++] = (byte)((h[(int)num] >> 8) & 255u);
				array[(int)num2++] = (byte)((h[(int)num] >> 16) & 255u);
				array[(int)num2++] = (byte)((h[(int)num] >> 24) & 255u);
				num += 1u;
			}
			return array;
		}

		/// <summary>
		/// Packs each 4 bytes, least significant first, into one word of dst, so len should be a
		/// multiple of 4.
		/// </summary>
		private void LoadWords(byte[] src, int srcoff, int len, uint[] dst)
		{
			len += srcoff;
			int num = 0;
			for (int i = srcoff; i < len; )
			{
				dst[num++] = ((uint)(((int)src[i++] & 255) | ((int)src[i++] << 8 & 65280 | ((int)src[i++] << 16 & 16711680))) | ((uint)src[i++] << 24 & 4278190080u));
			}
		}

		private void ClampKey()
		{
			// Clears the top 4 bits of every word and the low 2 bits of words 1 to 3. This keeps
			// the products in ProcessBlocks inside 64 bits and makes r[k]*5/4 exact.
			r[0] &= 268435455u;
			r[1] &= 268435452u;
			r[2] &= 268435452u;
			r[3] &= 268435452u;
		}

		/// <summary>
		/// For each 16-byte block, sets h = (h + block + finalBlockP*2^128) * r mod 2^130-5,
		/// leaving h only partly reduced. Because 2^128 ≡ 5/4 (mod p), limb products that land at
		/// 2^128 or higher use r[k] + r[k]/4.
		/// </summary>
		private void ProcessBlocks(byte[] message, int mlen, int moff, uint finalBlockP, Poly1305Mac cls)
		{
			uint num = cls.r[1] + (cls.r[1] >> 2);
			uint num2 = cls.r[2] + (cls.r[2] >> 2);
			uint num3 = cls.r[3] + (cls.r[3] >> 2);
			while (mlen >= 16)
			{
				uint num4 = (uint)(((int)message[moff++] & 255) | ((int)message[moff++] << 8 & 65280 | ((int)message[moff++] << 16 & 16711680))) | ((uint)message[moff++] << 24 & 4278190080u);
				ulong num5;
				cls.h[0] = (uint)(num5 = (cls.h[0] & 4294967295uL) + (num4 & 4294967295uL));
				num4 = (uint)(((int)message[moff++] & 255) | ((int)message[moff++] << 8 & 65280 | ((int)message[moff++] << 16 & 16711680))) | ((uint)message[moff++] << 24 & 4278190080u);
				ulong num6;
				cls.h[1] = (uint)(num6 = (cls.h[1] & 4294967295uL) + (num5 >> 32) + (num4 & 4294967295uL));
				num4 = (uint)(((int)message[moff++] & 255) | ((int)message[moff++] << 8 & 65280 | ((int)message[moff++] << 16 & 16711680))) | ((uint)message[moff++] << 24 & 4278190080u);
				ulong num7;
				cls.h[2] = (uint)(num7 = (cls.h[2] & 4294967295uL) + (num6 >> 32) + (num4 & 4294967295uL));
				num4 = (uint)(((int)message[moff++] & 255) | ((int)message[moff++] << 8 & 65280 | ((int)message[moff++] << 16 & 16711680))) | ((uint)message[moff++] << 24 & 4278190080u);
				ulong num8;
				cls.h[3] = (uint)(num8 = (cls.h[3] & 4294967295uL) + (num7 >> 32) + (num4 & 4294967295uL));
				// finalBlockP adds bit 128, which sits in bit 0 of h[4].
				cls.h[4] += (uint)(num8 >> 32) + finalBlockP;
				num5 = (cls.h[0] & 4294967295uL) * cls.r[0] + (cls.h[1] & 4294967295uL) * num3 + (cls.h[2] & 4294967295uL) * num2 + (cls.h[3] & 4294967295uL) * num;
				num6 = (cls.h[0] & 4294967295uL) * cls.r[1] + (cls.h[1] & 4294967295uL) * cls.r[0] + (cls.h[2] & 4294967295uL) * num3 + (cls.h[3] & 4294967295uL) * num2 + (ulong)cls.h[4] * (ulong)num;
				num7 = (cls.h[0] & 4294967295uL) * cls.r[2] + (cls.h[1] & 4294967295uL) * cls.r[1] + (cls.h[2] & 4294967295uL) * cls.r[0] + (cls.h[3] & 4294967295uL) * num3 + (ulong)cls.h[4] * (ulong)num2;
				num8 = (cls.h[0] & 4294967295uL) * cls.r[3] + (cls.h[1] & 4294967295uL) * cls.r[2] + (cls.h[2] & 4294967295uL) * cls.r[1] + (cls.h[3] & 4294967295uL) * cls.r[0] + (ulong)cls.h[4] * (ulong)num3;
				// h[4] sits at 2^128, so multiplying it by r[0] keeps it at that position.
				cls.h[4] *= cls.r[0];
				cls.h[0] = (uint)num5;
				cls.h[1] = (uint)(num6 += num5 >> 32);
				cls.h[2] = (uint)(num7 += num6 >> 32);
				cls.h[3] = (uint)(num8 += num7 >> 32);
				cls.h[4] += (uint)(num8 >> 32);
				// Equals 5*(h[4]>>2). This folds the bits at 2^130 and above back into h[0], since
				// 2^130 ≡ 5 (mod p).
				uint num9 = (cls.h[4] >> 2) + (cls.h[4] & 4294967292u);
				cls.h[4] &= 3u;
				cls.h[0] += num9;
				// A branch-free unsigned test for h[0] < num9 after the add, which yields 1
				// exactly when the add wrapped; the carry then moves to the next limb.
				num9 = ((cls.h[0] ^ ((cls.h[0] ^ num9) | ((cls.h[0] - num9) ^ num9))) >> 31);
				cls.h[1] += num9;
				num9 = ((cls.h[1] ^ ((cls.h[1] ^ num9) | ((cls.h[1] - num9) ^ num9))) >> 31);
				cls.h[2] += num9;
				num9 = ((cls.h[2] ^ ((cls.h[2] ^ num9) | ((cls.h[2] - num9) ^ num9))) >> 31);
				cls.h[3] += num9;
				num9 = ((cls.h[3] ^ ((cls.h[3] ^ num9) | ((cls.h[3] - num9) ^ num9))) >> 31);
				cls.h[4] += num9;
				mlen -= 16;
			}
		}
	}
}
