using System;
using System.Numerics;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The state of one TLS handshake/session: randoms, version, secrets, the read (qgo) and write (Y)
	/// directions, the key exchange and the certificates, with the PRF, transcript hash and signatures.
	/// </summary>
	internal sealed class TlsSessionState
	{
		public TlsRecordContext ReadContext = new TlsRecordContext();   // read
		public TlsRecordContext WriteContext = new TlsRecordContext();     // write
		public TlsKeyExchange KeyExchange = null;
		public short Version = 771;           // negotiated version
		public short OfferedVersion = 771;         // highest version offered
		public byte[] ClientRandom = null;         // client random
		public byte[] ServerRandom = null;         // server random
		public byte[] SessionId = null;         // session id
		public byte[] MasterSecret = null;         // master secret
		public byte[] Cookie = null;         // TLS 1.3 cookie
		public byte[] CertificateRequestContext = null;         // certificate request context
		public byte[] PreSharedKey = null;         // pre-shared key
		public byte[] ExporterMasterSecret = null;         // exporter master secret
		public byte[] ResumptionMasterSecret = null;       // resumption master secret
		public byte[] ClientApplicationKey = null;       // client application key
		public byte[] ClientApplicationIv = null;         // client application iv
		public byte[] ServerApplicationKey = null;         // server application key
		public byte[] ServerApplicationIv = null;       // server application iv
		public bool HelloRetryRequestSeen = false;          // hello retry request seen
		public bool IsClient = false;        // client side
		public bool CertificateRequested = false;        // certificate requested
		public CertificateHandle PeerCertificate = null;    // peer certificate
		public CertificateHandle LocalCertificate = null;    // local certificate
		public int HandshakeHash = 0;             // handshake hash: 0 default, 1 SHA256, 2 SHA384
		public int PeerSignatureScheme = 0;             // peer signature scheme
		public int LocalSignatureScheme = 0;             // local signature scheme
		public int RetryGroup = 0;             // group asked by a hello retry request

		private RSAParameters serverRsaKey;
		private bool hasServerRsaKey = false;

		public TlsSessionState()
		{
			this.ClientRandom = new byte[32];
			this.ServerRandom = new byte[32];
		}

		public static bool IsTls13Version(int version)
		{
			return version == 772;
		}

		// big-endian bytes without leading zeros
		public static byte[] StripLeadingZeros(byte[] value)
		{
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0) start++;
			return ByteSlicer.T(value, start, value.Length - start);
		}

		// the temporary RSA key a server sends in a ServerKeyExchange
		private static RSAParameters defaultRsa;
		private static bool defaultRsaMade = false;
		public static RSAParameters DefaultRsaKey()
		{
			lock (typeof(TlsSessionState))
			{
				if (!defaultRsaMade)
				{
					using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
					{
						defaultRsa = rsa.ExportParameters(true);
					}
					defaultRsaMade = true;
				}
				return defaultRsa;
			}
		}

		// ---- version checks
		public bool IsSsl3() { return this.Version == 768; }                       // SSL 3.0
		public bool IsTls() { return this.Version >= 769; }                       // TLS
		public bool HasExplicitIv() { return this.Version >= 770; }                       // explicit CBC IV
		public bool IsTls12() { return this.Version == 771; }                       // TLS 1.2
		public bool IsTls13() { return IsTls13Version(this.Version); }                       // TLS 1.3
		public bool IsExportSuite() { return this.ReadContext.t != null && this.ReadContext.t.U() < 16; }  // export suite

		// ---- directions
		public bool IsReadActive() { return this.ReadContext.active; }
		public bool IsWriteActive() { return this.WriteContext.active; }

		// take the negotiated state of a new handshake
		public void TakeNegotiated(TlsSessionState other)
		{
			this.Version = other.Version;
			this.SessionId = other.SessionId;
			this.MasterSecret = other.MasterSecret;
			this.ClientRandom = other.ClientRandom;
			this.ServerRandom = other.ServerRandom;
			this.PeerCertificate = other.PeerCertificate;
			this.ReadContext = other.ReadContext;
			this.WriteContext = other.WriteContext;
			this.KeyExchange = other.KeyExchange;
			this.HandshakeHash = other.HandshakeHash;
		}

		// the cipher of the client (sending as client) or server direction
		public CipherNames DirectionCipher(bool sending)
		{
			return (sending == this.IsClient) ? this.WriteContext.t : this.ReadContext.t;
		}

		// select the handshake hash from the cipher suite
		public void SelectHandshakeHash()
		{
			CipherNames cipher = this.ReadContext.t ?? this.WriteContext.t;
			this.HandshakeHash = 0;
			if (cipher != null && (this.IsTls12() || this.IsTls13()))
			{
				string hash = cipher.pL();
				this.HandshakeHash = hash == "SHA384" ? 2 : 1;
			}
		}

		private CipherNames ClientCipher() { return this.IsClient ? this.WriteContext.t : this.ReadContext.t; }
		private CipherNames ServerCipher() { return this.IsClient ? this.ReadContext.t : this.WriteContext.t; }

		// client write key and iv
		public void SetClientKey(byte[] key, byte[] iv)
		{
			ClientCipher().a(key, iv);
		}

		// server write key and iv
		public void SetServerKey(byte[] key, byte[] iv)
		{
			ServerCipher().a(key, iv);
		}

		// client and server MAC (TLS 1.3: finished) keys
		public void SetMacKeys(byte[] clientKey, byte[] serverKey)
		{
			ClientCipher().macKey = clientKey;
			ServerCipher().macKey = serverKey;
		}

		// client and server fixed IVs of AEAD suites
		public void SetFixedIvs(byte[] clientIv, byte[] serverIv)
		{
			TlsRecordContext client = this.IsClient ? this.WriteContext : this.ReadContext;
			TlsRecordContext server = this.IsClient ? this.ReadContext : this.WriteContext;
			client.SetFixedIv(clientIv);
			server.SetFixedIv(serverIv);
			client.t.SetIv(clientIv);
			server.t.SetIv(serverIv);
		}

		// key exchange strength in bits
		public int KeyExchangeBits()
		{
			if (this.KeyExchange != null) return this.KeyExchange.Bits();
			if (this.PeerCertificate != null) return this.PeerCertificate.KeyBits();
			return 0;
		}

		// Finished label
		public byte[] FinishedLabel(bool sending)
		{
			bool client = sending == this.IsClient;
			if (this.IsSsl3())
			{
				return client ? new byte[] { 0x43, 0x4C, 0x4E, 0x54 } : new byte[] { 0x53, 0x52, 0x56, 0x52 };
			}
			return ByteSlicer.ToBytes(client ? "client finished" : "server finished");
		}

		// ---- hashes and PRF

		private string HandshakeHashName()
		{
			return this.HandshakeHash == 2 ? "SHA384" : (this.HandshakeHash == 1 ? "SHA256" : "MD5SHA1");
		}

		private static byte[] Hash(string name, byte[] data)
		{
			if (name == "MD5SHA1")
			{
				using (MD5 md5 = MD5.Create())
				using (SHA1 sha1 = SHA1.Create())
				{
					return HostNameMatcher.Concat(md5.ComputeHash(data), sha1.ComputeHash(data));
				}
			}
			using (HashAlgorithm hash = HashHelper.CreateHash(name))
			{
				return hash.ComputeHash(data);
			}
		}

		// transcript hash of the handshake messages
		public byte[] TranscriptHash(byte[] messages)
		{
			return Hash(HandshakeHashName(), messages);
		}

		// TLS 1.3 CertificateVerify content hash (RFC 8446, 4.4.3)
		public byte[] CertificateVerifyHash(byte[] messages, bool sending)
		{
			byte[] transcript = this.TranscriptHash(messages);
			bool server = sending != this.IsClient;
			byte[] pad = new byte[64];
			for (int i = 0; i < 64; i++) pad[i] = 0x20;
			byte[] context = ByteSlicer.ToBytes(server ? "TLS 1.3, server CertificateVerify" : "TLS 1.3, client CertificateVerify");
			byte[] content = HostNameMatcher.Concat(pad, HostNameMatcher.Concat(context, new byte[1]), transcript);
			return Hash(HostNameMatcher.SchemeHashName(sending ? this.LocalSignatureScheme : this.PeerSignatureScheme), content);
		}

		// PRF(secret, label, seed) of the negotiated version
		public byte[] Prf(byte[] secret, byte[] label, byte[] seed, int length)
		{
			return this.Prf(secret, HostNameMatcher.Concat(label, seed), length);
		}

		public byte[] Prf(byte[] secret, byte[] seed, int length)
		{
			if (this.IsSsl3())
			{
				return Ssl3Prf(secret, seed, length);
			}
			if (this.HandshakeHash == 0)
			{
				int half = (secret.Length + 1) / 2;
				byte[] md5 = PHash("HMACMD5", ByteSlicer.T(secret, 0, half), seed, length);
				byte[] sha1 = PHash("HMACSHA1", ByteSlicer.T(secret, secret.Length - half, half), seed, length);
				for (int i = 0; i < length; i++) md5[i] ^= sha1[i];
				return md5;
			}
			return PHash(this.HandshakeHash == 2 ? "HMACSHA384" : "HMACSHA256", secret, seed, length);
		}

		private static byte[] PHash(string algorithm, byte[] secret, byte[] seed, int length)
		{
			byte[] result = new byte[length];
			using (HMAC hmac = HMAC.Create(algorithm))
			{
				hmac.Key = secret;
				byte[] a = seed;
				int offset = 0;
				while (offset < length)
				{
					a = hmac.ComputeHash(a);
					byte[] block = hmac.ComputeHash(HostNameMatcher.Concat(a, seed));
					int count = Math.Min(block.Length, length - offset);
					Array.Copy(block, 0, result, offset, count);
					offset += count;
				}
			}
			return result;
		}

		private static byte[] Ssl3Prf(byte[] secret, byte[] seed, int length)
		{
			byte[] result = new byte[length];
			using (MD5 md5 = MD5.Create())
			using (SHA1 sha1 = SHA1.Create())
			{
				int offset = 0;
				for (int i = 0; offset < length; i++)
				{
					byte[] salt = new byte[i + 1];
					for (int j = 0; j <= i; j++) salt[j] = (byte)('A' + i);
					byte[] inner = sha1.ComputeHash(HostNameMatcher.Concat(salt, secret, seed));
					byte[] block = md5.ComputeHash(HostNameMatcher.Concat(secret, inner));
					int count = Math.Min(block.Length, length - offset);
					Array.Copy(block, 0, result, offset, count);
					offset += count;
				}
			}
			return result;
		}

		// ---- RSA key exchange and signatures

		public void SetServerRsaKey(RSAParameters key)
		{
			this.serverRsaKey = key;
			this.hasServerRsaKey = true;
		}

		// encrypt the pre-master secret to the server's key and write it to the ClientKeyExchange
		public void WritePreMasterSecret(byte[] preMasterSecret, PacketBuffer message)
		{
			RSAParameters key = this.hasServerRsaKey ? this.serverRsaKey : this.PeerCertificate.GetRsaPublicKey();
			byte[] encrypted;
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.ImportParameters(key);
				encrypted = rsa.Encrypt(preMasterSecret, false);
			}
			if (this.IsTls())
			{
				message.WriteUInt16(encrypted.Length);
			}
			message.WriteBytes(encrypted);
		}

		// decrypt an RSA encrypted pre-master secret with the local key
		public byte[] DecryptPreMasterSecret(byte[] encrypted)
		{
			RSA rsa = this.hasServerRsaKey ? null : this.LocalCertificate.GetRsaPrivateKey();
			if (rsa == null)
			{
				RSACryptoServiceProvider temp = new RSACryptoServiceProvider();
				temp.ImportParameters(this.serverRsaKey);
				rsa = temp;
			}
			return ((RSACryptoServiceProvider)rsa).Decrypt(encrypted, false);
		}

		// sign a hash with the local key
		public byte[] Sign(byte[] hash)
		{
			RSAParameters key = this.LocalCertificate.GetRsaPrivateParameters();
			return RsaSign(key, hash);
		}

		// verify a peer signature over a hash
		public bool VerifySignature(byte[] hash, byte[] signature, string hashName)
		{
			return this.VerifySignature(hash, signature, hashName, (this.IsTls13() || this.IsTls12()) && this.PeerSignatureScheme >= 0x0804 && this.PeerSignatureScheme <= 0x080B);
		}

		public bool VerifySignature(byte[] hash, byte[] signature, string hashName, bool isPss)
		{
			if (this.PeerCertificate == null)
			{
				return false;
			}
			if (this.PeerCertificate.aZ() == 1)
			{
				return RsaVerify(this.PeerCertificate.GetRsaPublicKey(), hash, signature, hashName, isPss);
			}
			return this.PeerCertificate.VerifyEcdsa(hash, signature);
		}

		// ---- RSA with PKCS#1 v1.5 and PSS encodings (RFC 8017)

		private static readonly byte[] Sha1Prefix = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x0E, 0x03, 0x02, 0x1A, 0x05, 0x00, 0x04, 0x14 };
		private static readonly byte[] Sha256Prefix = { 0x30, 0x31, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
		private static readonly byte[] Sha384Prefix = { 0x30, 0x41, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 };
		private static readonly byte[] Sha512Prefix = { 0x30, 0x51, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 };

		private static byte[] DigestInfo(byte[] hash)
		{
			switch (hash.Length)
			{
			case 20: return HostNameMatcher.Concat(Sha1Prefix, hash);
			case 32: return HostNameMatcher.Concat(Sha256Prefix, hash);
			case 48: return HostNameMatcher.Concat(Sha384Prefix, hash);
			case 64: return HostNameMatcher.Concat(Sha512Prefix, hash);
			}
			return hash;   // MD5SHA1: no DigestInfo
		}

		private static byte[] RsaSign(RSAParameters key, byte[] hash)
		{
			byte[] digestInfo = DigestInfo(hash);
			int k = key.Modulus.Length;
			byte[] em = new byte[k];
			em[1] = 1;
			for (int i = 2; i < k - digestInfo.Length - 1; i++) em[i] = 0xFF;
			Array.Copy(digestInfo, 0, em, k - digestInfo.Length, digestInfo.Length);
			BigInteger s = BigInteger.ModPow(TlsKeyExchange.ToInteger(em), TlsKeyExchange.ToInteger(key.D), TlsKeyExchange.ToInteger(key.Modulus));
			return TlsKeyExchange.ToBytes(s, k);
		}

		private static bool RsaVerify(RSAParameters key, byte[] hash, byte[] signature, string hashName, bool isPss)
		{
			int k = key.Modulus.Length;
			BigInteger n = TlsKeyExchange.ToInteger(key.Modulus);
			BigInteger s = TlsKeyExchange.ToInteger(signature);
			if (s >= n)
			{
				return false;
			}
			byte[] em = TlsKeyExchange.ToBytes(BigInteger.ModPow(s, TlsKeyExchange.ToInteger(key.Exponent), n), k);
			if (isPss)
			{
				return PssVerify(em, hash, hashName, ModulusBits(key.Modulus) - 1);
			}
			byte[] digestInfo = DigestInfo(hash);
			byte[] expected = new byte[k];
			expected[1] = 1;
			for (int i = 2; i < k - digestInfo.Length - 1; i++) expected[i] = 0xFF;
			Array.Copy(digestInfo, 0, expected, k - digestInfo.Length, digestInfo.Length);
			return ByteSlicer.AreEqual(em, expected);
		}

		private static int ModulusBits(byte[] modulus)
		{
			int start = 0;
			while (start < modulus.Length && modulus[start] == 0) start++;
			int bits = (modulus.Length - start) * 8;
			for (int top = modulus[start]; (top & 0x80) == 0; top <<= 1) bits--;
			return bits;
		}

		// EMSA-PSS-VERIFY with MGF1 of the same hash and a salt as long as the hash
		private static bool PssVerify(byte[] encoded, byte[] hash, string hashName, int emBits)
		{
			int emLen = (emBits + 7) / 8;
			byte[] em = ByteSlicer.T(encoded, encoded.Length - emLen, emLen);
			int hLen = hash.Length;
			if (emLen < 2 * hLen + 2 || em[emLen - 1] != 0xBC)
			{
				return false;
			}
			byte[] maskedDb = ByteSlicer.T(em, 0, emLen - hLen - 1);
			byte[] h = ByteSlicer.T(em, emLen - hLen - 1, hLen);
			byte[] mask = new byte[maskedDb.Length];
			int offset = 0;
			for (int counter = 0; offset < mask.Length; counter++)
			{
				byte[] c = { (byte)(counter >> 24), (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter };
				byte[] block = Hash(hashName, HostNameMatcher.Concat(h, c));
				int count = Math.Min(block.Length, mask.Length - offset);
				Array.Copy(block, 0, mask, offset, count);
				offset += count;
			}
			for (int i = 0; i < maskedDb.Length; i++) maskedDb[i] ^= mask[i];
			maskedDb[0] &= (byte)(0xFF >> (8 * emLen - emBits));
			int separator = maskedDb.Length - hLen - 1;
			for (int i = 0; i < separator; i++)
			{
				if (maskedDb[i] != 0) return false;
			}
			if (maskedDb[separator] != 1)
			{
				return false;
			}
			byte[] salt = ByteSlicer.T(maskedDb, separator + 1, hLen);
			byte[] check = Hash(hashName, HostNameMatcher.Concat(new byte[8], hash, salt));
			return ByteSlicer.AreEqual(check, h);
		}
	}
}
