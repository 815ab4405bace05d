namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is abktCommitted. Numbers are explicit and run 0 to 2.
	/// </summary>
	public enum AzureBlockTypes : int {
		/// <summary>
		/// Used to list the blocks that have been successfully committed to the blob.
		/// </summary>
		abktCommitted = 0, // 0x00000000
		/// <summary>
		/// Used to list the blocks that have been uploaded but have not yet been committed to a blob during the past 7 days.
		/// </summary>
		abktUncommitted = 1, // 0x00000001
		/// <summary>
		/// Used to list the most recently uploaded or committed blocks, whether committed or uncommitted blocks.
		/// </summary>
		abktLatest = 2, // 0x00000002
	}
}
