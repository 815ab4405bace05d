/*
 * Binds HmacBase to SHA512; the parameterless constructor gives an empty key.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class HmacSha5122:HmacBase {
		public HmacSha5122():this(null) {
		}

		public HmacSha5122(byte[] key):base("SHA512", key) {
		}
	}
}
