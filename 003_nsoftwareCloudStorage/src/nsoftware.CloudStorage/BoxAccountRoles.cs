namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is arUser.
	/// </summary>
	public enum BoxAccountRoles : int {
		/// <summary>
		/// User
		/// </summary>
		arUser = 0, // 0x00000000
		/// <summary>
		/// Coadmin
		/// </summary>
		arCoadmin = 1, // 0x00000001
		/// <summary>
		/// Admin
		/// </summary>
		arAdmin = 2, // 0x00000002
	}
}
