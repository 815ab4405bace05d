namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is mtString.
	/// </summary>
	public enum BoxMetadataTypes : int {
		/// <summary>
		/// The field type is string.
		/// </summary>
		mtString = 0, // 0x00000000
		/// <summary>
		/// The field type is number.
		/// </summary>
		mtNumber = 1, // 0x00000001
		/// <summary>
		/// The field type is (multi) selection.
		/// </summary>
		mtMultiSelect = 2, // 0x00000002
	}
}
