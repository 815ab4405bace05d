namespace nsoftware.CloudStorage {
	/// <summary>
	/// ssUndefined is 0, so an unset value reads as having no sync state.
	/// </summary>
	public enum BoxResourceSyncStates : int {
		/// <summary>
		/// This folder item has no sync state.
		/// </summary>
		ssUndefined = 0, // 0x00000000
		/// <summary>
		/// This folder is synced.
		/// </summary>
		ssSynced = 1, // 0x00000001
		/// <summary>
		/// This folder is not synced.
		/// </summary>
		ssNotSynced = 2, // 0x00000002
		/// <summary>
		/// This file may contains both synced item and not synced items.
		/// </summary>
		ssPartiallySynced = 3, // 0x00000003
	}
}
