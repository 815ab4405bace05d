using System;

namespace BlobStorage
{
	/// <summary>
	/// The crypto provider the engines draw on: set by the CryptoProvider and UseFIPSCompliantAPI settings.
	/// </summary>
	internal sealed class RandomProviderRegistry
	{
		private static RandomProviderRegistry current = new RandomProviderRegistry("");
		private static bool fipsMode;

		private readonly string name;

		private RandomProviderRegistry(string name)
		{
			this.name = name ?? "";
		}

		// the current provider
		public static RandomProviderRegistry a()
		{
			return current;
		}

		// select a provider by name
		public static void r(string providerName)
		{
			current = new RandomProviderRegistry(providerName);
		}

		// FIPS-compliant mode on or off
		public static void T(bool fips)
		{
			fipsMode = fips;
		}

		// provider name
		public string pE()
		{
			return name;
		}
	}
}
