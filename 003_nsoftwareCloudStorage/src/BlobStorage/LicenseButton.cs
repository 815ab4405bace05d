namespace BlobStorage
{
	/// <summary>
	/// Buttons of the licence notice (LicenseKeyHelper.a).
	/// </summary>
	internal enum LicenseButton
	{
		OK = 0,
		OKCancel = 1
	}
}
