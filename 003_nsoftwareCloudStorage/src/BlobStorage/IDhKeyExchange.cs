namespace BlobStorage
{
	/// <summary>
	/// The elliptic-curve side of the async TLS engine's key exchange (a class, despite its name: the base of
	/// KeyExchangeContext, as TlsEcdhKeyExchange is of TlsConnection's), with the TLS code of a certificate's curve.
	/// </summary>
	internal abstract class IDhKeyExchange
	{
		// the TLS code of a certificate key's curve (EcPublicParams.M: 0 secp256r1, 1 secp384r1, 2 secp521r1,
		// 3 Ed25519, 4 Ed448, 5 X25519, 6 X448): the named group, or for the Edwards curves the signature scheme
		public static int c(int curve)
		{
			switch (curve)
			{
				case 0: return 23;
				case 1: return 24;
				case 2: return 25;
				case 3: return 2055;
				case 4: return 2056;
				case 5: return 29;
				case 6: return 30;
				default: return -1;
			}
		}

		// select the named curve; generate makes the key pair at once
		public abstract void B(int group, bool generate);

		// make a new key pair
		public abstract void B();

		// the peer's key of a certificate (fixed ECDH)
		public abstract void o(EcPublicParams key);

		// the peer's public value
		public abstract void qR(byte[] peerKey);
	}
}
