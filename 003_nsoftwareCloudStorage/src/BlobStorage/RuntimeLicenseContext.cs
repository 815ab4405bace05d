using System;
using System.Collections;
using System.ComponentModel;

namespace BlobStorage
{
	/// <summary>
	/// Licence context the components install while validating under a web host: runtime usage, keys kept in memory.
	/// </summary>
	internal sealed class RuntimeLicenseContext : LicenseContext
	{
		private readonly Hashtable savedKeys = new Hashtable();

		public override LicenseUsageMode UsageMode
		{
			get { return LicenseUsageMode.Runtime; }
		}

		public override string GetSavedLicenseKey(Type type, System.Reflection.Assembly resourceAssembly)
		{
			return type == null ? null : (string)savedKeys[type.AssemblyQualifiedName];
		}

		public override void SetSavedLicenseKey(Type type, string key)
		{
			if (type != null) savedKeys[type.AssemblyQualifiedName] = key;
		}
	}
}
