namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is asActive.
	/// </summary>
	public enum BoxAccountStatus : int {
		/// <summary>
		/// Active
		/// </summary>
		asActive = 0, // 0x00000000
		/// <summary>
		/// Inactive
		/// </summary>
		asInactive = 1, // 0x00000001
		/// <summary>
		/// NoDeleteOrEdit
		/// </summary>
		asNoDeleteOrEdit = 2, // 0x00000002
		/// <summary>
		/// NoDeleteEditOrUpload
		/// </summary>
		asNoDeleteEditOrUpload = 3, // 0x00000003
	}
}
