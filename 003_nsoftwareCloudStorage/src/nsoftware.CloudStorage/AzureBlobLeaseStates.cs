namespace nsoftware.CloudStorage {
	/// <summary>
	/// Numbered the same as AzureContainerLeaseStates. The zero value, and so the default, is
	/// ablsAvailable.
	/// </summary>
	public enum AzureBlobLeaseStates : int {
		/// <summary>
		/// The blob is available to be leased.
		/// </summary>
		ablsAvailable = 0, // 0x00000000
		/// <summary>
		/// The blob is leased.
		/// </summary>
		ablsLeased = 1, // 0x00000001
		/// <summary>
		/// The blob's lease has expired.
		/// </summary>
		ablsExpired = 2, // 0x00000002
		/// <summary>
		/// The blob is breaking its lease, but the break period has not yet elapsed.
		/// </summary>
		ablsBreaking = 3, // 0x00000003
		/// <summary>
		/// The blob's lease is broken, and may be obtained by a client.
		/// </summary>
		ablsBroken = 4, // 0x00000004
	}
}
