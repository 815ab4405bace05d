/*
 * Validates a certificate and its chain, and looks up revocation data over HTTP.
 * VerifyCertificateChainAsync hands off to VerifyChainCoreAsync, which runs these checks in order:
 * validity period, trust chain through CertificateChainChecker, OCSP (CheckOcspAsync), CRL
 * (CheckRevocationListAsync), host name, and allowed signature algorithm. Checks that fail report
 * by throwing MailException with code 280. The core method catches those and turns them into a
 * status value, and writes the text to Messages[0], or to Errors[0] for other exceptions.
 * DownloadBytesAsync fetches issuer certificates, OCSP replies and CRLs, and returns an empty
 * array when anything fails. SortByChainOrder, OrderChain and FindAdjacentLink reorder chain
 * entries by linking matching names.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace BlobStorage {
	internal sealed partial class CertificateBuilder {
		/// <summary>
		/// Tests a hash and key-algorithm pair against a comma-separated list of "signer-keyalgo"
		/// entries. For example, with "sha256-rsa, all-ecdsa" and ("sha1", "ecdsa"), the first
		/// entry fails on the signer and the second matches both, so the result is true. hashName
		/// and keyAlgorithm are compared exactly as passed, so callers must pass them in lower
		/// case.
		/// </summary>
		private static bool MatchesSignatureAlgorithm(string allowedAlgorithms, string hashName, string keyAlgorithm) {
			string[] entries = StringUtil.SplitParts(allowedAlgorithms, ",", true, true);
			bool okSigner = false;
			bool okKeyAlgo = false;
			for (int i = 0; i < entries.Length; i++) {
				string[] parts = StringUtil.SplitParts(entries[i], "-", true, true);
				// Entries that do not split into exactly two parts, such as "sha1-rsa-x", are
				// skipped and leave both flags unchanged.
				if (parts.Length == 2) {
					string signer = parts[0].Trim().ToLower(CultureInfo.InvariantCulture);
					string keyAlgo = parts[1].Trim().ToLower(CultureInfo.InvariantCulture);
					// The flags are reset for each entry so that a signer match from one entry
					// cannot combine with a key match from another entry.
					okSigner = false;
					okKeyAlgo = false;
					if (!okSigner) {
						// A named signer counts only when it equals hashName exactly. "all"
						// accepts any hash, and any other word never matches.
						if (signer.Equals("none") & signer.Equals(hashName))
							okSigner = true;
						else if (signer.Equals("md5") & signer.Equals(hashName))
							okSigner = true;
						else if (signer.Equals("sha1") & signer.Equals(hashName))
							okSigner = true;
						else if (signer.Equals("sha224") & signer.Equals(hashName))
							okSigner = true;
						else if (signer.Equals("sha256") & signer.Equals(hashName))
							okSigner = true;
						else if (signer.Equals("sha384") & signer.Equals(hashName))
							okSigner = true;
						else if (signer.Equals("sha512") & signer.Equals(hashName))
							okSigner = true;
						else if (signer.Equals("all"))
							okSigner = true;
					}
					if (!okKeyAlgo) {
						if (keyAlgo.Equals("anonymous") & keyAlgo.Equals(keyAlgorithm))
							okKeyAlgo = true;
						else if (keyAlgo.Equals("rsa") & keyAlgo.Equals(keyAlgorithm))
							okKeyAlgo = true;
						else if (keyAlgo.Equals("dsa") & keyAlgo.Equals(keyAlgorithm))
							okKeyAlgo = true;
						else if (keyAlgo.Equals("ecdsa") & keyAlgo.Equals(keyAlgorithm))
							okKeyAlgo = true;
						else if (keyAlgo.Equals("all"))
							okKeyAlgo = true;
                    }
					// Stops at the first entry where both halves match. Otherwise the flags keep
					// the outcome of the last two-part entry.
					if (okSigner & okKeyAlgo)
						break;
				}
			}
			// If the list holds no two-part entry, both flags stay false and the result is false.
			return (okSigner & okKeyAlgo);
		}

		/// <summary>
		/// Asks the OCSP responder named in the certificate for its revocation status. The issuer
		/// is searched for in this order: the chain, then trustedRoots, then the caIssuers URL.
		/// Missing data returns false, or throws when throwOnError is set. A revoked or unknown
		/// answer throws whatever throwOnError says.
		/// </summary>
		public static bool CheckOcsp (CertificateHandle2 certificate, CertificateHandle2 issuer, ObjectList chain, string trustedRoots, bool throwOnError) {
			ObjectList accessList = certificate.Br ();
			if (accessList.Count == 0) {
				if (throwOnError)
					throw new MailException (280, "OCSP check failed: OCSP is not supported by the certificate.");
				return false;
			}
			string ocspUrl = "";
			string caIssuersUrl = "";
			// Br() yields a flat list of pairs, an OID string followed by its UriEntry, so the
			// loop steps by two.
			for (int accessIndex = 0; accessIndex < accessList.Count; accessIndex += 2) {
				string accessOid = (string)accessList[accessIndex];
				UriEntry accessLocation = (UriEntry)accessList[accessIndex + 1];
				// 1.3.6.1.5.5.7.48.1 is the OCSP access method and 48.2 is caIssuers. Only http
				// and https locations are kept, and a later entry replaces an earlier one until
				// both are found.
				if (accessOid.Equals ("1.3.6.1.5.5.7.48.1") && (accessLocation.t.StartsWith ("http://", StringComparison.Ordinal) || accessLocation.t.StartsWith ("https://", StringComparison.Ordinal))) {
					ocspUrl = accessLocation.t;
				} else if (accessOid.Equals ("1.3.6.1.5.5.7.48.2") && (accessLocation.t.StartsWith ("http://", StringComparison.Ordinal) || accessLocation.t.StartsWith ("https://", StringComparison.Ordinal))) {
					caIssuersUrl = accessLocation.t;
				}
				if (ocspUrl.Length > 0 && caIssuersUrl.Length > 0) {
					break;
				}
			}
			if (ocspUrl.Length == 0) {
				if (throwOnError)
					throw new MailException (280, "OCSP check failed: OCSP is not supported by the certificate.");
				return false;
			}
			// Issuer candidates are matched by comparing the normalized BH() name of the
			// certificate with each candidate's normalized Bk() name. The chain is searched only
			// when it has more than one entry.
			string issuerKey = CertificateBuilder.NormalizeDistinguishedName(certificate.BH());
			CertificateHandle2 issuerCertificate = null;
			if (chain.Count > 1) {
				CertificateHandle2[] candidates = issuer.BN ();
				for (int candidateIndex = 0; candidateIndex < candidates.Length; candidateIndex++) {
					CertificateHandle2 candidate = candidates[candidateIndex];
					string candidateKey = CertificateBuilder.NormalizeDistinguishedName(candidate.Bk ());
					if (issuerKey.Equals(candidateKey)) {
						issuerCertificate = candidate;
						break;
					}
				}
			}
			// trustedRoots is split into separate certificate texts, and each text is built into a
			// handle just to compare its name.
			if (issuerCertificate == null && !StringUtil.IsNullOrEmpty(trustedRoots)) {
				string[] rootCertificates = CertificateBuilder.SplitCertificates(trustedRoots);
				for (int rootIndex = 0; rootIndex < rootCertificates.Length; rootIndex++) {
					CertificateHandle2 rootCertificate = new CertificateHandle2(7, rootCertificates[rootIndex], "", "*");
					string rootKey = CertificateBuilder.NormalizeDistinguishedName(rootCertificate.Bk());
					if (issuerKey.Equals(rootKey)) {
						issuerCertificate = rootCertificate;
						break;
					}
				}
			}
			// Used only when no local issuer matched. An empty or failed download counts as
			// failure, because DownloadBytesAsync returns an empty array on error.
			if (issuerCertificate == null && caIssuersUrl.Length > 0) {
				byte[] issuerData = TaskHelper.H<byte[]>(CertificateBuilder.DownloadBytesAsync(caIssuersUrl, null, null));
				if (issuerData == null || issuerData.Length == 0) {
					if (throwOnError)
						throw new MailException(280, "Failed to get the Issuer from the url: " + caIssuersUrl);
					return false;
				}
				issuerCertificate = new CertificateHandle2(7, issuerData, "", "*");
			}
			if (issuerCertificate == null) {
				if (throwOnError)
					throw new MailException(280, "Failed to find the Issuer of the certificate: " + certificate.Bk());
				return false;
			}
			// The request is built from the issuer's Bp() value and the certificate's Bp() value,
			// so an issuer must be resolved before this point.
			OcspRequestor requestor = new OcspRequestor();
			requestor.SetIssuerCertificate(issuerCertificate.Bp());
			requestor.AddSerialNumber(certificate.Bp());

			byte[] requestBytes = requestor.CreateRequest ();
			ObjectList requestHeaders = new ObjectList ();
			requestHeaders.Add ("Content-Type");
			requestHeaders.Add ("application/ocsp-request");
			// A non-null body makes DownloadBytesAsync send a POST, and the Content-Type pair is
			// put into the request's ContentType property.
			byte[] responseBytes = TaskHelper.H<byte[]>(CertificateBuilder.DownloadBytesAsync(ocspUrl, requestHeaders, requestBytes));
			if (responseBytes == null || responseBytes.Length == 0) {
				if (throwOnError)
					throw new MailException(280, "Failed to get a valid response from the OCSP server: " + ocspUrl);
				return false;
			}
			requestor.ParseResponse (responseBytes);
			ObjectList responses = requestor.GetResponses ();
			// Exactly one single response is expected for the one serial number added. Status 0
			// passes, 1 and 2 throw, and any other value also falls through to true.
			if (responses.Count == 1) {
				SingleResponse response = (SingleResponse)responses[0];
				if (response.Status != 0) {
					if (response.Status == 1)
						throw new MailException (280, "The certificate was revoked. The revocation date is: " + response.RevocationTime + ". Reason: " + response.RevocationReason);
					else if (response.Status == 2)
						throw new MailException (280, "Unknown certificate");
				}
				return true;
			} else {
				throw new MailException (280, "OCSP response doesn't match request");
			}
		}

		/// <summary>
		/// Checks the revocation state of the certificate using the Certificate Revocation List (CRL) published by the Certificate Authorities. 
		/// </summary>
		internal static async System.Threading.Tasks.Task<bool> CheckRevocationListAsync (CertificateHandle2 Certificate, int Index, CertificateHandle2 issuerCertificate, ObjectList Crls, string IssuerUrl, bool requireCrl) {
			// Checks every http or https CRL distribution point of Certificate. Each CRL must be
			// signed by an issuer that is found either in the chain from position Index onward or
			// in IssuerUrl. A matching serial in the CRL throws. Missing data returns false, or
			// throws when requireCrl is set. True means every usable URL was checked without
			// finding the serial, and it is also returned when no URL uses http or https.
			ObjectList crlUrls = Certificate.BG ();
			if (crlUrls.Count == 0) {
				if (requireCrl)
					throw new MailException (280, "CRL check failed: CRL is not supported by the certificate.");
				return false;
			}
			for (int urlIndex = 0; urlIndex < crlUrls.Count; urlIndex++) {
				string url = ((string)crlUrls[urlIndex]).Trim ();
				// URLs with other schemes are skipped without error, and the loop does not stop
				// after the first good CRL.
				if ((url.StartsWith ("http://", StringComparison.Ordinal)) || url.StartsWith ("https://", StringComparison.Ordinal)) {
					CrlInfo crlInfo = new CrlInfo ();
					byte[] crlBytes = await CertificateBuilder.DownloadBytesAsync(url, null, null);
					if (crlBytes == null || crlBytes.Length == 0) {
						if (requireCrl)
							throw new MailException (280, "Failed to get a valid response from the CRL server: " + url);
						return false;
					} else {
						crlInfo.o (crlBytes);
						CertificateHandle2 matchedIssuer = null;
						// The search starts at Index, so chain entries before this certificate's
						// own position are never taken as its CRL issuer.
						if (Crls.Count > 1) {
							CertificateHandle2[] issuers = issuerCertificate.BN ();
							int issuerIndex = Index;
							for (; issuerIndex < issuers.Length; issuerIndex++) {
								CertificateHandle2 issuerEntry = issuers[issuerIndex];
								string issuerKey = CertificateBuilder.NormalizeDistinguishedName (issuerEntry.Bk ());
								if (crlInfo.a.Equals (issuerKey)) {
									matchedIssuer = new CertificateHandle2 (7, issuerEntry.Bc (), "", "*");
									break;
								}
							}
						}
						// IssuerUrl is not fetched. It is split with SplitCertificates, and each
						// piece is built into a certificate and compared by name.
						if (matchedIssuer == null && !StringUtil.IsNullOrEmpty (IssuerUrl)) {
							string[] issuerUris = CertificateBuilder.SplitCertificates (IssuerUrl);
							int uriIndex = 0;
							for (; uriIndex < issuerUris.Length; uriIndex++) {
								CertificateHandle2 uriCertificate = new CertificateHandle2 (7, issuerUris[uriIndex], "", "*");
								string uriKey = CertificateBuilder.NormalizeDistinguishedName (uriCertificate.Bk ());
								if (crlInfo.a.Equals (uriKey)) {
									matchedIssuer = uriCertificate;
									break;
								}
							}
						}
						if (matchedIssuer != null) {
							// A CRL whose signature does not verify against the matched issuer
							// always throws, whatever requireCrl says.
							if (!CertificateBuilder.VerifySignatureData (crlInfo.ftd, crlInfo.M, crlInfo.K, matchedIssuer)) {
								throw new MailException (280, "Server CRL cert signature mismatched.");
							}
						} else {
							if (requireCrl)
								throw new MailException (280, "Failed to find the Issuer of the CRL: " + url);
							return false;
						}
						// The certificate's cE() serial is turned into bytes once and compared
						// with each entry of crlInfo.t. The same index into crlInfo.p gives the
						// revocation date in the message.
						if (crlInfo.t.Count > 0) {
							byte[] serialBytes = StringUtil.SerialToBytes (Certificate.cE ());
							for (int revokedIndex = 0; revokedIndex < crlInfo.t.Count; revokedIndex++) {
								if (CertificateBuilder.Yz ((byte[])crlInfo.t[revokedIndex], serialBytes)) {
									throw new MailException (280, "The certificate was revoked. The revocation date is: " + crlInfo.p[revokedIndex]);
								}
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Passes its arguments on to VerifyChainCoreAsync with an extra empty string and with
		/// checkRevocation set to true.
		/// </summary>
		internal static async System.Threading.Tasks.Task<uint> VerifyCertificateChainAsync (CertificateHandle2 Certificate, ObjectList Chain, string Policy,
				string ServerName, int Options, string Purpose, string Hostname, string[] Roots, string[] Extras, int Flags) {
			return await CertificateBuilder.VerifyChainCoreAsync (Certificate, Chain, Policy, "", ServerName, Options, Purpose, Hostname, Roots, Extras, Flags, true);
		}

		/// <summary>
		/// Returns HostNameMatcher.Ok, one of its error codes, 275 or 280. Errors and Messages are
		/// output slots, and each needs at least one element because index 0 is written.
		/// </summary>
		internal static async System.Threading.Tasks.Task<uint> VerifyChainCoreAsync (CertificateHandle2 Certificate, ObjectList Chain, string ServerName,
				string Policy, string Purpose, int Options, string Hostname, string SignatureAlgorithm, string[] Errors, string[] Messages, int Flags,
				bool checkRevocation) {
			uint status = HostNameMatcher.Ok;
			Messages[0] = "OK";
			// Setting bit 1 of Options skips the validity-period check.
			if ((Options & 1) == 0) {
				int validityStatus = Certificate.Bl ();
				if (validityStatus != 0) {
					Messages[0] = "A required certificate is not within its validity period.";
					status = HostNameMatcher.NotTimeValid;
				}
			}
			string message = "";
			bool policyMatched = false;
			// If the cA() value of the last chain entry equals one of the comma-separated Policy
			// names, that last entry is left out of the combined chain text below.
			if (Chain.Count > 0 && !StringUtil.IsNullOrEmpty (Policy)) {
				string[] policyNames = StringUtil.SplitText (Policy, ",");
				CertificateHandle2 policyCertificate = new CertificateHandle2 (9, (string)Chain[Chain.Count - 1], "", "*");
				for (int policyIndex = 0; policyIndex < policyNames.Length; policyIndex++) {
					if (policyCertificate.cA ().Equals (policyNames[policyIndex])) {
						policyMatched = true;
						break;
					}
				}
			}
			// Joins the chain texts with CRLF. For a chain of three with a matched policy, only
			// entries 0 and 1 are joined.
			for (int chainIndex = 0; chainIndex < Chain.Count; chainIndex++) {
				if (chainIndex == Chain.Count - 1 & policyMatched)
					break;
				if (message.Length > 0)
					message += "\r\n";
				message += (string)Chain[chainIndex];
			}
			try {
				CertificateChainChecker chainBuilder = new CertificateChainChecker ();
				chainBuilder.SetSearchMachineStore (checkRevocation);

				CertificateHandle2 chainCertificate = Certificate;
				// A chain of one entry, or an empty joined text, keeps the original certificate as
				// the starting point for chain building.
				if (Chain.Count > 1 && message.Length > 0) {
					chainCertificate = new CertificateHandle2 (9, message, "", Certificate.Bk ());
				}
				if (status == HostNameMatcher.Ok) {
					if (!StringUtil.IsNullOrEmpty (ServerName)) {
						// ServerName is read as certificate text here: each split certificate
						// becomes an entry in the trust list given to the checker.
						string[] rootCertificates = CertificateBuilder.SplitCertificates (ServerName);
						ObjectList rootList = new ObjectList ();
						for (int rootIndex = 0; rootIndex < rootCertificates.Length; rootIndex++) {
							CertificateHandle2 rootEntry = new CertificateHandle2 (7, rootCertificates[rootIndex], "", "*");
							rootList.Add (rootEntry);
						}
						chainBuilder.SetCertList (rootList);
					}
					// Any nonzero result marks the chain untrusted, but the revocation checks
					// below still run and can replace this status.
					if (chainBuilder.CheckChainWithFlags (chainCertificate, Purpose, Options) != 0) {
						status = HostNameMatcher.Untrusted;
						Messages[0] = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
					}

					try {
						// Flags bit 4 asks for OCSP and bit 8 asks for it in strict mode. Bit 1
						// asks for CRL and bit 2 makes the leaf CRL check strict.
						if ((Flags & 4) != 0 || (Flags & 8) != 0) {
							bool checkOcspOnly = (Flags & 8) != 0;
							await CertificateBuilder.CheckOcspAsync (Certificate, chainCertificate, Chain, ServerName, checkOcspOnly);
						}

						if ((Flags & 1) != 0 || (Flags & 2) != 0) {
							bool checkCrlOnly = (Flags & 2) != 0;
							// Only exceptions matter here, because the boolean results are
							// ignored. The leaf is checked at position 0, and each later chain
							// entry is checked at its own index in non-strict mode.
							await CertificateBuilder.CheckRevocationListAsync (Certificate, 0, chainCertificate, Chain, ServerName, checkCrlOnly);
							for (int uriIndex = 1; uriIndex < Chain.Count; uriIndex++) {
								CertificateHandle2 uriCertificate = new CertificateHandle2 (9, (string)Chain[uriIndex], "", "*");
								await CertificateBuilder.CheckRevocationListAsync (uriCertificate, uriIndex, chainCertificate, Chain, ServerName, false);
							}
							if (!StringUtil.IsNullOrEmpty (ServerName)) {
								string[] uriRoots = CertificateBuilder.SplitCertificates (ServerName);
								// Entries in ServerName are checked from position 1 onward, and
								// the first entry is not checked.
								for (int rootPosition = 1; rootPosition < uriRoots.Length; rootPosition++) {
									CertificateHandle2 rootEntryCertificate = new CertificateHandle2 (9, uriRoots[rootPosition], "", "*");
									await CertificateBuilder.CheckRevocationListAsync (rootEntryCertificate, rootPosition, chainCertificate, Chain, ServerName, false);
								}
							}
						}
					} catch (MailException validationException) {
						// A MailException from any revocation check supplies both the status code
						// and the message, which replace the untrusted status if it was set.
						status = (uint)validationException.GetCode ();
						Messages[0] = validationException.GetMessage ();
					}
				}
			} catch (Exception caughtException) {
				// Any other failure, including one from building the chain, gives status 275 and
				// writes to Errors rather than to Messages.
				Errors[0] = "Error verifying certificate chain: " + MailException.DescribeError (caughtException);
				status = 275;
			}

			// The host name must match either the subject name Bk() or the alternative names BA().
			// An empty Hostname skips this check.
			if (status == HostNameMatcher.Ok) {
				if (!StringUtil.IsNullOrEmpty (Hostname) && !HostNameMatcher.MatchesSubject (Certificate.Bk (), Hostname) && !HostNameMatcher.MatchesAltNames (Certificate.BA (), Hostname)) {
					status = 275;
					Messages[0] = "Server name does not match server certificate";
				}
			}

			// Runs whatever the status so far, and its 280 results replace any earlier status.
			// Each recognized cI() name maps to a hash and key pair; for example, RSA_SHA256RSA
			// maps to ("sha256", "rsa").
			if (!StringUtil.IsNullOrEmpty (SignatureAlgorithm) && Certificate != null && Certificate.cI () != null) {
				string signatureName = Certificate.cI ().Trim ();
				bool signatureMatched = true;
				if (StringUtil.Xd (signatureName, "sha1RSA"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha1", "rsa");
				else if (StringUtil.Xd (signatureName, "DATA_STRUCTURE"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha1", "dsa");
				else if (StringUtil.Xd (signatureName, "dsa-with-sha256"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha256", "dsa");
				else if (StringUtil.Xd (signatureName, "RSA_MD5"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "md5", "rsa");
				else if (StringUtil.Xd (signatureName, "RSA_MD5RSA"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "md5", "rsa");
				else if (StringUtil.Xd (signatureName, "RSA_SHA1RSA"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha1", "rsa");
				else if (StringUtil.Xd (signatureName, "RSA_SHA256RSA"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha256", "rsa");
				else if (StringUtil.Xd (signatureName, "RSA_SHA384RSA"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha384", "rsa");
				else if (StringUtil.Xd (signatureName, "RSA_SHA512RSA"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha512", "rsa");
				else if (StringUtil.Xd (signatureName, "RSA_SHA224RSA"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha224", "rsa");
				else if (StringUtil.Xd (signatureName, "ECDSA_SHA1"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha1", "ecdsa");
				else if (StringUtil.Xd (signatureName, "ECDSA_SHA224"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha224", "ecdsa");
				else if (StringUtil.Xd (signatureName, "ECDSA_SHA256"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha256", "ecdsa");
				else if (StringUtil.Xd (signatureName, "ECDSA_SHA384"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha384", "ecdsa");
				else if (StringUtil.Xd (signatureName, "ECDSA_SHA512"))
					signatureMatched = CertificateBuilder.MatchesSignatureAlgorithm (SignatureAlgorithm, "sha512", "ecdsa");
				else {
					// An algorithm name not in the table is rejected outright, even when
					// SignatureAlgorithm contains "all-all".
					Messages[0] = "Unrecognized server certificate signature algorithm (" + signatureName + ").";
					return 280;
				}
				if (!signatureMatched) {
					Messages[0] = "Unsupported certificate signature algorithm (" + signatureName + "). Supported signature algorithms: " + SignatureAlgorithm;
					return 280;
				}
			}

			return status;
		}

		/// <summary>
		/// Returns the response body for a 200 reply. Any other status or any exception gives an
		/// empty array, never null. Callers treat an empty result as failure.
		/// </summary>
		internal static async System.Threading.Tasks.Task<byte[]> DownloadBytesAsync(string Url, ObjectList Headers, byte[] Body) {
			HttpWebRequest httpRequest = null;
			HttpWebResponse httpResponse = null;
			MemoryStream responseBuffer = new MemoryStream();
			try {
				try {
					httpRequest = (HttpWebRequest)WebRequest.Create(Url);
					// A null Body sends a GET. Otherwise the body is written as the body of a
					// POST.
					httpRequest.Method = (Body == null ? "GET" : "POST");
					httpRequest.AllowAutoRedirect = true;

					if (Headers != null) {
						// Headers is a flat list walked two at a time, a name and then its value.
						for (int headerIndex = 0; headerIndex < Headers.a(); headerIndex += 2) {
							string headerName = (string)Headers.r(headerIndex);
							// HttpWebRequest does not allow Content-Type to be added through its
							// Headers collection, so this header is set through the ContentType
							// property.
							if (StringUtil.Xd(headerName, "Content-Type")) {
								httpRequest.ContentType = (string)Headers.r(headerIndex + 1);
							} else {
								httpRequest.Headers.Add((string)Headers.r(headerIndex), (string)Headers.r(headerIndex + 1));
							}
						}
					}
					if (Body != null) {
						Stream requestStream = httpRequest.GetRequestStream();
						requestStream.Write(Body, 0, Body.Length);
					}
					WebResponse webResponse = await httpRequest.GetResponseAsync();
					httpResponse = (HttpWebResponse)webResponse;
					webResponse = null;
					// Only a 200 response is read, in 4096-byte blocks, into the memory buffer.
					if (httpResponse.StatusCode == HttpStatusCode.OK) {
						Stream responseStream = httpResponse.GetResponseStream();
						byte[] readBuffer = new byte[4096];
						int bytesToWrite = await responseStream.ReadAsync(readBuffer, 0, readBuffer.Length);
						while (bytesToWrite > 0) {
							responseBuffer.Write(readBuffer, 0, bytesToWrite);
							bytesToWrite = await responseStream.ReadAsync(readBuffer, 0, readBuffer.Length);
						}
					}
				} catch {
				}
			} finally {
				if (httpResponse != null)
					httpResponse.Close();
			}
			// After a partial read followed by an exception, the bytes buffered so far are still
			// returned.
			return responseBuffer.ToArray();
		}

		/// <summary>
		/// Reorders the certificate chain array by putting the first element (the server certificate) in the first position,
		/// then its Issuer next, and so on.
		/// </summary>
		public static void SortByChainOrder(ObjectList entries) {
			// The N value of each entry is ordered by OrderChain. Each original entry is then
			// passed to entries.L together with the position of its N value in the ordered list.
			// Entries whose N values are equal share the position found by IndexOf.
			ObjectList originals = new ObjectList();
			ObjectList links = new ObjectList();
			for (int i = 0; i < entries.Count; i++) {
				links.Add(((ExtensionEntry)entries[i]).N);
				originals.Add(entries[i]);
			}
			CertificateBuilder.OrderChain(links);
			for (int i = 0; i < entries.Count; i++) {
				int position = links.IndexOf(((ExtensionEntry)originals[i]).N);
				entries.L(originals[i], position);
			}
		}

		/// <summary>
		/// Lists of zero or one link are left unchanged. Links that never connect by name are kept
		/// at the end, in their original order.
		/// </summary>
		public static void OrderChain(ObjectList links) {
			if (links.Count > 1) {
				ObjectList ordered = new ObjectList();
				ChainLink current = (ChainLink)links[0];
				links.RemoveAt(0);
				ordered.Add(current);
				// Uses FindAdjacentLink with searchBefore set to true: the link whose B-side name
				// equals the current link's ixf-side name is passed to ordered.T at position 0,
				// and the walk repeats from that link.
				while (true) {
					ChainLink next = CertificateBuilder.FindAdjacentLink(current, links, true);
					if (next != null) {
						current = next;
						ordered.T(current, 0);
						links.Remove(next);
					} else {
						break;
					}
				}
				// The second walk starts from the last element of ordered. It appends each link
				// whose ixf-side name equals the current link's B-side name.
				current = (ChainLink)ordered[ordered.Count - 1];
				while (true) {
					ChainLink next = CertificateBuilder.FindAdjacentLink(current, links, false);
					if (next != null) {
						current = next;
						ordered.Add(current);
						links.Remove(next);
					} else {
						break;
					}
				}
				for (int i = 0; i < links.Count; i++)
					ordered.Add(links[i]);
				links.Clear();
				for (int i = 0; i < ordered.Count; i++)
					links.Add(ordered[i]);
			}
		}

		/// <summary>
		/// Returns the first link whose name fits and removes it from links. Names are compared as
		/// strings from ToDistinguishedNameString. When searchBefore is true, the candidate's
		/// K.N.B.ixc must equal this link's K.N.ixf.ixc; otherwise the candidate's K.N.ixf.ixc must
		/// equal this link's K.N.B.ixc.
		/// </summary>
		private static ChainLink FindAdjacentLink(ChainLink link, ObjectList links, bool searchBefore) {
			string subjectName = CertificateBuilder.ToDistinguishedNameString(link.K.N.B.ixc);
			string issuerName = CertificateBuilder.ToDistinguishedNameString(link.K.N.ixf.ixc);
			if (searchBefore) {
				for (int i = 0; i < links.Count; i++) {
					ChainLink candidate = (ChainLink)links[i];
					string candidateName = CertificateBuilder.ToDistinguishedNameString(candidate.K.N.B.ixc);
					if (issuerName.Equals(candidateName)) {
						links.RemoveAt(i);
						return candidate;
					}
				}
			} else {
				for (int i = 0; i < links.Count; i++) {
					ChainLink candidate = (ChainLink)links[i];
					string candidateName = CertificateBuilder.ToDistinguishedNameString(candidate.K.N.ixf.ixc);
					if (subjectName.Equals(candidateName)) {
						links.RemoveAt(i);
						return candidate;
					}
				}
			}
			return null;
		}
	}
}
