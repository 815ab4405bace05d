/*
 * Binds HmacBase to SHA224; the parameterless constructor gives an empty key.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class HmacSha2242:HmacBase {
		public HmacSha2242():this(null) {
		}

		public HmacSha2242(byte[] key):base("SHA224", key) {
		}
	}
}
