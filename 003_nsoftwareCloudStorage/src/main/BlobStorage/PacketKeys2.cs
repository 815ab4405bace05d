/*
 * Holds one direction's packet protection derived from a traffic secret: a packet key and IV for
 * the cipher suite, and a header-protection key driving a separate AES-ECB or ChaCha20 transform.
 * CreateKeys is the only way to build an instance, and UpdateKeys derives the next generation from
 * the stored secret. packetNumber starts at -1 and is set by the owning connection.
 */
namespace BlobStorage
{
	internal sealed class PacketKeys2
	{
		private const int CipherAes128Gcm = 4865;
		private const int CipherAes256Gcm = 4866;
		private const int CipherChaCha20 = 4867;

		public byte[] secret = new byte[]{};
		public byte[] key = new byte[]{};
		public byte[] iv = new byte[]{};
		public byte[] headerProtectionKey = new byte[]{};
		public long packetNumber = -1;
	
		private System.Security.Cryptography.ICryptoTransform headerProtection = null;
		private CipherSuite cipherSuite = null;

		private PacketKeys2()
		{
		}

		public byte[] EncryptPayload(byte[] c)
		{
			// In FIPS mode (Defaults.bce), a ChaCha20 suite is refused before any work is done.
			if(Defaults.bce && cipherSuite.Kt() == CipherChaCha20)
				throw new MailException("ChaCha is not supported in FIPS compliance mode.");

			if(cipherSuite.Kt() == CipherChaCha20)
			{
				// For ChaCha20, the first four bytes of c give the counter and StringUtil.a(c, 4,
				// 12) gives the nonce. The transform then runs over five new bytes instead of over
				// c, while the AES path encrypts c itself.
				long counter = StringUtil.x(c, 0, 4, true);
				byte[] nonce = StringUtil.a(c, 4, 12);

				((WideEncryptor)headerProtection).Reinitialize(headerProtectionKey, nonce, counter);
			
				c = new byte[5];
			}

			return headerProtection.TransformFinalBlock(c, 0, (int)c.Length);
		}

		public byte[] TransformWithAad(byte[] c, byte[] d, byte[] e, byte[] f)
		{	
			cipherSuite.B(e, d, f);

			return cipherSuite.D(c);
		}
		
		public byte[] TransformWithoutAad(byte[] c, byte[] d, byte[] e)
		{	
			cipherSuite.B(e, d, null);

			return cipherSuite.r(c);
		}
		
		public static PacketKeys2 CreateKeys(byte[] c, CipherSuite d)
		{
			PacketKeys2 e = new PacketKeys2();

			// With no suite, as for initial keys, the defaults are a 16-byte key, hash id 3, a
			// 12-byte IV and AES-128-GCM. The header-protection key uses the same length as the
			// packet key.
			int f = d == null ? 16 : d.pK();
			int g = d == null ? 3 : d.pd();
			int ivLength = d == null ? 12 : d.pN();

			e.secret = c;
			e.key = ExpandLabel(g, c, "quic key", f);
			e.iv = ExpandLabel(g, c, "quic iv", ivLength);
			e.headerProtectionKey = ExpandLabel(g, c, "quic hp", f);

			int i = d == null ? CipherAes128Gcm : d.Kt();
		
			if(i == CipherAes128Gcm || i == CipherAes256Gcm)
			{
				System.Security.Cryptography.SymmetricAlgorithm j = CipherFactory.G("AES");

				j.Mode = System.Security.Cryptography.CipherMode.ECB;
				j.KeySize = f * 8;
				j.Key = e.headerProtectionKey;
				e.headerProtection = j.CreateEncryptor();
				// Key length picks the suite: 16 bytes gives AES-128-GCM, anything else
				// AES-256-GCM.
				e.cipherSuite = (f == 16 ? CreateAes128Suite() : CreateAes256Suite());
				e.cipherSuite.a(e.key, new byte[]{});
				return e;
			}
			else if(i == CipherChaCha20)
			{
				System.Security.Cryptography.SymmetricAlgorithm k = CipherFactory.G("chacha20");

				k.KeySize = f * 8;
				k.Key = e.headerProtectionKey;
				e.headerProtection = k.CreateEncryptor();
				e.cipherSuite = CreateChaChaSuite();
				e.cipherSuite.a(e.key, new byte[]{});
				return e;
			}
			else
			{
				// Reached only with a non-null d, since a null suite always selects AES-128-GCM.
				throw new MailException(202, "Unsupported cipher: "+d.pz());
			}	
		}

	//	Update the keys and iv in offset.
	//	Secret remains the same
        	public static PacketKeys2 UpdateKeys(PacketKeys2 c)
        	{
            		// The next secret is expanded from the current one with the same length. The
            		// header-protection key and transform are taken from c, so only the packet key
            		// and IV change.
            		byte[] d = ExpandLabel(c.cipherSuite.pd(), c.secret, "quic ku", c.secret.Length);
            		PacketKeys2 e = CreateKeys(d, c.cipherSuite);
	    		e.headerProtectionKey = StringUtil.o(c.headerProtectionKey);
	    		e.headerProtection = c.headerProtection;
            		return e;
       	}
		
		public static byte[] ExpandLabel(int c, byte[] d, string e, int f)
		{
			return CipherSuite.a(c, d, StringUtil.Pd(e), new byte[]{}, f, ProtocolConstants.Pg);
		}
		
		public static CipherSuite CreateAes128Suite() 
		{
			CipherSuite c = new CipherSuite("TLS_AES_128_GCM_SHA256", CipherAes128Gcm, 0, 3, "AES-GCM", 128, 1, 0, 772);
			
			c.c(true);
			
			return c;
		}
	
		public static CipherSuite CreateAes256Suite() 
		{
			CipherSuite c = new CipherSuite("TLS_AES_256_GCM_SHA384", CipherAes256Gcm, 0, 4, "AES-GCM", 256, 1, 0, 772);
	
			c.c(true);
			
			return c;
		}
	
		public static CipherSuite CreateChaChaSuite() 
		{
			CipherSuite c = new CipherSuite("TLS_CHACHA20_POLY1305_SHA256 ", CipherChaCha20, 0, 3, "CHACHA20-POLY1305", 256, 1, 0, 772);
	
			c.c(false);
			
			return c;
		}
	}
}
