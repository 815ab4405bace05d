using System;
using System.Numerics;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// Finite-field Diffie-Hellman key exchange of TLS (server parameters, RFC 7919 groups), and the
	/// factory of the elliptic-curve one.
	/// </summary>
	internal class TlsKeyExchange
	{
		// RFC 7919 ffdhe2048
		private const string Ffdhe2048 =
			"FFFFFFFFFFFFFFFFADF85458A2BB4A9AAFDC5620273D3CF1D8B9C583CE2D3695A9E13641146433FBCC939DCE249B3EF9" +
			"7D2FE363630C75D8F681B202AEC4617AD3DF1ED5D5FD65612433F51F5F066ED0856365553DED1AF3B557135E7F57C935" +
			"984F0C70E0E68B77E2A689DAF3EFE8721DF158A136ADE73530ACCA4F483A797ABC0AB182B324FB61D108A94BB2C8E3FB" +
			"B96ADAB760D7F4681D4F42A3DE394DF4AE56EDE76372BB190B07A7C8EE0A6D709E02FCE1CDF7E2ECC03404CD28342F61" +
			"9172FE9CE98583FF8E4F1232EEF28183C3FE3B1B4C6FAD733BB5FCBC2EC22005C58EF1837D1683B2C6F34A26C1B2EFFA" +
			"886B423861285C97FFFFFFFFFFFFFFFF";

		protected int group = 0;
		private byte[] prime = null;
		private byte[] generator = null;
		private BigInteger privateKey = BigInteger.Zero;
		protected byte[] publicKey = null;
		protected byte[] peerKey = null;
		protected byte[] sharedSecret = null;

		// the elliptic-curve exchange
		public static TlsKeyExchange CreateEllipticCurve()
		{
			return new TlsEcdhKeyExchange();
		}

		// the finite-field exchange (client)
		public static TlsKeyExchange CreateFiniteField()
		{
			return new TlsKeyExchange();
		}

		// the finite-field exchange (server)
		public static TlsKeyExchange CreateFiniteFieldServer()
		{
			return new TlsKeyExchange();
		}

		internal static BigInteger ToInteger(byte[] bigEndian)
		{
			byte[] little = new byte[bigEndian.Length + 1];
			for (int i = 0; i < bigEndian.Length; i++) little[i] = bigEndian[bigEndian.Length - 1 - i];
			return new BigInteger(little);
		}

		internal static byte[] ToBytes(BigInteger value, int length)
		{
			byte[] little = value.ToByteArray();
			byte[] result = new byte[length];
			for (int i = 0; i < length && i < little.Length; i++) result[length - 1 - i] = little[i];
			return result;
		}

		internal static BigInteger RandomBelow(BigInteger limit)
		{
			byte[] bytes = new byte[limit.ToByteArray().Length + 8];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			bytes[bytes.Length - 1] = 0;
			return BigInteger.Remainder(new BigInteger(bytes), limit - 2) + 1;
		}

		// group id (TLS 1.3 key share)
		public int GetGroup()
		{
			return this.group;
		}

		public void SetPrime(byte[] p)
		{
			this.prime = TlsSessionState.StripLeadingZeros(p);
		}

		public void SetGenerator(byte[] g)
		{
			this.generator = TlsSessionState.StripLeadingZeros(g);
		}

		public byte[] GetPrime()
		{
			return this.prime;
		}

		public byte[] GetGenerator()
		{
			return this.generator;
		}

		// a named group (isGroup) or, for a server, the default group of the given size
		public void SetGroup(bool export, int value, bool isGroup)
		{
			if (isGroup && value != 256)
			{
				throw new MailProtocolException(276, "Unsupported finite field group: " + HostNameMatcher.GroupName(value));
			}
			this.group = 256;
			this.prime = ToBytes(BigInteger.Parse("0" + Ffdhe2048, System.Globalization.NumberStyles.HexNumber), Ffdhe2048.Length / 2);
			this.generator = new byte[] { 2 };
			if (isGroup)
			{
				this.GenerateKeyPair();
			}
		}

		// make the key pair where there is none
		public virtual void GenerateKeyPair()
		{
			if (this.publicKey != null)
			{
				return;
			}
			BigInteger p = ToInteger(this.prime);
			this.privateKey = RandomBelow(p);
			this.publicKey = ToBytes(BigInteger.ModPow(ToInteger(this.generator), this.privateKey, p), this.prime.Length);
		}

		public virtual byte[] GetPublicKey()
		{
			this.GenerateKeyPair();
			return this.publicKey;
		}

		public void SetPeerKey(byte[] peer)
		{
			this.peerKey = peer;
		}

		// compute the shared secret
		public void StoreSharedSecret()
		{
			this.sharedSecret = this.Agree();
		}

		public byte[] GetSharedSecret()
		{
			return this.sharedSecret ?? this.Agree();
		}

		public byte[] ComputeSharedSecret()
		{
			return this.Agree();
		}

		protected virtual byte[] Agree()
		{
			BigInteger p = ToInteger(this.prime);
			BigInteger y = ToInteger(this.peerKey);
			if (y <= 1 || y >= p - 1)
			{
				throw new MailProtocolException(276, "Invalid Diffie-Hellman public value.");
			}
			return ToBytes(BigInteger.ModPow(y, this.privateKey, p), this.prime.Length);
		}

		// strength in bits
		internal virtual int Bits()
		{
			return this.prime == null ? 0 : this.prime.Length * 8;
		}
	}
}
