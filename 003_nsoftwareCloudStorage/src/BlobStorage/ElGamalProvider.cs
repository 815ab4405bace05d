/*
 * Implements ElGamal-style encryption over BigNumber values made of a prime, a generator, a public
 * value and an optional private value. Keys arrive through ImportParameters, or are generated on
 * the first ExportParameters call when no generator is set, and EncryptData and DecryptData both
 * need that state first. Encryption pads the message into a block with a 0, 2 header, nonzero
 * filler and a zero delimiter, then returns two ciphertext parts. Decryption recombines the parts
 * with the private value and strips that padding.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class ElGamalProvider:ElGamalAlgorithm2 {
		public ElGamalProvider():this(false) {
		}

		private BigNumber prime = null;
		private BigNumber generator = null;
		private BigNumber publicValue = null;
		private BigNumber privateValue = null;
		/// <summary>
		/// When true, ImportParameters runs the HashHelper key-size checks against
		/// LegalKeySizesValue.
		/// </summary>
		private bool checkKeySize = false;

		public ElGamalProvider(bool checkKeySize) {
			this.checkKeySize = checkKeySize;
			// Accepted sizes run from 512 to 4096 in steps of 64, and 1024 is the size used for
			// generation unless changed.
			LegalKeySizesValue = new KeySizes[]{new KeySizes(512, 4096, 64)};
			KeySizeValue = 1024;
		}

		public override byte[] DecryptData(byte[][] data) {
			return DecryptBlock(data);
		}

		public override byte[][] EncryptData(byte[] data) {
			return EncryptBlock(data);
		}

		/// <summary>
		/// Generates a full key pair when no generator is set, so exporting from a fresh provider
		/// yields usable parameters.
		/// </summary>
		public override ElGamalParameters ExportParameters(bool includePrivate) {
			if (generator == null) {
				GenerateKeyPair(true);
			}
			ElGamalParameters parameters = new ElGamalParameters();
			parameters.Prime = HashHelper.XE(prime);
			parameters.Generator = HashHelper.XE(generator);
			parameters.PublicValue = HashHelper.XE(publicValue);
			if (includePrivate) {
				parameters.PrivateValue = HashHelper.XE(privateValue);
			}
			return parameters;
		}

		public override void ImportParameters(ElGamalParameters parameters) {
			BigNumber modulus = null;
			// Prime, Generator and PublicValue are all required, and a prime whose BigNumber gives
			// a T() of 0 is rejected, all before any field changes.
			if (parameters.Prime == null || ((modulus = new BigNumber(1, parameters.Prime)).T() == 0 || parameters.Generator == null || parameters.PublicValue == null)) {
				throw new CryptographicException("Specified ElGamal parameters are invalid.");
			}
			if (checkKeySize && !HashHelper.iC(LegalKeySizesValue, modulus.D())) {
				HashHelper.XO(LegalKeySizesValue);
			}
			KeySizeValue = modulus.D();
			prime = modulus;
			generator = new BigNumber(1, parameters.Generator);
			if (parameters.PublicValue != null) {
				publicValue = new BigNumber(1, parameters.PublicValue);
			}
			// A public-only import leaves any earlier private value in place.
			if (parameters.PrivateValue != null) {
				privateValue = new BigNumber(1, parameters.PrivateValue);
			}
		}

		public override String KeyExchangeAlgorithm {
			get {
				return null;
			}
		}

		public override String SignatureAlgorithm {
			get {
				return "http://www.w3.org/2000/09/xmldsig#elgamal";
			}
		}

		/// <summary>
		/// The finalizer and Dispose hold nothing to release.
		/// </summary>
		~ElGamalProvider() {
			Dispose(false);
		}

		protected override void Dispose(bool disposing) {
		}

		/// <summary>
		/// Expects exactly two parts, matching EncryptBlock's output, and needs both the generator
		/// and the private value set.
		/// </summary>
		private byte[] DecryptBlock(byte[][] data) {
			if (data == null) {
				throw new ArgumentNullException("rgb");
			}
			if (!(data.Length == 2)) {
				throw new CryptographicException("Invlid ElGamal data.");
			}
			if (generator == null) {
				throw new CryptographicException("ElGamal parameters not set.");
			}
			if (privateValue == null) {
				throw new CryptographicException("Cannot decrypt without a private key.");
			}
			// (D() + 7) / 8 rounds up to whole bytes, so a D() of 1024 gives 128 and 1025 gives
			// 129; a recovered block longer than this is rejected.
			int length = (prime.D() + 7) / 8;
			BigNumber first = new BigNumber(1, data[0]);
			BigNumber second = new BigNumber(1, data[1]);
			BigNumber value = first.gO(prime.U(BigNumber.phn).U(privateValue), prime);
			value = value.r(second).L(prime);
			byte[] block = value.J();
			if (block.Length > length) {
				throw new CryptographicException("Invalid cipher text length.");
			}
			// A first byte above 2 cannot come from EncryptBlock's header, so it is reported as a
			// key mismatch.
			if (block[0] > 2) {
				String message = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
				throw new CryptographicException(message);
			}
			// Scans for the first zero after index 0. EncryptBlock's filler holds no zeros, so
			// that zero is the delimiter; it must sit at index 9 or later, which means indices 1
			// to 8 are all nonzero.
			int index = 1;
			while (index < block.Length && block[index] != 0) {
				index++;
			}
			if (index < 9) {
				throw new CryptographicException("Inadequate amount of padding in encrypted message.");
			}
			if (index == block.Length) {
				throw new CryptographicException("No delimiter between padding and encrypted data found.");
			}
			// Everything after the delimiter is the message, so a delimiter in the last byte
			// yields an empty array.
			byte[] result = new byte[block.Length - index - 1];
			Array.Copy(block, index + 1, result, 0, result.Length);
			return result;
		}

		public byte[][] EncryptBlock(byte[] data) {
			if (data == null) {
				throw new ArgumentNullException("rgb");
			}
			if (generator == null) {
				throw new CryptographicException("ElGamal parameters not set.");
			}
			int length = (prime.D() + 7) / 8;
			// Eleven bytes are reserved: two header bytes, at least eight filler bytes and the
			// zero delimiter. With a 128-byte block the message may be up to 117 bytes.
			if (data.Length > length - 11) {
				throw new CryptographicException("Message too long.");
			}
			byte[] block = new byte[length];
			block[1] = 2;
			HashHelper.a(block, 2, length - data.Length - 3);
			// Filler covers indices 2 through length - data.Length - 2, and zeros there become 1
			// so that DecryptBlock's first-zero scan finds the delimiter. For a 128-byte block and
			// a 100-byte message, filler is 2..26, index 27 stays 0 and data starts at 28.
			for (int index = 2; index < length - data.Length - 1; index++) {
				if (block[index] == 0) {
					block[index] = 1;
				}
			}
			Array.Copy(data, 0, block, length - data.Length, data.Length);
			BigNumber message = new BigNumber(1, block);
			BigNumber ephemeral = new BigNumber(1, HashHelper.XB(KeySizeValue - 1));
			if (ephemeral.Ns(prime.U(BigNumber.phn)) > 0) {
				ephemeral = new BigNumber(1, HashHelper.XB(KeySizeValue - 1));
			}
			// The first part depends only on the generator and the ephemeral value. The second
			// combines the message with a value built from the public value and the same ephemeral
			// value.
			byte[][] result = new byte[2][];
			result[0] = generator.gO(ephemeral, prime).J();
			BigNumber sharedSecret = publicValue.gO(ephemeral, prime);
			result[1] = message.r(sharedSecret).L(prime).J();
			return result;
		}

		/// <summary>
		/// Generates the exponent, prime, generator, private value and public value in that order;
		/// the generator loop needs the exponent and prime, and the public value needs the
		/// generator and private value. ExportParameters passes true, which gives an exponent width
		/// of KeySizeValue - 1; false takes the width from GetExponentSize.
		/// </summary>
		private void GenerateKeyPair(bool useFullExponent) {
			Random random = new CryptoRandom();
			int exponentBits = KeySizeValue - 1;
			if (!useFullExponent) {
				exponentBits = GetExponentSize(KeySizeValue);
			}
			BigNumber exponent = new BigNumber(exponentBits, 100, random);
			prime = new BigNumber(KeySizeValue, 100, random);
			bool retry;
			do {
				// Generator candidates are redrawn while either check against the prime gives a
				// T() of 1.
				generator = new BigNumber(KeySizeValue / 2, random);
				BigNumber square = generator.gO(new BigNumber(1, new byte[] { 2 }), prime);
				BigNumber power = generator.gO(exponent, prime);
				retry = square.T() == 1 || power.T() == 1;
			} while (retry);
			do {
				privateValue = new BigNumber(KeySizeValue, random);
			} while (!(privateValue.Ns(prime.U(BigNumber.phn)) < 0));
			publicValue = generator.gO(privateValue, prime);
		}

		/// <summary>
		/// Picks the first bracket the size does not exceed: 512 or less gives 119, 1024 gives 165,
		/// 2048 gives 225 and 4096 gives 296. Sizes above 5120 give keySize / 8 + 200, so 6144
		/// gives 968.
		/// </summary>
		private int GetExponentSize(int keySize) {
			if (!(keySize > 512)) return 119; else if (!(keySize > 768)) return 145; else if (!(keySize > 1024)) return 165; else if (!(keySize > 1280)) return 183; else if (!(keySize > 1536)) return 198; else if (!(keySize > 1792)) return 212; else if (!(keySize > 2048)) return 225; else if (!(keySize > 2304)) return 237; else if (!(keySize > 2560)) return 249; else if (!(keySize > 2816)) return 249; else if (!(keySize > 3072)) return 259; else if (!(keySize > 3328)) return 269; else if (!(keySize > 3584)) return 279; else if (!(keySize > 3840)) return 288; else if (!(keySize > 4096)) return 296; else if (!(keySize > 4352)) return 305; else if (!(keySize > 4608)) return 313; else if (!(keySize > 4864)) return 320; else if (!(keySize > 5120)) return 328; else if (!(keySize > 2560)) return 335; else return keySize / 8 + 200;
		}

		/// <summary>
		/// Adapts RandomNumberGenerator to the Random API so that the BigNumber constructors here
		/// receive a Random backed by RandomNumberGenerator.
		/// </summary>
		private sealed class CryptoRandom:Random {
			private readonly RandomNumberGenerator source = RandomNumberGenerator.Create();

			protected override double Sample() {
				byte[] buffer = new byte[8];
				source.GetBytes(buffer);
				// Keeps the top 53 bits of a random 64-bit value and divides by 2^53, giving a
				// double in [0, 1).
				return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
			}

			public override int Next() {
				return (int)(Sample() * int.MaxValue);
			}

			public override int Next(int minValue, int maxValue) {
				// Works in long so that ranges wider than int, such as int.MinValue to
				// int.MaxValue, do not overflow; the result stays below maxValue.
				return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
			}

			public override void NextBytes(byte[] buffer) {
				source.GetBytes(buffer);
			}
		}
	}
}
