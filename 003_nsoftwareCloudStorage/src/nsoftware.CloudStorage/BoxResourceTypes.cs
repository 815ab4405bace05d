namespace nsoftware.CloudStorage {
	/// <summary>
	/// The default is brtFile. Numbered the same as AzureFileResourceTypes.
	/// </summary>
	public enum BoxResourceTypes : int {
		/// <summary>
		/// The resource is a file
		/// </summary>
		brtFile = 0, // 0x00000000
		/// <summary>
		/// The resource is a folder
		/// </summary>
		brtFolder = 1, // 0x00000001
	}
}
