/*
 * Keeps a running 32-bit table-driven checksum over bytes fed in one at a time or in blocks, and
 * reports it as a number or as four bytes with the most significant byte first. A 256-entry lookup
 * table shared by all instances is filled in by initialize, which both the static and the instance
 * constructor call. Each instance keeps its own running value, starting at zero. Every update
 * inverts the stored value with xorMask, folds the bytes in through the table, then inverts it
 * back, so the stored value can be read between updates.
 */
namespace BlobStorage
{
	/// <summary>
	/// Computes a CRC hash.
	/// </summary>
	internal sealed class Crc32 : ChecksumBase
	{
		/// <summary>
		/// Shared by every instance and not readonly, so a change here alters how all instances
		/// fold and report their values. XOR with all 32 bits set inverts the value on entry to and
		/// exit from each update.
		/// </summary>
		internal static uint xorMask = 0xffffffff;

		/// <summary>
		/// Running value in its reported form; it starts at zero for each new instance, and no
		/// member here resets it, so each separate checksum needs a fresh instance.
		/// </summary>
		private uint crcCurrent = 0x00000000;

		/// <summary>
		/// Indexed by a byte value 0-255 in both update methods; its entries are written out as
		/// constants rather than computed.
		/// </summary>
		private static uint[] CRCTable = new uint[256];

		static Crc32()
		{
			// Fills the table before any instance or static member is used.
			initialize();
		}

		public Crc32()
		{
			// Rewrites the shared table on each construction. The zero starting value of
			// crcCurrent comes from its field initializer, not from here.
			initialize();
		}

		/// <summary>
		/// Widens the unsigned value, so the result always lies between 0 and 4294967295 and is
		/// never negative.
		/// </summary>
		public long GetCrc()
		{
			return crcCurrent;
		}


		public void UpdateByte(int b)
		{
			crcCurrent ^= xorMask;

			// Only the low byte of b counts because of the & 0xFF mask. Example from a fresh
			// instance with b = 0: the inversion gives 0xffffffff and the index is 0xff.
			// CRCTable[255] = 0x2d02ef8d is XORed with 0x00ffffff to give 0x2dfd1072, which the
			// final inversion turns into 0xd202ef8d.
			crcCurrent = CRCTable[(crcCurrent ^ b) & 0xFF] ^ (crcCurrent >> 8);

			crcCurrent ^= xorMask;
		}

		/// <summary>
		/// Gives the same result as calling UpdateByte on each byte in turn, since the inversions
		/// between consecutive bytes cancel, so the two methods can be mixed on one instance. start
		/// and length must lie within buffer, or the array access throws.
		/// </summary>
		public void UpdateBlock(byte[] buffer, int start, int length)
		{
			crcCurrent ^= xorMask;

			// Pre-decrement runs the body exactly length times; a zero or negative length leaves
			// the value unchanged because the two inversions cancel.
			while ((--length) >= 0)
			{
				// The int cast and mask take the low byte of the current value XOR the input byte
				// as the table index. The shifted value is unsigned, so its top byte is already
				// zero.
				crcCurrent = CRCTable[((int) crcCurrent ^ buffer[start++]) & 0xFF] ^ ((crcCurrent >> 8) & 0x00FFFFFF);
			}

			crcCurrent ^= xorMask;
		}

		/// <summary>
		/// Most significant byte first: a value of 0x12345678 yields {0x12, 0x34, 0x56, 0x78},
		/// since i = 0 shifts by 24 and i = 3 shifts by 0.
		/// </summary>
		public byte[] GetCrcBytes()
		{
			long n = GetCrc();
			byte[] data = new byte[4];
			for (int i = 0; i < 4; i++)
				data[i] = (byte)((n >> (24 - 8 * i)) & 0xff);

			return data;
		}

