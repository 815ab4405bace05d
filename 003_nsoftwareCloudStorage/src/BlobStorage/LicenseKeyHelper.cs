using System;
using System.ComponentModel;

namespace BlobStorage
{
	/// <summary>
	/// The components' licence check. A runtime key is derived from a development licence installed on
	/// the node; no licence is installed and no key is issued, so every check refuses the component.
	/// </summary>
	internal static class LicenseKeyHelper
	{
		// error code of "no licence found" returned through GetRuntimeKey's ref argument
		internal const int NoLicense = 16;

		// ---- runtime key from the installed development licence (f, GetRuntimeKey, GetRuntimeLicense, RequestRuntimeKey)
		public static string f(int productId, Type type, ref int errorCode)
		{
			// no development licence is installed on this node: there is no key to derive
			errorCode = NoLicense;
			return null;
		}

		public static string GetRuntimeKey(int productId, Type type, ref int errorCode) { return f(productId, type, ref errorCode); }
		public static string GetRuntimeLicense(int productId, Type type, ref int errorCode) { return f(productId, type, ref errorCode); }
		public static string RequestRuntimeKey(int productId, Type type, ref int errorCode) { return f(productId, type, ref errorCode); }

		// ---- the check RTKCheck makes (H, Check, CheckRuntimeKey, ValidateRuntimeLicense, Register, ...)
		public static void H(int productId, Type type, string runtimeKey)
		{
			string node = NodeIdentity.B();
			if (runtimeKey == null || runtimeKey.Length == 0)
				throw new LicenseException(type, null, "No runtime license key was given and no development license is installed on this system (product " + productId + ", node " + node + "). The component cannot be used.");
			// no key has been issued for this build: whatever key is given is not one of ours
			throw new LicenseException(type, null, "The runtime license key is not valid for " + (type == null ? "this component" : type.Name) + " (product " + productId + ", node " + node + "). The component cannot be used.");
		}

		public static void Check(int productId, Type type, string runtimeKey) { H(productId, type, runtimeKey); }
		public static void CheckRuntimeKey(int productId, Type type, string runtimeKey) { H(productId, type, runtimeKey); }
		public static void CheckRuntimeLicense(int productId, Type type, string runtimeKey) { H(productId, type, runtimeKey); }
		public static void ValidateRuntimeLicense(int productId, Type type, string runtimeKey) { H(productId, type, runtimeKey); }
		public static void ActivateRuntimeKey(int productId, Type type, string runtimeKey) { H(productId, type, runtimeKey); }
		public static void ApplyRuntimeLicense(int productId, Type type, string runtimeKey) { H(productId, type, runtimeKey); }
		public static void Register(int productId, Type type, string runtimeKey) { H(productId, type, runtimeKey); }

		// ---- licence description for Config("LicenseInfo") (x, GetLicenseInfo)
		public static string x(int productId, Type type, string runtimeKey, string extra)
		{
			string text = "Product: " + (type == null ? "" : type.Name) + " (id " + productId + ")\r\n";
			text += "Node ID: " + NodeIdentity.B() + "\r\n";
			text += "License: none (no development license installed";
			text += (runtimeKey == null || runtimeKey.Length == 0) ? ", no runtime license key)" : ", runtime license key not valid)";
			return text;
		}

		public static string GetLicenseInfo(int productId, Type type, string runtimeKey, string extra) { return x(productId, type, runtimeKey, extra); }

		// ---- FIPS mode is a licensed feature: switching UseFIPSCompliantAPI needs a valid licence (r, CheckFipsLicense, ...)
		public static void r(string runtimeKey)
		{
			throw new LicenseException(null, null, "UseFIPSCompliantAPI requires a licensed component; no valid license is installed on this system (node " + NodeIdentity.B() + ").");
		}

		public static void ApplyFipsLicense(string runtimeKey) { r(runtimeKey); }
		public static void ApplyFipsSetting(string runtimeKey) { r(runtimeKey); }
		public static void ApplyLicenseKey(string runtimeKey) { r(runtimeKey); }
		public static void CheckFipsCompliance(string runtimeKey) { r(runtimeKey); }
		public static void CheckFipsKey(string runtimeKey) { r(runtimeKey); }
		public static void CheckFipsLicense(string runtimeKey) { r(runtimeKey); }
		public static void CheckKey(string runtimeKey) { r(runtimeKey); }
		public static void PrepareFipsCompliance(string runtimeKey) { r(runtimeKey); }

		// ---- the installed-licence check of CloudStorage.CheckLicense / CheckCtrlLicense (OO, v, a)
		// true when the library runs as the "nugetcore" platform build
		public static bool v;

		public static void OO(int productId, string licenseKey, ref int verificationCode, ref string originalEntry, bool quiet)
		{
			// no licence is installed on this node: code 1 (none found), no serial entry
			verificationCode = 1;
			originalEntry = null;
			throw new LicenseException(null, null, "No license is installed on this system (product " + productId + ", node " + NodeIdentity.B() + ").");
		}

		// tells the user about the missing licence; there is no one to answer on this host, so the answer is Cancel
		public static int a(string message, string caption, LicenseButton buttons)
		{
			Console.Error.WriteLine(caption + ": " + message);
			return (int)(buttons == LicenseButton.OK ? LicenseResult.OK : LicenseResult.Cancel);
		}

		// ---- the licence providers' shared path (the *ExtraValues classes)
		internal static License GetComponentLicense(LicenseContext context, Type type, object instance, int productId)
		{
			if (context == null)
				return null;

			if (context.UsageMode == LicenseUsageMode.Runtime)
			{
				string text = null;
				try
				{
					text = context.GetSavedLicenseKey(type, null);
				}
				catch (System.Security.SecurityException)
				{
				}

				if (text != null)
				{
					PropertyDescriptor property = TypeDescriptor.GetProperties(instance)["RuntimeLicense"];
					if (property != null) property.SetValue(instance, text);
					return new ProviderLicense(System.Text.Encoding.Default.GetBytes(text + (char)0));
				}
			}

			int errorCode = 0;
			string key = null;
			try
			{
				key = f(productId, type, ref errorCode);
			}
			catch (Exception)
			{
			}
			if (key != null)
				context.SetSavedLicenseKey(type, key);

			// the key itself is checked by the component's RTKCheck
			return new ProviderLicense(null);
		}
	}
}
