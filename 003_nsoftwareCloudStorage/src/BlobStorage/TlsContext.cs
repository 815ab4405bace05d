/*
 * Holds the negotiated state of one TLS connection, from SSL 3.0 through TLS 1.3, and the key
 * operations that depend on it. Version, cipher suite and HashIndex decide which digest, PRF
 * routine and Finished label are used, so SelectHashAlgorithm must run once the suite and version
 * are set. The role flag IsServer maps key material given in one fixed order onto ReadState and
 * WriteState. RSA, EC and DSA keys are read from certificate handles and used to encrypt, decrypt,
 * sign and verify handshake data. For export suites, a single 512-bit RSA key is generated once
 * per process and shared by every instance.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed class TlsContext
	{
		/// <summary>
		/// Role flag that decides which CipherState each key, MAC key or IV goes to; it defaults to
		/// the server role.
		/// </summary>
		public bool IsServer = true;
		public bool Resumed = false;
		public short Version;
		public short CipherSuiteId;
		public byte[] SessionId;
		public byte[] MasterSecret;
		public byte[] ClientRandom;
		public byte[] ServerRandom;
		public CertificateHandle2 Certificate;
		public CipherState ReadState = new CipherState();
		public CipherState WriteState = new CipherState();
		public CertificateHandle2 LocalCertificate = null;
		/// <summary>
		/// When hasPeerRsaKey is set, this key replaces the certificate's own RSA public key in
		/// GetRsaPublicParameters.
		/// </summary>
		private System.Security.Cryptography.RSAParameters peerRsaKey;
		public KeyExchangeContext PrivateKey;
		private bool hasPeerRsaKey = false;
		public byte[] Ticket;
		public byte[] SeedBytes;
		public byte[] DigestBytes;
		public byte[] ClientWriteKey;
		public byte[] ServerWriteKey;
		public byte[] ClientIv;
		public byte[] ServerIv;
		public int SignatureAlgorithm;
		public byte[] PreMasterSecret;
		public int VerifyAlgorithm;
		public bool IsClient;
		public int HashAlgorithm;
		public byte[] Finished;
		/// <summary>
		/// Selects the digest and PRF: 0 gives MD5SHA1, 1 gives SHA256 and 2 gives SHA384. Other
		/// values make ComputeDigest throw.
		/// </summary>
		public int HashIndex = 0;
		public bool IsSsl3()
		{
			// Version holds the protocol's major and minor bytes, so 768 is 0x0300. The TLS values
			// 769 through 772 follow the same pattern.
			return Version == 768;
		}

		public bool AtLeastTls10()
		{
			return Version >= 769;
		}

		public bool AtLeastTls11()
		{
			return Version >= 770;
		}

		public bool IsTls12()
		{
			return Version == 771;
		}

		public bool IsTls13()
		{
			return IsTls13Version(Version);
		}

		public CipherSuite SelectReadState(bool p)
		{
			// Passing true returns the write-side suite, not the read-side one.
			return p ? WriteState.Suite : ReadState.Suite;
		}

		public bool WriteKeyIsLarge()
		{
			return WriteState.IsActive();
		}

		public bool ReadKeyIsLarge()
		{
			return ReadState.IsActive();
		}

		public void SetPeerRsaKey(System.Security.Cryptography.RSAParameters p)
		{
			peerRsaKey = p;
			hasPeerRsaKey = true;
		}

		public int GetKeySize()
		{
			// A loaded key exchange key takes priority. Next, an export suite that needs a
			// temporary key reports 512 bits. Otherwise the modulus size of the certificate's RSA
			// key is used.
			if (PrivateKey != null)
			{
				return PrivateKey.Bits();
			}
			else if (NeedsBigKeyPath())
			{
				return 512;
			}
			else
			{
				try
				{
					System.Security.Cryptography.RSAParameters rsaParameters;
					if (IsServer)
					{
						rsaParameters = GetRsaPublicParameters(LocalCertificate);
					}
					else
					{
						rsaParameters = GetRsaPrivateParameters(Certificate);
					}

					// The modulus is read as a positive number, so a 256-byte modulus whose top
					// bit is set gives 2048.
					return (new BigNumber(1, rsaParameters.Modulus)).BitLength();
				}
				catch (System.Exception)
				{
					// Any failure to read the key, such as a certificate without an RSA key,
					// reports 0 rather than throwing.
					return 0;

				}
			}
		}

		/// <summary>
		/// p is the key for traffic the server sends: the server writes with it and the client
		/// reads with it. WriteSwapped does the reverse for client-sent traffic.
		/// </summary>
		public void WriteOverride(byte[] p, byte[] s)
		{
			if (IsServer)
			{
				WriteState.SetKey(p, s);
			}
			else
			{
				ReadState.SetKey(p, s);
			}
		}

		public void WriteSwapped(byte[] p, byte[] s)
		{
			if (IsServer)
			{
				ReadState.SetKey(p, s);
			}
			else
			{
				WriteState.SetKey(p, s);
			}
		}

		public void ExchangeRecords(byte[] p, byte[] s)
		{
			// The same split holds here and in ExchangeIvs: p protects server-to-client records
			// and s protects client-to-server records.
			if (IsServer)
			{
				ReadState.SetMacKey(s);
				WriteState.SetMacKey(p);
			}
			else
			{
				ReadState.SetMacKey(p);
				WriteState.SetMacKey(s);
			}
		}

		public void ExchangeIvs(byte[] p, byte[] s)
		{
			if (IsServer)
			{
				ReadState.SetFixedIv(s);
				WriteState.SetFixedIv(p);
			}
			else
			{
				ReadState.SetFixedIv(p);
				WriteState.SetFixedIv(s);
			}
		}

		public static bool IsTls13Version(int p)
		{
			return p == 772;
		}

		public void SelectHashAlgorithm()
		{
			// Must run after the suite and Version are known, because ComputeDigest and
			// PrfDispatch both branch on HashIndex.
			HashIndex = ReadState.Suite.GetPrfHash((int)Version);
		}

		public byte[] ComputeDigest(byte[] p)
		{
			switch (HashIndex)
			{
				case 2:
					return CipherFactory.CreateHash("SHA384").ComputeHash(p);
				case 1:
					return CipherFactory.CreateHash("SHA256").ComputeHash(p);
				case 0:
					return CipherFactory.CreateTlsHash("MD5SHA1").ComputeHash(p);
				default:
					throw new MailException(276, "Unsupported TLS version.");
			}
		}

		/// <summary>
		/// Builds the TLS 1.3 CertificateVerify content: 64 bytes of 0x20, a context string, one
		/// zero byte and the transcript digest. s is true when verifying the peer's message, and
		/// then the peer's role picks the context string.
		/// </summary>
		public byte[] ComputeVerifyData(byte[] p, bool s)
		{
			byte[] digest = ComputeDigest(p);


			ByteBuffer2 buffer = new ByteBuffer2();

			for (int index = 0; index < 64; index++)
			{
				buffer.AppendByte(32);
			}

			if (IsServer != s)
			{
				buffer.Append(ProtocolConstants.ServerCertificateVerifyContext);

			}
			else
			{
				buffer.Append(ProtocolConstants.ClientCertificateVerifyContext);

			}

			buffer.AppendByte(0);
			buffer.Append(digest);

			int algorithmToUse;
			if (s)
			{
				algorithmToUse = VerifyAlgorithm;
			}
			else
			{
				algorithmToUse = SignatureAlgorithm;
			}

			// For these two scheme codes the content is returned unhashed, so the signer receives
			// the whole message. Every other scheme hashes it with the hash named for that scheme.
			if (algorithmToUse == 2055 || algorithmToUse == 2056)
			{
				return buffer.ToArray();
			}
			else
			{
				string hash = HostNameMatcher.SchemeHashName(algorithmToUse);
				return CipherFactory.CreateHash(hash).ComputeHash(buffer.ToArray());
			}
		}

		/// <summary>
		/// p true gives the label of the peer's Finished message, so a server gets the client
		/// label. p false gives this side's own label.
		/// </summary>
		public byte[] SelectLabel(bool p)
		{
			if (p)
			{
				if (IsSsl3())
				{
					return IsServer ? ProtocolConstants.Ssl3ClientSender : ProtocolConstants.Ssl3ServerSender;
				}
				else
				{
					return IsServer ? ProtocolConstants.ClientFinishedLabel : ProtocolConstants.ServerFinishedLabel;
				}
			}
			else
			{
				if (IsSsl3())
				{
					return IsServer ? ProtocolConstants.Ssl3ServerSender : ProtocolConstants.Ssl3ClientSender;
				}
				else
				{
					return IsServer ? ProtocolConstants.ServerFinishedLabel : ProtocolConstants.ClientFinishedLabel;
				}
			}
		}

		/// <summary>
		/// Copies only session-level values, such as randoms, master secret, version and
		/// certificates. Cipher states, derived keys and the role flag stay as they are. The arrays
		/// are shared by reference, not cloned.
		/// </summary>
		public void CopyFrom(TlsContext p)
		{
			ClientRandom = p.ClientRandom;
			CipherSuiteId = p.CipherSuiteId;
			Resumed = p.Resumed;
			MasterSecret = p.MasterSecret;
			peerRsaKey = p.peerRsaKey;
			hasPeerRsaKey = p.hasPeerRsaKey;
			Certificate = p.Certificate;
			LocalCertificate = p.LocalCertificate;
			Version = p.Version;
			ServerRandom = p.ServerRandom;
			SessionId = p.SessionId;
			HashIndex = p.HashIndex;
		}

		public bool NeedsBigKeyPath()
		{
			// Only export suites can need a temporary key. It is needed when there is no
			// certificate, when the certificate's modulus is longer than 512 bits, or when reading
			// the key raises a CryptographicException.
			if (ReadState.Suite.IsExport())
			{
				if (Certificate != null)
				{
					try
					{
						System.Security.Cryptography.RSAParameters rsaParameters = GetRsaPrivateParameters(Certificate);

						return (new BigNumber(1, rsaParameters.Modulus)).BitLength() > 512;
					}
					catch (System.Security.Cryptography.CryptographicException)
					{
						return true;
					}
				}
				else return true;
			}
			else
			{
				return false;
			}
		}

		private static System.Security.Cryptography.RSAParameters defaultRsaParameters;
		private static object defaultRsaLock = new object();
		private static bool defaultRsaLoaded = false;

		public static System.Security.Cryptography.RSAParameters LoadDefaultRsaParameters()
		{
			// Uses double-checked locking, so concurrent first callers generate the key only once.
			// Every later call returns the same parameters, which include the private part because
			// true is passed on export.
			if (!defaultRsaLoaded)
			{
				lock (defaultRsaLock)
				{
					if (!defaultRsaLoaded)
					{
						System.Security.Cryptography.AsymmetricAlgorithm algorithm = (System.Security.Cryptography.AsymmetricAlgorithm)CipherFactory.CreateAsymmetric("RSA");
						CipherFactory.SetAsymmetricKeySize(ref algorithm, 512);
						defaultRsaParameters = (System.Security.Cryptography.RSAParameters)CipherFactory.ExportRsaParameters((System.Security.Cryptography.AsymmetricAlgorithm)algorithm, true);
						defaultRsaLoaded = true;
					}
				}
			}
			return defaultRsaParameters;
		}

		public byte[] DecryptWithSeed(byte[] p, byte[] s, byte[] u, int v)
		{
			// When s is empty, the seed is u alone. Otherwise it is s followed by u; for example,
			// 5 bytes of s and 32 of u give a 37-byte seed. v is passed through unchanged to
			// PrfDispatch.
			byte[] seed = u;
			if (s.Length != 0)
			{
				seed = ProtocolConstants.Concat(s, u);
			}
			return PrfDispatch(p, seed, v);
		}

		public byte[] PrfDispatch(byte[] p, byte[] s, int u)
		{
			// SSL 3.0 is checked before HashIndex, so an SSL 3.0 connection ignores the suite's
			// hash index.
			if (IsSsl3())
			{
				return PrfFunction.I(p, s, u);
			}
			else if (HashIndex == 1)
			{
				return PrfFunction.B(p, s, u);
			}
			else if (HashIndex == 2)
			{
				return PrfFunction.c(p, s, u);
			}
			else
			{
				return PrfFunction.E(p, s, u);
			}
		}

		public void EncryptPublicKey(byte[] p, MessageBuffer s)
		{
			CertificateHandle2 certificate = LocalCertificate;
			byte[] encrypted = null;
			// Only handles whose cN() returns 1 are accepted here; any other value throws.
			if (certificate.cN() == 1)
			{
				encrypted = CipherFactory.RsaEncrypt(GetRsaPublicParameters(certificate), p, false);
				int length = encrypted.Length;
				// From TLS 1.0 on, the ciphertext gets a two-byte length prefix; SSL 3.0 writes
				// the bare bytes. The offset expression evaluates to 0, so the whole ciphertext is
				// always written.
				if (AtLeastTls10())
				{
					s.WriteUInt16(length);
				}
				s.WriteRange(encrypted, encrypted.Length - length, length);
			}
			else
			{
				throw new MailException(278, "Public Key Encryption only supported with RSA certificates");
			}
		}

		public byte[] DecryptPrivateKey(byte[] p)
		{
			CertificateHandle2 certificate = Certificate;
			if (certificate.cN() == 1)
			{
				// Export suites that needed a temporary key decrypt with the shared 512-bit key
				// instead of the certificate's key. Afterwards, one leading zero byte is removed
				// from the result.
				System.Security.Cryptography.RSAParameters rsaParameters = NeedsBigKeyPath() ? LoadDefaultRsaParameters() : GetRsaPrivateParameters(certificate);
				return StripLeadingZero(CipherFactory.RsaDecrypt(rsaParameters, p, false));
			}
			else
			{
				throw new MailException(278, "Public Key Encryption only supported with RSA certificates");
			}
		}

		public async Task<bool> VerifySignatureAsync(byte[] p, byte[] s, string u)
		{
			// The PSS flag comes from SignatureAlgorithm and can be true only under TLS 1.3.
			return await VerifyWithCertificateAsync(LocalCertificate, p, s, u, IsPssAlgorithm((int)SignatureAlgorithm));
		}

		public async Task<bool> CheckSignatureAsync(byte[] p, byte[] s, string u, bool v)
		{
			return await VerifyWithCertificateAsync(LocalCertificate, p, s, u, v);
		}

		private async Task<bool> VerifyWithCertificateAsync(CertificateHandle2 p, byte[] s, byte[] u, string v, bool z)
		{
			// A value of 1 uses the RSA path, with v given as both hash names. Values 3 and 4 use
			// the EC path, and 4 passes an empty hash name. Anything else goes to the DSA reader,
			// which throws unless cN() returns 2.
			if (p.cN() == 1)
			{
				FipsCryptoFacade verifier = new FipsCryptoFacade();
				verifier.ImportRsaParameters(GetRsaPublicParameters(p));
				return verifier.VerifyRsaSignature(s, u, v, z, v, -1, true);
			}
			else if (p.cN() == 3)
			{
				return CipherFactory.VerifyHash(GetAsymmetricKey(p), u, s, v);
			}
			else if (p.cN() == 4)
			{
				return CipherFactory.VerifyHash(GetAsymmetricKey(p), u, s, "");
			}
			else
			{
				return CipherFactory.VerifyHash(GetDsaPublicParameters(p), u, s, v);
			}
		}

		public async Task<byte[]> SignDataAsync(byte[] p)
		{
			CertificateHandle2 certificate = Certificate;

			if (certificate.cN() == 1)

			{
				// The hash follows HashIndex, except under TLS 1.3, where the negotiated signature
				// scheme in VerifyAlgorithm names it.
				string hashName = "MD5SHA1";
				if (HashIndex == 1) hashName = "SHA256";
				if (HashIndex == 2) hashName = "SHA384";
				if (IsTls13())
				{
					hashName = HostNameMatcher.SchemeHashName(VerifyAlgorithm);
				}
				FipsCryptoFacade signer = new FipsCryptoFacade();
				System.Security.Cryptography.RSAParameters rsaParameters;
				// If the private parameters can't be read, the public ones are tried. The
				// completeness check below then decides whether there is enough to sign with.
				try
				{
					rsaParameters = GetRsaPrivateParameters(certificate);
				}
				catch (Exception)
				{
					rsaParameters = GetRsaPublicParameters(certificate);
				}
				// Signing goes ahead with the imported parameters when D and Modulus are both
				// present, or when P, Q and InverseQ all are. Otherwise the key must be loaded
				// from the certificate's handle.
				if ((rsaParameters.D == null || rsaParameters.Modulus == null) && (!(rsaParameters.P != null && rsaParameters.Q != null) || rsaParameters.InverseQ == null))
				{
					try
					{
						IntPtr keyHandle = IntPtr.Zero;

						if (Defaults.A() && certificate.cD() != IntPtr.Zero && (certificate.m() == 0 || certificate.m() == 1))
						{
							keyHandle = certificate.cD();
							signer.LoadRsaFromHandle(keyHandle);
						}
						else
						{
							throw new System.Security.Cryptography.CryptographicException("Unable to sign data (No private keys)");
						}
					}
					catch
					{
						// Any failure while loading from the handle, including the throw just
						// above, ends up as this same exception and message.
						throw new System.Security.Cryptography.CryptographicException("Unable to sign data (No private keys)");
					}


				}
				else signer.ImportRsaParameters(rsaParameters);

				return signer.SignRsaData(p, hashName, IsPssAlgorithm(VerifyAlgorithm), hashName, -1);
			}
			else if (certificate.cN() == 3)
			{
				string hashName = "MD5SHA1";
				if (HashIndex == 1) hashName = "SHA256";
				if (HashIndex == 2) hashName = "SHA384";
				if (IsTls13())
				{
					hashName = HostNameMatcher.SchemeHashName(VerifyAlgorithm);
				}
				EcPublicParams key = null;

				try
				{
					// The first read passes false and the retry passes true. If neither gives a
					// private key, the handle path below is the only remaining way to sign.
					key = (EcPublicParams)CertificateBuilder.ReadEcParameters(certificate, false);
				}
				catch (Exception)
				{
					key = (EcPublicParams)CertificateBuilder.ReadEcParameters(certificate, true);
				}
				if (!key.HasPrivateKey())
				{
					IntPtr keyHandle = IntPtr.Zero;
					try
					{
						if (Defaults.A() && certificate.cD() != IntPtr.Zero && (certificate.m() == 0 || certificate.m() == 1))
						{
							keyHandle = certificate.cD();
							FipsCryptoFacade handleSigner = new FipsCryptoFacade();
							handleSigner.LoadHmacFromHandle(keyHandle);
							return handleSigner.ProcessCipherBlock(p, 1);
						}
						else
						{
							throw new System.Security.Cryptography.CryptographicException("Unable to sign data (No private keys)");
						}
					}
					catch
					{
						throw new System.Security.Cryptography.CryptographicException("Unable to sign data (No private keys)");
					}
				}

				return CipherFactory.SignHash(key, p, hashName, false, null, 0, true);
			}
			else if (IsTls13() && certificate.cN() == 4)
			{
				return CipherFactory.SignHash(GetAsymmetricKey(certificate), p, "");
			}
			else
			{
				// The DSA signer returns r and s joined, and the first 20 bytes are taken as r. A
				// 40-byte result, for example, splits 20 and 20 before DER encoding.
				byte[] signature = CipherFactory.SignHash(GetDsaPrivateParameters(certificate), p, "SHA1");
				byte[] first = new byte[20];
				byte[] second = new byte[signature.Length - first.Length];
				Array.Copy(signature, 0, first, 0, first.Length);
				Array.Copy(signature, first.Length, second, 0, second.Length);
				return CipherFactory.EncodeDerSignature(first, second);
			}
		}

		private System.Security.Cryptography.RSAParameters GetRsaPrivateParameters(CertificateHandle2 p)
		{
			if (p == null) throw new MailException(278, "Have no Certificate to get private keys from");
			System.Security.Cryptography.RSAParameters rsaParameters;
			rsaParameters = new System.Security.Cryptography.RSAParameters();

			// The modulus and private exponent are always read. The CRT values and public exponent
			// are filled only when the provider also implements IItemAccessor; otherwise they stay
			// null.
			IItemProvider provider = (IItemProvider)p.cw();
			rsaParameters.Modulus = ToUnsignedBytes(provider.GetModulus());
			rsaParameters.D = ToUnsignedBytes(provider.GetPrivateExponent());
			if (provider is IItemAccessor)
			{
				IItemAccessor accessor = (IItemAccessor)provider;
				rsaParameters.Exponent = ToUnsignedBytes(accessor.GetPublicExponent());
				rsaParameters.P = ToUnsignedBytes(accessor.GetPrime1());
				rsaParameters.Q = ToUnsignedBytes(accessor.GetPrime2());
				rsaParameters.DP = ToUnsignedBytes(accessor.GetExponent1());
				rsaParameters.DQ = ToUnsignedBytes(accessor.GetExponent2());
				rsaParameters.InverseQ = ToUnsignedBytes(accessor.GetCoefficient());
			}
			return rsaParameters;
		}

		private System.Security.Cryptography.RSAParameters GetRsaPublicParameters(CertificateHandle2 p)
		{
			if (p != null && p.cN() == 1)
			{
				// A key set through SetPeerRsaKey wins over the certificate's key, but only for
				// handles whose cN() returns 1.
				if (hasPeerRsaKey) return peerRsaKey;
				IEntryProvider entry = (IEntryProvider)p.ct();
				System.Security.Cryptography.RSAParameters rsaParameters;
				rsaParameters = new System.Security.Cryptography.RSAParameters();
				// A handle without a public key entry yields parameters whose fields are all null,
				// not an exception.
				if (entry != null)
				{
					rsaParameters.Modulus = ToUnsignedBytes(entry.GetModulus());
					rsaParameters.Exponent = ToUnsignedBytes(entry.GetPublicExponent());
				}
				return rsaParameters;
			}
			else
			{
				throw new MailException(278, "No RSA Public Key Available");
			}
		}

		private System.Security.Cryptography.DSAParameters GetDsaPrivateParameters(CertificateHandle2 p)
		{
			if (p == null)
			{
				throw new MailException(278, "Have no Certificate to get private keys from");
			}
			IContainerProvider container = (IContainerProvider)p.cw();
			System.Security.Cryptography.DSAParameters dsaParameters;
			dsaParameters = new System.Security.Cryptography.DSAParameters();
			IRequestBuilder domain = null;
			// A handle without a key container yields empty DSA parameters; a container without
			// domain parameters leaves P, G and Q null.
			if (container != null)
			{
				dsaParameters.X = ToUnsignedBytes(container.GetX());
				domain = container.GetParameters();
			}
			if (domain != null)
			{
				dsaParameters.P = ToUnsignedBytes(domain.GetP());
				dsaParameters.G = ToUnsignedBytes(domain.GetG());
				dsaParameters.Q = ToUnsignedBytes(domain.GetQ());
			}
			return dsaParameters;
		}

		private System.Security.Cryptography.DSAParameters GetDsaPublicParameters(CertificateHandle2 p)
		{
			if (p != null && p.cN() == 2)
			{
				IRequestSource source = (IRequestSource)p.ct();
				if (source != null)
				{
					System.Security.Cryptography.DSAParameters dsaParameters;
					dsaParameters = new System.Security.Cryptography.DSAParameters();
					IRequestBuilder domain = null;
					if (source != null)
					{
						dsaParameters.Y = ToUnsignedBytes(source.GetY());
						domain = source.GetParameters();
					}
					if (domain != null)
					{
						dsaParameters.P = ToUnsignedBytes(domain.GetP());
						dsaParameters.G = ToUnsignedBytes(domain.GetG());
						dsaParameters.Q = ToUnsignedBytes(domain.GetQ());
					}
					return dsaParameters;
				}
			}
			throw new MailException(278, "No DSA Public Key Available");
		}

		private EcPublicParams GetAsymmetricKey(CertificateHandle2 p)
		{
			if (p.cN() == 4)
				return (EcPublicParams)CertificateBuilder.GetEdParameters(p);
			else
				return (EcPublicParams)CertificateBuilder.GetEcParameters(p);
		}

		private byte[] ToUnsignedBytes(BigNumber p)
		{
			// Null maps to null, so an absent key component stays absent. Other values are re-read
			// as positive numbers, and one leading zero byte, if there is one, is removed.
			if (p == null)
			{
				return null;
			}
			else
				return StripLeadingZero(new BigNumber(1, p.ToUnsignedByteArray()).ToUnsignedByteArray());
		}

		/// <summary>
		/// Removes at most one zero byte; for example, 00 00 7F becomes 00 7F. The input must have
		/// at least one byte, because p[0] is read without a length check.
		/// </summary>
		public static byte[] StripLeadingZero(byte[] p)
		{
			if (p[0] == 0)
			{
				byte[] stripped = new byte[p.Length - 1];
				Array.Copy(p, 1, stripped, 0, stripped.Length);
				return stripped;
			}
			else return p;
		}

		private bool IsPssAlgorithm(int p)
		{
			// Before TLS 1.3 this is always false, whatever code is passed.
			return IsTls13() ? ((p == 2052 || p == 2053 || p == 2054)) : false;
		}

		// ---- the names the ClientHandshake pieces call these members by
		public byte[] img { get { return ClientRandom; } set { ClientRandom = value; } }
		/// <summary>
		/// Read-only views over the fields above. img, imt and t also write through to
		/// ClientRandom, HashAlgorithm and Resumed.
		/// </summary>
		public byte[] X { get { return MasterSecret; } }
		public byte[] w { get { return SeedBytes; } }
		public short q { get { return Version; } }
		public int imt { get { return HashAlgorithm; } set { HashAlgorithm = value; } }
		public bool t { get { return Resumed; } set { Resumed = value; } }
		/// <summary>
		/// Exposes the ReadState object itself, not a copy, so changes made through e affect this
		/// context.
		/// </summary>
		public CipherState e { get { return ReadState; } }
		public bool n() { return ReadState.IsActive(); }
		public bool r() { return AtLeastTls11(); }
		public bool T() { return AtLeastTls10(); }
		// a HelloRetryRequest was received (TLS 1.3)
		public bool ims;
		// the client's side (as IsServer is set)
		public bool M { get { return IsServer; } }
		// the TLS 1.3 CertificateRequest's context
		public byte[] CertificateRequestContext;
	}
}
