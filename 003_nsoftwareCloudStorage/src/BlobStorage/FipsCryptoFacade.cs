/*
 * Wraps one cryptographic object at a time: depending on which initializer ran, objCrypto holds an
 * HMAC, an RSA key, a symmetric cipher, a vault store or a random generator, and iType records a
 * matching type code. Each initializer first validates the algorithm name. When FIPS mode is on
 * (Defaults.bce), or for certain provider values, it also rejects combinations outside an allowed
 * set, and only then creates the implementation. Later calls such as UpdateHmac, SignRsaData or
 * TransformSymmetric cast objCrypto back to the interface they need, so they must follow an
 * initializer of the same kind. Static helpers for random bytes, key material, modular power and
 * PBKDF2 use CapiKeyDerivation or CapiPbkdf2 in FIPS mode and managed code otherwise.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;

namespace BlobStorage
{
	internal sealed class FipsCryptoFacade
	{
		/// <summary>
		/// Type code of the current object: -1 before any initializer, hash codes from getHashType,
		/// 17 for RSA, 22 after LoadHmacFromHandleNamed, codes from getAlgorithmType for symmetric
		/// ciphers, and 54 once SetRandomAlgorithm runs.
		/// </summary>
		private int iType;
		/// <summary>
		/// Holds whatever the last initializer created. The Obj* accessors below cast it, so
		/// calling an accessor that does not match the stored object throws InvalidCastException.
		/// </summary>
		private object objCrypto;

		private ISignatureVerifier ObjHash()
		{
			return (ISignatureVerifier)objCrypto;
		}

		private IRsaKeyProvider ObjRsa()
		{
			return (IRsaKeyProvider)objCrypto;
		}

		private IVaultStore ObjRsaPublic()
		{
			return (IVaultStore)objCrypto;
		}

		private ICipherEngine ObjEncSym()
		{
			return (ICipherEngine)objCrypto;
		}

		/// <summary>
		/// Returns null while objCrypto is null; FillWithRandomBytes relies on that to skip
		/// filling.
		/// </summary>
		private RandomNumberGenerator ObjRng()
		{
			return (RandomNumberGenerator)objCrypto;
		}

		public FipsCryptoFacade()
		{
			iType = -1;
			objCrypto = null;
		}

		/// <summary>
		/// The FIPS branches throughout this class test this flag, so changing Defaults.bce
		/// switches every such method between its FIPS and managed paths.
		/// </summary>
		public static bool IsFipsMode()
		{
			return Defaults.bce;
		}
		public byte[] GetMacOutput()
		{
			return ObjHash().GetComputedMac();
		}

		public void InitializeHmac(string HashAlgorithm, byte[] assigned_key)
		{
			InitializeHmacForProvider(HashAlgorithm, assigned_key, 0);
		}

		/// <summary>
		/// The name is lowercased only for validation and type lookup; the original spelling goes
		/// to InitializeKey. Provider 2 takes the same branch as FIPS mode (HmacComputer), provider
		/// 0 uses HmacProvider, and any other value throws after validation. Example: "HMAC-SHA256"
		/// with provider 0 outside FIPS mode maps to 48 and creates an HmacProvider.
		/// </summary>
		public void InitializeHmacForProvider(string HashAlgorithm, byte[] assigned_key, int assigned_provider)
		{
			string h = HashAlgorithm.ToLower(CultureInfo.InvariantCulture);
			HashCheckProvider(h, assigned_provider);
			iType = getHashType(h);
			if (IsFipsMode() || assigned_provider == 2)
			{
				objCrypto = new HmacComputer();
			}
			else if (assigned_provider == 0)
			{
				objCrypto = new HmacProvider();
			}
			else
			{
				throw new CryptographicException("Unsupported provider.");
			}
			ObjHash().InitializeKey(HashAlgorithm, assigned_key);
		}
		public void UpdateHmac(byte[] buffer, bool finish)
		{
			ObjHash().ProcessData(buffer, finish);
		}

		/// <summary>
		/// Runs before any object is created, so a rejected name leaves objCrypto and iType as they
		/// were.
		/// </summary>
		private void HashCheckProvider(string HashAlgorithm, int assigned_provider)
		{
			int hashType = getHashType(HashAlgorithm);
			if (hashType == -1)
			{
				throw new System.Security.Cryptography.CryptographicException("Could not create keyed hash algorithm: \"" + HashAlgorithm + "\" not supported.");
			}
			// Under FIPS mode or provider 2, only the SHA-1, SHA-256, SHA-384 and SHA-512 HMACs
			// pass; MD5, SHA-224 and RIPEMD-160 are refused.
			if (IsFipsMode() || assigned_provider == 2)
			{
				switch (hashType)
				{
					case 46: // HmacSHA1
					case 48: // HmacSHA256
					case 50: // HmacSHA512
					case 51: // HmacSHA384
						break;
					default:
						throw new System.Security.Cryptography.CryptographicException("Could not create keyed hash algorithm: \"" + HashAlgorithm + "\" not supported.");
				}
				// When Defaults.A() holds, the SHA-2 HMACs are also refused on OS major version 5
				// or lower and on Windows CE, while SHA-1 stays allowed.
				if (Defaults.A())
				{
					switch (hashType)
					{
						case 50: // HmacSHA512
						case 48: // HmacSHA256
						case 51: // HmacSHA384
							if (Environment.OSVersion.Version.Major <= 5 || Environment.OSVersion.Platform == PlatformID.WinCE)
							{
								throw new System.Security.Cryptography.CryptographicException("Could not create keyed hash algorithm: \"" + HashAlgorithm + "\" not supported.");
							}
							break;
					}
				}
			}
		}

		public void LoadRsaFromHandle(IntPtr key)
		{
			LoadRsaFromHandleNamed(key, "");
		}

		/// <summary>
		/// Replaces objCrypto and sets iType before the import, so if ImportHandle throws, the
		/// facade already refers to the new CngRsaKey.
		/// </summary>
		public void LoadRsaFromHandleNamed(IntPtr key, string sHashAlgorithm)
		{
			objCrypto = new CngRsaKey();
			iType = 17; // TYPE_RSA
			((CngRsaKey)objCrypto).ImportHandle(key, sHashAlgorithm);
		}
		/// <summary>
		/// FIPS mode picks RsaAlgorithm, otherwise RsaEngineWrapper; both receive the parameters
		/// through IRsaKeyProvider.LoadParameters.
		/// </summary>
		public void ImportRsaParameters(System.Security.Cryptography.RSAParameters RSAParams)
		{
			iType = 17; // TYPE_RSA
			if (IsFipsMode())
			{
				objCrypto = new RsaAlgorithm();
			}
			else
			{
				objCrypto = new RsaEngineWrapper();
			}
			ObjRsa().LoadParameters(RSAParams);
		}

		/// <summary>
		/// In FIPS mode this requires a modulus of at least 2048 bits as counted by GetRsaKeySize,
		/// then a listed hash name. For PSS or any hash other than SHA1 it also needs
		/// IsPSSSupported, which may swap objCrypto for a CngRsaKey. An empty hash name also counts
		/// as non-SHA1. Outside FIPS mode every argument goes straight to SignHash.
		/// </summary>
		public byte[] SignRsaData(byte[] buffer, string HashAlgorithm, bool isPSS, string mgfhashalg, int sLen)
		{
			if (IsFipsMode())
			{
				if (GetRsaKeySize() < 2048)
				{
					throw new System.Security.Cryptography.CryptographicException("RSA error: Could not generate signature: FIPS mode requires that the RSA modulus size for signature generation must be 2048 bits or more, but the size is only " + GetRsaKeySize().ToString() + " bits.");
				}
				ValidateRsaHashAlgorithm(HashAlgorithm);
				if (isPSS || !HashAlgorithm.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("SHA1"))
				{
					if (!IsPSSSupported())
					{
						if (isPSS)
							throw new System.Security.Cryptography.CryptographicException("RSA error: RSA PSS is not supported in FIPS mode.");
						else
							throw new System.Security.Cryptography.CryptographicException("RSA error: The RSA hash algorithm is not supported in .NET FIPS mode. Only SHA1 is supported.");
					}
				}
			}
			return ObjRsa().SignHash(buffer, HashAlgorithm, isPSS, mgfhashalg, sLen);
		}

		/// <summary>
		/// Applies the same FIPS checks as SignRsaData except the 2048-bit minimum, which only
		/// signing enforces.
		/// </summary>
		public bool VerifyRsaSignature(byte[] hashvalue, byte[] signature, string HashAlgorithm, bool isPSS, string mgfhashalg, int sLen, bool bHybridSig)
		{
			if (IsFipsMode())
			{
				ValidateRsaHashAlgorithm(HashAlgorithm);
				if (isPSS || !HashAlgorithm.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("SHA1"))
				{
					if (!IsPSSSupported())
					{
						if (isPSS)
							throw new System.Security.Cryptography.CryptographicException("RSA error: RSA PSS is not supported in FIPS mode.");
						else
							throw new System.Security.Cryptography.CryptographicException("RSA error: The RSA hash algorithm is not supported in .NET FIPS mode. Only SHA1 is supported.");
					}
				}
			}
			return ObjRsa().VerifyHash(hashvalue, signature, HashAlgorithm, isPSS, mgfhashalg, sLen, bHybridSig);
		}

		/// <summary>
		/// Counts bytes from the first non-zero modulus byte, rounds up to a multiple of 8 bytes,
		/// then converts to bits, so results are multiples of 64. Example: a 257-byte modulus with
		/// one leading zero gives 256, then (256+7)/8 = 32 and 32*8*8 = 2048; 255 significant bytes
		/// also give 2048. An all-zero modulus keeps its full length.
		/// </summary>
		public static int ComputeRsaModulusBits(System.Security.Cryptography.RSAParameters RSAParams)
		{
			// calculate key size manually
			int size = RSAParams.Modulus.Length;
			for (int i = 0; i < size; i++)
			{
				if (RSAParams.Modulus[i] != 0)
				{
					size -= i;
					break;
				}
			}
			size = ((size + 7) / 8) * 8 * 8;
			return size;
		}

		public int GetRsaKeySize()
		{
			return ComputeRsaModulusBits(ObjRsa().GetParameters());
		}

		/// <summary>
		/// A CngRsaKey already present returns true. Otherwise, when Defaults.A() holds, the
		/// current key's parameters are copied into a new CngRsaKey that replaces objCrypto, so
		/// later signing and verifying use it.
		/// </summary>
		private bool IsPSSSupported()
		{
			if (objCrypto is CngRsaKey)
				return true;
			else if (Defaults.A())
			{
				CngRsaKey rsa = new CngRsaKey();
				rsa.LoadParameters(ObjRsa().GetParameters());
				objCrypto = rsa;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Null or empty passes here, and the callers then treat it as non-SHA1. The check ignores
		/// case through invariant uppercasing: "sha384" passes, while "MD5" throws.
		/// </summary>
		public static void ValidateRsaHashAlgorithm(string HashAlgorithm)
		{
			if (HashAlgorithm == null || HashAlgorithm.Length == 0)
				return;
			HashAlgorithm = HashAlgorithm.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (HashAlgorithm.Equals("SHA1") || HashAlgorithm.Equals("SHA256") || HashAlgorithm.Equals("SHA384") || HashAlgorithm.Equals("SHA512") || HashAlgorithm.Equals("RAW"))
				return;
			throw new CryptographicException("RSA error: The hash algorithm is not supported in FIPS mode: " + HashAlgorithm);
		}

		public void LoadHmacFromHandle(IntPtr key)
		{
			LoadHmacFromHandleNamed(key, "");
		}

		/// <summary>
		/// Replaces objCrypto with a CapiHmacHandle and sets iType to 22 before passing the handle
		/// and name to K.
		/// </summary>
		public void LoadHmacFromHandleNamed(IntPtr key, string sHashAlgorithm)
		{
			objCrypto = new CapiHmacHandle();
			iType = 22;
			((CapiHmacHandle)objCrypto).K(key, sHashAlgorithm);
		}
		public byte[] ProcessCipherBlock(byte[] buffer, int encType)
		{
			ObjRsaPublic().b(encType);
			return ObjRsaPublic().g(buffer);
		}

		/// <summary>
		/// Validation runs first. FIPS mode uses SymmetricCipherTransform whatever the provider
		/// value; otherwise providers 2, 0 and 1 select the other three classes, and any other
		/// value throws. The lowercased name, not the original, is passed to g.
		/// </summary>
		public void InitializeSymmetric(string Algorithm, byte[] assigned_key, byte[] assigned_IV, bool FinalBlock, CipherMode encryptionMode, PaddingMode paddingMode, int assigned_provider, string algorithm_options)
		{
			string sAlgo = Algorithm.ToLower(CultureInfo.InvariantCulture);
			EncCheckProvider(sAlgo, assigned_provider, encryptionMode, paddingMode, algorithm_options);
			iType = getAlgorithmType(sAlgo);
			if (IsFipsMode())
			{
				objCrypto = new SymmetricCipherTransform();
			}
			else if (assigned_provider == 2)
			{
				objCrypto = new SymmetricAlgorithmBase();
			}
			else if (assigned_provider == 0)
			{
				objCrypto = new AesCipherProvider();
			}
			else if (assigned_provider == 1)
			{
				objCrypto = new CngSymmetricFactory();
			}
			else
			{
				throw new CryptographicException("Unsupported provider.");
			}
			ObjEncSym().g(sAlgo, assigned_key, assigned_IV, FinalBlock, encryptionMode, paddingMode, algorithm_options);
		}
		public byte[] TransformSymmetric(byte[] data, int data_len, int offset, bool EOT)
		{
			return ObjEncSym().w(data, data_len, offset, EOT);
		}

		private void EncCheckProvider(string Algorithm, int assigned_provider, CipherMode encryptionMode, PaddingMode paddingMode, string algorithm_options)
		{
			int algType = getAlgorithmType(Algorithm);
			if (algType == -1)
			{
				throw new System.Security.Cryptography.CryptographicException("Could not create symmetric algorithm: \"" + Algorithm + "\" not supported.");
			}
			// FIPS mode allows only AES, TripleDES and AES-GCM, where "aes-ccm" and "aes-ocb"
			// count as AES. The provider value is not examined in this branch.
			if (IsFipsMode())
			{
				switch (algType)
				{
					case 0: // AES
					case 2: // TripleDES
					case 15: // AES_GCM
						break;
					default:
						throw new System.Security.Cryptography.CryptographicException("Symmetric algorithm \"" + Algorithm + "\" is not supported in FIPS compliance mode.");
				}
				if (encryptionMode == System.Security.Cryptography.CipherMode.CTS)
				{
					throw new System.Security.Cryptography.CryptographicException("CipherMode CTS is not supported in FIPS compliance mode.");
				}
				// algorithm_options must be non-null whenever the mode is OFB, or CFB with
				// TripleDES, because Contains is called on it.
				if (encryptionMode == System.Security.Cryptography.CipherMode.OFB && algorithm_options.Contains("FeedbackSize=8"))
				{
					throw new System.Security.Cryptography.CryptographicException("CipherMode 8OFB is not supported in FIPS compliance mode.");
				}
				// Together with the check above, every OFB mode is refused; the 8-bit variant only
				// gets its own message.
				if (encryptionMode == System.Security.Cryptography.CipherMode.OFB)
				{
					throw new System.Security.Cryptography.CryptographicException("CipherMode OFB is not supported in .NET FIPS compliance mode.");
				}
				// TripleDES in CFB passes only with an 8-bit feedback size.
				if (algType == 2 && encryptionMode == System.Security.Cryptography.CipherMode.CFB && !algorithm_options.Contains("FeedbackSize=8"))
				{
					throw new System.Security.Cryptography.CryptographicException("CipherMode CFB is not supported for TripleDES in .NET FIPS compliance mode.");
				}
				if (algType == 2 && paddingMode == System.Security.Cryptography.PaddingMode.Zeros)
				{
					throw new System.Security.Cryptography.CryptographicException("PaddingMode Zeros is not supported for TripleDES in .NET FIPS compliance mode.");
				}
			}
			else if (assigned_provider == 2)
			{
				// Provider 2 outside FIPS mode accepts the listed types plus RC2 (8), while
				// Twofish, IDEA, TEA, XTEA, XXTEA, Rijndael, ChaCha20 and Salsa20 throw. Other
				// providers face no check beyond the -1 test.
				switch (algType)
				{
					case 0: // AES
					case 1: // DES
					case 2: // TripleDES
					case 3: // Cast128
					case 4: // Blowfish
					case 7: // RC4
					case 15: // AES_GCM
					case 16: // AEAD_CHACHA20_POLY1305
						break;
					default:
						if (algType != 8 /*RC2*/)
							throw new System.Security.Cryptography.CryptographicException("Could not create symmetric algorithm: \"" + Algorithm + "\" not supported.");
						break;
				}
			}
		}

		/// <summary>
		/// On the managed path, element 0 is a random positive exponent and element 1 is
		/// generator^exponent mod modulus. For example, keyBits 1024 draws 128 random bytes, and a
		/// remainder below 8 bits is dropped. In FIPS mode the array comes from CapiKeyDerivation.K
		/// instead.
		/// </summary>
		public static BigNumber[] DeriveKeyMaterial(BigNumber generator, BigNumber modulus, int keyBits)
		{
			if (IsFipsMode())
			{
				return CapiKeyDerivation.K(generator, modulus, keyBits);
			}
			else
			{
				BigNumber[] material = new BigNumber[2];
				material[0] = new BigNumber(1, GenerateRandomBytes(keyBits / 8));
				material[1] = generator.ModPow(material[0], modulus);
				return material;
			}
		}

		/// <summary>
		/// Outside FIPS mode, auxiliary is ignored and a plain ModPow runs. In FIPS mode, the bytes
		/// from CapiKeyDerivation.N are read as a positive BigNumber.
		/// </summary>
		public static BigNumber ComputeModularPower(BigNumber value, BigNumber exponent, BigNumber modulus, BigNumber auxiliary)
		{
			if (IsFipsMode())
			{
				return new BigNumber(1, CapiKeyDerivation.N(value, exponent, modulus, auxiliary));
			}
			else
			{
				return value.ModPow(exponent, modulus);
			}
		}

		/// <summary>
		/// Clamps the count to the room left after the start index: a 10-byte array with start 4
		/// and length 8 gets 6 bytes. GetNonZeroBytes means no written byte is zero. Without a
		/// generator the target is left untouched.
		/// </summary>
		public void FillWithRandomBytes(byte[] assigned_rb, int assigned_rbStart, int assigned_rbLen)
		{
			int len = Math.Min(assigned_rbLen, assigned_rb.Length - assigned_rbStart);
			byte[] temp_rb = new byte[len];
			if (ObjRng() != null)
			{
				ObjRng().GetNonZeroBytes(temp_rb);
				Array.Copy(temp_rb, 0, assigned_rb, assigned_rbStart, len);
			}
		}

		/// <summary>
		/// Defaults.RngAlgorithm value 2 selects "hash_drbg", and any other value selects "rng".
		/// </summary>
		public void ResetRandomGenerator()
		{
			SetRandomAlgorithm(Defaults.RngAlgorithm == 2 ? "hash_drbg" : "rng");
		}

		/// <summary>
		/// Sets iType to 54 even when no generator gets created. FIPS mode uses
		/// RNGCryptoServiceProvider whatever the name. Outside FIPS mode, "hash_drbg" and "rng" (in
		/// any case) pick their classes, and any other name leaves objCrypto as it was. An existing
		/// object of the right class is kept rather than replaced.
		/// </summary>
		public void SetRandomAlgorithm(string sRNG)
		{
			iType = 54; // TYPE_RNG
			string sRNGLower = sRNG.ToLower(CultureInfo.InvariantCulture);

			if (IsFipsMode())
			{
				if (objCrypto == null || !(objCrypto is RNGCryptoServiceProvider))
				{
					objCrypto = new RNGCryptoServiceProvider();
				}
			}
			else
			{
				if (sRNGLower.Equals("hash_drbg"))
				{
					if (objCrypto == null || !(objCrypto is HmacRandomGenerator))
					{
						try
						{
							objCrypto = new HmacRandomGenerator();
						}
						catch (CryptographicException)
						{
							throw;
						}
					}
				}
				else if (sRNGLower.Equals("rng"))
				{
					if (objCrypto == null || !(objCrypto is RNGCryptoServiceProvider))
					{
						objCrypto = new RNGCryptoServiceProvider();
					}
				}
			}
		}

		public static byte[] GenerateRandomBytes(int nLen)
		{
			byte[] buffer = new byte[nLen];
			FipsCryptoFacade.FillRandom(buffer, 0, nLen);
			return buffer;
		}

		/// <summary>
		/// Builds a fresh facade for each call, so each call starts from the generator chosen by
		/// Defaults and no state carries over between calls.
		/// </summary>
		public static void FillRandom(byte[] assigned_rb, int assigned_rbStart, int assigned_rbLen)
		{
			FipsCryptoFacade RNGObj = new FipsCryptoFacade();
			RNGObj.ResetRandomGenerator();
			RNGObj.FillWithRandomBytes(assigned_rb, assigned_rbStart, assigned_rbLen);
		}

		/// <summary>
		/// FIPS mode needs a salt of at least 16 bytes and Defaults.A() in order to use CapiPbkdf2,
		/// and throws otherwise. The managed path takes dklen in bytes and hands Pbkdf2KeyDeriver
		/// bits, so 32 becomes 256.
		/// </summary>
		public static byte[] DerivePbkdf2Key(string sHashAlg, byte[] pbytePassword, byte[] salt, int iterations, int dklen)
		{
			if (IsFipsMode())
			{
				if (salt.Length < 16)
					throw new System.Security.Cryptography.CryptographicException("Salt too short. FIPS mode requires that salt must be at least 16 bytes (128 bits), but the salt is only " + salt.Length.ToString() + " bytes.");
				if (Defaults.A())
				{
					return CapiPbkdf2.a(iterations, sHashAlg, pbytePassword, salt, dklen);
				}
				else
				{
					throw new System.Security.Cryptography.CryptographicException("FIPS compliant PBKDF2 is supported for Windows only.");
				}
			}
			else
			{
				Pbkdf2KeyDeriver objPbkdf2 = new Pbkdf2KeyDeriver();
				objPbkdf2.SetHashAlgorithmName(sHashAlg);
				objPbkdf2.SetKeyLength(dklen * 8);
				objPbkdf2.SetPassword(pbytePassword);
				objPbkdf2.SetIterationCount(iterations);
				objPbkdf2.SetSalt(salt);
				return objPbkdf2.DeriveKey();
			}
		}

		/// <summary>
		/// Ignores case and hyphens, so "HMAC-SHA256" and "hmacsha256" both give 48. SHA-512 maps
		/// to 50 and SHA-384 to 51, not in numeric order.
		/// </summary>
		private static int getHashType(string HashAlgorithm)
		{
			string algo = HashAlgorithm.ToLower(CultureInfo.InvariantCulture);
			algo = algo.Replace("-", "");
			if (algo.Equals("hmacsha1"))
			{
				return 46; // hsHmacSHA1
			}
			else if (algo.Equals("hmacmd5"))
			{
				return 47; // hsHmacMD5
			}
			else if (algo.Equals("hmacsha256"))
			{
				return 48; // hsHmacSHA256
			}
			else if (algo.Equals("hmacsha224"))
			{
				return 49; // hsHmacSHA224
			}
			else if (algo.Equals("hmacsha384"))
			{
				return 51; // hsHmacSHA384
			}
			else if (algo.Equals("hmacsha512"))
			{
				return 50; // hsHmacSHA512
			}
			else if (algo.Equals("hmacripemd160"))
			{
				return 52; // hsHmacRIPEMD160
			}
			return -1;
		}

		/// <summary>
		/// Several names can share a code: "aes-ccm" and "aes-ocb" both give 0 like "aes". Unlike
		/// getHashType, hyphens are kept. An unknown name gives -1, which EncCheckProvider rejects.
		/// </summary>
		private static int getAlgorithmType(string Algorithm)
		{
			string algo = Algorithm.ToLower(CultureInfo.InvariantCulture);
			if (algo.Equals("aes") || algo.Equals("aes-ccm") || algo.Equals("aes-ocb"))
			{
				return 0; // seSymmetricAES
			}
			else if (algo.Equals("3des") || algo.Equals("tripledes"))
			{
				return 2; // seSymmetricTripleDES
			}
			else if (algo.Equals("des"))
			{
				return 1; // seSymmetricDES
			}
			else if (algo.Equals("rc2"))
			{
				return 8; // seSymmetricRC2
			}
			else if (algo.Equals("cast5") || algo.Equals("cast128"))
			{
				return 3; // seSymmetricCast128
			}
			else if (algo.Equals("blowfish"))
			{
				return 4; // seSymmetricBlowfish
			}
			else if (algo.Equals("twofish"))
			{
				return 5; // seSymmetricTwofish
			}
			else if (algo.Equals("idea"))
			{
				return 6; // seSymmetricIDEA
			}
			else if (algo.Equals("rc4") || algo.Equals("arcfour"))
			{
				return 7; // seSymmetricRC4
			}
			else if (algo.Equals("tea"))
			{
				return 9; // seSymmetricTEA
			}
			else if (algo.Equals("xtea") || algo.Equals("blocktea"))
			{
				return 10; // seSymmetricXTEA
			}
			else if (algo.Equals("xxtea") || algo.Equals("correctedblocktea"))
			{
				return 11; // seSymmetricXXTEA
			}
			else if (algo.Equals("rijndael"))
			{
				return 12; // seSymmetricRijndael
			}
			else if (algo.Equals("chacha20"))
			{
				return 13; // seSymmetricChaCha20
			}
			else if (algo.Equals("salsa20"))
			{
				return 14; // seSymmetricSalsa20
			}
			else if (algo.Equals("aes-gcm"))
			{
				return 15; // seSymmetricAES_GCM
			}
			else if (algo.Equals("chacha20-poly1305"))
			{
				return 16; // seSymmetricAEAD_CHACHA20_POLY1305
			}
			return -1;
		}
	}
}
