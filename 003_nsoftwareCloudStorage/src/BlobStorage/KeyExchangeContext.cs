namespace BlobStorage
{
	/// <summary>
	/// A key exchange of the async TLS engine (finite-field or elliptic-curve Diffie-Hellman, a TLS 1.3 key share),
	/// done by TlsConnection's TlsKeyExchange / TlsEcdhKeyExchange.
	/// </summary>
	internal sealed class KeyExchangeContext : IDhKeyExchange
	{
		private TlsKeyExchange exchange;

		private KeyExchangeContext(TlsKeyExchange exchange)
		{
			this.exchange = exchange;
		}

		// an elliptic-curve exchange
		public static KeyExchangeContext CreateEllipticCurve()
		{
			return new KeyExchangeContext(TlsKeyExchange.CreateEllipticCurve());
		}

		// a finite-field exchange
		public static KeyExchangeContext CreateFiniteField()
		{
			return new KeyExchangeContext(TlsKeyExchange.CreateFiniteField());
		}

		private TlsEcdhKeyExchange Ec()
		{
			TlsEcdhKeyExchange ec = exchange as TlsEcdhKeyExchange;
			if (ec == null)
			{
				throw new MailException(276, "Not an elliptic-curve key exchange.");
			}
			return ec;
		}

		public override void B(int group, bool generate)
		{
			Ec().a(group, generate);
		}

		public override void B()
		{
			Ec().T();
		}

		public override void o(EcPublicParams key)
		{
			Ec().a(IDhKeyExchange.c(key.M), false);
			byte[] point = new byte[1 + key.E.Length + key.fky.Length];
			point[0] = 4;
			System.Array.Copy(key.E, 0, point, 1, key.E.Length);
			System.Array.Copy(key.fky, 0, point, 1 + key.E.Length, key.fky.Length);
			exchange.SetPeerKey(point);
		}

		public override void qR(byte[] peerKey)
		{
			exchange.SetPeerKey(peerKey);
		}

		// a finite-field group (named, or for a server the default one), export or not
		public void SetGroup(bool export, int group, bool isGroup)
		{
			exchange.SetGroup(export, group, isGroup);
		}

		// the server's finite-field parameters
		public void SetPrime(byte[] prime)
		{
			exchange.SetPrime(prime);
		}

		public void SetGenerator(byte[] generator)
		{
			exchange.SetGenerator(generator);
		}

		public byte[] GetPrime()
		{
			return exchange.GetPrime();
		}

		public byte[] GetGenerator()
		{
			return exchange.GetGenerator();
		}

		// make the key pair where there is none
		public void GenerateKeyPair()
		{
			exchange.GenerateKeyPair();
		}

		// the local public value
		public byte[] GetPublicKey()
		{
			return exchange.GetPublicKey();
		}

		// the shared secret: computed now, computed and kept, the kept one
		public byte[] ComputeSharedSecret()
		{
			return exchange.ComputeSharedSecret();
		}

		public void StoreSharedSecret()
		{
			exchange.StoreSharedSecret();
		}

		public byte[] GetSharedSecret()
		{
			return exchange.GetSharedSecret();
		}

		// the group id (TLS 1.3 key share)
		public int GetGroup()
		{
			return exchange.GetGroup();
		}

		// strength in bits
		public int Bits()
		{
			return exchange.Bits();
		}
	}
}
