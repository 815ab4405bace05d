namespace nsoftware.CloudStorage {
	/// <summary>
	/// The numbers match the other EncryptionAlgorithms enums member for member, and the zero value
	/// is eaAES. Changing a number changes what any stored or passed int means.
	/// </summary>
	public enum AmazonglacierEncryptionAlgorithms : int {
		/// <summary>
		/// AES
		/// </summary>
		eaAES = 0, // 0x00000000
		/// <summary>
		/// Blowfish
		/// </summary>
		eaBlowfish = 1, // 0x00000001
		/// <summary>
		/// CAST
		/// </summary>
		eaCAST = 2, // 0x00000002
		/// <summary>
		/// DES
		/// </summary>
		eaDES = 3, // 0x00000003
		/// <summary>
		/// IDEA
		/// </summary>
		eaIDEA = 4, // 0x00000004
		/// <summary>
		/// RC2
		/// </summary>
		eaRC2 = 5, // 0x00000005
		/// <summary>
		/// RC4
		/// </summary>
		eaRC4 = 6, // 0x00000006
		/// <summary>
		/// TEA
		/// </summary>
		eaTEA = 7, // 0x00000007
		/// <summary>
		/// TripleDES
		/// </summary>
		eaTripleDES = 8, // 0x00000008
		/// <summary>
		/// Twofish
		/// </summary>
		eaTwofish = 9, // 0x00000009
		/// <summary>
		/// Rijndael
		/// </summary>
		eaRijndael = 10, // 0x0000000A
		/// <summary>
		/// ChaCha20
		/// </summary>
		eaChaCha = 11, // 0x0000000B
		/// <summary>
		/// XSalsa20
		/// </summary>
		eaXSalsa20 = 12, // 0x0000000C
	}
}
