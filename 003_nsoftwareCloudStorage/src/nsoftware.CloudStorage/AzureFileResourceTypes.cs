namespace nsoftware.CloudStorage {
	/// <summary>
	/// The default is afrtFile. Numbered the same as BoxResourceTypes.
	/// </summary>
	public enum AzureFileResourceTypes : int {
		/// <summary>
		/// The resource is a file
		/// </summary>
		afrtFile = 0, // 0x00000000
		/// <summary>
		/// The resource is a folder
		/// </summary>
		afrtFolder = 1, // 0x00000001
	}
}
