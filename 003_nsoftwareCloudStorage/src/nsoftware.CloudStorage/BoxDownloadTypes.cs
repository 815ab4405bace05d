namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is bdtFileContent.
	/// </summary>
	public enum BoxDownloadTypes : int {
		/// <summary>
		/// FileContent
		/// </summary>
		bdtFileContent = 0, // 0x00000000
		/// <summary>
		/// FileThumbnail
		/// </summary>
		bdtFileThumbnail = 1, // 0x00000001
	}
}
