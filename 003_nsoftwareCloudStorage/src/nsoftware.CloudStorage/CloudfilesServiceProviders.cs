namespace nsoftware.CloudStorage {
	/// <summary>
	/// No member has the value 5: cspOneDrive is 4 and cspAzureBlob is 6. Casting 5 gives an
	/// unnamed value that Enum.IsDefined rejects, and a loop from 0 to 14 must skip it. The default
	/// is cspAmazonS3.
	/// </summary>
	public enum CloudfilesServiceProviders : int {
		/// <summary>
		/// Amazon S3
		/// </summary>
		cspAmazonS3 = 0, // 0x00000000
		/// <summary>
		/// Box
		/// </summary>
		cspBox = 1, // 0x00000001
		/// <summary>
		/// Dropbox
		/// </summary>
		cspDropbox = 2, // 0x00000002
		/// <summary>
		/// Google Drive
		/// </summary>
		cspGoogleDrive = 3, // 0x00000003
		/// <summary>
		/// OneDrive
		/// </summary>
		cspOneDrive = 4, // 0x00000004
		/// <summary>
		/// Azure Blob Storage
		/// </summary>
		cspAzureBlob = 6, // 0x00000006
		/// <summary>
		/// Wasabi
		/// </summary>
		cspWasabi = 7, // 0x00000007
		/// <summary>
		/// Digital Ocean
		/// </summary>
		cspDigitalOcean = 8, // 0x00000008
		/// <summary>
		/// Google Storage
		/// </summary>
		cspGoogleStorage = 9, // 0x00000009
		/// <summary>
		/// Hadoop DFS
		/// </summary>
		cspHadoopDFS = 10, // 0x0000000A
		/// <summary>
		/// Azure File Storage
		/// </summary>
		cspAzureFile = 11, // 0x0000000B
		/// <summary>
		/// Backblaze B2
		/// </summary>
		cspBackblazeB2 = 12, // 0x0000000C
		/// <summary>
		/// IBM Storage
		/// </summary>
		cspIBMStorage = 13, // 0x0000000D
		/// <summary>
		/// Linode
		/// </summary>
		cspLinode = 14, // 0x0000000E
	}
}
