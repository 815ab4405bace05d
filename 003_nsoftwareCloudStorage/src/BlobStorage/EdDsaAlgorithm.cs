/*
 * Signs and verifies with ECDSA over prime or binary field curves, or with EdDSA (Ed25519 and
 * Ed448 in plain, context and prehash forms), always against the single EcPublicParams held in
 * key. SignData, SignHash, VerifyData and VerifyHash branch on key.QQ(). One branch goes to
 * SignEddsa or VerifyWithContext, which dispatch on key.QT() and key.Z() to the static Ed25519 and
 * Ed448 routines. The other branch goes to SignEcdsa or VerifyEcdsa, which rebuild every curve
 * number from bytes on each call. signatureFormat chooses raw r||s or DER output for ECDSA
 * signing. The static EncodePublicKey separately derives a Diffie-Hellman style shared value from
 * a private scalar and a peer's parameters.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage
{
		/// <summary>
		/// Every sign, verify and export call reads the key field. A key therefore has to be loaded
		/// through ImportParameters, or set up by ExportParameters, before the signing and
		/// verifying methods can do anything useful.
		/// </summary>
		internal sealed class EdDsaAlgorithm : AsymmetricAlgorithm
		{
			//
			// key components
			//

			private EcPublicParams key = new EcPublicParams();

			//
			// signature parameters
			//

			private const int SignatureFormatRaw = 0;
			private const int SignatureFormatEncoded = 1;

			/// <summary>
			/// Read only by SignEcdsa: 0 concatenates fixed-width r and s. Any other value,
			/// including 1, takes the CipherFactory.EncodeDerSignature branch, because only the raw
			/// value is tested for. VerifyEcdsa ignores this field and detects DER by trying to
			/// decode.
			/// </summary>
			private int signatureFormat = SignatureFormatRaw;
			/// <summary>
			/// Passed to key.x(bool) in ValidateKey and to parameters.x(bool) in ImportParameters.
			/// No member of this class changes it from false.
			/// </summary>
			private bool strictKeyCheck = false;
			/// <summary>
			/// When true, an ECDSA hash at least as large as the order is reduced modulo the order
			/// instead of truncated. Signing applies this only to DER output, and verifying only to
			/// raw input. No member sets it, so truncation is what runs.
			/// </summary>
			private bool reduceHashModOrder = false;

			private const int Ed25519KeyLength = 32;
			/// <summary>
			/// An Ed25519 signature is R (32 bytes) followed by S (32 bytes), so 64 = 2 × 32.
			/// </summary>
			private const int Ed25519SignatureLength = 64;
			/// <summary>
			/// Ed448 keys and encoded points take 57 bytes. The 56 bytes of a scalar fill 14 32-bit
			/// words (14 × 4 = 56).
			/// </summary>
			private const int Ed448KeyLength = 57;
			private const int Ed448ScalarLength = 56;
			/// <summary>
			/// 114 = a 57-byte R plus a 57-byte S field. S is written as 56 scalar bytes and a
			/// final zero byte.
			/// </summary>
			private const int Ed448SignatureLength = 114;
			/// <summary>
			/// 255 is the largest length one byte can express and is the limit for every context
			/// string.
			/// </summary>
			private const int MaxContextLength = 255;
			/// <summary>
			/// Exact byte count required of data when preHashed is true. This matches the 64-byte
			/// SHA-512 digest and the 512-bit SHAKE256 output produced by the ph routines
			/// themselves.
			/// </summary>
			private const int PrehashLength = 64;

			/// <summary>
			/// Shared zero-length context used by the public entry points. On the Ed25519 path an
			/// empty context selects plain signing and verifying.
			/// </summary>
			private static readonly byte[] EmptyContext = new byte[0];
			/// <summary>
			/// Hashed first in both the nonce and challenge hashes of the Ed25519ctx routines. Its
			/// final byte is the prehash flag, 0 here.
			/// </summary>
			private static readonly byte[] Ed25519CtxDomain = new byte[] // "SigEd25519 no Ed25519 collisions" + phflag
			{
				0x53, 0x69, 0x67, 0x45, 0x64, 0x32, 0x35, 0x35, 0x31, 0x39, 0x20,
				0x6E, 0x6F, 0x20, 0x45, 0x64, 0x32, 0x35, 0x35, 0x31, 0x39, 0x20,
				0x63, 0x6F, 0x6C, 0x6C, 0x69, 0x73, 0x69, 0x6F, 0x6E, 0x73,
				0x00
			};
			/// <summary>
			/// Same prefix but with a final flag byte of 1, used only by the Ed25519ph routines. Ph
			/// and ctx hashes therefore differ in that byte.
			/// </summary>
			private static readonly byte[] Ed25519PhDomain = new byte[] // "SigEd25519 no Ed25519 collisions" + phflag
			{
				0x53, 0x69, 0x67, 0x45, 0x64, 0x32, 0x35, 0x35, 0x31, 0x39, 0x20,
				0x6E, 0x6F, 0x20, 0x45, 0x64, 0x32, 0x35, 0x35, 0x31, 0x39, 0x20,
				0x63, 0x6F, 0x6C, 0x6C, 0x69, 0x73, 0x69, 0x6F, 0x6E, 0x73,
				0x01
			};
			/// <summary>
			/// Flag-0 prefix for SignEd448 and VerifyEd448. Unlike plain Ed25519, plain Ed448
			/// always hashes this prefix, the length prefix and the context, even when the context
			/// is empty.
			/// </summary>
			private static readonly byte[] Ed448Domain = new byte[] { 0x53, 0x69, 0x67, 0x45, 0x64, 0x34, 0x34, 0x38, 0x00 }; // "SigEd448" + phflag
			/// <summary>
			/// Flag-1 prefix used by SignEd448ph and VerifyEd448ph.
			/// </summary>
			private static readonly byte[] Ed448PhDomain = new byte[] { 0x53, 0x69, 0x67, 0x45, 0x64, 0x34, 0x34, 0x38, 0x01 }; // "SigEd448" + phflag

			public EdDsaAlgorithm() : base()
			{
			}

			/// <summary>
			/// Stores the value without checking it. Only SignEcdsa reads it.
			/// </summary>
			public void SetSignatureFormat(int value)
			{
				this.signatureFormat = value;
			}

			/// <summary>
			/// Stores the value in key.M. ExportParameters passes key.M to EcPublicParams.QQ when
			/// it replaces key, so the value matters only if set before that replacement.
			/// </summary>
			public void SetKeySize(int keySize)
			{
				this.key.M = keySize;
			}

			//
			// AsymmetricAlgorithm methods
			//

			public override void FromXmlString(string xmlString)
			{
			}
			public override string ToXmlString(bool includePrivateParameters)
			{
				return "";
			}

			public EcPublicParams ExportParameters(bool includePrivateParameters)
			{
				// When key.e() returns false, the current key is discarded and replaced by what
				// EcPublicParams.QQ builds from key.M.
				if (!key.e())
				{
					key = EcPublicParams.QQ(key.M);
				}

				// The caller receives a new object filled by T, never the key field itself.
				// includePrivateParameters is handed on to T.
				EcPublicParams exported = new EcPublicParams();
				exported.T(key, includePrivateParameters);

				return exported;
			}
			public void ImportParameters(EcPublicParams parameters)
			{
				// Throws when parameters.x(strictKeyCheck) returns false.
				if (!parameters.x(strictKeyCheck))
				{
					throw new CryptographicException("Specified ECC parameters are invalid.");
				}
				// Validation happens before T runs, so a rejected parameter set leaves key
				// unchanged.
				key.T(parameters, true);
			}

			//
			// signing
			//

			public byte[] SignData(byte[] data)
			{
				// When key.QQ() is true, the data goes to SignEddsa as a message, not a prehash,
				// with an empty context.
				if (key.QQ())
				{
					return SignEddsa(data, false, EmptyContext);
				}
				else
				{
					// Otherwise the data is hashed with a fresh EcdsaDataHash and signed through
					// SignHash, so the ECDSA checks there apply.
					HashAlgorithm hashAlgorithm = new EcdsaDataHash();
					return SignHash(hashAlgorithm.ComputeHash(data));
				}
			}

			public bool VerifyData(byte[] data, byte[] signature)
			{
				// Mirrors SignData: either EdDSA verification of the message with an empty
				// context, or an EcdsaDataHash digest checked by VerifyHash.
				if (key.QQ())
				{
					return VerifyWithContext(data, signature, false, EmptyContext);
				}
				else
				{
					HashAlgorithm hashAlgorithm = new EcdsaDataHash();
					return VerifyHash(hashAlgorithm.ComputeHash(data), signature);
				}
			}

			public byte[] SignHash(byte[] rgbHash)
			{
				// On the EdDSA branch the argument counts as a prehash. SignEddsa gets preHashed
				// true, which selects the ph variants and requires exactly 64 bytes.
				if (key.QQ())
				{
					return SignEddsa(rgbHash, true, EmptyContext);
				}
				else
				{
					if (rgbHash == null)
					{
						throw new ArgumentNullException("rgbHash");
					}
					// key.E and key.fky must both be present even for signing. key.fkx must also
					// be present, or the exception reports a missing private key.
					if (key.E == null || key.fky == null)
					{
						throw new CryptographicException("Specified ECC parameters are invalid.");
					}
					if (key.fkx == null)
					{
						throw new CryptographicException("Cannot sign without a private key.");
					}
					return SignEcdsa(rgbHash);
				}
			}

			public bool VerifyHash(byte[] rgbHash, byte[] signature)
			{
				// On the EdDSA branch the hash is verified as a 64-byte prehash through the ph
				// variants.
				if (key.QQ())
				{
					return VerifyWithContext(rgbHash, signature, true, EmptyContext);
				}
				else
				{
					if (rgbHash == null)
					{
						throw new ArgumentNullException("rgbHash");
					}
					if (signature == null)
					{
						throw new ArgumentNullException("rgbSignature");
					}
					// The ECDSA branch needs only key.E and key.fky. A null hash or signature
					// throws here, before any curve work starts.
					if (key.E == null || key.fky == null)
					{
						throw new CryptographicException("Specified ECC parameters are invalid.");
					}
					return VerifyEcdsa(rgbHash, signature);
				}
			}

			public override string SignatureAlgorithm
			{
				get { return "ECDsa"; }
			}

			public override string KeyExchangeAlgorithm
			{
				get { return null; }
			}

			~EdDsaAlgorithm()
			{
			}

			protected override void Dispose(bool disposing)
			{
			}

			//
			// private
			//

			// Validate the curve, the public key and, if applicable, the private key.
			private void ValidateKey()
			{
				// The EcdsaCurveParameters from key.x() must exist and report IsComplete; after
				// that, key.x(strictKeyCheck) must accept the key. SignEcdsa and VerifyEcdsa both
				// run this on every operation.
				if (key.x() == null ||
					!key.x().IsComplete())
					throw new CryptographicException("Invalid curve parameters");

				if (!key.x(strictKeyCheck))
				{
					throw new CryptographicException("The key is invalid");
				}
			}

			/// <summary>
			/// Signs a digest with a random nonce k. r is the x coordinate of k·G reduced modulo
			/// the order n, and s = (r·d + h)·k⁻¹ mod n, where d is read from key.fkx. Curve and
			/// key bytes are parsed again into EcdsaNumber values on each call.
			/// </summary>
			private byte[] SignEcdsa(byte[] rgbHash)
			{
				EcdsaCurveParameters curve = key.x();
				byte[] orderBytes = curve.Order;
				byte[] primeBytes = curve.Prime;
				byte[] privateKeyBytes = key.fkx;
				byte[] aBytes = curve.A;
				byte[] bBytes = curve.B;
				byte[] gxBytes = curve.Gx;
				byte[] gyBytes = curve.Gy;
				int fieldDegree = curve.FieldDegree;
				int fieldType = curve.FieldType;

				// Any missing or empty curve component or private key is rejected before
				// validation or arithmetic starts.
				if (orderBytes == null || orderBytes.Length == 0 ||
					primeBytes == null || primeBytes.Length == 0 ||
					privateKeyBytes == null || privateKeyBytes.Length == 0 ||
					aBytes == null || aBytes.Length == 0 ||
					bBytes == null || bBytes.Length == 0 ||
					gxBytes == null || gxBytes.Length == 0 ||
					gyBytes == null || gyBytes.Length == 0)
				{
					throw new CryptographicException("Bad key material.");
				}

				this.ValidateKey();

				EcdsaNumber hashValue = new EcdsaNumber();
				EcdsaNumber gx = new EcdsaNumber();
				EcdsaNumber gy = new EcdsaNumber();
				EcdsaNumber a = new EcdsaNumber();
				EcdsaNumber b = new EcdsaNumber();
				EcdsaNumber order = new EcdsaNumber();
				EcdsaNumber prime = new EcdsaNumber();
				EcdsaNumber privateValue = new EcdsaNumber();
				EcdsaNumber nonceInverse = new EcdsaNumber();
				EcdsaNumber sValue = new EcdsaNumber();
				EcdsaNumber rValue = new EcdsaNumber();
				EcdsaNumber nonce = new EcdsaNumber();
				EcdsaNumber pointX = new EcdsaNumber();
				EcdsaNumber temp = new EcdsaNumber();
				EcdsaNumber remainder = new EcdsaNumber();

				EcdsaNumber.FromBigEndian(primeBytes, 0, primeBytes.Length, prime);
				EcdsaNumber.FromBigEndian(orderBytes, 0, orderBytes.Length, order);

				// The generator coordinates and a and b go through ReadFieldElement with the
				// prime. The prime and order are read as plain big-endian integers.
				EcdsaCurveParameters.ReadFieldElement(gxBytes, prime, ref gx);
				EcdsaCurveParameters.ReadFieldElement(gyBytes, prime, ref gy);
				EcdsaCurveParameters.ReadFieldElement(aBytes, prime, ref a);
				EcdsaCurveParameters.ReadFieldElement(bBytes, prime, ref b);

				// Byte width of the order. It sets the nonce size and the width of each half of
				// the signature: for a 256-bit order, (256 + 7) >> 3 = 32, and for a 521-bit order
				// it is 66.
				int orderLength = (EcdsaNumber.BitCount(order) + 7) >> 3;

				EcdsaNumber.FromBigEndian(rgbHash, 0, rgbHash.Length, hashValue);
				EcdsaNumber.FromBigEndian(privateKeyBytes, 0, privateKeyBytes.Length, privateValue);

				// With DER output and reduceHashModOrder set, h is reduced modulo n. Every other
				// combination keeps only the leftmost bits of the hash.
				if (signatureFormat == SignatureFormatEncoded && reduceHashModOrder)
				{
					if (EcdsaNumber.GreaterOrEqual(hashValue, order))
					{
						EcdsaNumber.Mod(hashValue, order, ref remainder);
						EcdsaNumber.Copy(ref hashValue, remainder);
					}
				}
				else
				{
					// Truncation example: a 64-byte hash is 512 bits, and against a 256-bit order
					// shift = 256, so only the top 256 bits remain. A hash no longer than the
					// order is used unchanged.
					int hashBits = rgbHash.Length << 3;
					int shift = hashBits - EcdsaNumber.BitCount(order);

					if (shift > 0)
					{
						EcdsaNumber.ShiftRight(hashValue, shift);
					}
				}

				byte[] rBytes, sBytes;
				byte[] signature;
				do
				{
					// Draws (orderLength + 3) >> 2 random words, for example 8 for a 32-byte
					// order, then reduces them modulo n.
					EcdsaNumber.Random(nonce, (orderLength + 3) >> 2);
					EcdsaNumber.Mod(nonce, order, ref remainder);

					// A zero remainder would give a nonce with no inverse. In that case nonce
					// becomes 0 + 1 = 1; otherwise the reduced value becomes the nonce.
					if (EcdsaNumber.IsZero(remainder))
						EcdsaNumber.Add(remainder, 1u, nonce);
					else
						EcdsaNumber.Copy(ref nonce, remainder);

					// Only prime and binary fields are handled. The product k·G lands in pointX
					// and temp, and only the x coordinate is used.
					if (fieldType == EdCurveParameters.PrimeField)
					{
						EcdsaPointMath.MultiplyPrime(gx, gy, prime, a, nonce, fieldDegree, ref pointX, ref temp);
					}
					else if (fieldType == EdCurveParameters.BinaryField)
					{
						EcdsaPointMath.MultiplyBinary(gx, gy, a, b, prime, nonce, fieldDegree, ref pointX, ref temp);
					}
					else
					{
						throw new CryptographicException("Unsupported field");
					}

					// r = x mod n. A zero r loops back for a fresh nonce, because s would then not
					// depend on the private key.
					EcdsaNumber.Mod(pointX, order, ref rValue);
				}
				while (EcdsaNumber.IsZero(rValue));

				// r * d + h
				EcdsaNumber.InverseMod(nonce, order, ref remainder, ref nonceInverse);
				EcdsaNumber.Multiply(privateValue, rValue, ref temp);
				// The sum r·d + h stays unreduced in pointX. The Mod after multiplying by k⁻¹
				// brings s below n.
				EcdsaNumber.Add(temp, hashValue, pointX);

				// s = (r * d + h) / k
				EcdsaNumber.Multiply(pointX, nonceInverse, ref temp);
				EcdsaNumber.Mod(temp, order, ref sValue);

				// Both halves are written at orderLength bytes each, so the raw r||s layout has a
				// fixed split point that VerifyEcdsa can halve.
				rBytes = EcdsaPointMath.ToBytes(rValue, orderLength);
				sBytes = EcdsaPointMath.ToBytes(sValue, orderLength);

				if (signatureFormat == SignatureFormatRaw)
				{
					signature = new byte[rBytes.Length + sBytes.Length];
					System.Array.Copy(rBytes, 0, signature, 0, rBytes.Length);
					System.Array.Copy(sBytes, 0, signature, rBytes.Length, sBytes.Length);
				}
				else
				{
					signature = CipherFactory.EncodeDerSignature(rBytes, sBytes);
				}

				return signature;
			}

			private bool VerifyEcdsa(byte[] rgbHash, byte[] signature)
			{
				// Accepts DER or raw r||s. It requires r and s to lie in 1..n−1, and accepts when
				// the x coordinate of u1·G + u2·Q, reduced modulo n, equals r. Here w = s⁻¹, u1 =
				// h·w and u2 = r·w, and Q comes from key.E and key.fky.
				EcdsaCurveParameters curve = key.x();
				this.ValidateKey();

				EcdsaSignatureParts parts = new EcdsaSignatureParts();
				// DecodeDerSignature fills parts and reports success. On failure, the bytes are
				// treated as raw r||s instead.
				bool encoded = CipherFactory.DecodeDerSignature(signature, parts);

				if (!encoded)
				{
					// A 64-byte raw signature splits 32/32. An odd length such as 65 gives r 32
					// bytes and s 33. An empty signature leaves sLength at 0 and returns false.
					int rLength = signature.Length >> 1;
					int sLength = signature.Length - rLength;

					if (!(sLength > 0))
						return false;

					parts.R = new byte[rLength];
					parts.S = new byte[sLength];
					System.Array.Copy(signature, 0, parts.R, 0, rLength);
					System.Array.Copy(signature, rLength, parts.S, 0, sLength);
				}

				byte[] orderBytes = curve.Order;
				byte[] primeBytes = curve.Prime;
				byte[] aBytes = curve.A;
				byte[] bBytes = curve.B;
				byte[] gxBytes = curve.Gx;
				byte[] gyBytes = curve.Gy;
				byte[] qxBytes = key.E;
				byte[] qyBytes = key.fky;
				int fieldDegree = curve.FieldDegree;
				int fieldType = curve.FieldType;

				// No private key is needed here, but the public coordinates key.E and key.fky must
				// be non-empty.
				if (orderBytes == null || orderBytes.Length == 0 ||
					primeBytes == null || primeBytes.Length == 0 ||
					aBytes == null || aBytes.Length == 0 ||
					bBytes == null || bBytes.Length == 0 ||
					gxBytes == null || gxBytes.Length == 0 ||
					gyBytes == null || gyBytes.Length == 0 ||
					qxBytes == null || qxBytes.Length == 0 ||
					qyBytes == null || qyBytes.Length == 0)
				{
					throw new CryptographicException("Bad key material.");
				}

				EcdsaNumber hashValue = new EcdsaNumber();
				EcdsaNumber gx = new EcdsaNumber();
				EcdsaNumber gy = new EcdsaNumber();
				EcdsaNumber a = new EcdsaNumber();
				EcdsaNumber b = new EcdsaNumber();
				EcdsaNumber order = new EcdsaNumber();
				EcdsaNumber prime = new EcdsaNumber();
				EcdsaNumber qx = new EcdsaNumber();
				EcdsaNumber qy = new EcdsaNumber();
				EcdsaNumber rValue = new EcdsaNumber();
				EcdsaNumber sValue = new EcdsaNumber();
				EcdsaNumber sInverse = new EcdsaNumber();
				EcdsaNumber p2x = new EcdsaNumber();
				EcdsaNumber p2y = new EcdsaNumber();
				EcdsaNumber p1x = new EcdsaNumber();
				EcdsaNumber p1y = new EcdsaNumber();
				EcdsaNumber u2 = new EcdsaNumber();
				EcdsaNumber u1 = new EcdsaNumber();
				EcdsaNumber temp = new EcdsaNumber();

				EcdsaNumber.FromBigEndian(primeBytes, 0, primeBytes.Length, prime);
				EcdsaNumber.FromBigEndian(orderBytes, 0, orderBytes.Length, order);

				EcdsaCurveParameters.ReadFieldElement(gxBytes, prime, ref gx);
				EcdsaCurveParameters.ReadFieldElement(gyBytes, prime, ref gy);
				EcdsaCurveParameters.ReadFieldElement(aBytes, prime, ref a);
				EcdsaCurveParameters.ReadFieldElement(bBytes, prime, ref b);

				// Public coordinates wider than the prime's byte width return false outright. For
				// a 256-bit prime, that limit is 32 bytes for each coordinate.
				int primeLength = (EcdsaNumber.BitCount(prime) + 7) >> 3;
				if ((qxBytes.Length > primeLength) || (qyBytes.Length > primeLength))
					return false;

				EcdsaCurveParameters.ReadFieldElement(qxBytes, prime, ref qx);
				EcdsaCurveParameters.ReadFieldElement(qyBytes, prime, ref qy);

				EcdsaNumber.FromBigEndian(rgbHash, 0, rgbHash.Length, hashValue);
				EcdsaNumber.FromBigEndian(parts.R, 0, parts.R.Length, rValue);
				EcdsaNumber.FromBigEndian(parts.S, 0, parts.S.Length, sValue);

				// Here reduction applies to raw input rather than DER. With reduceHashModOrder
				// false, both formats truncate the hash exactly as signing does.
				if (!encoded && reduceHashModOrder)
				{
					if (EcdsaNumber.GreaterOrEqual(hashValue, order))
					{
						EcdsaNumber.Mod(hashValue, order, ref temp);
						EcdsaNumber.Copy(ref hashValue, temp);
					}
				}
				else
				{
					int hashBits = rgbHash.Length << 3;
					int shift = hashBits - EcdsaNumber.BitCount(order);

					if (shift > 0)
					{
						EcdsaNumber.ShiftRight(hashValue, shift);
					}
				}

				// Out-of-range r or s returns false before any inversion. Requiring s ≠ 0 also
				// guarantees s has an inverse.
				if (EcdsaNumber.GreaterOrEqual(rValue, order) || EcdsaNumber.GreaterOrEqual(sValue, order) || EcdsaNumber.IsZero(rValue) || EcdsaNumber.IsZero(sValue))
					return false;

				// w = inverse(s)
				EcdsaNumber.InverseMod(sValue, order, ref temp, ref sInverse);

				// u1 = h * w
				EcdsaNumber.Multiply(sInverse, hashValue, ref temp);
				EcdsaNumber.Mod(temp, order, ref u1);

				// u2 = r * w
				EcdsaNumber.Multiply(sInverse, rValue, ref temp);
				EcdsaNumber.Mod(temp, order, ref u2);

				// Computes p1 = u1·G and p2 = u2·Q, then writes their sum into gx and gy. The
				// generator variables are reused as output, so gx no longer holds G after this
				// step.
				if (fieldType == EdCurveParameters.PrimeField)
				{
					EcdsaPointMath.MultiplyPrime(gx, gy, prime, a, u1, fieldDegree, ref p1x, ref p1y);
					EcdsaPointMath.MultiplyPrime(qx, qy, prime, a, u2, fieldDegree, ref p2x, ref p2y);

					EcdsaPointMath.AddPrime(p1x, p1y, p2x, p2y, prime, a, fieldDegree, ref gx, ref gy);
				}
				else if (fieldType == EdCurveParameters.BinaryField)
				{
					EcdsaPointMath.MultiplyBinary(gx, gy, a, b, prime, u1, fieldDegree, ref p1x, ref p1y);
					EcdsaPointMath.MultiplyBinary(qx, qy, a, b, prime, u2, fieldDegree, ref p2x, ref p2y);

					EcdsaPointMath.AddBinary(p1x, p1y, p2x, p2y, a, prime, fieldDegree, ref gx, ref gy);
				}
				else
				{
					throw new CryptographicException("Unsupported field");
				}

				// A sum whose x has no words is treated as a failed check rather than compared
				// with r.
				if (gx.WordCount == 0)
					return false;

				// The signature is valid only when the sum's x, reduced modulo n, equals r
				// exactly.
				EcdsaNumber.Mod(gx, order, ref temp);
				return EcdsaNumber.AreEqual(temp, rValue);
			}

			/// <summary>
			/// Combines a local private scalar with peer parameters. If peerParameters.k() holds it
			/// runs X25519 (32-byte result); otherwise, if y() holds, X448 (56 bytes). Failing
			/// both, it multiplies the peer point by the scalar on the peer's curve and returns
			/// that point's x coordinate. In every case the result is a shared value, not a public
			/// key.
			/// </summary>
			public static byte[] EncodePublicKey(byte[] privateKey, EcPublicParams peerParameters, bool useCofactor)
			{
				if (peerParameters.k())
				{
					byte[] secret = new byte[32];
					// The peer value for X25519 comes from peerParameters.fkz, and the output
					// buffer is fixed at 32 bytes.
					EdwardsCurveMath.X25519(privateKey, peerParameters.fkz, secret);
					return secret;
				}
				else
				{
					if (peerParameters.y())
					{
						byte[] secret = new byte[56];
						EdwardsCurveMath.X448(privateKey, peerParameters.fkz, secret);
						return secret;
					}
					else
					{
						EcdsaCurveParameters curve = peerParameters.x();

						byte[] peerXBytes = peerParameters.E;
						byte[] peerYBytes = peerParameters.fky;
						byte[] scalarBytes = privateKey;
						byte[] orderBytes = curve.Order;
						byte[] primeBytes = curve.Prime;
						byte[] aBytes = curve.A;
						byte[] bBytes = curve.B;
						int fieldDegree = curve.FieldDegree;
						int fieldType = curve.FieldType;

						EcdsaNumber peerX = new EcdsaNumber();
						EcdsaNumber peerY = new EcdsaNumber();
						EcdsaNumber scalar = new EcdsaNumber();
						EcdsaNumber a = new EcdsaNumber();
						EcdsaNumber order = new EcdsaNumber();
						EcdsaNumber prime = new EcdsaNumber();
						EcdsaNumber b = new EcdsaNumber();
						EcdsaNumber sharedX = new EcdsaNumber();
						EcdsaNumber sharedY = new EcdsaNumber();

						EcdsaNumber.FromBigEndian(peerXBytes, 0, peerXBytes.Length, peerX);
						EcdsaNumber.FromBigEndian(peerYBytes, 0, peerYBytes.Length, peerY);
						EcdsaNumber.FromBigEndian(orderBytes, 0, orderBytes.Length, order);
						// The private scalar is read big-endian like the curve constants. a and b
						// are read as plain integers here, not through ReadFieldElement.
						EcdsaNumber.FromBigEndian(scalarBytes, 0, scalarBytes.Length, scalar);
						EcdsaNumber.FromBigEndian(primeBytes, 0, primeBytes.Length, prime);
						EcdsaNumber.FromBigEndian(aBytes, 0, aBytes.Length, a);
						EcdsaNumber.FromBigEndian(bBytes, 0, bBytes.Length, b);

						// Multiplies by the cofactor through repeated addition: with cofactor 4
						// the loop adds the original three times, giving 4·scalar. It runs only
						// when useCofactor is set and the cofactor exceeds 1.
						if (useCofactor && curve.Cofactor > 1)
						{
							EcdsaNumber original = new EcdsaNumber();
							EcdsaNumber.Copy(ref original, scalar);
							for (int i = 1; i < curve.Cofactor; ++i)
							{
								EcdsaNumber.Add(scalar, original, scalar);
							}
						}

						if (fieldType == EdCurveParameters.PrimeField)
						{
							EcdsaPointMath.MultiplyPrime(peerX, peerY, prime, a, scalar, fieldDegree, ref sharedX, ref sharedY);
						}
						else if (fieldType == EdCurveParameters.BinaryField)
						{
							EcdsaPointMath.MultiplyBinary(peerX, peerY, a, b, prime, scalar, fieldDegree, ref sharedX, ref sharedY);
						}
						else
						{
							throw new CryptographicException("Unsupported field");
						}

						// sharedX is written at its full word width of 4 bytes per word, then
						// trimmed to the field's byte length by dropping leading bytes. For a
						// 521-bit field that length is 66, so a 17-word value (68 bytes) loses its
						// first 2 bytes. A shorter encoding is returned unchanged.
						int length = sharedX.WordCount * 4;
						byte[] encoded = EcdsaPointMath.ToBytes(sharedX, length);

						int coordLength = curve.FieldBits();
						coordLength = (coordLength + 7) >> 3;
						if (encoded.Length > coordLength)
						{
							byte[] trimmed = new byte[coordLength];
							System.Array.Copy(encoded, encoded.Length - coordLength, trimmed, 0, coordLength);
							return trimmed;
						}

						return encoded;
					}
				}
			}

			// RFC 8032
			public byte[] SignEddsa(byte[] data, bool preHashed, byte[] context)
			{
				// key.fla and key.fkz must both be present and equal in length. fkz goes to each
				// routine's publicKey parameter and fla to privateKey.
				if (!(key.fla != null && key.fkz != null) || (key.fla.Length != key.fkz.Length))
					throw new CryptographicException("Bad key material.");

				byte[] signature;

				// key.QT() selects Ed25519 and key.Z() selects Ed448; a key matching neither
				// throws.
				if (key.QT())
				{
					signature = new byte[Ed25519SignatureLength];
					// preHashed selects Ed25519ph. An empty or null context selects plain Ed25519,
					// and a non-empty one selects Ed25519ctx.
					if (preHashed)
					{
						SignEd25519ph(data, 0, data.Length, true, context, key.fkz, key.fla, signature);
					}
					else if (context == null || context.Length == 0)
					{
						SignEd25519(data, 0, data.Length, key.fkz, key.fla, signature);
					}
					else
					{
						SignEd25519ctx(data, 0, data.Length, context, key.fkz, key.fla, signature);
					}
				}
				else if (key.Z())
				{
					signature = new byte[Ed448SignatureLength];
					// Ed448 has no separate ctx routine: SignEd448 always hashes the context,
					// empty or not.
					if (preHashed)
					{
						SignEd448ph(data, 0, data.Length, true, context, key.fkz, key.fla, signature);
					}
					else
					{
						SignEd448(data, 0, data.Length, context, key.fkz, key.fla, signature);
					}
				}
				else
				{
					throw new CryptographicException("Bad key material.");
				}

				return signature;
			}

			// RFC 8032
			public bool VerifyWithContext(byte[] data, byte[] signature, bool preHashed, byte[] context)
			{
				// Returns false instead of throwing when key.fkz is missing or its length differs
				// from key.P().
				if ((key.fkz == null) || (key.fkz.Length != key.P()))
					return false;

				if (key.QT())
				{
					// Checking the size here turns a wrong-length signature into false; the
					// Ed25519 verifiers themselves would throw.
					if (signature.Length != Ed25519SignatureLength)
						return false;

					if (preHashed)
					{
						return VerifyEd25519ph(data, 0, data.Length, true, context, key.fkz, signature);
					}
					else if (context == null || context.Length == 0)
					{
						return VerifyEd25519(data, 0, data.Length, key.fkz, signature);
					}
					else
					{
						return VerifyEd25519ctx(data, 0, data.Length, context, key.fkz, signature);
					}
				}
				else if (key.Z())
				{
					// Same size guard for Ed448: anything other than 114 bytes is rejected before
					// decoding.
					if (signature.Length != Ed448SignatureLength)
						return false;

					if (preHashed)
						return VerifyEd448ph(data, 0, data.Length, true, context, key.fkz, signature);
					else
						return VerifyEd448(data, 0, data.Length, context, key.fkz, signature);
				}
				else
					return false;
			}

			// RFC 8032 5.1.6
			private static void SignEd25519(byte[] data, int offset, int count, byte[] publicKey, byte[] privateKey, byte[] signature)
			{
				if (privateKey.Length != Ed25519KeyLength || publicKey.Length != Ed25519KeyLength)
					throw new CryptographicException("Bad key parameter length");
				if (signature.Length < Ed25519SignatureLength)
					throw new CryptographicException("Bad signature parameter length");

				Ed25519Point noncePoint = new Ed25519Point();

				byte[] expandedKey, nonce, challenge;

				HashAlgorithm sha512 = CipherFactory.CreateHash("SHA512");

				expandedKey = sha512.ComputeHash(privateKey, 0, privateKey.Length);
				// Clamping clears the low 3 bits of byte 0 and the top bit of byte 31, and sets
				// bit 6 of byte 31 (x & 63 | 64). The scalar becomes a multiple of 8 with bit 254
				// set.
				expandedKey[0] &= 248;
				expandedKey[31] &= 63;
				expandedKey[31] |= 64;

				sha512.Initialize();
				// Hashes only bytes 32..63 of the expanded key, the nonce prefix, followed by the
				// message. The 64-byte result goes through Ed25519ReduceScalar before use.
				sha512.TransformBlock(expandedKey, Ed25519KeyLength, Ed25519KeyLength, expandedKey, Ed25519KeyLength);
				sha512.TransformFinalBlock(data, offset, count);
				nonce = CipherFactory.GetHash(sha512);
				EdwardsCurveMath.Ed25519ReduceScalar(nonce);

				EdwardsCurveMath.Ed25519MultiplyBase(ref noncePoint, nonce);

				// R must be in signature before the challenge hash starts, because that hash reads
				// it back from signature[0..32].
				EdwardsCurveMath.Ed25519Encode(signature, noncePoint);

				sha512.Initialize();
				sha512.TransformBlock(signature, 0, Ed25519KeyLength, signature, 0);
				sha512.TransformBlock(publicKey, 0, Ed25519KeyLength, publicKey, 0);
				sha512.TransformFinalBlock(data, offset, count);
				challenge = CipherFactory.GetHash(sha512);
				EdwardsCurveMath.Ed25519ReduceScalar(challenge);

				// S is written at offset 32, completing the 64-byte signature.
				EdwardsCurveMath.Ed25519ComputeS(signature, Ed25519KeyLength, challenge, expandedKey, nonce);
			}

			// RFC 8032 5.1.6, Ed25519ctx
			private static void SignEd25519ctx(byte[] data, int offset, int count, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature)
			{
				// Same steps as SignEd25519, except both hashes begin with the flag-0 domain
				// prefix, the context length bytes and the context. The context must be 1 to 255
				// bytes, since SignEddsa sends empty contexts to plain Ed25519.
				if (privateKey.Length != Ed25519KeyLength || publicKey.Length != Ed25519KeyLength)
					throw new CryptographicException("Bad key parameter length");
				if (context.Length == 0 || context.Length > MaxContextLength)
					throw new CryptographicException("Bad context parameter length");
				if (signature.Length < Ed25519SignatureLength)
					throw new CryptographicException("Bad signature parameter length");

				Ed25519Point noncePoint = new Ed25519Point();

				byte[] expandedKey, nonce, challenge, contextLength;

				HashAlgorithm sha512 = CipherFactory.CreateHash("SHA512");

				expandedKey = sha512.ComputeHash(privateKey);
				expandedKey[0] &= 248;
				expandedKey[31] &= 63;
				expandedKey[31] |= 64;

				sha512.Initialize();
				sha512.TransformBlock(Ed25519CtxDomain, 0, Ed25519CtxDomain.Length, Ed25519CtxDomain, 0);
				// The same length bytes are reused in the challenge hash, so nonce and challenge
				// see identical prefixes.
				contextLength = ByteSlicer.ToMinimalBytes(context.Length);
				sha512.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				sha512.TransformBlock(context, 0, context.Length, context, 0);
				sha512.TransformBlock(expandedKey, Ed25519KeyLength, Ed25519KeyLength, expandedKey, Ed25519KeyLength);
				sha512.TransformFinalBlock(data, offset, count);
				nonce = CipherFactory.GetHash(sha512);
				EdwardsCurveMath.Ed25519ReduceScalar(nonce);

				EdwardsCurveMath.Ed25519MultiplyBase(ref noncePoint, nonce);

				EdwardsCurveMath.Ed25519Encode(signature, noncePoint);

				sha512.Initialize();
				sha512.TransformBlock(Ed25519CtxDomain, 0, Ed25519CtxDomain.Length, Ed25519CtxDomain, 0);
				sha512.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				sha512.TransformBlock(context, 0, context.Length, context, 0);
				sha512.TransformBlock(signature, 0, Ed25519KeyLength, signature, 0);
				sha512.TransformBlock(publicKey, 0, Ed25519KeyLength, publicKey, 0);
				sha512.TransformFinalBlock(data, offset, count);
				challenge = CipherFactory.GetHash(sha512);
				EdwardsCurveMath.Ed25519ReduceScalar(challenge);

				EdwardsCurveMath.Ed25519ComputeS(signature, Ed25519KeyLength, challenge, expandedKey, nonce);
			}

			// RFC 8032 5.1.6, Ed25519ph
			private static void SignEd25519ph(byte[] data, int offset, int count, bool preHashed, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature)
			{
				// Prehash form: the 64-byte message digest replaces the message in both hashes,
				// behind the flag-1 domain prefix. An empty context is allowed here.
				if (privateKey.Length != Ed25519KeyLength || publicKey.Length != Ed25519KeyLength)
					throw new CryptographicException("Bad key parameter length");
				if (context.Length > MaxContextLength)
					throw new CryptographicException("Bad context parameter length");
				if (signature.Length < Ed25519SignatureLength)
					throw new CryptographicException("Bad signature parameter length");

				Ed25519Point noncePoint = new Ed25519Point();

				byte[] expandedKey, nonce, challenge, contextLength, messageHash;

				HashAlgorithm sha512 = CipherFactory.CreateHash("SHA512");

				// preHashed true takes data as the digest and requires a count of exactly 64.
				// Otherwise the message is hashed with the same SHA-512 object, which is reset
				// before key expansion reuses it.
				if (preHashed)
				{
					if (count != PrehashLength)
						throw new CryptographicException("Bad message hash length");
					messageHash = new byte[count];
					System.Array.Copy(data, offset, messageHash, 0, count);
				}
				else
				{
					messageHash = sha512.ComputeHash(data, offset, count);
					sha512.Initialize();
				}

				expandedKey = sha512.ComputeHash(privateKey, 0, privateKey.Length);
				expandedKey[0] &= 248;
				expandedKey[31] &= 63;
				expandedKey[31] |= 64;

				sha512.Initialize();
				sha512.TransformBlock(Ed25519PhDomain, 0, Ed25519PhDomain.Length, Ed25519PhDomain, 0);
				contextLength = ByteSlicer.ToMinimalBytes(context.Length);
				sha512.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				sha512.TransformBlock(context, 0, context.Length, context, 0);
				sha512.TransformBlock(expandedKey, Ed25519KeyLength, Ed25519KeyLength, expandedKey, Ed25519KeyLength);
				sha512.TransformFinalBlock(messageHash, 0, messageHash.Length);
				nonce = CipherFactory.GetHash(sha512);
				EdwardsCurveMath.Ed25519ReduceScalar(nonce);

				EdwardsCurveMath.Ed25519MultiplyBase(ref noncePoint, nonce);

				EdwardsCurveMath.Ed25519Encode(signature, noncePoint);

				sha512.Initialize();
				sha512.TransformBlock(Ed25519PhDomain, 0, Ed25519PhDomain.Length, Ed25519PhDomain, 0);
				sha512.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				sha512.TransformBlock(context, 0, context.Length, context, 0);
				sha512.TransformBlock(signature, 0, Ed25519KeyLength, signature, 0);
				sha512.TransformBlock(publicKey, 0, Ed25519KeyLength, publicKey, 0);
				sha512.TransformFinalBlock(messageHash, 0, messageHash.Length);
				challenge = CipherFactory.GetHash(sha512);
				EdwardsCurveMath.Ed25519ReduceScalar(challenge);

				EdwardsCurveMath.Ed25519ComputeS(signature, Ed25519KeyLength, challenge, expandedKey, nonce);
			}

			// RFC 8032 5.1.7
			private static bool VerifyEd25519(byte[] data, int offset, int count, byte[] publicKey, byte[] signature)
			{
				// Accepts only if ComputeCheck's point, built from k = H(R || A || M), the decoded
				// public key and S, encodes to exactly signature[0..32].
				if (publicKey.Length != Ed25519KeyLength)
					throw new CryptographicException("Bad public key parameter length");
				if (signature.Length != Ed25519SignatureLength)
					throw new CryptographicException("Bad signature parameter length");

				Ed25519Point publicPoint = new Ed25519Point();
				Ed25519VerifyPoint checkPoint = new Ed25519VerifyPoint();

				byte[] sBytes, encodedR, challenge;

				HashAlgorithm sha512 = CipherFactory.CreateHash("SHA512");

				// Byte 63 is the top byte of S. Any of its top three bits set (mask 224) means S ≥
				// 2^253, and the signature is rejected, as is a public key that fails to decode.
				if (((signature[63] & 224) != 0) || !EdwardsCurveMath.Ed25519Decode(ref publicPoint, publicKey))
				{
					return false;
				}
				else
				{
					sBytes = new byte[Ed25519KeyLength];
					System.Array.Copy(signature, Ed25519KeyLength, sBytes, 0, Ed25519KeyLength);

					sha512.TransformBlock(signature, 0, Ed25519KeyLength, signature, 0);
					sha512.TransformBlock(publicKey, 0, Ed25519KeyLength, publicKey, 0);
					sha512.TransformFinalBlock(data, offset, count);
					challenge = CipherFactory.GetHash(sha512);
					EdwardsCurveMath.Ed25519ReduceScalar(challenge);

					EdwardsCurveMath.Ed25519ComputeCheck(ref checkPoint, challenge, publicPoint, sBytes);

					// The recomputed point is encoded to 32 bytes and compared byte for byte with
					// R.
					encodedR = new byte[Ed25519KeyLength];
					EdwardsCurveMath.Ed25519Encode(encodedR, checkPoint);
					for (int i = 0; i < Ed25519KeyLength; ++i)
					{
						if (encodedR[i] != signature[i])
							return false;
					}

					return true;
				}
			}

			// RFC 8032 5.1.7, Ed25519ctx
			private static bool VerifyEd25519ctx(byte[] data, int offset, int count, byte[] context, byte[] publicKey, byte[] signature)
			{
				// Same as VerifyEd25519, but the flag-0 domain, context length and context are
				// hashed before R, A and M. The context must be 1 to 255 bytes or this throws.
				if (publicKey.Length != Ed25519KeyLength)
					throw new CryptographicException("Bad public key parameter length");
				if (signature.Length != Ed25519SignatureLength)
					throw new CryptographicException("Bad signature parameter length");
				if (context.Length == 0 || context.Length > MaxContextLength)
					throw new CryptographicException("Bad context parameter length");

				Ed25519Point publicPoint = new Ed25519Point();
				Ed25519VerifyPoint checkPoint = new Ed25519VerifyPoint();

				byte[] sBytes, contextLength, challenge, encodedR;

				HashAlgorithm sha512 = CipherFactory.CreateHash("SHA512");

				if (((signature[63] & 224) != 0) || !EdwardsCurveMath.Ed25519Decode(ref publicPoint, publicKey))
				{
					return false;
				}
				else
				{
					sBytes = new byte[Ed25519KeyLength];
					System.Array.Copy(signature, Ed25519KeyLength, sBytes, 0, Ed25519KeyLength);

					contextLength = ByteSlicer.ToMinimalBytes(context.Length);
					sha512.TransformBlock(Ed25519CtxDomain, 0, Ed25519CtxDomain.Length, Ed25519CtxDomain, 0);
					sha512.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
					sha512.TransformBlock(context, 0, context.Length, context, 0);
					sha512.TransformBlock(signature, 0, Ed25519KeyLength, signature, 0);
					sha512.TransformBlock(publicKey, 0, Ed25519KeyLength, publicKey, 0);
					sha512.TransformFinalBlock(data, offset, count);
					challenge = CipherFactory.GetHash(sha512);
					EdwardsCurveMath.Ed25519ReduceScalar(challenge);

					EdwardsCurveMath.Ed25519ComputeCheck(ref checkPoint, challenge, publicPoint, sBytes);

					encodedR = new byte[Ed25519KeyLength];
					EdwardsCurveMath.Ed25519Encode(encodedR, checkPoint);
					for (int i = 0; i < Ed25519KeyLength; ++i)
					{
						if (encodedR[i] != signature[i])
							return false;
					}

					return true;
				}
			}

			// RFC 8032 5.1.7, Ed25519ph
			private static bool VerifyEd25519ph(byte[] data, int offset, int count, bool preHashed, byte[] context, byte[] publicKey, byte[] signature)
			{
				// The S range and public key decoding are checked before any hashing. The
				// challenge uses the flag-1 prefix and the 64-byte digest in place of M.
				if (publicKey.Length != Ed25519KeyLength)
					throw new CryptographicException("Bad public key parameter length");
				if (signature.Length != Ed25519SignatureLength)
					throw new CryptographicException("Bad signature parameter length");
				if (context.Length > MaxContextLength)
					throw new CryptographicException("Bad context parameter length");

				Ed25519Point publicPoint = new Ed25519Point();
				Ed25519VerifyPoint checkPoint = new Ed25519VerifyPoint();

				if ((signature[63] & 224) != 0 || !EdwardsCurveMath.Ed25519Decode(ref publicPoint, publicKey))
					return false;

				byte[] sBytes, messageHash, challenge, encodedR;

				HashAlgorithm sha512 = CipherFactory.CreateHash("SHA512");

				// A supplied digest must be exactly 64 bytes. Otherwise the message is hashed
				// here, and the object is reset before the challenge hash.
				if (preHashed)
				{
					if (count != PrehashLength)
						throw new CryptographicException("Bad message hash length");
					messageHash = new byte[count];
					System.Array.Copy(data, offset, messageHash, 0, count);
				}
				else
				{
					messageHash = sha512.ComputeHash(data, offset, count);
					sha512.Initialize();
				}

				sBytes = new byte[Ed25519KeyLength];
				System.Array.Copy(signature, Ed25519KeyLength, sBytes, 0, Ed25519KeyLength);

				byte[] contextLength = ByteSlicer.ToMinimalBytes(context.Length);
				sha512.TransformBlock(Ed25519PhDomain, 0, Ed25519PhDomain.Length, Ed25519PhDomain, 0);
				sha512.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				sha512.TransformBlock(context, 0, context.Length, context, 0);
				sha512.TransformBlock(signature, 0, Ed25519KeyLength, signature, 0);
				sha512.TransformBlock(publicKey, 0, Ed25519KeyLength, publicKey, 0);
				sha512.TransformFinalBlock(messageHash, 0, messageHash.Length);
				challenge = CipherFactory.GetHash(sha512);
				EdwardsCurveMath.Ed25519ReduceScalar(challenge);

				EdwardsCurveMath.Ed25519ComputeCheck(ref checkPoint, challenge, publicPoint, sBytes);

				encodedR = new byte[Ed25519KeyLength];
				EdwardsCurveMath.Ed25519Encode(encodedR, checkPoint);
				for (int i = 0; i < Ed25519KeyLength; ++i)
				{
					if (encodedR[i] != signature[i])
						return false;
				}

				return true;
			}

			// RFC 8032 5.2.6
			private static void SignEd448(byte[] data, int offset, int count, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature)
			{
				// Ed448 signing with SHAKE256 at 912 output bits (114 bytes). The first 57 bytes
				// give the clamped scalar and the last 57 the nonce prefix. Then r = H(dom ||
				// prefix || M), R = r·B goes into signature[0..57], k = H(dom || R || A || M), and
				// S fills signature[57..113].
				if (privateKey.Length != Ed448KeyLength || publicKey.Length != Ed448KeyLength)
					throw new CryptographicException("Bad key parameter length");
				if (context.Length > MaxContextLength)
					throw new CryptographicException("Bad context parameter length");
				if (signature.Length != Ed448SignatureLength)
					throw new CryptographicException("Bad signature parameter length");

				uint[] scalar, challengeValue, nonceValue;
				Ed448Point noncePoint = new Ed448Point();

				byte[] expandedKey, nonce, challenge, sBytes, contextLength;

				Shake256Digest shake = new Shake256Digest();
				shake.SetOutputBits(912);

				expandedKey = shake.ComputeHash(privateKey, 0, Ed448KeyLength);
				// Clears the low 2 bits of byte 0 and sets the top bit of byte 55, the last byte
				// of the 56-byte scalar.
				expandedKey[0] &= 252;
				expandedKey[55] |= 128;

				scalar = new uint[14];
				EdwardsCurveMath.Ed448DecodeScalar(ref scalar, expandedKey);

				shake.Initialize();
				// The output length is set to 912 bits again after each Initialize, before the
				// next hash.
				shake.SetOutputBits(912);
				shake.TransformBlock(Ed448Domain, 0, Ed448Domain.Length, Ed448Domain, 0);
				contextLength = ByteSlicer.ToMinimalBytes(context.Length);
				shake.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				shake.TransformBlock(context, 0, context.Length, context, 0);
				// Bytes 57..113 of the expanded key, the nonce prefix, are hashed after the domain
				// and context and before the message.
				shake.TransformBlock(expandedKey, Ed448KeyLength, Ed448KeyLength, expandedKey, Ed448KeyLength);
				shake.TransformFinalBlock(data, offset, count);
				nonce = CipherFactory.GetHash(shake);

				nonceValue = new uint[14];
				// The 114-byte digest is reduced into 14 words to form the nonce r.
				EdwardsCurveMath.Ed448ReduceScalar(ref nonceValue, nonce, nonce.Length);

				EdwardsCurveMath.Ed448MultiplyBase(noncePoint, nonceValue);

				// Ed448Encode fills the front of signature with R, which the challenge hash then
				// reads back as its first 57 bytes.
				EdwardsCurveMath.Ed448Encode(signature, noncePoint);

				shake.Initialize();
				shake.SetOutputBits(912);
				shake.TransformBlock(Ed448Domain, 0, Ed448Domain.Length, Ed448Domain, 0);
				shake.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				shake.TransformBlock(context, 0, context.Length, context, 0);
				shake.TransformBlock(signature, 0, Ed448KeyLength, signature, 0);
				shake.TransformBlock(publicKey, 0, Ed448KeyLength, publicKey, 0);
				shake.TransformFinalBlock(data, offset, count);
				challenge = CipherFactory.GetHash(shake);

				challengeValue = new uint[14];
				EdwardsCurveMath.Ed448ReduceScalar(ref challengeValue, challenge, challenge.Length);

				// Ed448MultiplyAdd combines nonceValue, challengeValue and scalar and leaves its
				// result in nonceValue, which is then serialized as S.
				EdwardsCurveMath.Ed448MultiplyAdd(ref nonceValue, 14, challengeValue, 14, scalar, 14, -1);
				sBytes = new byte[Ed448ScalarLength];
				EdwardsCurveMath.Ed448ScalarToBytes(ref sBytes, nonceValue, Ed448ScalarLength);
				System.Array.Copy(sBytes, 0, signature, Ed448KeyLength, Ed448ScalarLength);
				// Index 113 is forced to 0. Both Ed448 verifiers reject any signature whose last
				// byte is not 0.
				signature[Ed448SignatureLength - 1] = 0;
			}

			// RFC 8032 5.2.6, Ed448ph
			private static void SignEd448ph(byte[] data, int offset, int count, bool preHashed, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature)
			{
				// Same as SignEd448, with the flag-1 prefix and a 64-byte prehash in place of M.
				// Unless preHashed supplies it, the prehash is SHAKE256 at 512 output bits.
				if (privateKey.Length != Ed448KeyLength || publicKey.Length != Ed448KeyLength)
					throw new CryptographicException("Bad key parameter length");
				if (context.Length > MaxContextLength)
					throw new CryptographicException("Bad context parameter length");
				if (signature.Length != Ed448SignatureLength)
					throw new CryptographicException("Bad signature parameter length");

				uint[] scalar, challengeValue, nonceValue;
				Ed448Point noncePoint = new Ed448Point();

				byte[] expandedKey, nonce, challenge, sBytes, contextLength, messageHash;
				Shake256Digest shake = new Shake256Digest();

				if (preHashed)
				{
					if (count != PrehashLength)
						throw new CryptographicException("Bad message hash length");
					messageHash = new byte[count];
					System.Array.Copy(data, offset, messageHash, 0, count);
				}
				else
				{
					shake.SetOutputBits(512);
					messageHash = shake.ComputeHash(data, offset, count);
				}
				// Key expansion needs the 912-bit length after the optional 512-bit prehash,
				// because bytes 57..113 of its output are read for the nonce prefix.
				shake.Initialize();
				shake.SetOutputBits(912);

				expandedKey = shake.ComputeHash(privateKey, 0, Ed448KeyLength);
				expandedKey[0] &= 252;
				expandedKey[55] |= 128;

				scalar = new uint[14];
				EdwardsCurveMath.Ed448DecodeScalar(ref scalar, expandedKey);

				shake.Initialize();
				shake.SetOutputBits(912);
				shake.TransformBlock(Ed448PhDomain, 0, Ed448PhDomain.Length, Ed448PhDomain, 0);
				contextLength = ByteSlicer.ToMinimalBytes(context.Length);
				shake.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				shake.TransformBlock(context, 0, context.Length, context, 0);
				shake.TransformBlock(expandedKey, Ed448KeyLength, Ed448KeyLength, expandedKey, Ed448KeyLength);
				shake.TransformFinalBlock(messageHash, 0, messageHash.Length);
				nonce = CipherFactory.GetHash(shake);

				nonceValue = new uint[14];
				EdwardsCurveMath.Ed448ReduceScalar(ref nonceValue, nonce, nonce.Length);

				EdwardsCurveMath.Ed448MultiplyBase(noncePoint, nonceValue);

				EdwardsCurveMath.Ed448Encode(signature, noncePoint);

				shake.Initialize();
				shake.SetOutputBits(912);
				shake.TransformBlock(Ed448PhDomain, 0, Ed448PhDomain.Length, Ed448PhDomain, 0);
				shake.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				shake.TransformBlock(context, 0, context.Length, context, 0);
				shake.TransformBlock(signature, 0, Ed448KeyLength, signature, 0);
				shake.TransformBlock(publicKey, 0, Ed448KeyLength, publicKey, 0);
				shake.TransformFinalBlock(messageHash, 0, messageHash.Length);
				challenge = CipherFactory.GetHash(shake);

				challengeValue = new uint[14];
				EdwardsCurveMath.Ed448ReduceScalar(ref challengeValue, challenge, challenge.Length);

				EdwardsCurveMath.Ed448MultiplyAdd(ref nonceValue, 14, challengeValue, 14, scalar, 14, -1);
				sBytes = new byte[Ed448ScalarLength];
				EdwardsCurveMath.Ed448ScalarToBytes(ref sBytes, nonceValue, Ed448ScalarLength);
				System.Array.Copy(sBytes, 0, signature, Ed448KeyLength, Ed448ScalarLength);
				signature[Ed448SignatureLength - 1] = 0;
			}

			// RFC 8032 5.2.7
			private static bool VerifyEd448(byte[] data, int offset, int count, byte[] context, byte[] publicKey, byte[] signature)
			{
				// Decodes A from the key and signaturePoint from the signature, and requires
				// signature[113] to be 0 and S to decode. It then computes k = H(dom || R || A ||
				// M) and accepts when S·B equals R + k·A.
				if (publicKey.Length != Ed448KeyLength)
					throw new CryptographicException("Bad public key parameter length");
				if (signature.Length != Ed448SignatureLength)
					throw new CryptographicException("Bad signature parameter length");
				if (context.Length > MaxContextLength)
					throw new CryptographicException("Bad context parameter length");

				uint[] challengeValue, sValue;
				Ed448VerifyPoint rightSide = new Ed448VerifyPoint(), rPoint = new Ed448VerifyPoint(), leftSide = new Ed448VerifyPoint();

				Ed448AddendPoint rAddend = new Ed448AddendPoint();

				Ed448Point publicPoint = new Ed448Point(), signaturePoint = new Ed448Point();
				byte[] sBytes, challenge, contextLength;

				Shake256Digest shake = new Shake256Digest();

				// Any failure here, a nonzero last byte or either point failing to decode, returns
				// false rather than throwing.
				if (((signature[Ed448SignatureLength - 1] != 0) || !EdwardsCurveMath.Ed448Decode(ref publicPoint, publicKey)) || !EdwardsCurveMath.Ed448Decode(ref signaturePoint, signature))
				{
					return false;
				}
				else
				{
					// S is taken from bytes 57..113, including the zero final byte. A 0 return
					// from Ed448DecodeScalar rejects the signature.
					sBytes = new byte[Ed448KeyLength];
					System.Array.Copy(signature, Ed448KeyLength, sBytes, 0, Ed448KeyLength);
					sValue = new uint[14];
					if (EdwardsCurveMath.Ed448DecodeScalar(ref sValue, sBytes) == 0)
					{
						return false;
					}
					else
					{
						shake.SetOutputBits(912);
						shake.TransformBlock(Ed448Domain, 0, Ed448Domain.Length, Ed448Domain, 0);
						contextLength = ByteSlicer.ToMinimalBytes(context.Length);
						shake.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
						shake.TransformBlock(context, 0, context.Length, context, 0);
						shake.TransformBlock(signature, 0, Ed448KeyLength, signature, 0);
						shake.TransformBlock(publicKey, 0, Ed448KeyLength, publicKey, 0);
						shake.TransformFinalBlock(data, offset, count);
						challenge = CipherFactory.GetHash(shake);

						challengeValue = new uint[14];
						EdwardsCurveMath.Ed448ReduceScalar(ref challengeValue, challenge, challenge.Length);

						// Left side: S times the base point.
						EdwardsCurveMath.Ed448MultiplyBase(ref leftSide, sValue, 448);

						// Right side: A multiplied by k, then the signature point added after
						// conversion to addend form.
						EdwardsCurveMath.Ed448Load(ref rightSide, publicPoint);
						EdwardsCurveMath.Ed448Multiply(ref rightSide, challengeValue);

						EdwardsCurveMath.Ed448Load(ref rPoint, signaturePoint);
						EdwardsCurveMath.Ed448ToAddend(ref rAddend, rPoint);
						EdwardsCurveMath.Ed448Add(ref rightSide, rAddend);

						// Both sides are normalized before Ed448SamePoint compares them.
						EdwardsCurveMath.Ed448Normalize(leftSide);
						EdwardsCurveMath.Ed448Normalize(rightSide);

						return EdwardsCurveMath.Ed448SamePoint(rightSide, leftSide);
					}
				}
			}

			// RFC 8032 5.2.7, Ed448ph
			private static bool VerifyEd448ph(byte[] data, int offset, int count, bool preHashed, byte[] context, byte[] publicKey, byte[] signature)
			{
				// Checks the same equation as VerifyEd448, over the flag-1 prefix and the 64-byte
				// prehash. The point and S checks run first, so a malformed signature returns
				// false without hashing the message.
				if (publicKey.Length != Ed448KeyLength)
					throw new CryptographicException("Bad public key parameter length");
				if (signature.Length != Ed448SignatureLength)
					throw new CryptographicException("Bad signature parameter length");
				if (context.Length > MaxContextLength)
					throw new CryptographicException("Bad context parameter length");

				uint[] challengeValue, sValue;
				Ed448VerifyPoint rightSide = new Ed448VerifyPoint(), rPoint = new Ed448VerifyPoint(), leftSide = new Ed448VerifyPoint();

				Ed448AddendPoint rAddend = new Ed448AddendPoint();

				Ed448Point publicPoint = new Ed448Point(), signaturePoint = new Ed448Point();

				if ((signature[Ed448SignatureLength - 1] != 0) || !EdwardsCurveMath.Ed448Decode(ref publicPoint, publicKey) || !EdwardsCurveMath.Ed448Decode(ref signaturePoint, signature)) return false;

				byte[] sBytes, challenge, contextLength, messageHash;
				sBytes = new byte[Ed448KeyLength];
				System.Array.Copy(signature, Ed448KeyLength, sBytes, 0, Ed448KeyLength);
				sValue = new uint[14];
				if (EdwardsCurveMath.Ed448DecodeScalar(ref sValue, sBytes) == 0) return false;

				Shake256Digest shake = new Shake256Digest();
				// A supplied prehash must be exactly 64 bytes. Otherwise the message is hashed
				// with SHAKE256 at 512 bits, and the digest is then reset to 912 bits for the
				// challenge.
				if (preHashed)
				{
					if (count != PrehashLength)
						throw new CryptographicException("Bad message hash length");
					messageHash = new byte[count];
					System.Array.Copy(data, offset, messageHash, 0, count);
				}
				else
				{
					shake.SetOutputBits(512);
					messageHash = shake.ComputeHash(data, offset, count);
				}
				shake.Initialize();
				shake.SetOutputBits(912);
				shake.TransformBlock(Ed448PhDomain, 0, Ed448PhDomain.Length, Ed448PhDomain, 0);
				contextLength = ByteSlicer.ToMinimalBytes(context.Length);
				shake.TransformBlock(contextLength, 0, contextLength.Length, contextLength, 0);
				shake.TransformBlock(context, 0, context.Length, context, 0);
				shake.TransformBlock(signature, 0, Ed448KeyLength, signature, 0);
				shake.TransformBlock(publicKey, 0, Ed448KeyLength, publicKey, 0);
				shake.TransformFinalBlock(messageHash, 0, messageHash.Length);
				challenge = CipherFactory.GetHash(shake);

				challengeValue = new uint[14];
				EdwardsCurveMath.Ed448ReduceScalar(ref challengeValue, challenge, challenge.Length);

				EdwardsCurveMath.Ed448MultiplyBase(ref leftSide, sValue, 448);

				EdwardsCurveMath.Ed448Load(ref rightSide, publicPoint);
				EdwardsCurveMath.Ed448Multiply(ref rightSide, challengeValue);

				EdwardsCurveMath.Ed448Load(ref rPoint, signaturePoint);
				EdwardsCurveMath.Ed448ToAddend(ref rAddend, rPoint);
				EdwardsCurveMath.Ed448Add(ref rightSide, rAddend);

				EdwardsCurveMath.Ed448Normalize(leftSide);
				EdwardsCurveMath.Ed448Normalize(rightSide);

				return EdwardsCurveMath.Ed448SamePoint(rightSide, leftSide);
			}
		}
}
