namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is camNone. The values run 0 to 5 with no gaps.
	/// </summary>
	public enum CSAuthMechanisms : int {
		/// <summary>
		/// None.
		/// </summary>
		camNone = 0, // 0x00000000
		/// <summary>
		/// Simple (obsolete).
		/// </summary>
		camSimple = 1, // 0x00000001
		/// <summary>
		/// Basic.
		/// </summary>
		camBasic = 2, // 0x00000002
		/// <summary>
		/// NTLM.
		/// </summary>
		camNTLM = 3, // 0x00000003
		/// <summary>
		/// Negotiate.
		/// </summary>
		camNegotiate = 4, // 0x00000004
		/// <summary>
		/// OAuth.
		/// </summary>
		camOAuth = 5, // 0x00000005
	}
}
