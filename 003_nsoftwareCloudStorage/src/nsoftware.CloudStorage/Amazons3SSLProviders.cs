namespace nsoftware.CloudStorage {
	/// <summary>
	/// The zero value, and so the default, is sslpAutomatic. The numbers match the other
	/// SSLProviders enums.
	/// </summary>
	public enum Amazons3SSLProviders : int {
		/// <summary>
		/// Automatic will attempt to use the OS SSL provider with a fall back to Internal. The Internal SSL Provider is always used if either the PFXFile or PFXBlob properties are set.
		/// </summary>
		sslpAutomatic = 0, // 0x00000000
		/// <summary>
		/// This is Microsoft's SChannel provider. It is only available on Windows and not all features are supported such as Current cipher info is not available.
		/// </summary>
		sslpPlatform = 1, // 0x00000001
		/// <summary>
		/// This is a pure .NET implementation. It supports advanced features such as Client Certificates and Cipher Info.
		/// </summary>
		sslpInternal = 2, // 0x00000002
	}
}
