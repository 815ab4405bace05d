/*
 * Holds one public flag, enabled, which starts false.
 */
namespace BlobStorage {
	sealed class EncodingOptions {
		public bool enabled = false;
	}
}
