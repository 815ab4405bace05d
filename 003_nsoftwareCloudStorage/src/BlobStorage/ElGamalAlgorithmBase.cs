/*
 * Implements ElGamal public-key encryption over BigNumber arithmetic, with each ciphertext held as
 * two byte arrays (g^k mod p and m·y^k mod p). Keys come either from ImportKey or from
 * GenerateKeys, which ExportKey calls when it finds no generator. EncryptData and DecryptData
 * forward to EncryptBlock and DecryptBlock. These share the prime, generator and key fields and
 * refuse to run until the generator is set. Messages are wrapped in a type-2 padding block sized
 * to the prime before exponentiation and unwrapped after decryption. SecureRandom adapts a
 * RandomNumberGenerator to System.Random for key generation.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace BlobStorage
{

	/// <summary>
	/// Abstract surface where a ciphertext is a jagged array of two parts; XML import and export do
	/// nothing here, as FromXmlString ignores its input and ToXmlString returns an empty string.
	/// </summary>
	internal abstract class ElGamalAlgorithmBase : AsymmetricAlgorithm
	{
		protected ElGamalAlgorithmBase() {}

		public abstract byte[] DecryptData(byte[][] data);

		public abstract byte[][] EncryptData(byte[] data);

		public abstract ElGamalKeyParameters ExportKey(bool includePrivate);

		public abstract void ImportKey(ElGamalKeyParameters parameters);

		public override void FromXmlString(string xml) {}

		public override string ToXmlString(bool includePrivate) {
			return "";
		}
	}

	internal sealed class ElGamalAlgorithm : ElGamalAlgorithmBase
	{
		public ElGamalAlgorithm() : this(false) {}
		
		/// <summary>
		/// Consulted only by ImportKey; generated keys use KeySizeValue as it stands.
		/// </summary>
		private bool enforceKeySize = false;
		
		/// <summary>
		/// All four stay null until ImportKey or GenerateKeys runs; encryption needs prime,
		/// generator and publicKey, and decryption also needs privateKey.
		/// </summary>
		private BigNumber prime = null;
		private BigNumber generator = null;
		private BigNumber publicKey = null;
		private BigNumber privateKey = null;
		
		public ElGamalAlgorithm(bool checkKeySize)
		{
			enforceKeySize = checkKeySize;
			// Key sizes run from 512 to 4096 bits in steps of 64; 1024 is used when keys are
			// generated without a prior import.
			LegalKeySizesValue = new KeySizes[] { new KeySizes( 512, 4096, 64 ) };
			KeySizeValue = 1024;
		}
		
		public override byte[] DecryptData(byte[][] data) {
			return this.DecryptBlock(data);
		}
		
		public override byte[][] EncryptData(byte[] data) {
			return EncryptBlock(data);
		}
		
		public override ElGamalKeyParameters ExportKey(bool includePrivate)
		{
			// Creates a full key pair on first use, so exporting from a fresh instance returns a
			// generated key rather than nulls.
			if (generator == null) {
				this.GenerateKeys(true);
			}
			
			ElGamalKeyParameters parameters = new ElGamalKeyParameters();
			
			parameters.Prime = CipherFactory.GetUnsignedBytes(prime);
			parameters.Generator = CipherFactory.GetUnsignedBytes(generator);
			parameters.PublicValue = CipherFactory.GetUnsignedBytes(publicKey);
			
			if (includePrivate) {
				parameters.PrivateValue = CipherFactory.GetUnsignedBytes(this.privateKey);
			}
			
			return parameters;
		}
		
		public override void ImportKey(ElGamalKeyParameters parameters)
        {
        	BigNumber modulus = null;
        	// Prime must be present and nonzero by IntValue, and Generator and PublicValue must be
        	// present; PrivateValue is optional, which leaves a key that can only encrypt.
        	if (!(parameters.Prime != null && (modulus = new BigNumber(1, parameters.Prime)).IntValue() != 0 && parameters.Generator != null && parameters.PublicValue != null)) {
        		throw new CryptographicException("Specified ElGamal parameters are invalid.");
        	}
        	if (enforceKeySize && ! CipherFactory.IsLegalKeySize(LegalKeySizesValue, modulus.BitLength())) {
				CipherFactory.ThrowInvalidKeySize(LegalKeySizesValue);
			}
			// The key size follows the imported prime, e.g. a 2048-bit prime sets KeySizeValue to
			// 2048 even when enforceKeySize is false.
			KeySizeValue = modulus.BitLength();
			
			prime = modulus;
			generator = new BigNumber(1, parameters.Generator);
			if (parameters.PublicValue != null) {
				publicKey = new BigNumber(1, parameters.PublicValue);
			}
			if (parameters.PrivateValue != null) {
				this.privateKey = new BigNumber(1, parameters.PrivateValue);
			}
		  }
		
		public override string KeyExchangeAlgorithm {
			get { return null; }
		}
		
		public override string SignatureAlgorithm
		{
			get { return "http://www.w3.org/2000/09/xmldsig#elgamal"; }
		}
		
		~ElGamalAlgorithm() {
			Dispose(false);
        }
        
        protected override void Dispose(bool disposing) {}
		private byte[] DecryptBlock(byte[][] data)
		{
			if (data == null) {
				throw new ArgumentNullException("rgb");
			}
			if (data.Length != 2) {
				throw new CryptographicException("Invlid ElGamal data.");
			}
		
			if (generator == null) {
				throw new CryptographicException("ElGamal parameters not set.");
			}
			
			if (this.privateKey == null) {
				throw new CryptographicException("Cannot decrypt without a private key.");
			}
			
			// Byte length of the prime, e.g. a 1024-bit prime gives (1024+7)/8 = 128.
			int length = (prime.BitLength() + 7) / 8;
			
			BigNumber first = new BigNumber(1, data[0]);
			BigNumber second = new BigNumber(1, data[1]);
			
			// For a prime p, first^(p−1−x) equals first^(−x) mod p, so multiplying by the second
			// part cancels y^k and leaves the padded message.
			BigNumber plain = first.ModPow(prime.Subtract(BigNumber.One).Subtract(this.privateKey), prime);
			plain = plain.Multiply(second).Mod(prime);
			
			// The unsigned encoding drops the block's leading zero byte, so padded[0] is the 2
			// marker and a full block is length−1 bytes long.
			byte[] padded = plain.ToUnsignedByteArray();
			if (padded.Length > length) {
				throw new CryptographicException("Invalid cipher text length.");
			}
			if (padded[0] > 2) {
				string message = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
                throw new CryptographicException(message);
			}
			
			// Scans for the zero separator after the nonzero padding; an index of 9 or more means
			// at least eight padding bytes, matching EncryptBlock's minimum.
			int index = 1;
			while (index < padded.Length && padded[index] != 0) {
				index++;
			}
			
			if (index < 9) {
				throw new CryptographicException("Inadequate amount of padding in encrypted message.");
			}
			if (index == padded.Length) {
				throw new CryptographicException("No delimiter between padding and encrypted data found.");
			}

			// Everything after the separator is the message; a separator in the last byte yields
			// an empty array.
			byte[] result = new byte[padded.Length - index - 1];
			Array.Copy(padded, index + 1, result, 0, result.Length);
			return result;
		}
		
		public byte[][] EncryptBlock(byte[] data)
		{
			if (data == null) {
				throw new ArgumentNullException("rgb");
			}
			
			if (generator == null) {
				throw new CryptographicException("ElGamal parameters not set.");
			}
			
			int length = (prime.BitLength() + 7) / 8;
			
			// Eleven bytes are reserved for the zero, the marker, the separator and at least eight
			// padding bytes, so a 128-byte block carries at most 117 data bytes.
			if (data.Length > length - 11) {
				throw new CryptographicException("Message too long.");
			}
			
			// Layout: 0x00, 0x02, nonzero random bytes, a 0x00 separator, then the data
			// right-aligned at the end.
			byte[] padded = new byte[length];
			padded[1] = 2;
			CipherFactory.FillRandom(padded, 2, length - data.Length - 3);
			
			// A zero in the random region would be read as the separator on decryption, so each
			// zero is bumped to 1.
			for (int index = 2; index < length - data.Length - 1; index++) {
				if (padded[index] == 0) {
					padded[index] = 1;
				}
			}
			
			Array.Copy(data, 0, padded, length - data.Length, data.Length);
			
			BigNumber message = new BigNumber(1, padded);
			
			BigNumber ephemeral = new BigNumber(1, CipherFactory.RandomBytes(KeySizeValue - 1));
			
			// The ephemeral exponent is compared against p − 1 and drawn again when it is larger.
			if ( ephemeral.CompareTo(prime.Subtract(BigNumber.One)) > 0 ) {
				ephemeral = new BigNumber(1, CipherFactory.RandomBytes(KeySizeValue - 1));
			}
			
			byte[][] result = new byte[2][];
			
			// The first part g^k mod p lets the key holder rebuild y^k as (g^k)^x; the second part
			// hides the message under y^k.
			result[0] = generator.ModPow(ephemeral, prime).ToUnsignedByteArray();
			
			BigNumber shared = publicKey.ModPow(ephemeral, prime);
			result[1] = message.Multiply(shared).Mod(prime).ToUnsignedByteArray();
			
			return result;
		}
		
		private void GenerateKeys(bool fullSize)
		{
			// Key generation draws its randomness from SecureRandom rather than from the default
			// Random.
			System.Random random = new SecureRandom();
						
			// When fullSize is true, order uses KeySizeValue−1 bits; otherwise GetExponentBits
			// picks a smaller count.
			int bits = KeySizeValue - 1;
			if (!fullSize) {
				bits = this.GetExponentBits(KeySizeValue);
			}
			
			BigNumber order = new BigNumber(bits, 100, random);
			
			prime = new BigNumber(KeySizeValue, 100, random);
			bool weak;
			do {
				// Generator candidates of half the key size are drawn again while g^2 mod p or
				// g^order mod p gives 1 from IntValue.
				generator = new BigNumber(KeySizeValue / 2, random);
				
				BigNumber squareCheck = generator.ModPow(new BigNumber(1, new byte[] { 2 }), prime);
				BigNumber orderCheck = generator.ModPow(order, prime);
				weak = squareCheck.IntValue() == 1 || orderCheck.IntValue() == 1;
			} while (weak);
			
			// The private exponent is drawn again until it is below p − 1.
			do {
				this.privateKey = new BigNumber(KeySizeValue, random);
			} while (!(this.privateKey.CompareTo(prime.Subtract(BigNumber.One)) < 0));

			publicKey = generator.ModPow(this.privateKey, prime);
		}
		
		/// <summary>
		/// Maps a key size to a bit count through ascending thresholds, e.g. 1024 → 165 and 2048 →
		/// 225; sizes above 5120 use keySize/8 + 200, so 6144 gives 968.
		/// </summary>
		private int GetExponentBits(int keySize) {
			if (keySize <= 512) {
				return 119;
			}
			if (keySize <= 768) {
				return 145;
			}
			if (keySize <= 1024) {
				return 165;
			}
			if (keySize <= 1280) {
				return 183;
			}
			if (keySize <= 1536) {
				return 198;
			}
			if (keySize <= 1792) {
				return 212;
			}
			if (keySize <= 2048) {
				return 225;
			}
			if (keySize <= 2304) {
				return 237;
			}
			if (keySize <= 2560) {
				return 249;
			}
			if (keySize <= 2816) {
				return 249;
			}
			if (keySize <= 3072) {
				return 259;
			}
			if (keySize <= 3328) {
				return 269;
			}
			if (keySize <= 3584) {
				return 279;
			}
			if (keySize <= 3840) {
				return 288;
			}
			if (keySize <= 4096) {
				return 296;
			}
			if (keySize <= 4352) {
				return 305;
			}
			if (keySize <= 4608) {
				return 313;
			}
			if (keySize <= 4864) {
				return 320;
			}
			if (keySize <= 5120) {
				return 328;
			}
			return keySize / 8 + 200;
		}

		/// <summary>
		/// Random subclass whose output comes from a RandomNumberGenerator, overriding Sample and
		/// the Next and NextBytes overloads.
		/// </summary>
		private sealed class SecureRandom : System.Random
		{
			private readonly RandomNumberGenerator source = RandomNumberGenerator.Create();

			protected override double Sample()
			{
				byte[] bytes = new byte[8];
				source.GetBytes(bytes);
				// Keeps the top 53 of 64 random bits and scales them by 2^−53, giving a double in
				// [0, 1) in which every mantissa bit is random.
				return (BitConverter.ToUInt64(bytes, 0) >> 11) * (1.0 / (1UL << 53));
			}

			public override int Next()
			{
				return (int) (Sample() * int.MaxValue);
			}

			public override int Next(int minValue, int maxValue)
			{
				// The range is computed in long so that Next(int.MinValue, int.MaxValue) does not
				// overflow; results fall in [minValue, maxValue).
				long range = (long) maxValue - minValue;
				return (int) ((long) (Sample() * range) + minValue);
			}

			public override void NextBytes(byte[] buffer)
			{
				// Fills the buffer straight from the generator instead of going through Sample.
				source.GetBytes(buffer);
			}
		}
	}
	
}
