/*
 * Sends one HTTP request through the session and repeats it while a redirect or an authentication
 * retry is needed. SendRequestAsync stores the request kind in fuc, which also serves as the busy
 * marker. Each pass clears the per-request state, builds the Authorization value with
 * BuildAuthorizationHeaderAsync and sends the verb. It then reads heldError to decide whether to
 * follow a redirect through CheckRedirectAsync, retry authentication or reconnect. A finally block
 * clears the busy marker and the auth fields before ThrowPendingError runs.
 */
using System;
using System.Globalization;
using BlobStorage;

using System.Threading.Tasks;

namespace BlobStorage {
	internal partial class HttpClientSession : TransferClient {
		/// <summary>
		/// A null stream and any exception both yield 0, so a failure reads the same as a count of
		/// zero.
		/// </summary>
		public async Task<int> GetCountAsync()
					{
			BodyStream p = null;
			try {
							p = await this.pp();
				return p == null ? 0 : p.qN();
			} catch (Exception) {
				return 0;
			}
		} //GetCountAsync
		
				public async Task<bool> CheckRedirectAsync(int redirectsLeft) {
			// An empty fut means there is no redirect target, so the redirect is never followed.
			if (this.fut.Length == 0) {
				string statusCode = "";
				try {
					statusCode = this.BY(this.fvd);
				} catch (Exception) {
				}
				// Only for request kinds 1 to 3 with fus nonzero: a 3xx status other than 304 or
				// 305 that arrives without a target records error 151.
				if (this.fus != 0 && (this.fuc == 1 || this.fuc == 3 || this.fuc == 2) && (statusCode.StartsWith("3", StringComparison.Ordinal) && !statusCode.Equals("304")) && !statusCode.Equals("305")) {
					this.V((MailException)null);
					this.V(new MailException(151, "HTTP protocol error. Expected header 'redirectlocation' was not found."));
				}
				return false;
			}
			bool sameUrl = false;
			int authState = this.fus;
			// fus 1 follows any target. fus 2 follows only when StringUtil.Xd accepts ful against
			// the resolved URL. Every other value stops.
			switch (authState) {
				case 1:
					sameUrl = true;
					break;
				case 2:
					// requestUrls[0] is read back after the call, so these one-element arrays
					// carry its results out.
					string[] requestUrls = new string[]{this.ful};
					string[] hostNames = new string[]{this.fum};
					int[] portNumbers = new int[]{this.fvw};
					string[] paths = new string[]{this.fun};
					string[] userNames = new string[]{this.X};
					string[] passwords = new string[]{this.fuu};
					this.t(this.fut, requestUrls, hostNames, paths, userNames, passwords, portNumbers, true);
					sameUrl = StringUtil.Xd(this.ful, requestUrls[0]);
					break;
				default:
					sameUrl = false;
					break;
			}
			if (!sameUrl) {
				return false;
			}
			// FireBits gets a flag that starts true; the redirect goes ahead only if it is still
			// true afterwards. With a budget of 0 the code records error 310 instead.
			if (redirectsLeft > 0) {
				bool[] redirectFlags = new bool[]{true};
				this.FireBits(this.fut, redirectFlags);
				if (redirectFlags[0]) {
					this.V((MailException)null);
					this.tj(this.fut, true);
					await this.WaitForTimeoutAsync();
				}
				return redirectFlags[0];
			}
			this.V((MailException)null);
			this.V(new MailException(310, "There were too many redirects."));
			return false;
		} //CheckRedirectAsync
		
				/// <summary>
				/// fvl is reset to 0 even when Bq throws.
				/// </summary>
				private async Task ConnectWithIndexAsync(int connectionIndex) {
			try {
				await this.Bq(connectionIndex);
			} finally {
				this.fvl = 0;
			}
		} //ConnectWithIndexAsync
		
