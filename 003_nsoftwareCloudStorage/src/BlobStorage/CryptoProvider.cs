using System;
using System.Runtime.InteropServices;

namespace BlobStorage
{
	/// <summary>
	/// A Windows CryptoAPI provider context (a CSP and key container) and the key of the container the
	/// certificate manager lists. The manager takes this path on Windows only.
	/// </summary>
	internal sealed class CryptoProvider
	{
		private IntPtr handle = IntPtr.Zero;
		private IntPtr keyHandle = IntPtr.Zero;

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CryptAcquireContextW")]
		private static extern bool CryptAcquireContext(ref IntPtr provider, string container, string providerName, uint providerType, uint flags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptGetUserKey(IntPtr provider, uint keySpec, out IntPtr key);

		public CryptoProvider()
		{
		}

		// the provider type of a CSP name (an empty name becomes the base provider)
		public static uint ResolveProviderType(ref string cspName)
		{
			if (string.IsNullOrEmpty(cspName))
			{
				cspName = "Microsoft Base Cryptographic Provider v1.0";
			}
			if (cspName.IndexOf("DSS", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return cspName.IndexOf("Diffie", StringComparison.OrdinalIgnoreCase) >= 0 ? 13u : 3u;
			}
			if (cspName.IndexOf("AES", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return 24;
			}
			if (cspName.IndexOf("SChannel", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return 12;
			}
			return 1;
		}

		public void Acquire(string cspName, string container, uint flags)
		{
			string name = cspName;
			uint type = ResolveProviderType(ref name);
			if (!CryptAcquireContext(ref this.handle, container, name, type, flags))
			{
				throw new MailProtocolException(221, "Could not open the key container " + container + ": " + CryptoApi.GetLastErrorMessage());
			}
		}

		public IntPtr GetHandle()
		{
			return this.handle;
		}

		// the container's key of this spec (1 exchange, 2 signature)
		public bool LoadUserKey(int keySpec)
		{
			return CryptGetUserKey(this.handle, (uint)keySpec, out this.keyHandle);
		}

		public IntPtr GetKeyHandle()
		{
			return this.keyHandle;
		}
	}
}
