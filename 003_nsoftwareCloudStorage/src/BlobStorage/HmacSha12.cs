/*
 * Binds HmacBase to SHA1; the parameterless constructor gives an empty key.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class HmacSha12:HmacBase {
		public HmacSha12():this(null) {
		}

		public HmacSha12(byte[] key):base("SHA1", key) {
		}
	}
}
