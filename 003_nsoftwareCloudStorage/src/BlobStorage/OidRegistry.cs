using System;

namespace BlobStorage
{
	/// <summary>
	/// OIDs of the hash algorithms by name (an OCSP CertID's hash algorithm). The async OCSP code calls
	/// it OidTable (OidTable.cs).
	/// </summary>
	internal static class OidRegistry
	{
		public static string FromName(string name)
		{
			switch ((name ?? "").Replace("-", "").ToUpperInvariant())
			{
				case "MD5": return "1.2.840.113549.2.5";
				case "SHA1": case "SHA": return "1.3.14.3.2.26";
				case "SHA224": return "2.16.840.1.101.3.4.2.4";
				case "SHA256": return "2.16.840.1.101.3.4.2.1";
				case "SHA384": return "2.16.840.1.101.3.4.2.2";
				case "SHA512": return "2.16.840.1.101.3.4.2.3";
			}
			throw new MailProtocolException(202, "Unsupported hash algorithm: " + name);
		}

		public static string FromHashName(string name)
		{
			return FromName(name);
		}
	}
}
