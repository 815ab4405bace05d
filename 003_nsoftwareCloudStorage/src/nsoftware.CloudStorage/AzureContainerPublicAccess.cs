namespace nsoftware.CloudStorage {
	/// <summary>
	/// Values grow with exposure, from 0 for private to 2 for container. The default is acpaNone.
	/// </summary>
	public enum AzureContainerPublicAccess : int {
		/// <summary>
		/// The container's data is private and can be read by authorized callers only.
		/// </summary>
		acpaNone = 0, // 0x00000000
		/// <summary>
		/// All public callers may read blobs and their metadata in the container, but may not read or enumerate the container's metadata or the list of the container's blobs.
		/// </summary>
		acpaBlobs = 1, // 0x00000001
		/// <summary>
		/// The container's metadata and the list of the container's blobs may be accessed by all public callers in addition to blobs and their metadata.
		/// </summary>
		acpaContainer = 2, // 0x00000002
	}
}
