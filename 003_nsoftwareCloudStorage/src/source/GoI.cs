namespace cs220U
{
	/// <summary>
	/// This holds the keys for one direction and level: the secret qdi, the AEAD key w, the IV L,
	/// the header protection key qdj and their transforms.
	/// </summary>
	internal sealed class Goi
	{
		private Goi()
		{
		}

		/// <summary>
		/// This makes the header protection mask from a sample. For ChaCha, sample bytes 0–3 are
		/// the counter and 4–15 the nonce, and the mask is five encrypted zero bytes. For AES, the
		/// sample is encrypted in ECB mode.
		/// </summary>
		public byte[] N(byte[] sample)
		{
			if (GFe.paa && this.cipher.Po() == 4867)
			{
				throw new GFF("ChaCha is not supported in FIPS compliance mode.");
			}
			if (this.cipher.Po() == 4867)
			{
				long counter = GFh.cX(sample, 0, 4, true);
				byte[] nonce = GFh.C(sample, 4, 12);
				((Gek)this.headerTransform).N(this.qdj, nonce, counter);
				sample = new byte[5];
			}
			return this.headerTransform.TransformFinalBlock(sample, 0, sample.Length);
		}

		public byte[] M(byte[] data, byte[] header, byte[] nonce, byte[] tag)
		{
			this.cipher.N(nonce, header, tag);
			return this.cipher.v(data);
		}

		public byte[] E(byte[] data, byte[] header, byte[] nonce)
		{
			this.cipher.N(nonce, header, null);
			return this.cipher.Q(data);
		}

		/// <summary>
		/// A null suite means initial keys: a 16-byte key, hash id 3, a 12-byte IV and AES-128-GCM.
		/// Key, IV and header key all derive from the one secret under different labels.
		/// </summary>
		public static Goi H(byte[] secret, Gxo suite)
		{
			Goi keys = new Goi();
			int keyLength = (suite == null) ? 16 : suite.u();
			int hashId = (suite == null) ? 3 : suite.PK();
			int ivLength = (suite == null) ? 12 : suite.G();
			keys.qdi = secret;
			keys.w = Goi.K(hashId, secret, "quic key", keyLength);
			keys.L = Goi.K(hashId, secret, "quic iv", ivLength);
			keys.qdj = Goi.K(hashId, secret, "quic hp", keyLength);
			int suiteId = (suite == null) ? 4865 : suite.Po();
			if (suiteId == 4865 || suiteId == 4866)
			{
				System.Security.Cryptography.SymmetricAlgorithm aes = Gej.H("AES");
				aes.Mode = System.Security.Cryptography.CipherMode.ECB;
				aes.KeySize = keyLength * 8;
				aes.Key = keys.qdj;
				keys.headerTransform = aes.CreateEncryptor();
				// A 16-byte key selects AES-128-GCM, and any other length selects AES-256-GCM.
				keys.cipher = ((keyLength == 16) ? Goi.C() : Goi.v());
				keys.cipher.N(keys.w, GFe.X);
			}
			else
			{
				if (suiteId != 4867)
				{
					throw new GFF(202, "Unsupported cipher: " + suite.PN());
				}
				System.Security.Cryptography.SymmetricAlgorithm chacha = Gej.H("chacha20");
				chacha.KeySize = keyLength * 8;
				chacha.Key = keys.qdj;
				keys.headerTransform = chacha.CreateEncryptor();
				keys.cipher = Goi.S();
				keys.cipher.N(keys.w, GFe.X);
			}
			return keys;
		}

		/// <summary>
		/// The next secret has the same length as the current one. The header protection key and
		/// transform carry over unchanged; only the packet keys rotate.
		/// </summary>
		public static Goi E(Goi current)
		{
			byte[] nextSecret = Goi.K(current.cipher.PK(), current.qdi, "quic ku", current.qdi.Length);
			Goi next = Goi.H(nextSecret, current.cipher);
			next.qdj = GFh.a(current.qdj);
			next.headerTransform = current.headerTransform;
			return next;
		}

		public static byte[] K(int hashId, byte[] secret, string label, int length)
		{
			return Gxo.E(hashId, secret, GFh.CM(label), GFe.X, length, GxL.ppz);
		}

		public static Gxo C()
		{
			Gxo suite = new Gxo("TLS_AES_128_GCM_SHA256", 4865, 0, 3, "AES-GCM", 128, 1, 0, 772);
			suite.K(true);
			return suite;
		}

		public static Gxo v()
		{
			Gxo suite = new Gxo("TLS_AES_256_GCM_SHA384", 4866, 0, 4, "AES-GCM", 256, 1, 0, 772);
			suite.K(true);
			return suite;
		}

		public static Gxo S()
		{
			Gxo suite = new Gxo("TLS_CHACHA20_POLY1305_SHA256 ", 4867, 0, 3, "CHACHA20-POLY1305", 256, 1, 0, 772);
			suite.K(false);
			return suite;
		}

		public byte[] qdi = GFe.X;

		public byte[] w = GFe.X;

		public byte[] L = GFe.X;

		public byte[] qdj = GFe.X;

		/// <summary>
		/// This stays -1 until Goh.b records a packet number.
		/// </summary>
		public long qdk = -1L;

		private System.Security.Cryptography.ICryptoTransform headerTransform = null;

		private Gxo cipher = null;
	}
}