		/// <summary>
		/// Writes all 256 entries of the shared table. Because every call writes the same
		/// constants, running it again leaves the table's contents unchanged.
		/// </summary>
		private static void initialize()
		{
			int i = 0;

			// The post-incremented i puts each entry at its position 0 through 255 in order, and
			// the blank-line groups hold 16 entries each. Reordering any line would change every
			// checksum that reads that slot.
			CRCTable[i++] = 0x00000000;
			CRCTable[i++] = 0x77073096;
			CRCTable[i++] = 0xee0e612c;
			CRCTable[i++] = 0x990951ba;
			CRCTable[i++] = 0x076dc419;
			CRCTable[i++] = 0x706af48f;
			CRCTable[i++] = 0xe963a535;
			CRCTable[i++] = 0x9e6495a3;
			CRCTable[i++] = 0x0edb8832;
			CRCTable[i++] = 0x79dcb8a4;
			CRCTable[i++] = 0xe0d5e91e;
			CRCTable[i++] = 0x97d2d988;
			CRCTable[i++] = 0x09b64c2b;
			CRCTable[i++] = 0x7eb17cbd;
			CRCTable[i++] = 0xe7b82d07;
			CRCTable[i++] = 0x90bf1d91;

			CRCTable[i++] = 0x1db71064;
			CRCTable[i++] = 0x6ab020f2;
			CRCTable[i++] = 0xf3b97148;
			CRCTable[i++] = 0x84be41de;
			CRCTable[i++] = 0x1adad47d;
			CRCTable[i++] = 0x6ddde4eb;
			CRCTable[i++] = 0xf4d4b551;
			CRCTable[i++] = 0x83d385c7;
			CRCTable[i++] = 0x136c9856;
			CRCTable[i++] = 0x646ba8c0;
			CRCTable[i++] = 0xfd62f97a;
			CRCTable[i++] = 0x8a65c9ec;
			CRCTable[i++] = 0x14015c4f;
			CRCTable[i++] = 0x63066cd9;
			CRCTable[i++] = 0xfa0f3d63;
			CRCTable[i++] = 0x8d080df5;

			CRCTable[i++] = 0x3b6e20c8;
			CRCTable[i++] = 0x4c69105e;
			CRCTable[i++] = 0xd56041e4;
			CRCTable[i++] = 0xa2677172;
			CRCTable[i++] = 0x3c03e4d1;
			CRCTable[i++] = 0x4b04d447;
			CRCTable[i++] = 0xd20d85fd;
			CRCTable[i++] = 0xa50ab56b;
			CRCTable[i++] = 0x35b5a8fa;
			CRCTable[i++] = 0x42b2986c;
			CRCTable[i++] = 0xdbbbc9d6;
			CRCTable[i++] = 0xacbcf940;
			CRCTable[i++] = 0x32d86ce3;
			CRCTable[i++] = 0x45df5c75;
			CRCTable[i++] = 0xdcd60dcf;
			CRCTable[i++] = 0xabd13d59;

			CRCTable[i++] = 0x26d930ac;
			CRCTable[i++] = 0x51de003a;
			CRCTable[i++] = 0xc8d75180;
			CRCTable[i++] = 0xbfd06116;
			CRCTable[i++] = 0x21b4f4b5;
			CRCTable[i++] = 0x56b3c423;
			CRCTable[i++] = 0xcfba9599;
			CRCTable[i++] = 0xb8bda50f;
			CRCTable[i++] = 0x2802b89e;
			CRCTable[i++] = 0x5f058808;
			CRCTable[i++] = 0xc60cd9b2;
			CRCTable[i++] = 0xb10be924;
			CRCTable[i++] = 0x2f6f7c87;
			CRCTable[i++] = 0x58684c11;
			CRCTable[i++] = 0xc1611dab;
			CRCTable[i++] = 0xb6662d3d;

			CRCTable[i++] = 0x76dc4190;
			CRCTable[i++] = 0x01db7106;
			CRCTable[i++] = 0x98d220bc;
			CRCTable[i++] = 0xefd5102a;
			CRCTable[i++] = 0x71b18589;
			CRCTable[i++] = 0x06b6b51f;
			CRCTable[i++] = 0x9fbfe4a5;
			CRCTable[i++] = 0xe8b8d433;
			CRCTable[i++] = 0x7807c9a2;
			CRCTable[i++] = 0x0f00f934;
			CRCTable[i++] = 0x9609a88e;
			CRCTable[i++] = 0xe10e9818;
			CRCTable[i++] = 0x7f6a0dbb;
			CRCTable[i++] = 0x086d3d2d;
			CRCTable[i++] = 0x91646c97;
			CRCTable[i++] = 0xe6635c01;

			CRCTable[i++] = 0x6b6b51f4;
			CRCTable[i++] = 0x1c6c6162;
			CRCTable[i++] = 0x856530d8;
			CRCTable[i++] = 0xf262004e;
			CRCTable[i++] = 0x6c0695ed;
			CRCTable[i++] = 0x1b01a57b;
			CRCTable[i++] = 0x8208f4c1;
			CRCTable[i++] = 0xf50fc457;
			CRCTable[i++] = 0x65b0d9c6;
			CRCTable[i++] = 0x12b7e950;
			CRCTable[i++] = 0x8bbeb8ea;
			CRCTable[i++] = 0xfcb9887c;
			CRCTable[i++] = 0x62dd1ddf;
			CRCTable[i++] = 0x15da2d49;
			CRCTable[i++] = 0x8cd37cf3;
			CRCTable[i++] = 0xfbd44c65;

			CRCTable[i++] = 0x4db26158;
			CRCTable[i++] = 0x3ab551ce;
			CRCTable[i++] = 0xa3bc0074;
			CRCTable[i++] = 0xd4bb30e2;
			CRCTable[i++] = 0x4adfa541;
			CRCTable[i++] = 0x3dd895d7;
			CRCTable[i++] = 0xa4d1c46d;
			CRCTable[i++] = 0xd3d6f4fb;
			CRCTable[i++] = 0x4369e96a;
			CRCTable[i++] = 0x346ed9fc;
			CRCTable[i++] = 0xad678846;
			CRCTable[i++] = 0xda60b8d0;
			CRCTable[i++] = 0x44042d73;
			CRCTable[i++] = 0x33031de5;
			CRCTable[i++] = 0xaa0a4c5f;
			CRCTable[i++] = 0xdd0d7cc9;

			CRCTable[i++] = 0x5005713c;
			CRCTable[i++] = 0x270241aa;
			CRCTable[i++] = 0xbe0b1010;
			CRCTable[i++] = 0xc90c2086;
			CRCTable[i++] = 0x5768b525;
			CRCTable[i++] = 0x206f85b3;
			CRCTable[i++] = 0xb966d409;
			CRCTable[i++] = 0xce61e49f;
			CRCTable[i++] = 0x5edef90e;
			CRCTable[i++] = 0x29d9c998;
			CRCTable[i++] = 0xb0d09822;
			CRCTable[i++] = 0xc7d7a8b4;
			CRCTable[i++] = 0x59b33d17;
			CRCTable[i++] = 0x2eb40d81;
			CRCTable[i++] = 0xb7bd5c3b;
			CRCTable[i++] = 0xc0ba6cad;

			CRCTable[i++] = 0xedb88320;
			CRCTable[i++] = 0x9abfb3b6;
			CRCTable[i++] = 0x03b6e20c;
			CRCTable[i++] = 0x74b1d29a;
			CRCTable[i++] = 0xead54739;
			CRCTable[i++] = 0x9dd277af;
			CRCTable[i++] = 0x04db2615;
			CRCTable[i++] = 0x73dc1683;
			CRCTable[i++] = 0xe3630b12;
			CRCTable[i++] = 0x94643b84;
			CRCTable[i++] = 0x0d6d6a3e;
			CRCTable[i++] = 0x7a6a5aa8;
			CRCTable[i++] = 0xe40ecf0b;
			CRCTable[i++] = 0x9309ff9d;
			CRCTable[i++] = 0x0a00ae27;
			CRCTable[i++] = 0x7d079eb1;

			CRCTable[i++] = 0xf00f9344;
			CRCTable[i++] = 0x8708a3d2;
			CRCTable[i++] = 0x1e01f268;
			CRCTable[i++] = 0x6906c2fe;
			CRCTable[i++] = 0xf762575d;
			CRCTable[i++] = 0x806567cb;
			CRCTable[i++] = 0x196c3671;
			CRCTable[i++] = 0x6e6b06e7;
			CRCTable[i++] = 0xfed41b76;
			CRCTable[i++] = 0x89d32be0;
			CRCTable[i++] = 0x10da7a5a;
			CRCTable[i++] = 0x67dd4acc;
			CRCTable[i++] = 0xf9b9df6f;
			CRCTable[i++] = 0x8ebeeff9;
			CRCTable[i++] = 0x17b7be43;
			CRCTable[i++] = 0x60b08ed5;

			CRCTable[i++] = 0xd6d6a3e8;
			CRCTable[i++] = 0xa1d1937e;
			CRCTable[i++] = 0x38d8c2c4;
			CRCTable[i++] = 0x4fdff252;
			CRCTable[i++] = 0xd1bb67f1;
			CRCTable[i++] = 0xa6bc5767;
			CRCTable[i++] = 0x3fb506dd;
			CRCTable[i++] = 0x48b2364b;
			CRCTable[i++] = 0xd80d2bda;
			CRCTable[i++] = 0xaf0a1b4c;
			CRCTable[i++] = 0x36034af6;
			CRCTable[i++] = 0x41047a60;
			CRCTable[i++] = 0xdf60efc3;
			CRCTable[i++] = 0xa867df55;
			CRCTable[i++] = 0x316e8eef;
			CRCTable[i++] = 0x4669be79;

			CRCTable[i++] = 0xcb61b38c;
			CRCTable[i++] = 0xbc66831a;
			CRCTable[i++] = 0x256fd2a0;
			CRCTable[i++] = 0x5268e236;
			CRCTable[i++] = 0xcc0c7795;
			CRCTable[i++] = 0xbb0b4703;
			CRCTable[i++] = 0x220216b9;
			CRCTable[i++] = 0x5505262f;
			CRCTable[i++] = 0xc5ba3bbe;
			CRCTable[i++] = 0xb2bd0b28;
			CRCTable[i++] = 0x2bb45a92;
			CRCTable[i++] = 0x5cb36a04;
			CRCTable[i++] = 0xc2d7ffa7;
			CRCTable[i++] = 0xb5d0cf31;
			CRCTable[i++] = 0x2cd99e8b;
			CRCTable[i++] = 0x5bdeae1d;

			CRCTable[i++] = 0x9b64c2b0;
			CRCTable[i++] = 0xec63f226;
			CRCTable[i++] = 0x756aa39c;
			CRCTable[i++] = 0x026d930a;
			CRCTable[i++] = 0x9c0906a9;
			CRCTable[i++] = 0xeb0e363f;
			CRCTable[i++] = 0x72076785;
			CRCTable[i++] = 0x05005713;
			CRCTable[i++] = 0x95bf4a82;
			CRCTable[i++] = 0xe2b87a14;
			CRCTable[i++] = 0x7bb12bae;
			CRCTable[i++] = 0x0cb61b38;
			CRCTable[i++] = 0x92d28e9b;
			CRCTable[i++] = 0xe5d5be0d;
			CRCTable[i++] = 0x7cdcefb7;
			CRCTable[i++] = 0x0bdbdf21;

			CRCTable[i++] = 0x86d3d2d4;
			CRCTable[i++] = 0xf1d4e242;
			CRCTable[i++] = 0x68ddb3f8;
			CRCTable[i++] = 0x1fda836e;
			CRCTable[i++] = 0x81be16cd;
			CRCTable[i++] = 0xf6b9265b;
			CRCTable[i++] = 0x6fb077e1;
			CRCTable[i++] = 0x18b74777;
			CRCTable[i++] = 0x88085ae6;
			CRCTable[i++] = 0xff0f6a70;
			CRCTable[i++] = 0x66063bca;
			CRCTable[i++] = 0x11010b5c;
			CRCTable[i++] = 0x8f659eff;
			CRCTable[i++] = 0xf862ae69;
			CRCTable[i++] = 0x616bffd3;
			CRCTable[i++] = 0x166ccf45;

			CRCTable[i++] = 0xa00ae278;
			CRCTable[i++] = 0xd70dd2ee;
			CRCTable[i++] = 0x4e048354;
			CRCTable[i++] = 0x3903b3c2;
			CRCTable[i++] = 0xa7672661;
			CRCTable[i++] = 0xd06016f7;
			CRCTable[i++] = 0x4969474d;
			CRCTable[i++] = 0x3e6e77db;
			CRCTable[i++] = 0xaed16a4a;
			CRCTable[i++] = 0xd9d65adc;
			CRCTable[i++] = 0x40df0b66;
			CRCTable[i++] = 0x37d83bf0;
			CRCTable[i++] = 0xa9bcae53;
			CRCTable[i++] = 0xdebb9ec5;
			CRCTable[i++] = 0x47b2cf7f;
			CRCTable[i++] = 0x30b5ffe9;

			CRCTable[i++] = 0xbdbdf21c;
			CRCTable[i++] = 0xcabac28a;
			CRCTable[i++] = 0x53b39330;
			CRCTable[i++] = 0x24b4a3a6;
			CRCTable[i++] = 0xbad03605;
			CRCTable[i++] = 0xcdd70693;
			CRCTable[i++] = 0x54de5729;
			CRCTable[i++] = 0x23d967bf;
			CRCTable[i++] = 0xb3667a2e;
			CRCTable[i++] = 0xc4614ab8;
			CRCTable[i++] = 0x5d681b02;
			CRCTable[i++] = 0x2a6f2b94;
			CRCTable[i++] = 0xb40bbe37;
			CRCTable[i++] = 0xc30c8ea1;
			CRCTable[i++] = 0x5a05df1b;
			CRCTable[i++] = 0x2d02ef8d;
		}
	}
}
