/*
 * Binds HmacBase to RIPEMD160; the parameterless constructor gives an empty key.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class HmacRipemd1602:HmacBase {
		public HmacRipemd1602():this(null) {
		}

		public HmacRipemd1602(byte[] key):base("RIPEMD160", key) {
		}
	}
}