				/// <summary>
				/// Kind 0 interrupts instead of sending. Kinds 1, 2, 3, 5 and 6 send GET, POST,
				/// HEAD, PUT and DELETE. Kind 4 skips authentication and sends nothing.
				/// </summary>
				internal async Task SendRequestAsync(int requestKind) {
			if (requestKind == 0) {
				await this.InterruptAsync();
				return;
			}
			// A nonzero fuc means another request holds the session, so this one is refused with
			// error 143.
			if (this.fuc != 0) {
				throw new MailException(143, "Busy performing other action.");
			}
			this.tv(string.Concat("URL: ", this.GetTextEncoding()), "Info");
			this.to(string.Concat("UseFIPSCompliantAPI: ", Defaults.bce.ToString()), "Info");
			this.fuc = requestKind;
			// One is subtracted for each redirect that is followed. For example, a budget of 2
			// allows two redirects, and the third records error 310.
			int redirectBudget = this.fwp;
			bool retryRequest = false;
			try {
				while (true) {
					this.ResetSession();
					this.Headers.Clear();
					this.fwn.qF();
					this.fvd = "";
					this.fut = "";
					this.Ke = "";
					this.O = 0;
					this.fwe.c();
					this.GetAllowedHosts();
					try {
						if (this.fuc != 4) {
							await this.BuildAuthorizationHeaderAsync(true);
							this.GetTlsVersion();
						}
						// When a challenge scheme is present but no credentials were built, error
						// 160 is recorded and nothing is sent.
						if (this.fuc != 4 && this.fvm.Length > 0 && this.fuv.Length == 0) {
							string authErrorMessage = "Server requires authentication but valid authorization credentials could not be found.";
							this.V(new MailException(160, authErrorMessage));
						} else if (this.fuc != 4 && this.fvn.Length > 0 && this.fwh.GetFrameworkName().Length == 0) {
							string proxyAuthErrorMessage = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
							this.V(new MailException(160, proxyAuthErrorMessage));
						} else {
							int requestVerb = this.fuc;
							switch (requestVerb) {
								case 1:
									await this.SendAsync("GET", false);
									break;
								case 2:
									await this.SendAsync("POST", true);
									break;
								case 5:
									await this.SendAsync("PUT", true);
									break;
								case 3:
									await this.SendAsync("HEAD", false);
									break;
								case 6:
									await this.SendAsync("DELETE", false);
									break;
								case 4:
									this.GetSupportedGroups();
									return;
							}
						}
					} catch (MailException caughtHttpException) {
						this.V(new MailException((Exception)caughtHttpException));
					}
					// If the status is listed in Kh, TT is set and GetRetryCount returns 5, a
					// Negotiate header is dropped and the scheme is forced to "NTLM".
					if (this.Kh.Length > 0 && this.Kh.Contains(this.BY(this.fvd)) && this.TT && this.GetRetryCount() == 5) {
						if (this.fuv.ToLower(CultureInfo.InvariantCulture).StartsWith("negotiate", StringComparison.Ordinal)) this.fuv = "";
						this.fvm = "NTLM";
					}
					// The connection is kept only when fug is set and the Connection header is
					// absent or does not match "close" under StringUtil.Xd.
					bool keepAlive = this.fug;
					if (keepAlive) {
						NameValueEntry connectionHeader = HeaderParser2.I(this.Headers, "Connection");
						keepAlive = connectionHeader == null || !StringUtil.Xd(connectionHeader.GetValue(), "close");
					}
					bool[] reconnectFlags = new bool[]{!keepAlive};
					bool authHandled = false;
					bool authRetried = false;
					if (this.heldError != null) {
						int challengeCode = this.heldError.GetCode();
						// Codes 151, 157 and 32000 try a redirect first. If that fails, Bs decides
						// whether to retry authentication, which raises fvl by one. Code 201
						// forces a reconnect.
						switch (challengeCode) {
							case 151:
							case 157:
							case 32000:
								bool retryResult = await this.CheckRedirectAsync(redirectBudget);
								if (retryResult) {
									redirectBudget--;
									this.fvl = 0;
									authHandled = true;
								} else if (this.Bs(reconnectFlags)) {
									this.fvl = this.fvl + 1;
									authHandled = true;
									authRetried = true;
								}
								break;
							case 201:
								reconnectFlags[0] = true;
								break;
						}
					}
					// Trace: with keepAlive false the reconnect flag starts true, so
					// ConnectInternalAsync runs and retryRequest becomes true. With keepAlive
					// true, retryRequest stays false.
					retryRequest = !((keepAlive || reconnectFlags[0]) | authRetried);
					if (reconnectFlags[0]) {
						await this.ConnectInternalAsync(false, false);
						retryRequest = true;
					}
					if (retryRequest) {
						// Waits until neither the session nor the proxy reports a connection.
						while (this.IsConnected() || this.proxy != null && this.proxy.IsConnected()) {
							await this.WaitForTimeoutAsync();
						}
					}
					if (!authHandled) {
						// The loop repeats only when a redirect or an auth retry set authHandled.
						break;
					}
				}
			} finally {
				if (retryRequest) {
					await ((ProxyConnection)this).NegotiateAsync();
				}
				// Resetting fuc lets the next call pass the busy check.
				this.fuc = 0;
				((ExpectClient)this).Release();
				this.fut = "";
				this.fvm = "";
				this.fvn = "";
				this.fwn.qF();
				this.GetRecordFileName();
			}
			// Runs after cleanup, so the session is already released.
			this.ThrowPendingError();
		} //SendRequestAsync
		
