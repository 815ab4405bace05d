namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is frNever.
	/// </summary>
	public enum Amazons3FollowRedirects : int {
		/// <summary>
		/// Never follow redirects. The redirect event is fired.
		/// </summary>
		frNever = 0, // 0x00000000
		/// <summary>
		/// Always follow redirects.
		/// </summary>
		frAlways = 1, // 0x00000001
		/// <summary>
		/// Only follow redirects with the same scheme (HTTP or HTTPS).
		/// </summary>
		frSameScheme = 2, // 0x00000002
	}
}
