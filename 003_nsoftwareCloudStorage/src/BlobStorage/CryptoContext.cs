using System;
using nsoftware.Sys.Internal.Public;

namespace BlobStorage {
	/// <devdoc>
	/// <p>Represents an Crypto API provider.</p>
	/// </devdoc>
	internal sealed class CryptoContext
	{
		private const uint PROV_RSA_FULL = 1;
		private const uint PROV_DSS = 3;
		private const uint PROV_RSA_SCHANNEL = 12;
		private const uint PROV_DSS_DH = 13;
		private const uint PROV_DH_SCHANNEL = 18;
		private const uint PROV_RSA_AES = 24;
		private const uint CRYPT_NEWKEYSET = 0x8;
		private const uint CRYPT_DELETEKEYSET = 0x10;

		/// <devdoc>
		/// <p>The cryptographic service provider.</p>
		/// </devdoc>
		private IntPtr provider;
		/// <devdoc>
		/// <p>The key.</p>
		/// </devdoc>
		private IntPtr key;
		/// <devdoc>
		/// <p>Basic constructor.</p>
		/// </devdoc>
		internal CryptoContext()
		{
			this.provider = IntPtr.Zero;
			this.key = IntPtr.Zero;
		}
		/// <devdoc>
		/// <p>Allows the garbage collector to perform final cleanup.</p>
		/// </devdoc>
		~CryptoContext()
		{
			this.Release();
		}
		/// <devdoc>
		/// <p>Gets the CSP associated with this object.</p>
		/// </devdoc>
		/// <returns>The CSP associated with this object.</returns>
		internal IntPtr GetProviderHandle()
		{
			return this.provider;
		}
		/// <devdoc>
		/// <p>Gets the key associated with this object.</p>
		/// </devdoc>
		/// <returns>The key associated with this object.</returns>
		internal IntPtr GetKeyHandle()
		{
			return this.key;
		}
		/// <devdoc>
		/// <p>Releases underlying resources.</p>
		/// </devdoc>
		internal void Release()
		{
			this.ReleaseProvider();
			this.ReleaseKey();
		}
		/// <devdoc>
		/// <p>Releases the CSP, if held.</p>
		/// </devdoc>
		private void ReleaseProvider()
		{
			if (this.provider != IntPtr.Zero)
			{
				WinSSL.CryptReleaseContext(this.provider, 0u);
				this.provider = IntPtr.Zero;
			}
		}
		/// <devdoc>
		/// <p>Releases the key, if held.</p>
		/// </devdoc>
		private void ReleaseKey()
		{
			if (this.key != IntPtr.Zero)
			{
				WinSSL.CryptDestroyKey(this.key);
				this.key = IntPtr.Zero;
			}
		}

		/// <devdoc>
		/// <p>Parses the provider name and type.</p>
		/// </devdoc>
		/// <param name="providerName">The provider name and type.</param>
		public static uint ParseProviderType(ref string providerName)
		{
			int pos;
			uint dwProvType;

			if (StringUtil.IsNullOrEmpty(providerName))
			{
				return PROV_RSA_FULL;
			}
			pos = providerName.IndexOf(':');
			if (pos > 0)
			{
				try
				{
					uint temp = uint.Parse(providerName.Substring(pos + 1));
					providerName = providerName.Substring(0, pos);
					return temp;
				}
				catch (Exception) { }
			}
			if (string.Compare(providerName, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true) == 0)
			{
				dwProvType = PROV_DSS_DH;
			}
			else if (string.Compare(providerName, "Microsoft Base DSS Cryptographic Provider", true) == 0)
			{
				dwProvType = PROV_DSS;
			}
			else if (string.Compare(providerName, "Microsoft DH SChannel Cryptographic Provider", true) == 0)
			{
				dwProvType = PROV_DH_SCHANNEL;
			}
			else if (string.Compare(providerName, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true) == 0)
			{
				dwProvType = PROV_DSS_DH;
			}
			else if (string.Compare(providerName, "Microsoft Enhanced RSA and AES Cryptographic Provider", true) == 0)
			{
				dwProvType = PROV_RSA_AES;
			}
			else if (string.Compare(providerName, "Microsoft RSA SChannel Cryptographic Provider", true) == 0)
			{
				dwProvType = PROV_RSA_SCHANNEL;
			}
			else
			{
				dwProvType = PROV_RSA_FULL;
			}
			return dwProvType;
		}

