/*
 * Handles named configuration options for the HTTP session. A long if/else chain compares the
 * option name against fixed literals, and the first match wins. Most branches follow one pattern:
 * when tokenContext.y() is true they return the current value as text, and otherwise they store
 * the parsed value in a field or pass it to a helper object. Proxy options go through fwh,
 * Kerberos options through fws, and some HTTP/2, compression and HTTP/3 settings through fvu, fwn
 * and fvv. Names that match nothing here are passed to the base TransferClient handler.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	partial class HttpClientSession : TransferClient
	{
		/// <summary>
		/// A branch that stores a value does not return inside the branch, so it ends at the final
		/// empty-string return. Some names are tested together with tokenContext.y() (for example
		/// "TransferredData" and "StatusLine"). When that combined test fails, the chain moves on
		/// to later names, so such a call usually reaches the base handler at the end.
		/// </summary>
		protected internal override async Task<string> HandleOptionAsync(ConfigEntry2 tokenContext)
		{
			if (tokenContext.T("UsePlatformHTTPClient"))
			{
				// This is the usual shape: the true arm of tokenContext.y() converts a getter's
				// result with ToString, and the false arm hands the parsed value to the matching
				// setter.
				if (tokenContext.y())
					return GetCertificate().ToString();
				else
					cY(tokenContext.n());
			}
			else if (tokenContext.T("HttpVersion"))
			{
				if (tokenContext.y())
					return GetServerCertificate();
				else
					ck(tokenContext.Q());
			}
			else if (tokenContext.T("UseChunkedEncoding"))
			{
				if (tokenContext.y())
					return IsVerified().ToString();
				else
					cE(tokenContext.n());
			}
			else if (tokenContext.T("IgnoreInvalidChunkHeaders"))
			{

			}
			else if (tokenContext.T("AllowHTTPCompression"))
			{
				if (tokenContext.y())
					return IsSessionAllowed().ToString();
				else
					cc(tokenContext.n());
			}
			else if (tokenContext.T("UserAgent"))
			{
				if (tokenContext.y())
					return ShutdownAsync();
				else
					cw(tokenContext.Q());
			}
			else if (tokenContext.T("Authorization"))
			{
				if (tokenContext.y())
				{
					// The task from BuildAuthorizationHeaderAsync(false) is handed to TaskHelper.a
					// before Cp() is read. The value returned therefore follows that header build
					// step, and the "AuthorizationString" branch below does the same before
					// calling ClearOwner().
					TaskHelper.a(BuildAuthorizationHeaderAsync(false));
					return Cp();
				}
				else
					bE(tokenContext.Q());
			}
			else if (tokenContext.T("AuthorizationString"))
			{
				if (tokenContext.y())
				{
					TaskHelper.a(BuildAuthorizationHeaderAsync(false));
					return ClearOwner();
				}
				else
					B(tokenContext.Q());
			}
			else if (tokenContext.T("TransferredDataLimit") || tokenContext.T("MaxTransferredData"))
			{
				// Both option names read and write the same field fwa, so a value set under either
				// name is reported under both.
				if (tokenContext.y())
					return fwa.ToString();
				else
					fwa = tokenContext.I();
			}
			else if (tokenContext.T("TransferredData") && tokenContext.y())
			{
				// This name can only be read. The stored bytes from IsAutomatic() are turned into
				// text with ByteSlicer.GetDefaultString.
				return ByteSlicer.GetDefaultString(IsAutomatic());
			}
			else if (tokenContext.T("ResetTransferredData") && tokenContext.y())
			{
				// The reset has no value of its own: it calls GetAllowedHosts and then returns the
				// empty string at the end of the method.
				GetAllowedHosts();
			}
			else if (tokenContext.T("TransferredHeaders") && tokenContext.y())
			{
				return GetLocalCertificate();
			}
			else if (tokenContext.T("StatusLine") && tokenContext.y())
			{
				return GetClientCertificate();
			}
			else if (tokenContext.T("StatusCode") && tokenContext.y())
			{
				// The status code comes from the same text that "StatusLine" returns. When that
				// text is null or empty, nothing is returned here and the caller gets the final
				// empty string.
				string ticketText = GetClientCertificate();
				if (!StringUtil.IsNullOrEmpty(ticketText))
					return BY(ticketText);
			}
			else if (tokenContext.T("TransferredRequest"))
			{
				// Reading returns an empty string instead of null when GetServiceName() has
				// nothing. Writing passes the result of comparing the text against "On" to cB.
				if (tokenContext.y())
					return GetServiceName() ?? "";
				else
					cB(StringUtil.Xd(tokenContext.G(), "On"));
			}
			else if (tokenContext.T("SentHeaders") && tokenContext.y())
			{
				// The output depends on KY, the value written through "SecureHeaderFields" just
				// below. Changing that option changes what this one returns for the same fwb
				// bytes, and when fwb is null the result is the empty string.
				return fwb == null ? "" : P(ByteSlicer.GetDefaultString(fwb), KY);
			}
			else if (tokenContext.T("SecureHeaderFields"))
			{
				if (tokenContext.y())
					return KY;
				else
					KY = tokenContext.G();
			}
			else if (tokenContext.T("ReturnedContentType") && tokenContext.y())
			{
				return IsSuspended();
			}
			else if (tokenContext.T("KeepAlive"))
			{
				if (tokenContext.y())
					return Od().ToString();
				else
					OK(tokenContext.n());
			}
			else if (tokenContext.T("ProxyAuthScheme"))
			{
				// Every option from "ProxyAuthScheme" through "ProxyKerberosSPN" reads and writes
				// state on the single fwh object, so these values stay together in one place.
				if (tokenContext.y())
					return fwh.GetAuthType().ToString();
				else
					fwh.SetAuthType(tokenContext.D());
			}
			else if (tokenContext.T("ProxyAuthorization"))
			{
				if (tokenContext.y())
					return fwh.GetFrameworkName();
				else
					fwh.SetProprietaryHeader(tokenContext.Q());
			}
			else if (tokenContext.T("ProxyPassword"))
			{
				if (tokenContext.y())
					return fwh.GetPassword();
				else
					fwh.SetPassword(tokenContext.Q());
			}
			else if (tokenContext.T("ProxyUser"))
			{
				if (tokenContext.y())
					return fwh.GetUserName();
				else
					fwh.SetUserName(tokenContext.Q());
			}
			else if (tokenContext.T("ProxyServer"))
			{
				if (tokenContext.y())
					return fwh.GetDomain();
				else
					fwh.SetDomain(tokenContext.Q());
			}
			else if (tokenContext.T("ProxyPort"))
			{
				if (tokenContext.y())
					return fwh.GetPort().ToString();
				else
					fwh.SetPort(tokenContext.D());
			}
			else if (tokenContext.T("ProxySSL"))
			{
				if (tokenContext.y())
					return fwh.GetMode().ToString();
				else
					fwh.SetMode(tokenContext.D());
			}
			else if (tokenContext.T("ProxyKerberosSPN"))
			{
				if (tokenContext.y())
					return fwh.GetServerNonce();
				else
					fwh.SetServerNonce(tokenContext.Q());
			}
			else if (tokenContext.T("IfModifiedSince"))
			{
				if (tokenContext.y())
					return FlushAsync();
				else
					ct(tokenContext.G());
			}
			else if (tokenContext.T("LocalFile"))
			{
				if (tokenContext.y())
					return GetTargetPath();
				else
					SetTargetPath(tokenContext.G());
			}
			else if (tokenContext.T("MaxHTTPCookies"))
			{
				// The two limits below are kept as plain int fields. They are stored as given,
				// with no range check here.
				if (tokenContext.y())
					return entryLimit.ToString();
				else
					entryLimit = tokenContext.D();
			}
			else if (tokenContext.T("MaxHeaders"))
			{
				if (tokenContext.y())
					return headerLimit.ToString();
				else
					headerLimit = tokenContext.D();
			}
			else if (tokenContext.T("AcceptEncoding"))
			{
				if (tokenContext.y())
					return fux ?? "";
				else
					fux = tokenContext.Q();
			}
			else if (tokenContext.T("EncodeURL"))
			{
				if (tokenContext.y())
					return IsVersionSet().ToString();
				else
					cV(tokenContext.n());
			}
			else if (tokenContext.T("EncodeQueryString"))
			{
				if (tokenContext.y())
					return fuq.ToString();
				else
					fuq = tokenContext.n();
			}
			else if (tokenContext.T("EncodeRedirectLocation"))
			{
				if (tokenContext.y())
					return d.ToString();
				else
					d = tokenContext.n();
			}
			else if (tokenContext.T("GetOn302Redirect"))
			{
				if (tokenContext.y())
					return fur.ToString();
				else
					fur = tokenContext.n();
			}
			else if (tokenContext.T("AbsoluteURI"))
			{
				if (tokenContext.y())
					return fwo.ToString();
				else
					fwo = tokenContext.n();
			}
			else if (tokenContext.T("AuthenticateAfterHeader"))
			{
				// "AuthenticateAfterHeader" and "PreAuthenticate" share fvp with opposite meaning.
				// For example, setting "AuthenticateAfterHeader" to true stores fvp = false, so
				// "PreAuthenticate" then reads "False".
				if (tokenContext.y())
					return (!fvp).ToString();
				else
					fvp = !tokenContext.n();
			}
			else if (tokenContext.T("PreAuthenticate"))
			{
				if (tokenContext.y())
					return fvp.ToString();
				else
					fvp = tokenContext.n();
			}
			else if (tokenContext.T("Append"))
			{
				if (tokenContext.y())
					return fvk.ToString();
				else
					fvk = tokenContext.n();
			}
			else if (tokenContext.T("PostDataAfterNegotiate"))
			{
				if (tokenContext.y())
					return fvq.ToString();
				else
					fvq = tokenContext.n();
			}
			else if (tokenContext.T("DontClearCookiesOnUrlChange"))
			{
				if (tokenContext.y())
					return J.ToString();
				else
					J = tokenContext.n();
			}
			else if (tokenContext.T("FollowRedirects"))
			{
				if (tokenContext.y())
					return GetSslProvider().ToString();
				else
					cH(tokenContext.D());
			}
			else if (tokenContext.T("MaxRedirectAttempts"))
			{
				if (tokenContext.y())
					return fwp.ToString();
				else
					fwp = tokenContext.D();
			}
			else if (tokenContext.T("HttpCookies"))
			{
				if (tokenContext.y())
					return Kl ?? "";
				else
					Kl = tokenContext.Q();
			}
			else if (tokenContext.T("BytesTransferred") && tokenContext.y())
			{
				return fue.ToString();
			}
			else if (tokenContext.T("ChunkSize"))
			{
				// There is no else here: the read path returns, and the write path stores fwq and
				// then passes the same number to fvu.SetMaxFrameSize. This keeps the two values
				// equal after every write through this option.
				if (tokenContext.y())
					return fwq.ToString();
				fwq = tokenContext.D();
				fvu.SetMaxFrameSize(fwq);
			}
			else if (tokenContext.T("AllowIdenticalRedirectURL"))
			{
				if (tokenContext.y())
					return E.ToString();
				else
					E = tokenContext.n();
			}
			else if (tokenContext.T("ProxyAuthenticateAfterHeader"))
			{
				// This stores the inverse of the given flag in fvr, in the same way fvp is handled
				// above.
				if (tokenContext.y())
					return (!fvr).ToString();
				else
					fvr = !tokenContext.n();
			}
			else if (tokenContext.T("SpnegoSecurityData"))
			{
				// This branch returns on every path and never reaches the final empty string.
				// GetProtocolFlags is used only when tokenContext.y() is false and StringUtil.Xd
				// accepts the text against "kerberos"; every other case awaits GetMinVersion.
				if (!tokenContext.y() && StringUtil.Xd(tokenContext.Q(), "kerberos"))
				{
					return await GetProtocolFlags();
				}
				else
					return await GetMinVersion();
			}
			else if (tokenContext.T("OtherHeaders"))
			{
				if (tokenContext.y())
					return CloseAsync() ?? "";
				else
					cD(tokenContext.Q());
			}
			else if (tokenContext.T("KerberosToken") && !tokenContext.y())
			{
				// This option can only be written. It calls cG(2) first and then passes "Negotiate
				// " plus the token to bE, the same setter that "Authorization" uses. For example,
				// the token "abc" becomes "Negotiate abc".
				cG(2);
				bE("Negotiate " + tokenContext.G());
			}
			else if (tokenContext.T("NegotiatedHTTPVersion") && tokenContext.y())
			{
				return fvg;
			}
			else if (tokenContext.T("LogLevel"))
			{
				if (tokenContext.y())
					return GetLogLevel().ToString();
				else
					SetLogLevel(tokenContext.D());
			}
			else if (tokenContext.T("AllowNTLMFallback"))
			{
				if (tokenContext.y())
					return Tb.ToString();
				else
					Tb = tokenContext.n();
			}
			else if (tokenContext.T("AllowHTTPFallback"))
			{
				if (tokenContext.y())
					return TT.ToString();
				else
					TT = tokenContext.n();
			}
			else if (tokenContext.T("HTTP2HeadersWithoutIndexing"))
			{
				if (tokenContext.y())
					return fvu.GetLabel();
				else
					fvu.SetLabel(tokenContext.Q());
			}
			else if (tokenContext.T("UseInternalKerberos"))
			{
				if (tokenContext.y())
					return Tn.ToString();
				else
					Tn = tokenContext.n();
			}
			else if (tokenContext.T("KerberosKeytabFile"))
			{
				// The whole tokenContext is forwarded to fws.h, and its result is returned for
				// both reads and writes. "KerberosEncryptionTypes" below works the same way.
				string domainText = await fws.h(tokenContext);
				return domainText;
			}
			else if (tokenContext.T("KerberosEncryptionTypes"))
			{
				return await fws.h(tokenContext);
			}
			else if (tokenContext.T("KerberosUseTCP"))
			{
				if (tokenContext.y())
					return fws.qz().ToString();
				else
					fws.e(tokenContext.n());
			}
			else if (tokenContext.T("KerberosCredentialsCacheFile"))
			{
				if (tokenContext.y())
					return fws.pt();
				else
					fws.y(tokenContext.Q());
			}
			else if (tokenContext.T(""))
			{
				if (tokenContext.y())
					return fws.pO();
				else
					fws.k(tokenContext.Q());
			}
			else if (tokenContext.T(""))
			{
				if (tokenContext.y())
					return fws.pg().ToString();
				else
					fws.Q(tokenContext.D());
			}
			else if (tokenContext.T("KerberosTGSRealm") || tokenContext.T("KerberosServiceRealm"))
			{
				if (tokenContext.y())
					return fws.pb();
				else
					fws.H(tokenContext.Q());
			}
			else if (tokenContext.T("KerberosKDCPort"))
			{
				if (tokenContext.y())
					return fws.qi().ToString();
				else
					fws.c(tokenContext.D());
			}
			else if (tokenContext.T("KerberosAutoRefreshToken"))
			{
				if (tokenContext.y())
					return fws.pC().ToString();
				else
					fws.U(tokenContext.n());
			}
			else if (tokenContext.T("KerberosMaxAuthRetryCount"))
			{
				if (tokenContext.y())
					return fws.pq().ToString();
				else
					fws.B(tokenContext.D());
			}
			else if (tokenContext.T("KerberosGSSChecksum"))
			{
				// The options from here through "KerberosIntermediateTGSRealms" send text to
				// fws.h: the bare key when reading and "key=value" when writing. On a write the
				// result is thrown away. For example, writing 2 to "KerberosIntermediateTGSCount"
				// sends "IntermediateTGSCount=2".
				if (tokenContext.y())
					return await fws.h("GSSChecksum");
				await fws.h("GSSChecksum=" + tokenContext.Q());
			}
			else if (tokenContext.T("KerberosIncludePAC"))
			{
				if (tokenContext.y())
					return await fws.h("IncludePAC");
				// Before the value is forwarded, a write here also sets Tn (read back by
				// "UseInternalKerberos") to true and calls fws.e(true), the setter that
				// "KerberosUseTCP" uses. So this option also changes those two settings.
				Tn = true;
				fws.e(true);
				await fws.h("IncludePAC=" + tokenContext.n());
			}
			else if (tokenContext.T("KerberosIntermediateTGSCount"))
			{
				if (tokenContext.y())
					return await fws.h("IntermediateTGSCount");
				await fws.h("IntermediateTGSCount=" + tokenContext.D());
			}
			else if (tokenContext.T("KerberosIntermediateTGSKDCHosts"))
			{
				if (tokenContext.y())
					return await fws.h("IntermediateTGSKDCHosts");
				await fws.h("IntermediateTGSKDCHosts=" + tokenContext.Q());
			}
			else if (tokenContext.T("KerberosIntermediateTGSKDCPorts"))
			{
				if (tokenContext.y())
					return await fws.h("IntermediateTGSKDCPorts");
				await fws.h("IntermediateTGSKDCPorts=" + tokenContext.D());
			}
			else if (tokenContext.T("KerberosIntermediateTGSRealms"))
			{
				if (tokenContext.y())
					return await fws.h("IntermediateTGSRealms");
				await fws.h("IntermediateTGSRealms=" + tokenContext.Q());
			}
			else if (tokenContext.T("RetryErrorCodes"))
			{
				if (tokenContext.y())
					return Kh;
				else
					Kh = tokenContext.G();
			}
			else if (tokenContext.T("UseIDNs"))
			{
				if (tokenContext.y())
					return w.ToString();
				else
					w = tokenContext.n();
			}
			else if (tokenContext.T("PreserveConnection"))
			{
				if (tokenContext.y())
					return fui.ToString();
				else
					fui = tokenContext.n();
			}
			else if (tokenContext.T("FireTransferForProxyAuthErrors"))
			{
				if (tokenContext.y())
					return fuj.ToString();
				else
					fuj = tokenContext.n();
			}
			else if (tokenContext.T("AlwaysFireStartTransfer"))
			{
				if (tokenContext.y())
					return q.ToString();
				else
					q = tokenContext.n();
			}
			else if (tokenContext.T("UsePlatformDeflate"))
			{
				if (tokenContext.y())
					return fwn.qN().ToString();
				else
					fwn.B(tokenContext.n());
			}
			else if (tokenContext.T("CompressHTTPRequest"))
			{
				if (tokenContext.y())
					return fwn.qu().ToString();
				else
					fwn.G(tokenContext.n());
			}
			else if (tokenContext.T("CalculateAuthorization"))
			{
				if (tokenContext.y())
					return u.ToString();
				else
					u = tokenContext.n();
			}
			else if (tokenContext.T("InBufferSize"))
			{
				// A write is first applied to fwf.H. Both reads and writes then go on to the base
				// handler, so the base class also sees every InBufferSize request.
				if (!tokenContext.y())
					fwf.H(tokenContext.D());
				return await base.HandleOptionAsync(tokenContext);
			}
			else if (tokenContext.T("HTTP2LocalWindowSize"))
			{
				if (tokenContext.y())
					return fvu.GetInitialWindowSize().ToString();
				else
					fvu.SetInitialWindowSize(tokenContext.D());
			}
			else if (tokenContext.T("ReuseDigest"))
			{
				if (tokenContext.y())
					return x.ToString();
				else
					x = tokenContext.n();
			}
			else if (tokenContext.T("HTTP2KeepaliveInterval"))
			{
				if (tokenContext.y())
					return fvu.GetTimeoutSeconds().ToString();
				else
					fvu.SetTimeoutSeconds(tokenContext.D());
			}
			else if (tokenContext.T("FallBackToHttpProxy"))
			{
				if (tokenContext.y())
					return fwi.ToString();
				else
					fwi = tokenContext.n();
			}
			else if (tokenContext.T("Http3EnableQUICLogs"))
			{
				// The MailException with code 702 is thrown before either reading or writing
				// whenever fvv is null, so the later calls on fvv never get a null object.
				if (fvv == null) throw new MailException(702, "Please set HTTPVersion to 3 before using the feature.");
				if (tokenContext.y())
					return fvv.T().ToString();
				else
					fvv.T(tokenContext.n());
			}
			else if (tokenContext.T("UseProxyAutoConfigURL"))
			{
				if (tokenContext.y())
					return Tw.ToString();
				else
					Tw = tokenContext.n();
			}
			else if (fve.Equals("3.0") && (tokenContext.T("SSLNegotiatedVersion") || tokenContext.T("SSLNegotiatedCipher") ||
				tokenContext.T("SSLNegotiatedCipherEncAlg") || tokenContext.T("SSLNegotiatedCipherSuite") ||
				tokenContext.T("SSLNegotiatedKeySize") || tokenContext.T("SSLNegotiatedKeyExchange") ||
				tokenContext.T("SSLNegotiatedKeyExchangeSize")))
			{
				// These SSL names are handled here only when fve equals "3.0", and the call passes
				// straight to fvv.n. For any other fve value, the same names fall through to the
				// base handler below.
				return await fvv.n(tokenContext);
			}
			else
			{
				// Every name not matched above ends here, including read-only names requested with
				// tokenContext.y() false. The base result is returned unchanged.
				return await base.HandleOptionAsync(tokenContext);
			}
			// Write branches and branches with nothing to return end here with an empty string.
			return "";
		}
	}
}
