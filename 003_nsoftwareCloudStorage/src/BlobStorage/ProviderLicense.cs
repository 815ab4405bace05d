using System;
using System.ComponentModel;

namespace BlobStorage
{
	/// <summary>
	/// Licence object the components' licence providers hand to LicenseManager; it carries the saved key, if any.
	/// </summary>
	internal class ProviderLicense : License
	{
		private string key;

		public ProviderLicense(byte[] keyBytes)
		{
			key = keyBytes == null ? "" : System.Text.Encoding.Default.GetString(keyBytes).TrimEnd((char)0);
		}

		public override string LicenseKey
		{
			get { return key; }
		}

		public override void Dispose()
		{
			key = "";
		}
	}
}
