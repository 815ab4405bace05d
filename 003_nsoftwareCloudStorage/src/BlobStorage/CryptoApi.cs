using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The Windows CryptoAPI / CNG calls of the certificate manager: key containers, system stores,
	/// certificate chains (crypt32, advapi32, ncrypt). The manager takes these paths on Windows only.
	/// </summary>
	internal static class CryptoApi
	{
		internal delegate bool EnumStoreCallback(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr arg);

		// the trust status of a chain: its error status (ErrorLevel) and info status (ErrorDepth)
		internal sealed class ChainInfo
		{
			public int ErrorLevel;
			public int ErrorDepth;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct ChainParameters
		{
			public int Size;
			public int UsageType;
			public int UsageCount;
			public IntPtr Usages;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct KeyName
		{
			[MarshalAs(UnmanagedType.LPWStr)] public string Name;
			[MarshalAs(UnmanagedType.LPWStr)] public string Algorithm;
			public int LegacyKeySpec;
			public int Flags;
		}

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CryptAcquireContextW")]
		private static extern bool CryptAcquireContext(ref IntPtr provider, string container, string providerName, uint providerType, uint flags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptReleaseContext(IntPtr provider, uint flags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptGetProvParam(IntPtr provider, uint param, byte[] data, ref int size, uint flags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptGetKeyParam(IntPtr key, uint param, byte[] data, ref int size, uint flags);

		[DllImport("crypt32.dll", SetLastError = true)]
		private static extern IntPtr CryptFindOIDInfo(uint keyType, IntPtr key, uint groupId);

		[DllImport("crypt32.dll", SetLastError = true)]
		private static extern bool CertEnumSystemStore(uint flags, IntPtr locationPara, IntPtr arg, EnumStoreCallback callback);

		[DllImport("crypt32.dll", SetLastError = true)]
		private static extern bool CertGetCertificateChain(IntPtr engine, IntPtr context, IntPtr time, IntPtr additionalStore, ref ChainParameters parameters, uint flags, IntPtr reserved, out IntPtr chain);

		[DllImport("crypt32.dll")]
		private static extern void CertFreeCertificateChain(IntPtr chain);

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		private static extern int NCryptOpenStorageProvider(out IntPtr provider, string providerName, uint flags);

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		private static extern int NCryptEnumKeys(IntPtr provider, string scope, out IntPtr keyName, ref IntPtr enumState, uint flags);

		[DllImport("ncrypt.dll")]
		private static extern int NCryptFreeBuffer(IntPtr buffer);

		[DllImport("ncrypt.dll")]
		private static extern int NCryptFreeObject(IntPtr handle);

		// ---- key containers (through the CSP the framework opens)

		public static bool KeyContainerExists(string name)
		{
			CspParameters parameters = new CspParameters();
			parameters.KeyContainerName = name;
			parameters.Flags = CspProviderFlags.UseExistingKey;
			try
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parameters))
				{
					return true;
				}
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		// a PKCS#8 RSA private key put into a named container (flags: 32 machine store)
		public static void ImportKeyContainer(string name, byte[] privateKeyInfo, uint flags, int keyType)
		{
			SigningKey key = new SigningKey();
			key.LoadDer(privateKeyInfo);
			CspParameters parameters = new CspParameters();
			parameters.KeyContainerName = name;
			parameters.KeyNumber = keyType == 2 ? (int)KeyNumber.Signature : (int)KeyNumber.Exchange;
			if ((flags & 32) != 0)
			{
				parameters.Flags |= CspProviderFlags.UseMachineKeyStore;
			}
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parameters))
			{
				rsa.PersistKeyInCsp = true;
				rsa.ImportParameters(key.GetRsaPrivateParameters());
			}
		}

		// the container's key as a CryptoAPI private key blob
		public static byte[] ExportKeyContainer(string name)
		{
			CspParameters parameters = new CspParameters();
			parameters.KeyContainerName = name;
			parameters.Flags = CspProviderFlags.UseExistingKey;
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parameters))
			{
				return rsa.ExportCspBlob(true);
			}
		}

		public static void DeleteKeyContainer(string name, uint flags)
		{
			CspParameters parameters = new CspParameters();
			parameters.KeyContainerName = name;
			parameters.Flags = CspProviderFlags.UseExistingKey | ((flags & 32) != 0 ? CspProviderFlags.UseMachineKeyStore : 0);
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parameters))
			{
				rsa.PersistKeyInCsp = false;
				rsa.Clear();
			}
		}

		public static bool AcquireContext(ref IntPtr handle, string container, string providerName, uint providerType, uint flags)
		{
			return CryptAcquireContext(ref handle, container, providerName, providerType, flags);
		}

		public static void ReleaseContext(IntPtr handle, uint flags)
		{
			CryptReleaseContext(handle, flags);
		}

		public static bool GetProvParam(IntPtr provider, uint param, byte[] data, ref int size, uint flags)
		{
			return CryptGetProvParam(provider, param, data, ref size, flags);
		}

		public static bool GetKeyParam(IntPtr key, uint param, byte[] data, ref int size, uint flags)
		{
			return CryptGetKeyParam(key, param, data, ref size, flags);
		}

		// the OID information of a key (keyType 3: data holds an ALG_ID)
		public static IntPtr FindOidInfo(uint keyType, byte[] data, uint groupId)
		{
			GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				return CryptFindOIDInfo(keyType, pinned.AddrOfPinnedObject(), groupId);
			}
			finally
			{
				pinned.Free();
			}
		}

		// the name of CRYPT_OID_INFO (after its size and OID pointer)
		public static string GetOidInfoName(IntPtr info)
		{
			if (info == IntPtr.Zero) return "";
			return Marshal.PtrToStringUni(Marshal.ReadIntPtr(info, 2 * IntPtr.Size)) ?? "";
		}

		// ---- the CNG keys of the software key storage provider, in turn

		public static IntPtr OpenKeyEnumeration()
		{
			IntPtr provider;
			int status = NCryptOpenStorageProvider(out provider, "Microsoft Software Key Storage Provider", 0);
			if (status != 0) throw new Win32Exception(status);
			return provider;
		}

		public static bool NextKeyEntry(IntPtr provider, ref IntPtr state, uint flags, ref string name, ref string algorithm, ref int keySpec, ref int entryFlags)
		{
			IntPtr entry;
			if (NCryptEnumKeys(provider, null, out entry, ref state, flags) != 0)
			{
				if (state != IntPtr.Zero)
				{
					NCryptFreeBuffer(state);
					state = IntPtr.Zero;
				}
				return false;
			}
			KeyName key = (KeyName)Marshal.PtrToStructure(entry, typeof(KeyName));
			NCryptFreeBuffer(entry);
			name = key.Name;
			algorithm = key.Algorithm;
			keySpec = key.LegacyKeySpec;
			entryFlags = key.Flags;
			return true;
		}

		public static void CloseKeyEnumeration(IntPtr provider)
		{
			NCryptFreeObject(provider);
		}

		// ---- system stores and chains

		public static bool EnumSystemStores(uint flags, IntPtr locationPara, IntPtr arg, EnumStoreCallback callback)
		{
			return CertEnumSystemStore(flags, locationPara, arg, callback);
		}

		public static string GetLastErrorMessage()
		{
			return new Win32Exception(Marshal.GetLastWin32Error()).Message;
		}

		public static IntPtr GetCertificateChain(IntPtr context)
		{
			ChainParameters parameters = new ChainParameters();
			parameters.Size = Marshal.SizeOf(typeof(ChainParameters));
			IntPtr chain;
			if (!CertGetCertificateChain(IntPtr.Zero, context, IntPtr.Zero, IntPtr.Zero, ref parameters, 0, IntPtr.Zero, out chain))
			{
				throw new MailProtocolException(273, "Error building the certificate chain: " + GetLastErrorMessage());
			}
			return chain;
		}

		// CERT_CHAIN_CONTEXT: its size, then the chain's TrustStatus (error status, info status)
		public static ChainInfo GetChainInfo(IntPtr chain)
		{
			ChainInfo info = new ChainInfo();
			info.ErrorLevel = Marshal.ReadInt32(chain, 4);
			info.ErrorDepth = Marshal.ReadInt32(chain, 8);
			return info;
		}

		public static void FreeCertificateChain(IntPtr chain)
		{
			CertFreeCertificateChain(chain);
		}
	}
}
