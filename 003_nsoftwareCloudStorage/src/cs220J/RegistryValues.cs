/*
 * Reads registry values as strings, giving an empty string when the key is missing or the read
 * throws, and reports whether the machine's dynamic daylight-time adjustment is switched off.
 */
using System;
using Microsoft.Win32;

namespace cs220J {
internal sealed class RegistryValues {
	public static string ReadCurrentUserValue(string keyName, string valueName) {
		return ReadValue(Registry.CurrentUser, keyName, valueName);
	}
	private static string ReadValue(RegistryKey root, string keyName, string valueName) {
		RegistryKey rk = root.OpenSubKey(keyName);
		if (rk == null) {
			return string.Empty;
		} else {
			try {
				// A missing value falls back to the empty string, so callers never see null.
				return rk.GetValue(valueName, string.Empty).ToString();
			} catch (Exception) {
				return string.Empty;
			}
		}
	}
	public static bool IsDynamicDaylightTimeDisabled() {
		RegistryKey rk = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\TimeZoneInformation");
		bool returnBool = false;
		if (rk != null) {
			// Only a stored value of exactly 1 counts as disabled; a missing value reads as 0.
			returnBool = (int)rk.GetValue("DynamicDaylightTimeDisabled", 0) == 1;
			rk.Close();
		}
		return returnBool;
	}
}
}
