/*
 * Binds HmacBase to SHA384; the parameterless constructor gives an empty key.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class HmacSha3842:HmacBase {
		public HmacSha3842():this(null) {
		}

		public HmacSha3842(byte[] key):base("SHA384", key) {
		}
	}
}
