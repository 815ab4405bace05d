namespace BlobStorage
{
	/// <summary>
	/// Answer to the licence notice (LicenseKeyHelper.a).
	/// </summary>
	internal enum LicenseResult
	{
		OK = 1,
		Cancel = 2
	}
}
