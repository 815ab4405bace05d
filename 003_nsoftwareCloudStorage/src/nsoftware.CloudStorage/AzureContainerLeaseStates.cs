namespace nsoftware.CloudStorage {
	/// <summary>
	/// Numbered the same as AzureBlobLeaseStates. The zero value, and so the default, is
	/// aclsAvailable.
	/// </summary>
	public enum AzureContainerLeaseStates : int {
		/// <summary>
		/// The container is available to be leased.
		/// </summary>
		aclsAvailable = 0, // 0x00000000
		/// <summary>
		/// The container is leased.
		/// </summary>
		aclsLeased = 1, // 0x00000001
		/// <summary>
		/// The container's lease has expired.
		/// </summary>
		aclsExpired = 2, // 0x00000002
		/// <summary>
		/// The container is breaking its lease, but the break period has not yet elapsed.
		/// </summary>
		aclsBreaking = 3, // 0x00000003
		/// <summary>
		/// The container's lease is broken, and may be obtained by a client.
		/// </summary>
		aclsBroken = 4, // 0x00000004
	}
}