				private async Task BuildAuthorizationHeaderAsync(bool verboseLogging) {
			if (!this.u) {
				return;
			}
			// fwr is cleared first and is set again only on the Negotiate path.
			this.fwr = false;
			int authSchemeCode = this.retryCount2;
			// When Tb is set and the challenge names ntlm, scheme 5 drops to 4.
			if (this.Tb && authSchemeCode == 5 && this.fvm.ToLower(CultureInfo.InvariantCulture).IndexOf("ntlm", StringComparison.Ordinal) > -1) {
				authSchemeCode = 4;
			}
			if (!this.IsConnected()) {
				// Without a live connection, an earlier value of j is discarded.
				this.j = "";
			}
			int schemeSwitch = authSchemeCode;
			switch (schemeSwitch) {
				case 0:
					this.fuv = "";
					if (this.X.Length != 0 || this.fuu.Length != 0) {
						if (verboseLogging) this.tv("AuthScheme: Basic", "Info");
						// The value is "Basic " followed by the Base64 of X and fuu joined by a
						// colon.
						this.fuv = string.Concat("Basic ", StringUtil.ToBase64Utf8(1, string.Concat(this.X, ":", this.fuu)));
					}
					break;
				case 1:
					this.fuv = "";
					if ((this.X.Length != 0 || this.fuu.Length != 0) && (this.fvm.Length > 0 || this.x)) {
						if (verboseLogging) this.tv("AuthScheme: Digest", "Info");
						this.fvs.OC(this.X, this.fuu);
						this.fvs.B(this.Ka, this.GetTlsOptions(), this.IsAllowResume());
						this.fuv = this.fvs.r();
					}
					break;
				case 4:
					this.fuv = "";
					// NTLM runs when fvp is set and j is empty, or when a challenge scheme was
					// received.
					if ((this.fvp && this.j.Length == 0) || this.fvm.Length > 0) {
						if (verboseLogging) this.tv("AuthScheme: NTLM", "Info");
						this.fuv = string.Concat(this.fvo, " ", this.R(this.fvo, this.X, this.fuu, this.fum, this.j));
						if (verboseLogging) this.tv(((ProxyConnection)this).GetAbsoluteTimeout(), "Info");
					}
					break;
				case 5:
					this.fuv = "";
					if (this.fvp || this.fvm.Length > 0) {
						if (verboseLogging) this.tv("AuthScheme: Negotiate", "Info");
						string negotiateSpn = ((ProxyConnection)this).GetServiceName();
						// Without a service name the SPN is "HTTP/" plus fum; for example, fum
						// "host" gives "HTTP/host".
						if (negotiateSpn == null || negotiateSpn.Length == 0) negotiateSpn = string.Concat("HTTP/", this.fum);
						if (this.Tn || !StringUtil.IsNullOrEmpty(this.fws.qd())) {
							if (StringUtil.IsNullOrEmpty(this.fws.qd()) && StringUtil.IsNullOrEmpty(this.fws.pt())) {
								this.fws.n(this.fuu);
							}
							this.fws.T(negotiateSpn);
							this.fws.P(this.X);
							// The target is proxyBypass when it is set, otherwise fum.
							if (!StringUtil.IsNullOrEmpty(this.proxyBypass)) {
								this.fws.o(this.proxyBypass);
							} else {
								this.fws.o(this.fum);
							}
							this.fws.L(true);
							await this.fws.pp();
							this.fuv = ByteSlicer.GetDefaultString(this.fws.qs());
						} else {
							this.fuv = this.R("Negotiate", this.X, this.fuu, negotiateSpn, this.j);
							if (verboseLogging) this.tv(((ProxyConnection)this).GetAbsoluteTimeout(), "Info");
						}
						// fwr is computed from the bare token, before the "Negotiate " prefix is
						// added.
						this.fwr = TlsSession.P(this.fuv);
						this.fuv = string.Concat("Negotiate ", this.fuv);
					}
					break;
			}
			if (verboseLogging) {
				// The log line shows the value after it passes through Ci, not the raw fuv.
				string logLine = this.Ci(this.fuv);
				this.tv(string.Concat("Authorization: ", logLine), "Info");
			}
		} //BuildAuthorizationHeaderAsync
	}
}
