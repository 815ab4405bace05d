using System;

namespace BlobStorage
{
	/// <summary>
	/// The async components' name for the licence check; the check itself is LicenseKeyHelper's.
	/// </summary>
	internal static class LicenseHelper
	{
		public static string GetLicenseKey(int productId, Type type, ref int errorCode) { return LicenseKeyHelper.f(productId, type, ref errorCode); }
		public static string a(int productId, Type type, string runtimeKey, string extra) { return LicenseKeyHelper.x(productId, type, runtimeKey, extra); }
		public static void R(string runtimeKey) { LicenseKeyHelper.r(runtimeKey); }
	}
}
