using Microsoft.Win32;

namespace BlobStorage
{
	/// <summary>
	/// Reads a value of the current user's registry (the proxy settings of Internet Settings, OcspRequestor.cs's
	/// ProxyCredential); "" when the key or value is not there.
	/// </summary>
	internal static class RegistryReader
	{
		public static string GetValue(string keyName, string valueName)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
			{
				object value = key == null ? null : key.GetValue(valueName);
				return value == null ? "" : value.ToString();
			}
		}
	}
}
