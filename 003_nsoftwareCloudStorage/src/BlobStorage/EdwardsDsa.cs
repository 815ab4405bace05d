/*
 * Signs, verifies and derives shared secrets using one held EdKeyParameters key, and picks one of
 * two paths for each call. Keys for which IsEdDsa holds go through SignCore and VerifyCore. These
 * dispatch to Ed25519 or Ed448 routines in plain, context or prehash form, built on SHA-512 or
 * ShakeDigest plus EncodingOps. Other keys go through SignEcdsa and VerifyEcdsa, which load the
 * curve's prime, order, coefficients and base point into FieldNumber values and call EdPointOps. A
 * caller sets the curve or imports a key first, because exporting with no public key held
 * generates a new key on the current curve. DeriveSecret is static and uses only its arguments.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage {
    /// <summary>
    /// Each instance holds one key and a few signing options, and every instance method reads them.
    /// </summary>
    internal sealed class EdwardsDsa : AsymmetricAlgorithm {
        /// <summary>
        /// ImportKeyParameters overwrites this key in place, and ExportKeyParameters replaces it
        /// with a generated one when it has no public key.
        /// </summary>
        private EdKeyParameters key = new EdKeyParameters();
        /// <summary>
        /// Read only by SignEcdsa. A value of 0 emits r followed by s as raw halves, and any other
        /// value emits HashHelper.EncodeDerSignature output. Verification ignores this field and
        /// detects the form by trying a DER decode.
        /// </summary>
        private int signatureFormat = 0;
        /// <summary>
        /// Passed to IsValid both on import and in ValidateKey.
        /// </summary>
        private bool strictValidation = false;
        /// <summary>
        /// When set, the digest takes the m/U/G branch instead of the excess-bit branch. In signing
        /// this also needs signatureFormat 1; in verifying it also needs a signature that did not
        /// DER-decode.
        /// </summary>
        private bool reduceHash = false;

        public EdwardsDsa() { }

        /// <summary>
        /// Has no effect on EdDSA keys, whose signature sizes are fixed by SignCore.
        /// </summary>
        public void SetSignatureFormat(int format) {
            signatureFormat = format;
        }

        /// <summary>
        /// Changes the held key's curve in place. This is the curve that ExportKeyParameters
        /// generates on when no public key is held yet.
        /// </summary>
        public void SetCurveId(int curveId) {
            key.CurveId = curveId;
        }

        public override void FromXmlString(string xmlString) { }

        public override string ToXmlString(bool includePrivateParameters) {
            return "";
        }

        /// <summary>
        /// Generates a key lazily. The first export on an instance with no public key creates a
        /// pair for the current CurveId and keeps it, so later exports and signatures use that same
        /// pair. The result is a new EdKeyParameters filled by CopyFrom, and includePrivate decides
        /// whether the private parts are requested.
        /// </summary>
        public EdKeyParameters ExportKeyParameters(bool includePrivate) {
            if (!key.HasPublicKey()) {
                key = EdKeyParameters.Generate(key.CurveId);
            }
            EdKeyParameters result = new EdKeyParameters();
            result.CopyFrom(key, includePrivate);
            return result;
        }

        /// <summary>
        /// Parameters are checked with IsValid before the held key is touched, so a failed import
        /// leaves the previous key in place. Passing true to CopyFrom asks for the private parts as
        /// well.
        /// </summary>
        public void ImportKeyParameters(EdKeyParameters parameters) {
            if (!parameters.IsValid(strictValidation)) {
                throw new CryptographicException("Specified ECC parameters are invalid.");
            }
            key.CopyFrom(parameters, true);
        }

        /// <summary>
        /// For EdDSA keys the whole message is signed as is, in pure mode with an empty context.
        /// For other keys it is hashed with HashDigest, and the digest then goes through SignHash's
        /// checks to SignEcdsa.
        /// </summary>
        public byte[] SignData(byte[] data) {
            if (key.IsEdDsa()) {
                return SignCore(data, false, EmptyContext);
            } else {
                HashAlgorithm hasher = new HashDigest();
                return SignHash(hasher.ComputeHash(data));
            }
        }

        /// <summary>
        /// Mirrors SignData. EdDSA keys verify the raw message with an empty context; other keys
        /// verify the HashDigest output through VerifyHash.
        /// </summary>
        public bool VerifyData(byte[] data, byte[] signature) {
            if (key.IsEdDsa()) {
                return VerifyCore(data, signature, false, EmptyContext);
            } else {
                HashAlgorithm hasher = new HashDigest();
                return VerifyHash(hasher.ComputeHash(data), signature);
            }
        }

        /// <summary>
        /// For EdDSA keys the argument is treated as a prehash, so the prehash routines require
        /// exactly 64 bytes and throw otherwise. The ECDSA path checks, in this order, for a null
        /// hash, a missing public point and a missing private value before signing.
        /// </summary>
        public byte[] SignHash(byte[] hash) {
            if (key.IsEdDsa()) {
                return SignCore(hash, true, EmptyContext);
            }
            if (hash == null) {
                throw new ArgumentNullException("rgbHash");
            }
            if (key.PointX == null || key.PointY == null) {
                throw new CryptographicException("Specified ECC parameters are invalid.");
            }
            if (key.PrivateValue == null) {
                throw new CryptographicException("Cannot sign without a private key.");
            }
            return SignEcdsa(hash);
        }

        /// <summary>
        /// Uses the same dispatch as SignHash. The ECDSA path needs only the public point, so it
        /// works with a public-only key.
        /// </summary>
        public bool VerifyHash(byte[] hash, byte[] signature) {
            if (key.IsEdDsa()) {
                return VerifyCore(hash, signature, true, EmptyContext);
            }
            if (hash == null) {
                throw new ArgumentNullException("rgbHash");
            }
            if (signature == null) {
                throw new ArgumentNullException("rgbSignature");
            }
            if (key.PointX == null || key.PointY == null) {
                throw new CryptographicException("Specified ECC parameters are invalid.");
            }
            return VerifyEcdsa(hash, signature);
        }

        /// <summary>
        /// Reports ECDsa for every key, including EdDSA ones.
        /// </summary>
        public override string SignatureAlgorithm {
            get { return "ECDsa"; }
        }

        public override string KeyExchangeAlgorithm {
            get { return null; }
        }

        ~EdwardsDsa() { }

        protected override void Dispose(bool disposing) { }

        /// <summary>
        /// Both ECDSA paths call this. It throws first if the curve parameters are missing or
        /// incomplete, and then if the key fails IsValid under strictValidation.
        /// </summary>
        private void ValidateKey() {
            if (key.GetCurveParameters() == null || !key.GetCurveParameters().IsComplete()) throw new CryptographicException("Invalid curve parameters");
            if (!key.IsValid(strictValidation)) {
                throw new CryptographicException("The key is invalid");
            }
        }

        /// <summary>
        /// Loads the curve values as FieldNumber values and adjusts the digest. It then draws
        /// nonces until r passes, derives s through I, x, f, x and U against the order, and
        /// serialises r and s with y at orderLength.
        /// </summary>
        private byte[] SignEcdsa(byte[] hash) {
            EdCurveParameters curve = key.GetCurveParameters();
            byte[] order = curve.Order;
            byte[] prime = curve.Prime;
            byte[] privateKey = key.PrivateValue;
            byte[] coefA = curve.CoefficientA;
            byte[] coefB = curve.CoefficientB;
            byte[] baseX = curve.BaseX;
            byte[] baseY = curve.BaseY;
            int fieldParam = curve.Degree;
            int fieldType = curve.FieldType;
            // The private value and every curve field must be present and non-empty. Otherwise
            // "Bad key material." is thrown before ValidateKey runs.
            if (!(order != null && order.Length != 0 && prime != null && prime.Length != 0 && privateKey != null && privateKey.Length != 0 && coefA != null && coefA.Length != 0 && coefB != null && coefB.Length != 0 && baseX != null && baseX.Length != 0 && baseY != null) || baseY.Length == 0) {
                throw new CryptographicException("Bad key material.");
            }
            ValidateKey();
            FieldNumber digest = new FieldNumber();
            FieldNumber baseXNum = new FieldNumber();
            FieldNumber baseYNum = new FieldNumber();
            FieldNumber coefANum = new FieldNumber();
            FieldNumber coefBNum = new FieldNumber();
            FieldNumber orderNum = new FieldNumber();
            FieldNumber primeNum = new FieldNumber();
            FieldNumber privateNum = new FieldNumber();
            FieldNumber r = new FieldNumber();
            FieldNumber s = new FieldNumber();
            FieldNumber pointX = new FieldNumber();
            FieldNumber pointY = new FieldNumber();
            FieldNumber nonce = new FieldNumber();
            FieldNumber nonceInverse = new FieldNumber();
            FieldNumber temp = new FieldNumber();
            // The prime and order are read as plain numbers with B. The base point and
            // coefficients go through EdCurveParameters.ToFieldElement against the prime.
            FieldNumber.B(prime, 0, prime.Length, primeNum);
            FieldNumber.B(order, 0, order.Length, orderNum);
            EdCurveParameters.ToFieldElement(baseX, primeNum, ref baseXNum);
            EdCurveParameters.ToFieldElement(baseY, primeNum, ref baseYNum);
            EdCurveParameters.ToFieldElement(coefA, primeNum, ref coefANum);
            EdCurveParameters.ToFieldElement(coefB, primeNum, ref coefBNum);
            // orderLength is the byte width used for r and s and for sizing the nonce. If x gives
            // 256 for the order, (256 + 7) >> 3 = 32; if it gives 521, the result is 66.
            int orderLength = FieldNumber.x(orderNum) + 7 >> 3;
            FieldNumber.B(hash, 0, hash.Length, digest);
            FieldNumber.B(privateKey, 0, privateKey.Length, privateNum);
            byte[] rBytes, sBytes, signature;
            // The digest is treated one of two ways. The m/U/G branch runs only for DER output
            // with reduceHash set. Otherwise excessBits is the hash size in bits minus x of the
            // order. A 64-byte hash against 256 gives 512 − 256 = 256, and y is applied with 256.
            // A 32-byte hash gives 0, so the digest is left alone.
            if (signatureFormat == 1 && reduceHash) {
                if (FieldNumber.m(digest, orderNum)) {
                    FieldNumber.U(digest, orderNum, ref temp);
                    FieldNumber.G(ref digest, temp);
                }
            } else {
                int excessBits = (hash.Length << 3) - FieldNumber.x(orderNum);
                if (excessBits > 0) {
                    FieldNumber.y(digest, excessBits);
                }
            }
            // Each pass draws a new nonce with a, sized from orderLength: 32 bytes gives (32 + 3)
            // >> 2 = 8. The nonce is adjusted with U against the order and then S or G, and passed
            // with the curve values to K or E. r is taken from pointX through U. The loop repeats
            // while m holds for r.
            do {
                FieldNumber.a(nonce, orderLength + 3 >> 2);
                FieldNumber.U(nonce, orderNum, ref temp);
                if (FieldNumber.m(temp)) FieldNumber.S(temp, 1u, nonce);
                else FieldNumber.G(ref nonce, temp);
                // Only field types 24577 and 24578 are handled. They select K or E, which take
                // their curve arguments in different orders, and only E receives coefficient B.
                // Any other type throws inside the loop, after a nonce has already been drawn.
                if (fieldType == 24577) {
                    EdPointOps.K(baseXNum, baseYNum, primeNum, coefANum, nonce, fieldParam, ref pointX, ref pointY);
                } else if (fieldType == 24578) {
                    EdPointOps.E(baseXNum, baseYNum, coefANum, coefBNum, primeNum, nonce, fieldParam, ref pointX, ref pointY);
                } else {
                    throw new CryptographicException("Unsupported field");
                }
                FieldNumber.U(pointX, orderNum, ref r);
            } while (FieldNumber.m(r));
            // pointX and pointY are reused here as scratch. Their values from the loop are no
            // longer needed once r is fixed.
            FieldNumber.I(nonce, orderNum, ref temp, ref nonceInverse);
            FieldNumber.x(privateNum, r, ref pointY);
            FieldNumber.f(pointY, digest, pointX);
            FieldNumber.x(pointX, nonceInverse, ref pointY);
            FieldNumber.U(pointY, orderNum, ref s);
            // Both halves are built by y with the same orderLength, so r and s are serialised at
            // one common width.
            rBytes = EdPointOps.y(r, orderLength);
            sBytes = EdPointOps.y(s, orderLength);
            // Format 0 concatenates r then s. The fallback split at half the length in VerifyEcdsa
            // reads this layout back when the halves are equal in size.
            if (signatureFormat == 0) {
                signature = new byte[rBytes.Length + sBytes.Length];
                Array.Copy(rBytes, 0, signature, 0, rBytes.Length);
                Array.Copy(sBytes, 0, signature, rBytes.Length, sBytes.Length);
            } else {
                signature = HashHelper.EncodeDerSignature(rBytes, sBytes);
            }
            return signature;
        }

        /// <summary>
        /// Accepts either DER or raw signatures. The form is chosen by whether DecodeDerSignature
        /// succeeds, not by signatureFormat.
        /// </summary>
        private bool VerifyEcdsa(byte[] hash, byte[] signature) {
            EdCurveParameters curve = key.GetCurveParameters();
            ValidateKey();
            SignatureBlob parsed = new SignatureBlob();
            bool isEncoded = HashHelper.DecodeDerSignature(signature, parsed);
            // In the raw fallback the first half goes to r (parsed.t) and the rest to s
            // (parsed.p), so an odd length gives s the extra byte: 65 bytes split into 32 and 33.
            // Only an empty signature makes rest zero, which returns false.
            if (!isEncoded) {
                int half = signature.Length >> 1;
                int rest = signature.Length - half;
                if (!(rest > 0)) return false;
                parsed.t = new byte[half];
                parsed.p = new byte[rest];
                Array.Copy(signature, 0, parsed.t, 0, half);
                Array.Copy(signature, half, parsed.p, 0, rest);
            }
            byte[] order = curve.Order;
            byte[] prime = curve.Prime;
            byte[] coefA = curve.CoefficientA;
            byte[] coefB = curve.CoefficientB;
            byte[] baseX = curve.BaseX;
            byte[] baseY = curve.BaseY;
            byte[] publicX = key.PointX;
            byte[] publicY = key.PointY;
            int fieldParam = curve.Degree;
            int fieldType = curve.FieldType;
            // Applies the same presence checks as signing, but on the public coordinates instead
            // of the private value. ValidateKey has already run above.
            if (!(order != null && order.Length != 0 && prime != null && prime.Length != 0 && coefA != null && coefA.Length != 0 && coefB != null && coefB.Length != 0 && baseX != null && baseX.Length != 0 && baseY != null && baseY.Length != 0 && publicX != null && publicX.Length != 0 && publicY != null) || publicY.Length == 0) {
                throw new CryptographicException("Bad key material.");
            }
            FieldNumber digest = new FieldNumber();
            FieldNumber pointX = new FieldNumber();
            FieldNumber pointY = new FieldNumber();
            FieldNumber coefANum = new FieldNumber();
            FieldNumber coefBNum = new FieldNumber();
            FieldNumber orderNum = new FieldNumber();
            FieldNumber primeNum = new FieldNumber();
            FieldNumber publicXNum = new FieldNumber();
            FieldNumber publicYNum = new FieldNumber();
            FieldNumber r = new FieldNumber();
            FieldNumber s = new FieldNumber();
            FieldNumber sInverse = new FieldNumber();
            FieldNumber firstX = new FieldNumber();
            FieldNumber firstY = new FieldNumber();
            FieldNumber secondX = new FieldNumber();
            FieldNumber secondY = new FieldNumber();
            FieldNumber u1 = new FieldNumber();
            FieldNumber u2 = new FieldNumber();
            FieldNumber temp = new FieldNumber();
            FieldNumber.B(prime, 0, prime.Length, primeNum);
            FieldNumber.B(order, 0, order.Length, orderNum);
            // The base point is loaded into pointX and pointY, which later receive the combined
            // result point.
            EdCurveParameters.ToFieldElement(baseX, primeNum, ref pointX);
            EdCurveParameters.ToFieldElement(baseY, primeNum, ref pointY);
            EdCurveParameters.ToFieldElement(coefA, primeNum, ref coefANum);
            EdCurveParameters.ToFieldElement(coefB, primeNum, ref coefBNum);
            // If either public coordinate is longer than the prime's byte width, this returns
            // false rather than throwing. If x gives 256 for the prime, each coordinate may be at
            // most 32 bytes.
            int fieldLength = FieldNumber.x(primeNum) + 7 >> 3;
            if (publicX.Length > fieldLength || publicY.Length > fieldLength) return false;
            EdCurveParameters.ToFieldElement(publicX, primeNum, ref publicXNum);
            EdCurveParameters.ToFieldElement(publicY, primeNum, ref publicYNum);
            FieldNumber.B(hash, 0, hash.Length, digest);
            FieldNumber.B(parsed.t, 0, parsed.t.Length, r);
            FieldNumber.B(parsed.p, 0, parsed.p.Length, s);
            // The digest is treated as in signing, but the branch depends on isEncoded. The m/U/G
            // branch runs for raw signatures with reduceHash set; the excess-bit branch runs
            // otherwise.
            if (!isEncoded && reduceHash) {
                if (FieldNumber.m(digest, orderNum)) {
                    FieldNumber.U(digest, orderNum, ref temp);
                    FieldNumber.G(ref digest, temp);
                }
            } else {
                int excessBits = (hash.Length << 3) - FieldNumber.x(orderNum);
                if (excessBits > 0) {
                    FieldNumber.y(digest, excessBits);
                }
            }
            // r and s are refused before any inversion if m reports true for either against the
            // order, or for either on its own.
            if (FieldNumber.m(r, orderNum) || FieldNumber.m(s, orderNum) || FieldNumber.m(r) || FieldNumber.m(s)) return false;
            // u1 and u2 come from sInverse combined with the digest and with r respectively, each
            // taken through U against the order. u1 goes to the base-point call and u2 to the
            // public-point call.
            FieldNumber.I(s, orderNum, ref temp, ref sInverse);
            FieldNumber.x(sInverse, digest, ref temp);
            FieldNumber.U(temp, orderNum, ref u1);
            FieldNumber.x(sInverse, r, ref temp);
            FieldNumber.U(temp, orderNum, ref u2);
            // Each field type runs its routine twice, once for the base point with u1 and once for
            // the public point with u2. It then combines the two results with T or r into pointX
            // and pointY.
            if (fieldType == 24577) {
                EdPointOps.K(pointX, pointY, primeNum, coefANum, u1, fieldParam, ref firstX, ref firstY);
                EdPointOps.K(publicXNum, publicYNum, primeNum, coefANum, u2, fieldParam, ref secondX, ref secondY);
                EdPointOps.T(firstX, firstY, secondX, secondY, primeNum, coefANum, fieldParam, ref pointX, ref pointY);
            } else if (fieldType == 24578) {
                EdPointOps.E(pointX, pointY, coefANum, coefBNum, primeNum, u1, fieldParam, ref firstX, ref firstY);
                EdPointOps.E(publicXNum, publicYNum, coefANum, coefBNum, primeNum, u2, fieldParam, ref secondX, ref secondY);
                EdPointOps.r(firstX, firstY, secondX, secondY, coefANum, primeNum, fieldParam, ref pointX, ref pointY);
            } else {
                throw new CryptographicException("Unsupported field");
            }
            // A pointX whose K is 0 is rejected. Otherwise its value, taken through U against the
            // order, must match r under Q.
            if (pointX.K == 0) return false;
            FieldNumber.U(pointX, orderNum, ref temp);
            return FieldNumber.Q(temp, r);
        }

        /// <summary>
        /// Static key agreement from a raw private scalar and a peer key. X25519 and X448 peers go
        /// to EncodingOps with fixed outputs of 32 and 56 bytes. Other peers use the generic curve
        /// path with the peer's curve parameters. No presence checks or ValidateKey run here, and
        /// coefficients are loaded with B rather than ToFieldElement.
        /// </summary>
        public static byte[] DeriveSecret(byte[] privateKey, EdKeyParameters peerKey, bool applyCofactor) {
            if (peerKey.IsX25519()) {
                byte[] shared = new byte[32];
                EncodingOps.X25519(privateKey, peerKey.PublicKey, shared);
                return shared;
            }
            if (peerKey.IsX448()) {
                byte[] shared = new byte[56];
                EncodingOps.X448(privateKey, peerKey.PublicKey, shared);
                return shared;
            }
            EdCurveParameters curve = peerKey.GetCurveParameters();
            byte[] publicX = peerKey.PointX;
            byte[] publicY = peerKey.PointY;
            byte[] scalar = privateKey;
            byte[] order = curve.Order;
            byte[] prime = curve.Prime;
            byte[] coefA = curve.CoefficientA;
            byte[] coefB = curve.CoefficientB;
            int fieldParam = curve.Degree;
            int fieldType = curve.FieldType;
            FieldNumber publicXNum = new FieldNumber();
            FieldNumber publicYNum = new FieldNumber();
            FieldNumber coefANum = new FieldNumber();
            FieldNumber coefBNum = new FieldNumber();
            FieldNumber orderNum = new FieldNumber();
            FieldNumber primeNum = new FieldNumber();
            FieldNumber scalarNum = new FieldNumber();
            FieldNumber sharedX = new FieldNumber();
            FieldNumber sharedY = new FieldNumber();
            FieldNumber.B(publicX, 0, publicX.Length, publicXNum);
            FieldNumber.B(publicY, 0, publicY.Length, publicYNum);
            FieldNumber.B(order, 0, order.Length, orderNum);
            FieldNumber.B(scalar, 0, scalar.Length, scalarNum);
            FieldNumber.B(prime, 0, prime.Length, primeNum);
            FieldNumber.B(coefA, 0, coefA.Length, coefANum);
            FieldNumber.B(coefB, 0, coefB.Length, coefBNum);
            // When applyCofactor is set and the cofactor is above 1, f is applied Cofactor − 1
            // times, combining the running scalar with its starting copy in original. A cofactor
            // of 4 runs i = 1, 2, 3. With a cofactor of 1 or less, or with applyCofactor false,
            // the scalar is unchanged.
            if (applyCofactor && curve.Cofactor > 1) {
                FieldNumber original = new FieldNumber();
                FieldNumber.G(ref original, scalarNum);
                for (int i = 1; i < curve.Cofactor; i++) {
                    FieldNumber.f(scalarNum, original, scalarNum);
                }
            }
            // Uses the same field-type dispatch as signing; any other type throws.
            if (fieldType == 24577) {
                EdPointOps.K(publicXNum, publicYNum, primeNum, coefANum, scalarNum, fieldParam, ref sharedX, ref sharedY);
            } else if (fieldType == 24578) {
                EdPointOps.E(publicXNum, publicYNum, coefANum, coefBNum, primeNum, scalarNum, fieldParam, ref sharedX, ref sharedY);
            } else {
                throw new CryptographicException("Unsupported field");
            }
            // encodedLength is sharedX.K times 4. fieldLength converts the value from GetFieldSize
            // with (n + 7) >> 3, so 521 gives 66. When encoded is longer, only its last
            // fieldLength bytes are kept; otherwise it is returned as is.
            int encodedLength = sharedX.K * 4;
            byte[] encoded = EdPointOps.y(sharedX, encodedLength);
            int fieldLength = curve.GetFieldSize();
            fieldLength = fieldLength + 7 >> 3;
            if (encoded.Length > fieldLength) {
                byte[] trimmed = new byte[fieldLength];
                Array.Copy(encoded, encoded.Length - fieldLength, trimmed, 0, fieldLength);
                return trimmed;
            }
            return encoded;
        }

        /// <summary>
        /// Requires both private and public key bytes, of equal length, so a public-only key cannot
        /// sign. Ed25519 fills 64 bytes, Ed448 fills 114, and other curves throw. A null or empty
        /// context selects plain Ed25519, because SignEd25519Ctx rejects an empty context. Ed448
        /// passes any context straight through.
        /// </summary>
        public byte[] SignCore(byte[] data, bool prehashed, byte[] context) {
            if (!(key.PrivateKey != null && key.PublicKey != null) || !(key.PrivateKey.Length == key.PublicKey.Length)) throw new CryptographicException("Bad key material.");
            byte[] signature;
            if (key.IsEd25519()) {
                signature = new byte[64];
                if (prehashed) {
                    SignEd25519Ph(data, 0, data.Length, true, context, key.PublicKey, key.PrivateKey, signature);
                } else if (context == null || context.Length == 0) {
                    SignEd25519(data, 0, data.Length, key.PublicKey, key.PrivateKey, signature);
                } else {
                    SignEd25519Ctx(data, 0, data.Length, context, key.PublicKey, key.PrivateKey, signature);
                }
            } else if (key.IsEd448()) {
                signature = new byte[114];
                if (prehashed) {
                    SignEd448Ph(data, 0, data.Length, true, context, key.PublicKey, key.PrivateKey, signature);
                } else {
                    SignEd448(data, 0, data.Length, context, key.PublicKey, key.PrivateKey, signature);
                }
            } else {
                throw new CryptographicException("Bad key material.");
            }
            return signature;
        }

        /// <summary>
        /// Returns false rather than throwing when the public key is missing or wrongly sized, the
        /// signature size is wrong, or the curve is neither Ed25519 nor Ed448. The per-curve
        /// routines can still throw on a bad context length or a prehash that is not 64 bytes.
        /// </summary>
        public bool VerifyCore(byte[] data, byte[] signature, bool prehashed, byte[] context) {
            if (key.PublicKey == null || !(key.PublicKey.Length == key.GetPublicKeyLength())) return false;
            if (key.IsEd25519()) {
                if (!(signature.Length == 64)) return false;
                if (prehashed) {
                    return VerifyEd25519Ph(data, 0, data.Length, true, context, key.PublicKey, signature);
                }
                if (context == null || context.Length == 0) {
                    return VerifyEd25519(data, 0, data.Length, key.PublicKey, signature);
                }
                return VerifyEd25519Ctx(data, 0, data.Length, context, key.PublicKey, signature);
            }
            if (key.IsEd448()) {
                if (!(signature.Length == 114)) return false;
                if (prehashed) return VerifyEd448Ph(data, 0, data.Length, true, context, key.PublicKey, signature);
                return VerifyEd448(data, 0, data.Length, context, key.PublicKey, signature);
            }
            return false;
        }

        /// <summary>
        /// Plain Ed25519 signing. SHA-512 of the secret gives 64 bytes: the first 32 are clamped
        /// into the scalar and the last 32 seed the nonce. The nonce hash covers those 32 bytes and
        /// the message. It is reduced, multiplied onto the base point and encoded as R in bytes
        /// 0..31. The challenge hashes R, the public key and the message.
        /// </summary>
        private static void SignEd25519(byte[] message, int offset, int count, byte[] publicKey, byte[] privateKey, byte[] signature) {
            if (privateKey.Length != 32 || !(publicKey.Length == 32)) throw new CryptographicException("Bad key parameter length");
            if (signature.Length < 64) throw new CryptographicException("Bad signature parameter length");
            ScalarValue noncePoint = new ScalarValue();
            HashAlgorithm sha = HashHelper.CreateHash("SHA512");
            byte[] expanded = sha.ComputeHash(privateKey, 0, privateKey.Length);
            // & 248 clears the low three bits of byte 0. & 63 | 64 clears the top two bits of byte
            // 31 and sets the bit below them, so 0xFF becomes 0x7F and 0x80 becomes 0x40.
            expanded[0] = (byte)(expanded[0] & 248);
            expanded[31] = (byte)(expanded[31] & 63 | 64);
            // The hasher is reset before each new hash so that one instance can serve the key,
            // nonce and challenge hashes.
            sha.Initialize();
            sha.TransformBlock(expanded, 32, 32, expanded, 32);
            sha.TransformFinalBlock(message, offset, count);
            byte[] nonce = HashHelper.GetHashValue(sha);
            EncodingOps.Ed25519ReduceScalar(nonce);
            EncodingOps.Ed25519MultiplyBase(ref noncePoint, nonce);
            EncodingOps.Ed25519Encode(signature, noncePoint);
            sha.Initialize();
            // R must already be in signature bytes 0..31 here, because the challenge hash reads it
            // back from there.
            sha.TransformBlock(signature, 0, 32, signature, 0);
            sha.TransformBlock(publicKey, 0, 32, publicKey, 0);
            sha.TransformFinalBlock(message, offset, count);
            byte[] challenge = HashHelper.GetHashValue(sha);
            EncodingOps.Ed25519ReduceScalar(challenge);
            // S is written from offset 32, which completes the 64 bytes. expanded still holds the
            // clamped scalar in its first 32 bytes.
            EncodingOps.Ed25519ComputeS(signature, 32, challenge, expanded, nonce);
        }

        /// <summary>
        /// Works like SignEd25519, except that both hashes start with Ed25519ContextPrefix, the
        /// length prefix and the context. The context must be 1 to 255 bytes.
        /// </summary>
        private static void SignEd25519Ctx(byte[] message, int offset, int count, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature) {
            if (privateKey.Length != 32 || !(publicKey.Length == 32)) throw new CryptographicException("Bad key parameter length");
            if (context.Length == 0 || context.Length > 255) throw new CryptographicException("Bad context parameter length");
            if (signature.Length < 64) throw new CryptographicException("Bad signature parameter length");
            ScalarValue noncePoint = new ScalarValue();
            HashAlgorithm sha = HashHelper.CreateHash("SHA512");
            byte[] expanded = sha.ComputeHash(privateKey);
            expanded[0] = (byte)(expanded[0] & 248);
            expanded[31] = (byte)(expanded[31] & 63 | 64);
            sha.Initialize();
            sha.TransformBlock(Ed25519ContextPrefix, 0, Ed25519ContextPrefix.Length, Ed25519ContextPrefix, 0);
            // The length prefix is computed once and reused in the challenge hash, so both hashes
            // frame the context identically.
            byte[] lengthPrefix = ByteSlicer.ToMinimalBytes(context.Length);
            sha.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            sha.TransformBlock(context, 0, context.Length, context, 0);
            sha.TransformBlock(expanded, 32, 32, expanded, 32);
            sha.TransformFinalBlock(message, offset, count);
            byte[] nonce = HashHelper.GetHashValue(sha);
            EncodingOps.Ed25519ReduceScalar(nonce);
            EncodingOps.Ed25519MultiplyBase(ref noncePoint, nonce);
            EncodingOps.Ed25519Encode(signature, noncePoint);
            sha.Initialize();
            sha.TransformBlock(Ed25519ContextPrefix, 0, Ed25519ContextPrefix.Length, Ed25519ContextPrefix, 0);
            sha.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            sha.TransformBlock(context, 0, context.Length, context, 0);
            sha.TransformBlock(signature, 0, 32, signature, 0);
            sha.TransformBlock(publicKey, 0, 32, publicKey, 0);
            sha.TransformFinalBlock(message, offset, count);
            byte[] challenge = HashHelper.GetHashValue(sha);
            EncodingOps.Ed25519ReduceScalar(challenge);
            EncodingOps.Ed25519ComputeS(signature, 32, challenge, expanded, nonce);
        }

        /// <summary>
        /// Prehash variant. When prehashed is true, the caller's 64 bytes at offset are the
        /// prehash; otherwise the message is hashed here with SHA-512. Both later hashes use
        /// Ed25519PrehashPrefix, allow an empty context, and take the prehash where the plain form
        /// takes the message.
        /// </summary>
        private static void SignEd25519Ph(byte[] message, int offset, int count, bool prehashed, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature) {
            if (privateKey.Length != 32 || !(publicKey.Length == 32)) throw new CryptographicException("Bad key parameter length");
            if (context.Length > 255) throw new CryptographicException("Bad context parameter length");
            if (signature.Length < 64) throw new CryptographicException("Bad signature parameter length");
            ScalarValue noncePoint = new ScalarValue();
            HashAlgorithm sha = HashHelper.CreateHash("SHA512");
            byte[] prehash;
            if (prehashed) {
                if (!(count == 64)) throw new CryptographicException("Bad message hash length");
                prehash = new byte[count];
                Array.Copy(message, offset, prehash, 0, count);
            } else {
                prehash = sha.ComputeHash(message, offset, count);
                // The hasher is reset after the prehash so the secret-key hash that follows starts
                // fresh.
                sha.Initialize();
            }
            byte[] expanded = sha.ComputeHash(privateKey, 0, privateKey.Length);
            expanded[0] = (byte)(expanded[0] & 248);
            expanded[31] = (byte)(expanded[31] & 63 | 64);
            sha.Initialize();
            sha.TransformBlock(Ed25519PrehashPrefix, 0, Ed25519PrehashPrefix.Length, Ed25519PrehashPrefix, 0);
            byte[] lengthPrefix = ByteSlicer.ToMinimalBytes(context.Length);
            sha.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            sha.TransformBlock(context, 0, context.Length, context, 0);
            sha.TransformBlock(expanded, 32, 32, expanded, 32);
            sha.TransformFinalBlock(prehash, 0, prehash.Length);
            byte[] nonce = HashHelper.GetHashValue(sha);
            EncodingOps.Ed25519ReduceScalar(nonce);
            EncodingOps.Ed25519MultiplyBase(ref noncePoint, nonce);
            EncodingOps.Ed25519Encode(signature, noncePoint);
            sha.Initialize();
            sha.TransformBlock(Ed25519PrehashPrefix, 0, Ed25519PrehashPrefix.Length, Ed25519PrehashPrefix, 0);
            sha.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            sha.TransformBlock(context, 0, context.Length, context, 0);
            sha.TransformBlock(signature, 0, 32, signature, 0);
            sha.TransformBlock(publicKey, 0, 32, publicKey, 0);
            sha.TransformFinalBlock(prehash, 0, prehash.Length);
            byte[] challenge = HashHelper.GetHashValue(sha);
            EncodingOps.Ed25519ReduceScalar(challenge);
            EncodingOps.Ed25519ComputeS(signature, 32, challenge, expanded, nonce);
        }

        /// <summary>
        /// Rejects a signature whose last byte has any of its top three bits set, and a public key
        /// that fails to decode, before any hashing. The challenge is recomputed from R, the public
        /// key and the message. ComputeCheck combines it with the public point and S, and the
        /// encoded result must equal R.
        /// </summary>
        private static bool VerifyEd25519(byte[] message, int offset, int count, byte[] publicKey, byte[] signature) {
            if (!(publicKey.Length == 32)) throw new CryptographicException("Bad public key parameter length");
            if (!(signature.Length == 64)) throw new CryptographicException("Bad signature parameter length");
            ScalarValue publicPoint = new ScalarValue();
            CurvePoint checkPoint = new CurvePoint();
            HashAlgorithm sha = HashHelper.CreateHash("SHA512");
            // 224 is 0xE0, which tests the top three bits of byte 63, the final byte of S.
            if ((signature[63] & 224) != 0 || !EncodingOps.Ed25519Decode(ref publicPoint, publicKey)) {
                return false;
            }
            byte[] sValue = new byte[32];
            Array.Copy(signature, 32, sValue, 0, 32);
            sha.TransformBlock(signature, 0, 32, signature, 0);
            sha.TransformBlock(publicKey, 0, 32, publicKey, 0);
            sha.TransformFinalBlock(message, offset, count);
            byte[] challenge = HashHelper.GetHashValue(sha);
            EncodingOps.Ed25519ReduceScalar(challenge);
            EncodingOps.Ed25519ComputeCheck(ref checkPoint, challenge, publicPoint, sValue);
            byte[] encoded = new byte[32];
            EncodingOps.Ed25519Encode(encoded, checkPoint);
            // Compares only the first 32 bytes, the R half; S enters through ComputeCheck.
            for (int i = 0; i < 32; i++) {
                if (!(encoded[i] == signature[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Context form of VerifyEd25519, with the same 1-to-255-byte context rule as
        /// SignEd25519Ctx. Its hash order must match the signing hash exactly.
        /// </summary>
        private static bool VerifyEd25519Ctx(byte[] message, int offset, int count, byte[] context, byte[] publicKey, byte[] signature) {
            if (!(publicKey.Length == 32)) throw new CryptographicException("Bad public key parameter length");
            if (!(signature.Length == 64)) throw new CryptographicException("Bad signature parameter length");
            if (context.Length == 0 || context.Length > 255) throw new CryptographicException("Bad context parameter length");
            ScalarValue publicPoint = new ScalarValue();
            CurvePoint checkPoint = new CurvePoint();
            HashAlgorithm sha = HashHelper.CreateHash("SHA512");
            if ((signature[63] & 224) != 0 || !EncodingOps.Ed25519Decode(ref publicPoint, publicKey)) {
                return false;
            }
            byte[] sValue = new byte[32];
            Array.Copy(signature, 32, sValue, 0, 32);
            byte[] lengthPrefix = ByteSlicer.ToMinimalBytes(context.Length);
            sha.TransformBlock(Ed25519ContextPrefix, 0, Ed25519ContextPrefix.Length, Ed25519ContextPrefix, 0);
            sha.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            sha.TransformBlock(context, 0, context.Length, context, 0);
            sha.TransformBlock(signature, 0, 32, signature, 0);
            sha.TransformBlock(publicKey, 0, 32, publicKey, 0);
            sha.TransformFinalBlock(message, offset, count);
            byte[] challenge = HashHelper.GetHashValue(sha);
            EncodingOps.Ed25519ReduceScalar(challenge);
            EncodingOps.Ed25519ComputeCheck(ref checkPoint, challenge, publicPoint, sValue);
            byte[] encoded = new byte[32];
            EncodingOps.Ed25519Encode(encoded, checkPoint);
            for (int i = 0; i < 32; i++) {
                if (!(encoded[i] == signature[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Prehash form. It decodes the public key before creating the hasher, and when prehashed
        /// is true it demands exactly 64 bytes.
        /// </summary>
        private static bool VerifyEd25519Ph(byte[] message, int offset, int count, bool prehashed, byte[] context, byte[] publicKey, byte[] signature) {
            if (!(publicKey.Length == 32)) throw new CryptographicException("Bad public key parameter length");
            if (!(signature.Length == 64)) throw new CryptographicException("Bad signature parameter length");
            if (context.Length > 255) throw new CryptographicException("Bad context parameter length");
            ScalarValue publicPoint = new ScalarValue();
            CurvePoint checkPoint = new CurvePoint();
            if ((signature[63] & 224) != 0 || !EncodingOps.Ed25519Decode(ref publicPoint, publicKey)) return false;
            HashAlgorithm sha = HashHelper.CreateHash("SHA512");
            byte[] prehash;
            if (prehashed) {
                if (!(count == 64)) throw new CryptographicException("Bad message hash length");
                prehash = new byte[count];
                Array.Copy(message, offset, prehash, 0, count);
            } else {
                prehash = sha.ComputeHash(message, offset, count);
                sha.Initialize();
            }
            byte[] sValue = new byte[32];
            Array.Copy(signature, 32, sValue, 0, 32);
            byte[] lengthPrefix = ByteSlicer.ToMinimalBytes(context.Length);
            sha.TransformBlock(Ed25519PrehashPrefix, 0, Ed25519PrehashPrefix.Length, Ed25519PrehashPrefix, 0);
            sha.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            sha.TransformBlock(context, 0, context.Length, context, 0);
            sha.TransformBlock(signature, 0, 32, signature, 0);
            sha.TransformBlock(publicKey, 0, 32, publicKey, 0);
            sha.TransformFinalBlock(prehash, 0, prehash.Length);
            byte[] challenge = HashHelper.GetHashValue(sha);
            EncodingOps.Ed25519ReduceScalar(challenge);
            EncodingOps.Ed25519ComputeCheck(ref checkPoint, challenge, publicPoint, sValue);
            byte[] encoded = new byte[32];
            EncodingOps.Ed25519Encode(encoded, checkPoint);
            for (int i = 0; i < 32; i++) {
                if (!(encoded[i] == signature[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Ed448 signing over ShakeDigest with 57-byte keys. R fills bytes 0..56, S fills bytes
        /// 57..112, and byte 113 is zero. shake.a(912) follows every Initialize. The clamped start
        /// of expanded becomes the secret scalar, and bytes 57..113 of expanded seed the nonce
        /// hash.
        /// </summary>
        private static void SignEd448(byte[] message, int offset, int count, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature) {
            if (privateKey.Length != 57 || !(publicKey.Length == 57)) throw new CryptographicException("Bad key parameter length");
            if (context.Length > 255) throw new CryptographicException("Bad context parameter length");
            if (!(signature.Length == 114)) throw new CryptographicException("Bad signature parameter length");
            EdwardsPoint noncePoint = new EdwardsPoint();
            ShakeDigest shake = new ShakeDigest();
            shake.a(912);
            byte[] expanded = shake.ComputeHash(privateKey, 0, 57);
            // & 252 clears the low two bits of byte 0, and | 128 sets the top bit of byte 55.
            expanded[0] = (byte)(expanded[0] & 252);
            expanded[55] = (byte)(expanded[55] | 128);
            // Scalars are held as 14 uint words, and that width of 14 is passed to MultiplyAdd for
            // each operand.
            uint[] secretScalar = new uint[14];
            EncodingOps.Ed448DecodeScalar(ref secretScalar, expanded);
            shake.Initialize();
            shake.a(912);
            shake.TransformBlock(Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0);
            byte[] lengthPrefix = ByteSlicer.ToMinimalBytes(context.Length);
            shake.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            shake.TransformBlock(context, 0, context.Length, context, 0);
            shake.TransformBlock(expanded, 57, 57, expanded, 57);
            shake.TransformFinalBlock(message, offset, count);
            byte[] nonceHash = HashHelper.GetHashValue(shake);
            uint[] nonceScalar = new uint[14];
            EncodingOps.Ed448ReduceScalar(ref nonceScalar, nonceHash, nonceHash.Length);
            EncodingOps.Ed448MultiplyBase(noncePoint, nonceScalar);
            // R is encoded into the first 57 bytes, and the challenge hash reads it back from
            // there.
            EncodingOps.Ed448Encode(signature, noncePoint);
            shake.Initialize();
            shake.a(912);
            shake.TransformBlock(Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0);
            shake.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            shake.TransformBlock(context, 0, context.Length, context, 0);
            shake.TransformBlock(signature, 0, 57, signature, 0);
            shake.TransformBlock(publicKey, 0, 57, publicKey, 0);
            shake.TransformFinalBlock(message, offset, count);
            byte[] challengeHash = HashHelper.GetHashValue(shake);
            uint[] challengeScalar = new uint[14];
            EncodingOps.Ed448ReduceScalar(ref challengeScalar, challengeHash, challengeHash.Length);
            // Combines nonceScalar, challengeScalar and secretScalar into nonceScalar, which then
            // holds S. ScalarToBytes writes S as 56 bytes, which are copied to offset 57.
            EncodingOps.Ed448MultiplyAdd(ref nonceScalar, 14, challengeScalar, 14, secretScalar, 14, -1);
            byte[] sBytes = new byte[56];
            EncodingOps.Ed448ScalarToBytes(ref sBytes, nonceScalar, 56);
            Array.Copy(sBytes, 0, signature, 57, 56);
            // Byte 113 is zeroed explicitly, because VerifyEd448 rejects any signature in which it
            // is not zero.
            signature[113] = 0;
        }

        /// <summary>
        /// Ed448 prehash variant. When prehashed is true the caller supplies exactly 64 bytes.
        /// Otherwise the message is hashed after shake.a(512). Both later hashes use
        /// Ed448PrehashPrefix and take the prehash in place of the message.
        /// </summary>
        private static void SignEd448Ph(byte[] message, int offset, int count, bool prehashed, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature) {
            if (privateKey.Length != 57 || !(publicKey.Length == 57)) throw new CryptographicException("Bad key parameter length");
            if (context.Length > 255) throw new CryptographicException("Bad context parameter length");
            if (!(signature.Length == 114)) throw new CryptographicException("Bad signature parameter length");
            EdwardsPoint noncePoint = new EdwardsPoint();
            ShakeDigest shake = new ShakeDigest();
            byte[] prehash;
            if (prehashed) {
                if (!(count == 64)) throw new CryptographicException("Bad message hash length");
                prehash = new byte[count];
                Array.Copy(message, offset, prehash, 0, count);
            } else {
                shake.a(512);
                prehash = shake.ComputeHash(message, offset, count);
            }
            // Initialize followed by a(912) runs before the key hash whichever branch was taken,
            // because the non-prehashed branch called a(512).
            shake.Initialize();
            shake.a(912);
            byte[] expanded = shake.ComputeHash(privateKey, 0, 57);
            expanded[0] = (byte)(expanded[0] & 252);
            expanded[55] = (byte)(expanded[55] | 128);
            uint[] secretScalar = new uint[14];
            EncodingOps.Ed448DecodeScalar(ref secretScalar, expanded);
            shake.Initialize();
            shake.a(912);
            shake.TransformBlock(Ed448PrehashPrefix, 0, Ed448PrehashPrefix.Length, Ed448PrehashPrefix, 0);
            byte[] lengthPrefix = ByteSlicer.ToMinimalBytes(context.Length);
            shake.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            shake.TransformBlock(context, 0, context.Length, context, 0);
            shake.TransformBlock(expanded, 57, 57, expanded, 57);
            shake.TransformFinalBlock(prehash, 0, prehash.Length);
            byte[] nonceHash = HashHelper.GetHashValue(shake);
            uint[] nonceScalar = new uint[14];
            EncodingOps.Ed448ReduceScalar(ref nonceScalar, nonceHash, nonceHash.Length);
            EncodingOps.Ed448MultiplyBase(noncePoint, nonceScalar);
            EncodingOps.Ed448Encode(signature, noncePoint);
            shake.Initialize();
            shake.a(912);
            shake.TransformBlock(Ed448PrehashPrefix, 0, Ed448PrehashPrefix.Length, Ed448PrehashPrefix, 0);
            shake.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            shake.TransformBlock(context, 0, context.Length, context, 0);
            shake.TransformBlock(signature, 0, 57, signature, 0);
            shake.TransformBlock(publicKey, 0, 57, publicKey, 0);
            shake.TransformFinalBlock(prehash, 0, prehash.Length);
            byte[] challengeHash = HashHelper.GetHashValue(shake);
            uint[] challengeScalar = new uint[14];
            EncodingOps.Ed448ReduceScalar(ref challengeScalar, challengeHash, challengeHash.Length);
            EncodingOps.Ed448MultiplyAdd(ref nonceScalar, 14, challengeScalar, 14, secretScalar, 14, -1);
            byte[] sBytes = new byte[56];
            EncodingOps.Ed448ScalarToBytes(ref sBytes, nonceScalar, 56);
            Array.Copy(sBytes, 0, signature, 57, 56);
            signature[113] = 0;
        }

        /// <summary>
        /// Decodes the public point and R from the first 57 signature bytes, and reads S from bytes
        /// 57..113. The challenge is rebuilt as in signing. expected comes from Ed448MultiplyBase
        /// on S. accumulated is the public point passed through Ed448Multiply with the challenge,
        /// then Ed448Add with R. Both are normalized and compared.
        /// </summary>
        private static bool VerifyEd448(byte[] message, int offset, int count, byte[] context, byte[] publicKey, byte[] signature) {
            if (!(publicKey.Length == 57)) throw new CryptographicException("Bad public key parameter length");
            if (!(signature.Length == 114)) throw new CryptographicException("Bad signature parameter length");
            if (context.Length > 255) throw new CryptographicException("Bad context parameter length");
            ProjectivePoint accumulated = new ProjectivePoint();
            ProjectivePoint rProjective = new ProjectivePoint();
            ProjectivePoint expected = new ProjectivePoint();
            RadixPoint rCached = new RadixPoint();
            EdwardsPoint publicPoint = new EdwardsPoint();
            EdwardsPoint rPoint = new EdwardsPoint();
            // Requires byte 113 to be zero and both decodes to succeed; the public key is decoded
            // first.
            if (!(signature[113] == 0 && EncodingOps.Ed448Decode(ref publicPoint, publicKey)) || !EncodingOps.Ed448Decode(ref rPoint, signature)) {
                return false;
            }
            byte[] sBytes = new byte[57];
            uint[] sScalar = new uint[14];
            Array.Copy(signature, 57, sBytes, 0, 57);
            // If Ed448DecodeScalar returns zero, the signature is rejected before any hashing.
            if (EncodingOps.Ed448DecodeScalar(ref sScalar, sBytes) == 0u) {
                return false;
            }
            ShakeDigest shake = new ShakeDigest();
            shake.a(912);
            shake.TransformBlock(Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0);
            byte[] lengthPrefix = ByteSlicer.ToMinimalBytes(context.Length);
            shake.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            shake.TransformBlock(context, 0, context.Length, context, 0);
            shake.TransformBlock(signature, 0, 57, signature, 0);
            shake.TransformBlock(publicKey, 0, 57, publicKey, 0);
            shake.TransformFinalBlock(message, offset, count);
            byte[] challengeHash = HashHelper.GetHashValue(shake);
            uint[] challengeScalar = new uint[14];
            EncodingOps.Ed448ReduceScalar(ref challengeScalar, challengeHash, challengeHash.Length);
            EncodingOps.Ed448MultiplyBase(ref expected, sScalar, 448);
            EncodingOps.Ed448Load(ref accumulated, publicPoint);
            EncodingOps.Ed448Multiply(ref accumulated, challengeScalar);
            EncodingOps.Ed448Load(ref rProjective, rPoint);
            EncodingOps.Ed448ToAddend(ref rCached, rProjective);
            EncodingOps.Ed448Add(ref accumulated, rCached);
            EncodingOps.Ed448Normalize(expected);
            EncodingOps.Ed448Normalize(accumulated);
            return EncodingOps.Ed448SamePoint(accumulated, expected);
        }

        /// <summary>
        /// Prehash form of VerifyEd448. Signature and key decoding happen before the prehash, which
        /// must be 64 bytes when prehashed is true and is otherwise computed after shake.a(512).
        /// </summary>
        private static bool VerifyEd448Ph(byte[] message, int offset, int count, bool prehashed, byte[] context, byte[] publicKey, byte[] signature) {
            if (!(publicKey.Length == 57)) throw new CryptographicException("Bad public key parameter length");
            if (!(signature.Length == 114)) throw new CryptographicException("Bad signature parameter length");
            if (context.Length > 255) throw new CryptographicException("Bad context parameter length");
            ProjectivePoint accumulated = new ProjectivePoint();
            ProjectivePoint rProjective = new ProjectivePoint();
            ProjectivePoint expected = new ProjectivePoint();
            RadixPoint rCached = new RadixPoint();
            EdwardsPoint publicPoint = new EdwardsPoint();
            EdwardsPoint rPoint = new EdwardsPoint();
            if (!(signature[113] == 0 && EncodingOps.Ed448Decode(ref publicPoint, publicKey)) || !EncodingOps.Ed448Decode(ref rPoint, signature)) return false;
            byte[] sBytes = new byte[57];
            uint[] sScalar = new uint[14];
            Array.Copy(signature, 57, sBytes, 0, 57);
            if (EncodingOps.Ed448DecodeScalar(ref sScalar, sBytes) == 0u) return false;
            ShakeDigest shake = new ShakeDigest();
            byte[] prehash;
            if (prehashed) {
                if (!(count == 64)) throw new CryptographicException("Bad message hash length");
                prehash = new byte[count];
                Array.Copy(message, offset, prehash, 0, count);
            } else {
                shake.a(512);
                prehash = shake.ComputeHash(message, offset, count);
            }
            // Resets and reapplies a(912) before the challenge hash, undoing the a(512) setup of
            // the non-prehashed branch.
            shake.Initialize();
            shake.a(912);
            shake.TransformBlock(Ed448PrehashPrefix, 0, Ed448PrehashPrefix.Length, Ed448PrehashPrefix, 0);
            byte[] lengthPrefix = ByteSlicer.ToMinimalBytes(context.Length);
            shake.TransformBlock(lengthPrefix, 0, lengthPrefix.Length, lengthPrefix, 0);
            shake.TransformBlock(context, 0, context.Length, context, 0);
            shake.TransformBlock(signature, 0, 57, signature, 0);
            shake.TransformBlock(publicKey, 0, 57, publicKey, 0);
            shake.TransformFinalBlock(prehash, 0, prehash.Length);
            byte[] challengeHash = HashHelper.GetHashValue(shake);
            uint[] challengeScalar = new uint[14];
            EncodingOps.Ed448ReduceScalar(ref challengeScalar, challengeHash, challengeHash.Length);
            EncodingOps.Ed448MultiplyBase(ref expected, sScalar, 448);
            EncodingOps.Ed448Load(ref accumulated, publicPoint);
            EncodingOps.Ed448Multiply(ref accumulated, challengeScalar);
            EncodingOps.Ed448Load(ref rProjective, rPoint);
            EncodingOps.Ed448ToAddend(ref rCached, rProjective);
            EncodingOps.Ed448Add(ref accumulated, rCached);
            EncodingOps.Ed448Normalize(expected);
            EncodingOps.Ed448Normalize(accumulated);
            return EncodingOps.Ed448SamePoint(accumulated, expected);
        }

        /// <summary>
        /// Passed by SignData, VerifyData, SignHash and VerifyHash, so every public entry signs
        /// with no context.
        /// </summary>
        private static byte[] EmptyContext = new byte[0];
        /// <summary>
        /// Hashed first in both hashes of SignEd25519Ctx and in VerifyEd25519Ctx, ahead of the
        /// length prefix and the context.
        /// </summary>
        private static byte[] Ed25519ContextPrefix = new byte[]{ 83, 105, 103, 69, 100, 50, 53, 53, 49, 57, 32, 110, 111, 32, 69, 100, 50, 53, 53, 49, 57, 32, 99, 111, 108, 108, 105, 115, 105, 111, 110, 115, 0 };
        /// <summary>
        /// Used only by the Ed25519 prehash routines. It matches the array above except for its
        /// last byte, 1 instead of 0, which keeps prehash and context signatures apart.
        /// </summary>
        private static byte[] Ed25519PrehashPrefix = new byte[]{ 83, 105, 103, 69, 100, 50, 53, 53, 49, 57, 32, 110, 111, 32, 69, 100, 50, 53, 53, 49, 57, 32, 99, 111, 108, 108, 105, 115, 105, 111, 110, 115, 1 };
        /// <summary>
        /// Hashed first in both SignEd448 hashes and in VerifyEd448, ahead of the length prefix and
        /// the context.
        /// </summary>
        private static byte[] Ed448Prefix = new byte[]{ 83, 105, 103, 69, 100, 52, 52, 56, 0 };
        /// <summary>
        /// The Ed448 prehash counterpart; it differs from Ed448Prefix only in its last byte.
        /// </summary>
        private static byte[] Ed448PrehashPrefix = new byte[]{ 83, 105, 103, 69, 100, 52, 52, 56, 1 };
    }
}
