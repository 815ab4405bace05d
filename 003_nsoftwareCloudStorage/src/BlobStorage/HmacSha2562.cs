/*
 * Binds HmacBase to SHA256; the parameterless constructor gives an empty key.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class HmacSha2562:HmacBase {
		public HmacSha2562():this(null) {
		}

		public HmacSha2562(byte[] key):base("SHA256", key) {
		}
	}
}
