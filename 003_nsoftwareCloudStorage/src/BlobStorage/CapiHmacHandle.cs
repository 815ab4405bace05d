using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// HMAC over a Windows CryptoAPI key handle (FipsCryptoFacade.LoadHmacFromHandle): CryptCreateHash with
	/// CALG_HMAC and the hash named, the data hashed, the value read.
	/// </summary>
	internal sealed class CapiHmacHandle : ISignatureVerifier
	{
		private const int CalgHmac = 0x8009;
		private const int HpHashVal = 2;
		private const int HpHmacInfo = 5;
		private const uint VerifyContext = 0xF0000000;
		private const int ProvRsaAes = 24;

		[StructLayout(LayoutKind.Sequential)]
		private struct HmacInfo
		{
			public int HashAlgid;
			public IntPtr InnerString;
			public int InnerLength;
			public IntPtr OuterString;
			public int OuterLength;
		}

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool CryptAcquireContext(out IntPtr provider, string container, string providerName, int type, uint flags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptCreateHash(IntPtr provider, int algorithm, IntPtr key, int flags, out IntPtr hash);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptSetHashParam(IntPtr hash, int parameter, ref HmacInfo value, int flags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptHashData(IntPtr hash, byte[] data, int length, int flags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptGetHashParam(IntPtr hash, int parameter, byte[] value, ref int length, int flags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptDestroyHash(IntPtr hash);

		private IntPtr provider = IntPtr.Zero;
		private IntPtr key = IntPtr.Zero;
		private IntPtr hash = IntPtr.Zero;
		private int hashAlgid;
		private byte[] mac = new byte[0];

		// the key handle and the hash algorithm (SHA1 when none is named)
		public void K(IntPtr keyHandle, string hashAlgorithm)
		{
			key = keyHandle;
			string name = (hashAlgorithm ?? "").ToUpperInvariant().Replace("HMAC", "").Replace("-", "");
			switch (name)
			{
				case "MD5": hashAlgid = 0x8003; break;
				case "SHA256": hashAlgid = 0x800c; break;
				case "SHA384": hashAlgid = 0x800d; break;
				case "SHA512": hashAlgid = 0x800e; break;
				default: hashAlgid = 0x8004; break;
			}
			if (provider == IntPtr.Zero && !CryptAcquireContext(out provider, null, null, ProvRsaAes, VerifyContext))
			{
				throw new CryptographicException(Marshal.GetLastWin32Error());
			}
			ResetHmac();
		}

		public void InitializeKey(string algorithm, byte[] keyData)
		{
			throw new CryptographicException("The HMAC of a key handle takes its key from the handle.");
		}

		public void ProcessData(byte[] data, bool final)
		{
			if (!CryptHashData(hash, data, data.Length, 0)) throw new CryptographicException(Marshal.GetLastWin32Error());
			if (final)
			{
				int length = 64;
				byte[] value = new byte[length];
				if (!CryptGetHashParam(hash, HpHashVal, value, ref length, 0)) throw new CryptographicException(Marshal.GetLastWin32Error());
				mac = new byte[length];
				Array.Copy(value, mac, length);
			}
		}

		public void ResetHmac()
		{
			if (hash != IntPtr.Zero) CryptDestroyHash(hash);
			if (!CryptCreateHash(provider, CalgHmac, key, 0, out hash)) throw new CryptographicException(Marshal.GetLastWin32Error());
			HmacInfo info = new HmacInfo();
			info.HashAlgid = hashAlgid;
			if (!CryptSetHashParam(hash, HpHmacInfo, ref info, 0)) throw new CryptographicException(Marshal.GetLastWin32Error());
		}

		public byte[] GetComputedMac()
		{
			return mac;
		}
	}
}