		/// <devdoc>
		/// <p>Attempts to acquire the CSP.</p>
		/// </devdoc>
		/// <param name="providerName">The provider name.</param>
		/// <param name="containerName">The container name.</param>
		internal void AcquireContext(string providerName, string containerName)
		{
			this.AcquireContextWithFlags(providerName, containerName, 0u);
		}
		/// <devdoc>
		/// <p>Attempts to acquire the CSP.</p>
		/// </devdoc>
		/// <param name="providerName">The provider name.</param>
		/// <param name="containerName">The container name.</param>
		/// <param name="flags">The flags for controlling the context.</param>
		internal void AcquireContextWithFlags(string providerName, string containerName, uint flags)
		{
			// Release any existing handles.
			this.Release();
			// Special cases.
			if (providerName != null && providerName.Length == 0)
			{
				providerName = null;
			}
			uint type = CryptoContext.ParseProviderType(ref providerName);
			if (!WinSSL.CryptAcquireContext(ref this.provider, containerName, providerName, type, flags))
			{
				if ((flags & CRYPT_DELETEKEYSET) == CRYPT_DELETEKEYSET)
				{
					// Delete-only.
				}
				else
				{
					if (unchecked((int) 0x80090016) == NSSystem.GetLastError())
					{
						// Try to create a new key set.
						if (!WinSSL.CryptAcquireContext(ref this.provider, containerName, providerName, type, CRYPT_NEWKEYSET | flags))
						{
							string lastError = string.Format("Could not create new keyset: {0}", NSSystem.FormatLastError());
							throw new MailException(221, lastError);
						}
					}
					else
					{
						string lastError = string.Format("Could not acquire CSP: {0}", NSSystem.FormatLastError());
						throw new MailException(221, lastError);
					}
				}
			}
		}

		/// <devdoc>
		/// <p>Attempts to acquire the key.</p>
		/// </devdoc>
		/// <param name="keySpec">The key type (AT_KEYEXCHANGE or AT_SIGNATURE).</param>
		internal bool GetUserKey(int keySpec)
		{
			this.ReleaseKey();
			return WinSSL.CryptGetUserKey(this.provider, keySpec, ref this.key);
		}
		/// <devdoc>
		/// <p>Generates a key for this instance.</p>
		/// </devdoc>
		/// <param name="keySpec">The key type (AT_KEYEXCHANGE or AT_SIGNATURE).</param>
		/// <param name="keyLength">The key length, in bits.</param>
		internal void GenerateKey(int keySpec, uint keyLength)
		{
			this.GenerateKeyWithFlags(keySpec, keyLength, 1);
		}
		/// <devdoc>
		/// <p>Generates a key for this instance.</p>
		/// </devdoc>
		/// <param name="keySpec">The key type (AT_KEYEXCHANGE or AT_SIGNATURE).</param>
		/// <param name="keyLength">The key length, in bits.</param>
		/// <param name="flags">The key generation flags.</param>
		internal void GenerateKeyWithFlags(int keySpec, uint keyLength, int flags)
		{
			if (!WinSSL.CryptGenKey(this.provider, keySpec, keyLength << 16 | (uint) flags, ref this.key))
			{
				throw new MailException(222, "Could not generate key.");
			}
		}

		/// <devdoc>
		/// <p>Attempts to import a key structure.</p>
		/// </devdoc>
		/// <param name="keyBlob">The key blob data.</param>
		/// <param name="flags">The import flags.</param>
		internal void ImportKey(byte[] keyBlob, uint flags)
		{
			if (!WinSSL.CryptImportKey(this.provider, keyBlob, keyBlob.Length, IntPtr.Zero, flags, ref this.key))
			{
				throw new ClientException(NSSystem.GetLastError(), "Could not import key.");
			}
		}
	}
}
