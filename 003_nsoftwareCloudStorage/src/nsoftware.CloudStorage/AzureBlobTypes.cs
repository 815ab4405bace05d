namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is abtBlockBlob. An unset value therefore reads as a
	/// block blob, not as an absent type.
	/// </summary>
	public enum AzureBlobTypes : int {
		/// <summary>
		/// Block blobs are optimized for streaming. They can consist of multiple blocks which can be uploaded and downloaded in parallel allowing for faster transfers.
		/// </summary>
		abtBlockBlob = 0, // 0x00000000
		/// <summary>
		/// Page blobs are optimized for small, random writes. They are comprised of 512-byte chunks that can be updated directly. The may not be converted to Block or Append blobs and vice versa.
		/// </summary>
		abtPageBlob = 1, // 0x00000001
		/// <summary>
		/// Append blobs are optimized for small to large appends. They can only be modified by appending blocks, up to 4MB, in a first-in, first-out basis and. The may not be converted to Block or Append blobs and vice versa.
		/// </summary>
		abtAppendBlob = 2, // 0x00000002
	}
}
