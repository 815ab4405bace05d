namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is slaOpen, the widest of the three access levels.
	/// </summary>
	public enum BoxSharedLinkAccess : int {
		/// <summary>
		/// This link can be accessed by anyone with the URL.
		/// </summary>
		slaOpen = 0, // 0x00000000
		/// <summary>
		/// This link can only be accessed by people in the resource owner’s enterprise.
		/// </summary>
		slaCompany = 1, // 0x00000001
		/// <summary>
		/// This link can only be accessed by collaborators to the resource.
		/// </summary>
		slaCollaborators = 2, // 0x00000002
	}
}
