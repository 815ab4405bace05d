/*
 * Binds HmacBase to MD5; the parameterless constructor gives an empty key.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class HmacMd52:HmacBase {
		public HmacMd52():this(null) {
		}

		public HmacMd52(byte[] key):base("MD5", key) {
		}
	}
}
