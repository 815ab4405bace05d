/*
 * Each nested class here is a hand-written async state machine for ProxyConnection, resumed
 * through an AsyncTaskMethodBuilder and sharing one convention: State is -1 while running, 0 or 1
 * while suspended at a particular await, and -2 once the result or exception has been handed to
 * the builder. ParseStateMachine answers configuration requests, reading a setting when the
 * request carries only a key and writing it when it carries a value, and passes any key it does
 * not recognise to Owner.ConfigAsync. The other machines await a single step of the connection's
 * lifecycle: negotiation polling, close, buffer release, a timed write, and StartSSL with its
 * fallback reconnect. They all act directly on Owner's fields, so running one changes state that
 * the other machines read.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace BlobStorage;

internal partial class ProxyConnection : ExpectClient, ISslEvents
{
	private sealed partial class ParseStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// Walks an if/else chain of key matches, where the first match wins. A key-only request
		/// puts the current value into result, as text (bools come out as "True" or "False"). A
		/// request with a value applies it and leaves result empty. The one await is the
		/// ConfigAsync fallback at the end, so state 0 always means that call is being resumed.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			// Every write branch, and every read whose value is missing, finishes with this empty
			// string as the task's result.
			string result = "";
			try
			{
				TaskAwaiter<string> awaiter;
				// On resumption, only the fallback's result is collected. The key chain is
				// skipped, so the setting is not applied a second time.
				if (num == 0)
				{
					awaiter = pendingAwaiter;
					// Clearing the stored awaiter drops its reference to the finished task once
					// the result has been taken.
					pendingAwaiter = default(TaskAwaiter<string>);
					State = num = -1;
					resultText = awaiter.GetResult();
					result = resultText;
				}
				else if (Request.MatchesKey("Domain"))
				{
					if (Request.IsKeyOnly())
					{
						// The "Domain" key is backed by Owner.userName, for both reading and
						// writing.
						result = Owner.userName;
					}
					else
					{
						Owner.userName = Request.Value();
					}
				}
				else if (Request.MatchesKey("ShareLocalPort"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.connection.IsSuspended().ToString() ?? "";
					}
					else
					{
						Owner.connection.SetSuspended(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("LocalHost"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetLocalHost();
					}
					else
					{
						Owner.SetLocalHost(Request.RawValue());
					}
				}
				else if (Request.MatchesKey("LocalPort"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetLocalPort().ToString() ?? "";
					}
					else
					{
						Owner.SetLocalPort(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("FirewallData"))
				{
					if (Request.IsKeyOnly())
					{
						// FirewallData is converted between bytes and text with ByteSlicer's
						// default conversions, both when reading the output buffer and when
						// setting the output data.
						result = ByteSlicer.GetDefaultString(Owner.GetOutputBuffer());
					}
					else
					{
						Owner.SetOutputData(ByteSlicer.GetDefaultBytes(Request.Value()));
					}
				}
				else if (Request.MatchesKey("FirewallListener"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsSuspended().ToString() ?? "";
					}
					else
					{
						Owner.SetSuspended(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("SingleLineMode"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsConnectPending().ToString() ?? "";
					}
					else
					{
						Owner.SetConnectPending(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("TcpNoDelay"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetTcpNoDelay().ToString() ?? "";
					}
					else
					{
						Owner.SetTcpNoDelay(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("InBufferSize"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetInBufferSize().ToString() ?? "";
					}
					else
					{
						Owner.SetInBufferSize(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("OutBufferSize"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetOutBufferSize().ToString() ?? "";
					}
					else
					{
						Owner.SetOutBufferSize(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("MaxLineLength"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetMaxLineLength().ToString() ?? "";
					}
					else
					{
						Owner.SetMaxLineLength(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("UseHTTPPolicyFileMethod"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetUseHttpPolicyFileMethod().ToString() ?? "";
					}
					else
					{
						Owner.SetUseHttpPolicyFileMethod(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("hf13FireConnectionStatusFromMainThread") || Request.MatchesKey("SynchronizeConnectionStatusEvent"))
				{
					if (Request.IsKeyOnly())
					{
						// Both key spellings read and write the same Owner.isWriting flag.
						result = Owner.isWriting.ToString() ?? "";
					}
					else
					{
						Owner.isWriting = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("HF12FireFromMasterThread"))
				{
					if (Request.IsKeyOnly())
					{
						result = ((ExpectClient)Owner).GetUseMasterThread().ToString() ?? "";
					}
					else
					{
						Owner.SetUseMasterThread(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("UseIPv6"))
				{
					if (Request.IsKeyOnly())
					{
						// A key-only read returns the no-delay flag, no matter which setter the
						// last write used.
						result = Owner.GetNoDelay().ToString() ?? "";
					}
					else if (Request.RawValue().Trim().Equals(2.ToString() ?? "") || Request.RawValue().Trim().Equals(3.ToString() ?? ""))
					{
						Owner.SetTimeoutMs(Request.AsInt());
					}
					else
					{
						Owner.SetNoDelay(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("MaxTransferRate"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetMaxTransferRate().ToString() ?? "";
					}
					else
					{
						Owner.SetMaxTransferRate(Request.AsLong());
					}
				}
				else if (Request.MatchesKey("RaiseProxyReadErrors"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.useSystemProxy.ToString() ?? "";
					}
					else
					{
						Owner.useSystemProxy = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("RecvBufferSize"))
				{
					// The connection is kept in boundBuffer across the branch. A write clears the
					// field after resizing, but a read leaves it set.
					boundBuffer = Owner.connection;
					if (Request.IsKeyOnly())
					{
						result = boundBuffer.CheckReady().ToString() ?? "";
					}
					else
					{
						boundBuffer.ResizeBuffers(Request.AsInt());
						boundBuffer = null;
					}
				}
				else if (Request.MatchesKey("IgnoreResetErrors"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.connection.IsAutoRead().ToString() ?? "";
					}
					else
					{
						Owner.connection.SetAutoRead(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("MustUseThreadPool"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.connection.IsFlagged().ToString() ?? "";
					}
					else
					{
						Owner.connection.SetFlagged(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("Blocking"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.connection.IsBlocking().ToString() ?? "";
					}
					else
					{
						Owner.connection.SetBlocking(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("ForceDisconnectOnSSLExpiredContext"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.HasPendingData().ToString() ?? "";
					}
					else
					{
						Owner.SetBlocking(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("CertChainFlags"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.maxVersion.ToString() ?? "";
					}
					else
					{
						Owner.maxVersion = Request.AsInt();
					}
				}
				else if (Request.MatchesKey("GracefullyShutDownSSL"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.connection.IsPreserveState().ToString() ?? "";
					}
					else
					{
						Owner.connection.SetPreserveState(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("SSLAlgorithmList"))
				{
					if (Request.IsKeyOnly())
					{
						// SSLAlgorithmList and SSLEnabledCipherSuites share Get/SetAllowedHosts,
						// so writing either one changes what both read back.
						result = Owner.GetAllowedHosts();
					}
					else
					{
						Owner.SetAllowedHosts(Request.Value());
					}
				}
				else if (Request.MatchesKey("SSLSecurityFlags"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetMinVersion().ToString() ?? "";
					}
					else
					{
						Owner.SetMinVersion(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("CurrentNTLMUser") && Request.IsKeyOnly())
				{
					// This key is read-only. With a value attached, it fails this test and
					// continues down the chain, ending in ConfigAsync unless a later key matches.
					// With no session, the read returns an empty string.
					result = ((Owner.session != null) ? Owner.session.GetCurrentUser() : "");
				}
				else if (Request.MatchesKey("TLS12SignatureAlgorithms"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.signatureAlgorithms;
					}
					else
					{
						Owner.signatureAlgorithms = BlobStorage.ClientHandshake.ValidateTls12SignatureAlgorithms(Request.RawValue());
					}
				}
				else if (Request.MatchesKey("ALPNExtension"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.sessionTicket;
					}
					else
					{
						Owner.sessionTicket = Request.RawValue();
					}
				}
				else if (Request.MatchesKey("SSLExtensions"))
				{
					if (Request.IsKeyOnly())
					{
						// The byte array is exposed as hex text, and a write parses hex back into
						// bytes with StringUtil.HexToBytes.
						result = StringUtil.BytesToHex(Owner.masterSecret) ?? "";
					}
					else
					{
						Owner.masterSecret = StringUtil.HexToBytes(Request.RawValue());
					}
				}
				else if (Request.MatchesKey("AllowWeakDHKeys"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.resumableFlag.ToString() ?? "";
					}
					else
					{
						Owner.resumableFlag = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("SSLIncludeCertChain"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsSessionAllowed().ToString() ?? "";
					}
					else
					{
						Owner.SetSessionAllowed(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("SSLEnabledCipherSuites"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetAllowedHosts();
					}
					else
					{
						Owner.SetAllowedHosts(Request.Value());
					}
				}
				else if (Request.MatchesKey("ReuseSSLSession"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsVerified().ToString() ?? "";
					}
					else
					{
						Owner.SetVerified(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("SSLProvider"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetProviderOrInternal() ?? "";
					}
					else
					{
						Owner.SetProvider(Request.RawValue());
					}
				}
				else if (Request.MatchesKey("SSLCipherStrength"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetFragmentSize().ToString() ?? "";
					}
					else
					{
						Owner.SetFragmentSize(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("SSLEnabledProtocols"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetProtocolFlags().ToString() ?? "";
					}
					else
					{
						Owner.SetProtocolFlags(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("SSLClientMode"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsCheckEnabled().ToString() ?? "";
					}
					else
					{
						Owner.SetCheckEnabled(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("SSLKeyLogFile"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.clientCertName;
					}
					else
					{
						Owner.clientCertName = Request.RawValue();
					}
				}
				else if (Request.MatchesKey("UseDefaultCredentials"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsCompressed().ToString() ?? "";
					}
					else
					{
						Owner.SetCompressed(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("AcceptAnyServerCert"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsAutomatic().ToString() ?? "";
					}
					else
					{
						Owner.SetAutomatic(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("SSLEnableRenegotiation"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsKeyUpdateAllowed().ToString() ?? "";
					}
					else
					{
						Owner.SetKeyUpdateAllowed(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("ExtendedProtection"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.useNativeSecurityApi.ToString() ?? "";
					}
					else
					{
						Owner.useNativeSecurityApi = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("FirewallAutoDetect"))
				{
					// The firewall keys create a FirewallSettings on first use, whether reading or
					// writing, so a plain read also leaves Owner.proxy non-null.
					if (Owner.proxy == null)
					{
						Owner.proxy = new FirewallSettings();
					}
					if (Request.IsKeyOnly())
					{
						result = Owner.proxy.GetAutoDetect().ToString() ?? "";
					}
					else
					{
						Owner.proxy.SetAutoDetect(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("FirewallType"))
				{
					if (Owner.proxy == null)
					{
						Owner.proxy = new FirewallSettings();
					}
					if (Request.IsKeyOnly())
					{
						result = Owner.proxy.GetFirewallType().ToString() ?? "";
					}
					else
					{
						Owner.proxy.SetFirewallType(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("FirewallHost"))
				{
					if (Owner.proxy == null)
					{
						Owner.proxy = new FirewallSettings();
					}
					if (Request.IsKeyOnly())
					{
						result = Owner.proxy.GetHost();
					}
					else
					{
						Owner.proxy.SetHost(Request.RawValue());
					}
				}
				else if (Request.MatchesKey("FirewallPort"))
				{
					if (Owner.proxy == null)
					{
						Owner.proxy = new FirewallSettings();
					}
					if (Request.IsKeyOnly())
					{
						result = Owner.proxy.GetPort().ToString() ?? "";
					}
					else
					{
						Owner.proxy.SetPort(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("FirewallUser"))
				{
					if (Owner.proxy == null)
					{
						Owner.proxy = new FirewallSettings();
					}
					if (Request.IsKeyOnly())
					{
						result = Owner.proxy.GetUser();
					}
					else
					{
						Owner.proxy.SetUser(Request.RawValue());
					}
				}
				else if (Request.MatchesKey("FirewallPassword"))
				{
					if (Owner.proxy == null)
					{
						Owner.proxy = new FirewallSettings();
					}
					if (Request.IsKeyOnly())
					{
						result = Owner.proxy.GetPassword();
					}
					else
					{
						Owner.proxy.SetPassword(Request.RawValue());
					}
				}
				else if (Request.MatchesKey("FirewallAuthorization"))
				{
					if (Owner.proxy == null)
					{
						Owner.proxy = new FirewallSettings();
					}
					if (Request.IsKeyOnly())
					{
						result = Owner.proxy.GetAuthorization();
					}
					else
					{
						Owner.proxy.SetAuthorization(Request.RawValue());
					}
				}
				else if (Request.MatchesKey("CloseStreamAfterTransfer"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.allowResume.ToString() ?? "";
					}
					else
					{
						Owner.allowResume = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("UseSystemSSPI"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.requireClientCert.ToString() ?? "";
					}
					else
					{
						Owner.requireClientCert = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("KerberosSPN"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.serviceName;
					}
					else
					{
						Owner.serviceName = Request.RawValue();
					}
				}
				else if (Request.MatchesKey("TCPKeepAlive"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetTcpKeepAlive().ToString() ?? "";
					}
					else
					{
						Owner.SetTcpKeepAlive(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("KeepAliveTime"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetKeepAliveTime().ToString() ?? "";
					}
					else
					{
						Owner.SetKeepAliveTime(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("KeepAliveInterval"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetKeepAliveInterval().ToString() ?? "";
					}
					else
					{
						Owner.SetKeepAliveInterval(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("LingerTime"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetLingerTime().ToString() ?? "";
					}
					else
					{
						Owner.SetLingerTime(Request.AsInt());
					}
				}
				else if (Request.MatchesKey("Linger"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetLinger().ToString() ?? "";
					}
					else
					{
						Owner.SetLinger(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("NoLMResponseNTLMv1"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.autoRetry.ToString() ?? "";
					}
					else
					{
						Owner.autoRetry = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("UseNTLMV2"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsTlsExtended().ToString() ?? "";
					}
					else
					{
						Owner.SetTlsExtended(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("KerberosKDC"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.proxyBypass;
					}
					else
					{
						Owner.proxyBypass = Request.RawValue();
					}
				}
				else if ((Request.MatchesKey("KerberosLog") || Request.MatchesKey("NegotiateLog")) && Request.IsKeyOnly())
				{
					// This branch is read-only, like CurrentNTLMUser. Both log key names return
					// the session's negotiate log, or an empty string when there is no session.
					result = ((Owner.session != null) ? Owner.session.GetNegotiateLog() : "");
				}
				else if (Request.MatchesKey("HTTPErrorEncoding"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.textEncoding;
					}
					else
					{
						Owner.textEncoding = Request.RawValue();
					}
				}
				else if (Request.MatchesKey("ConnectionTimeout"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.pendingCount.ToString() ?? "";
					}
					else
					{
						Owner.pendingCount = Request.AsInt();
					}
				}
				else if (Request.MatchesKey("CACertFilePaths"))
				{
					if (Request.IsKeyOnly())
					{
						// A null caBundlePaths is reported as an empty string.
						result = Owner.caBundlePaths ?? "";
					}
					else
					{
						Owner.caBundlePaths = Request.Value();
					}
				}
				else if (Request.MatchesKey("TLS13SignatureAlgorithms"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.allSignatureSchemes;
					}
					else
					{
						Owner.allSignatureSchemes = BlobStorage.ClientHandshake.ValidateTls13SignatureAlgorithms(Request.RawValue());
					}
				}
				else if (Request.MatchesKey("TLS13KeyShareGroups"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.supportedGroups;
					}
					else
					{
						// The two TLS 1.3 group keys pass true to ValidateSupportedGroups. The TLS
						// 1.2 key passes false.
						Owner.supportedGroups = BlobStorage.ClientHandshake.ValidateSupportedGroups(Request.RawValue(), true);
					}
				}
				else if (Request.MatchesKey("TLS13SupportedGroups"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.allGroups;
					}
					else
					{
						Owner.allGroups = BlobStorage.ClientHandshake.ValidateSupportedGroups(Request.RawValue(), true);
					}
				}
				else if (Request.MatchesKey("TLS12SupportedGroups"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.ecdheCurves;
					}
					else
					{
						Owner.ecdheCurves = BlobStorage.ClientHandshake.ValidateSupportedGroups(Request.RawValue(), false);
					}
				}
				else if (Request.MatchesKey("LogSSLPackets"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.handshakeFinished.ToString() ?? "";
					}
					else
					{
						Owner.handshakeFinished = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("SSLDebugEnabled"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.isHeartbeatOn.ToString() ?? "";
					}
					else
					{
						Owner.isHeartbeatOn = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("ProxyExceptionsList"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.GetUserAgent();
					}
					else
					{
						Owner.SetUserAgent(Request.Value());
					}
				}
				else if (Request.MatchesKey("MaskSensitive"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.IsExtendedRecords().ToString() ?? "";
					}
					else
					{
						Owner.SetExtendedRecords(Request.AsBool());
					}
				}
				else if (Request.MatchesKey("AllowPlatformAES"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.sslEnabledFlag.ToString() ?? "";
					}
					else
					{
						Owner.sslEnabledFlag = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("ReduceMemoryAllocation"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.isDebug.ToString() ?? "";
					}
					else
					{
						Owner.isDebug = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("CACerts") || Request.MatchesKey("SSLCACerts"))
				{
					if (Request.IsKeyOnly())
					{
						// CACerts and SSLCACerts are aliases that share Owner.sniName.
						result = Owner.sniName;
					}
					else
					{
						Owner.sniName = Request.Value();
					}
				}
				else if (Request.MatchesKey("SSLServerCACerts"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.clientAuthPolicy;
					}
					else
					{
						Owner.clientAuthPolicy = Request.Value();
					}
				}
				else if (Request.MatchesKey("SSLExcludedCACerts"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.tlsOptions.ExcludedCACerts;
					}
					else
					{
						Owner.tlsOptions.ExcludedCACerts = Request.Value();
					}
				}
				else if (Request.MatchesKey("CheckCRL") || Request.MatchesKey("SSLCheckCRL"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.tlsOptions.CheckCrl.ToString() ?? "";
					}
					else
					{
						Owner.tlsOptions.CheckCrl = Request.AsInt();
					}
				}
				else if (Request.MatchesKey("CheckOCSP") || Request.MatchesKey("SSLCheckOCSP"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.tlsOptions.CheckOcsp.ToString() ?? "";
					}
					else
					{
						Owner.tlsOptions.CheckOcsp = Request.AsInt();
					}
				}
				else if (Request.MatchesKey("RemoteHostIP") && Request.IsKeyOnly())
				{
					// RemoteHostIP is read-only. A value-bearing request falls through to the
					// later branches.
					result = Owner.GetRemoteAddress();
				}
				else if (Request.IsKeyOnly() && (Request.MatchesKey("SSLNegotiatedVersion") || Request.MatchesKey("SSLNegotiatedCipher") || Request.MatchesKey("SSLNegotiatedCipherEncAlg") || Request.MatchesKey("SSLNegotiatedCipherSuite") || Request.MatchesKey("SSLNegotiatedKeySize") || Request.MatchesKey("SSLNegotiatedKeyExchange") || Request.MatchesKey("SSLNegotiatedKeyExchangeSize")))
				{
					// Reset on every negotiated-property read, so a stale dictionary from an
					// earlier call is never used when the connection is null.
					connectionInfo = null;
					if (Owner.connection != null)
					{
						connectionInfo = ((BufferedSocketChannel)Owner.connection).GetProperties();
					}
					if (connectionInfo == null)
					{
						result = "";
					}
					else if (Request.MatchesKey("SSLNegotiatedCipherEncAlg") && connectionInfo.ContainsKey("SSLNegotiatedCipher"))
					{
						// SSLNegotiatedCipherEncAlg has no entry of its own. It is answered from
						// the "SSLNegotiatedCipher" entry when that entry exists, and otherwise
						// falls to the general lookup below.
						result = (string)ThreadUtil.GetValue(connectionInfo, "SSLNegotiatedCipher");
					}
					else if (!connectionInfo.ContainsKey(Request.Key()))
					{
						result = "";
					}
					else
					{
						result = (string)ThreadUtil.GetValue(connectionInfo, Request.Key());
					}
				}
				else if (Request.MatchesKey("IgnoreUnsupportedTLSVersions"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.isInitialized.ToString() ?? "";
					}
					else
					{
						Owner.isInitialized = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("SSLUseExtendedMasterSecret"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.tlsOptions.UseExtendedMasterSecret.ToString() ?? "";
					}
					else
					{
						Owner.tlsOptions.UseExtendedMasterSecret = Request.AsBool();
					}
				}
				else if (Request.MatchesKey("SSLRequireReuseSSLSession"))
				{
					if (Request.IsKeyOnly())
					{
						result = Owner.tlsOptions.RequireSessionReuse.ToString() ?? "";
					}
					else
					{
						Owner.tlsOptions.RequireSessionReuse = Request.AsBool();
					}
				}
				else
				{
					// Unrecognised keys, including read-only keys that were given a value, are
					// handed to ConfigAsync, and its string becomes the result.
					awaiter = Owner.ConfigAsync(Request).GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						// State 0 and the saved awaiter let the next MoveNext skip the chain and
						// collect the result. AwaitUnsafeOnCompleted does not capture the
						// ExecutionContext.
						State = num = 0;
						pendingAwaiter = awaiter;
						ParseStateMachine stateMachine = this;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
						return;
					}
					resultText = awaiter.GetResult();
					result = resultText;
				}
			}
			catch (Exception exception)
			{
				// Any exception from a branch or from ConfigAsync faults the task instead of
				// escaping MoveNext.
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	/// <summary>
	/// Polls for up to a time budget while Owner or its proxy is still connected. Each 20-unit wait
	/// is followed by a pass that, on Owner.MasterThread only, flushes the connection under a lock
	/// and then awaits one handshaker.ProcessAsync step.
	/// </summary>
	private sealed class NegotiateStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public ProxyConnection Owner;

		/// <summary>
		/// The budget left. It is set once on first entry and reduced by 20 after every completed
		/// wait.
		/// </summary>
		private int remainingWait;

		/// <summary>
		/// The object whose monitor is held around the flush. It is cleared once the monitor has
		/// been released.
		/// </summary>
		private object lockTarget;

		/// <summary>
		/// Set by Monitor.Enter, so the lock is released only if it was actually acquired.
		/// </summary>
		private bool lockTaken;

		/// <summary>
		/// Shared by both await points. State tells which one it belongs to: 0 for the wait, 1 for
		/// ProcessAsync.
		/// </summary>
		private TaskAwaiter pendingAwaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			try
			{
				bool afterWait = false;
				// A resume from state 0 comes back from a wait, so the post-wait pass must run. A
				// resume from state 1 comes back from ProcessAsync, so the loop goes straight to
				// its exit test.
				if (num == 0 || num == 1)
				{
					TaskAwaiter awaiter = pendingAwaiter;
					pendingAwaiter = default(TaskAwaiter);
					afterWait = num == 0;
					State = num = -1;
					awaiter.GetResult();
				}
				else
				{
					// Only the first entry computes the budget. For example, a timeout of 3 with a
					// multiplier of 1000 gives 3000, which allows at most 150 waits of 20.
					remainingWait = ((ExpectClient)Owner).GetTimeout() * Owner.TimeoutMultiplier;
				}
				while (true)
				{
					if (afterWait)
					{
						afterWait = false;
						// The decrement happens after the wait completes, so the exit test below
						// always sees the time already spent.
						remainingWait -= 20;
						// Off the master thread, a wait only uses up budget. Flushing and
						// handshake processing happen only on Owner.MasterThread.
						if (ThreadUtil.GetCurrentThread() == Owner.MasterThread)
						{
							lockTarget = Owner.t;
							lockTaken = false;
							try
							{
								Monitor.Enter(lockTarget, ref lockTaken);
								// FlushAsync is started inside the lock and not awaited, so the
								// lock covers only starting the flush.
								Owner.connection.FlushAsync();
							}
							finally
							{
								// No await occurs inside this try, so num still holds this pass's
								// value. After a resume it has been set to -1, so the monitor is
								// released before ProcessAsync is awaited.
								if (num < 0 && lockTaken)
								{
									Monitor.Exit(lockTarget);
								}
							}
							lockTarget = null;
							TaskAwaiter processAwaiter = Owner.handshaker.ProcessAsync().GetAwaiter();
							if (!processAwaiter.IsCompleted)
							{
								State = num = 1;
								pendingAwaiter = processAwaiter;
								NegotiateStateMachine stateMachine = this;
								Builder.AwaitUnsafeOnCompleted(ref processAwaiter, ref stateMachine);
								return;
							}
							processAwaiter.GetResult();
						}
					}
					// The loop ends when the budget runs out or when neither Owner nor an existing
					// proxy reports a connection. The task then completes normally and does not
					// report a timeout.
					if (!(remainingWait > 0 && (Owner.IsConnected() || (Owner.proxy != null && Owner.proxy.IsConnected()))))
					{
						break;
					}
					// Waits 20 through ThreadUtil.WaitOrDelay on Owner.t, suspending in state 0 if
					// the wait has not finished yet.
					TaskAwaiter waitAwaiter = ThreadUtil.WaitOrDelay(Owner.t, 20).GetAwaiter();
					if (!waitAwaiter.IsCompleted)
					{
						State = num = 0;
						pendingAwaiter = waitAwaiter;
						NegotiateStateMachine stateMachine = this;
						Builder.AwaitUnsafeOnCompleted(ref waitAwaiter, ref stateMachine);
						return;
					}
					waitAwaiter.GetResult();
					// A wait that finished at once takes the same post-wait path as a resumed one.
					afterWait = true;
				}
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	/// <summary>
	/// Awaits Owner.CloseAsync once and completes with that call's outcome, including any exception
	/// it throws.
	/// </summary>
	private sealed class ResetAwaiter : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public ProxyConnection Owner;

		private TaskAwaiter pendingAwaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			try
			{
				TaskAwaiter awaiter;
				if (num != 0)
				{
					awaiter = Owner.CloseAsync().GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						State = num = 0;
						pendingAwaiter = awaiter;
						ResetAwaiter stateMachine = this;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
						return;
					}
				}
				else
				{
					awaiter = pendingAwaiter;
					pendingAwaiter = default(TaskAwaiter);
					State = num = -1;
				}
				// Rethrows a failure from the awaited task so that the catch below faults this
				// machine's task.
				awaiter.GetResult();
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	/// <summary>
	/// Awaits ReleaseTransformAsync on the connection, then resets the handshake counter.
	/// </summary>
	private sealed class ClearBufferAwaiter : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public ProxyConnection Owner;

		private TaskAwaiter pendingAwaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			try
			{
				TaskAwaiter awaiter;
				if (num != 0)
				{
					awaiter = Owner.connection.ReleaseTransformAsync().GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						State = num = 0;
						pendingAwaiter = awaiter;
						ClearBufferAwaiter stateMachine = this;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
						return;
					}
				}
				else
				{
					awaiter = pendingAwaiter;
					pendingAwaiter = default(TaskAwaiter);
					State = num = -1;
				}
				awaiter.GetResult();
				// The counter is reset only after the release succeeds. If the release throws,
				// handshakeCount keeps its value.
				Owner.handshakeCount = 0;
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	/// <summary>
	/// Awaits one Owner.WriteAsync call whose argument depends on whether StartTicks has been set.
	/// </summary>
	private sealed class CloseStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public ProxyConnection Owner;

		private TaskAwaiter pendingAwaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			try
			{
				TaskAwaiter awaiter;
				if (num != 0)
				{
					// A non-zero StartTicks passes Owner.Timeout. Otherwise a fixed 20 is used, so
					// a StartTicks of 0 with a Timeout of 60 still passes 20.
					awaiter = Owner.WriteAsync((Owner.StartTicks != 0) ? Owner.Timeout : 20).GetAwaiter();
					if (!awaiter.IsCompleted)
					{
						State = num = 0;
						pendingAwaiter = awaiter;
						CloseStateMachine stateMachine = this;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
						return;
					}
				}
				else
				{
					awaiter = pendingAwaiter;
					pendingAwaiter = default(TaskAwaiter);
					State = num = -1;
				}
				awaiter.GetResult();
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	/// <summary>
	/// Runs StartSSL. It requires a live connection and awaits SetupSslAsync. If that throws a
	/// MailException, it awaits ConnectInternalAsync(false, false) and then rethrows the original
	/// SSL error. Other exception types fault the task directly.
	/// </summary>
	private sealed class StartSslMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder Builder;

		/// <summary>
		/// Handed unchanged to SetupSslAsync.
		/// </summary>
		public int TimeoutMs;

		public ProxyConnection Owner;

		/// <summary>
		/// Holds the caught MailException across the next await. It is set back to null on the
		/// success path.
		/// </summary>
		private object caughtException;

		/// <summary>
		/// 1 marks that SetupSslAsync failed with a MailException. It is reset only on first entry,
		/// so its value survives a resume into state 0 or 1.
		/// </summary>
		private int exceptionFlag;

		private MailException sslException;

		/// <summary>
		/// Holds any MailException thrown by the reconnect. It is kept here and not rethrown, so
		/// the caller sees only the SSL error.
		/// </summary>
		private MailException secondException;

		private TaskAwaiter<bool> connectAwaiter;

		private TaskAwaiter stopAwaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			try
			{
				// The connection check runs only on first entry and sits outside the inner try, so
				// this early failure does not clear Owner.isLocked.
				if (num != 0 && num != 1 && !Owner.IsConnected())
				{
					throw new MailException(211, "StartSSL can only be invoked while the control is connected.");
				}
				try
				{
					if (num != 1)
					{
						if (num != 0)
						{
							exceptionFlag = 0;
						}
						try
						{
							TaskAwaiter<bool> awaiter;
							if (num != 0)
							{
								awaiter = Owner.SetupSslAsync(TimeoutMs).GetAwaiter();
								if (!awaiter.IsCompleted)
								{
									State = num = 0;
									connectAwaiter = awaiter;
									StartSslMachine stateMachine = this;
									Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
									return;
								}
							}
							else
							{
								awaiter = connectAwaiter;
								connectAwaiter = default(TaskAwaiter<bool>);
								State = num = -1;
							}
							awaiter.GetResult();
						}
						catch (MailException ex)
						{
							// Only MailException is caught. The task is faulted later, after the
							// reconnect attempt.
							caughtException = ex;
							exceptionFlag = 1;
						}
						if (exceptionFlag == 1)
						{
							sslException = (MailException)caughtException;
						}
					}
					if (exceptionFlag == 1)
					{
						try
						{
							TaskAwaiter awaiter2;
							if (num != 1)
							{
								// ConnectInternalAsync(false, false) is awaited in state 1.
								// Resuming there skips the SSL setup block entirely, because num
								// is 1.
								awaiter2 = Owner.ConnectInternalAsync(false, false).GetAwaiter();
								if (!awaiter2.IsCompleted)
								{
									State = num = 1;
									stopAwaiter = awaiter2;
									StartSslMachine stateMachine = this;
									Builder.AwaitUnsafeOnCompleted(ref awaiter2, ref stateMachine);
									return;
								}
							}
							else
							{
								awaiter2 = stopAwaiter;
								stopAwaiter = default(TaskAwaiter);
								State = num = -1;
							}
							awaiter2.GetResult();
						}
						catch (MailException ex2)
						{
							secondException = ex2;
						}
						// Thrown even when the reconnect succeeds, so a failed setup always faults
						// the task with the first error.
						throw sslException;
					}
					caughtException = null;
				}
				finally
				{
					// num is 0 or 1 only when the machine is suspending at an await, so isLocked
					// is cleared once the machine finishes, on success or after a caught failure,
					// and never while it is still pending.
					if (num < 0)
					{
						Owner.isLocked = false;
					}
				}
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	private sealed partial class AcceptStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// Only the fields are declared here: the shared State, Builder, Owner and a single awaiter
		/// slot, following the same convention as the machines above.
		/// </summary>
		public int State;

		public AsyncTaskMethodBuilder Builder;

		public ProxyConnection Owner;

		private TaskAwaiter Awaiter;
	}
}
