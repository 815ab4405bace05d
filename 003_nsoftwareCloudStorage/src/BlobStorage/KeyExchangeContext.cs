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
		public static KeyExchangeContext U()
		{
			return new KeyExchangeContext(TlsKeyExchange.J());
		}

		// a finite-field exchange
		public static KeyExchangeContext H()
		{
			return new KeyExchangeContext(TlsKeyExchange.y());
		}

		// strength in bits
		public int D()
		{
			return exchange.Bits();
		}
	}
}
