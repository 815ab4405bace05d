using System;
using nsoftware.Sys.Internal;
using nsoftware.Sys.Internal.Public;
#pragma warning disable 1591
namespace BlobStorage {
	internal sealed class CryptoContextHandle
  {
		private IntPtr _hProv;
		private IntPtr _hKey;

		internal IntPtr GetContext() { return _hProv; }
		internal IntPtr GetKey() { return _hKey; }

		internal CryptoContextHandle() {
			_hProv = IntPtr.Zero;
			_hKey = IntPtr.Zero;
		}


		~CryptoContextHandle() { this.Release(); }

		internal void Release() {
			this.releaseCryptContext();
			this.killHKey();
		}

		private void releaseCryptContext() {
			if(_hProv != IntPtr.Zero) {
				WinSSL.CryptReleaseContext(_hProv, 0);
				_hProv = IntPtr.Zero;
			}
		}

		private void killHKey() {
			if(_hKey != IntPtr.Zero) {
				WinSSL.CryptDestroyKey(_hKey);
				_hKey = IntPtr.Zero;
			}
		}

		// Given a provider type specification in the format 'TypeName:TypeValue' (where TypeValue
		// is an unsigned long), the TypeValue is extracted and TypeName is stripped off
		// the provider type string.
		//
		// If TypeValue is not given in the provider type, the name will be compared against the
		// names of the currently standard provider types to see if it's a match.
		//
		// If all that fails, the provider type is set to PROV_RSA_FULL as default.
		public static uint ParseProvider(ref string capiProvType) {
			int indexOfNameValueSep = -1;
			if(StringUtil.IsNullOrEmpty(capiProvType))
				return 1;

			indexOfNameValueSep = capiProvType.IndexOf(':');
			// see if a type value is given in the capi provider type
			if(indexOfNameValueSep > 0)
			{
				uint capiTypeValue = 0;
				try
				{
					capiTypeValue = UInt32.Parse(capiProvType.Substring(indexOfNameValueSep+1));
					capiProvType = capiProvType.Substring(0, indexOfNameValueSep);
					return capiTypeValue;
				}
				catch (Exception)
				{
					// do nothing, keep going and try the name comparison
				}
			}

			// compare provider type name to standard names
			if (string.Compare(capiProvType, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true) == 0) {
				return (uint)WinSSL.CRYPT_PROV_TYPE.PROV_DSS_DH;
			}
			if (string.Compare(capiProvType, "Microsoft Base DSS Cryptographic Provider", true) == 0) {
				return (uint)WinSSL.CRYPT_PROV_TYPE.PROV_DSS;
			}
			if (string.Compare(capiProvType, "Microsoft DH SChannel Cryptographic Provider", true) == 0) {
				return (uint)WinSSL.CRYPT_PROV_TYPE.PROV_DH_SCHANNEL;
			}
			if (string.Compare(capiProvType, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true) == 0) {
				return (uint)WinSSL.CRYPT_PROV_TYPE.PROV_DSS_DH;
			}
			if (string.Compare(capiProvType, "Microsoft Enhanced RSA and AES Cryptographic Provider", true) == 0) {
				return (uint)WinSSL.CRYPT_PROV_TYPE.PROV_RSA_AES;
			}
			if (string.Compare(capiProvType, "Microsoft RSA SChannel Cryptographic Provider", true) == 0) {
				return (uint)WinSSL.CRYPT_PROV_TYPE.PROV_RSA_SCHANNEL;
			}

			return (uint)WinSSL.CRYPT_PROV_TYPE.PROV_RSA_FULL;
		}

		internal void Open(string ctrName, string keyContainer) { AcquireContext(ctrName, keyContainer, 0); }

		internal void AcquireContext(string ctrName, string keyContainer, uint dwFlags) {
			this.Release();
			if (ctrName != null && ctrName.Length == 0) {
				ctrName = null;
			}

			uint capiProvType = CryptoContextHandle.ParseProvider(ref ctrName);
			if(!WinSSL.CryptAcquireContext(ref _hProv, keyContainer, ctrName, capiProvType, dwFlags)) {
				int lastError = NSSystem.GetLastError();
				if ((dwFlags & 16u) == 16u)
				{
					// no error creating as verify context, don't need to create it
				}
				else if(-2146893802 == lastError) {
					if(!WinSSL.CryptAcquireContext(ref _hProv, keyContainer, ctrName, capiProvType, 8u | dwFlags)) {
						string s2 = string.Format("Could not create new keyset: {0}", NSSystem.FormatLastError());
						throw new MailProtocolException(221, s2);
					}

				}
				else {
					string s = string.Format("Could not acquire CSP: {0}", NSSystem.FormatLastError());
					throw new MailProtocolException(221, s);
				}
			}
		}

		internal bool GetUserKey(int keyType) {
			killHKey();
			return WinSSL.CryptGetUserKey(_hProv, keyType, ref _hKey);
		}

		internal void GenerateKey(int keyType, uint keyBitLen) { GenerateKeyWithFlags(keyType, keyBitLen, 1); }

		internal void GenerateKeyWithFlags(int keyType, uint keyBitLen, int dwFlags) {
			if(!WinSSL.CryptGenKey(_hProv, keyType, (uint)(keyBitLen << 16 | dwFlags), ref _hKey))
			{
				throw new MailProtocolException(222, "Could not generate key.");
			}
		}

		internal void ImportKey(byte[] bKeyBlop, uint dwFlags) {
			if(!WinSSL.CryptImportKey(_hProv, bKeyBlop, bKeyBlop.Length, IntPtr.Zero, dwFlags, ref _hKey)) {
				throw new KeyImportException((int)NSSystem.GetLastError(), "Could not import key.");
			}
		}
	}
}
