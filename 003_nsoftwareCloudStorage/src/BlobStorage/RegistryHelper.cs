using System;

using Microsoft.Win32;

namespace BlobStorage
{
	internal sealed class RegistryHelper
	{
        public static String ReadCurrentUserValue(String subKey, String valueName) {
            return ReadValue(Registry.CurrentUser, subKey, valueName);
        }

        /// <summary>
        /// Returns an empty string when the key is missing, when reading fails, or, through the
        /// default, when the value does not exist.
        /// </summary>
        private static String ReadValue(RegistryKey root, String subKey, String valueName) {
            RegistryKey key = root.OpenSubKey(subKey);

            if (key == null) {
				return String.Empty;
			} else {
                String s;
                
                try {
					s = key.GetValue(valueName, String.Empty).ToString();
				} catch (System.Exception) {
					s = String.Empty;
				}

                return s;
			}
		}
		
        /// <summary>
        /// True only when DynamicDaylightTimeDisabled is 1; a missing key or value gives false.
        /// </summary>
        public static bool IsDaylightTimeDisabled() {
			RegistryKey RK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\TimeZoneInformation");
			
			bool DDT = false;
			
			if (RK != null) {
				DDT = ((int) RK.GetValue("DynamicDaylightTimeDisabled", 0)) == 1;
				RK.Close();
			}
			
			return DDT;
		}
	}
}
