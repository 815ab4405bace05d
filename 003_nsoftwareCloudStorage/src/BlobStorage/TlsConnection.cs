/*
 * Runs the SSL 3.0 to TLS 1.3 record layer and handshake for either a client or a server, on top
 * of a caller-supplied IDataSink. Incoming bytes enter through ProcessIncoming (or
 * FeedHandshakeData for unframed handshake messages). ExtractRecord cuts them into whole records,
 * DecryptRecord opens them once a read context is active, and ProcessRecord routes them by content
 * type; the handshake handlers move the integer state forward and answer through the Send*
 * methods. Outgoing bytes take the path WriteAppData, SendRecordBytes, EncryptAndSend, Output,
 * which either hands them to the sink or appends them to outputBatch. pendingSession collects what
 * is being negotiated, activeSession holds the contexts now protecting records, and
 * handshakeMessages keeps the transcript that key derivation, Finished and CertificateVerify hash.
 * The setters store options that the handshake reads as it runs, so a value changed after
 * StartHandshake only affects later steps.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// One instance carries one connection through its first handshake and any renegotiation. The
	/// two lock objects guard only the pendingInput merge and the write path; record processing
	/// itself runs outside any lock.
	/// </summary>
	internal sealed class TlsConnection : ISecureChannel
	{
		/// <summary>
		/// Passed as the last argument to CertificateHelper.VerifyCertificateChain each time a peer
		/// certificate arrives.
		/// </summary>
		public void SetCheckRevocation(bool value)
		{
			this.checkRevocation = value;
		}

		/// <summary>
		/// Returns the client-side flag given to the constructor. ProcessFinished and SendFinished
		/// branch on it, so on a client the Finished it sends is kept in clientVerifyData and the
		/// one it receives in serverVerifyData.
		/// </summary>
		public bool IsServer()
		{
			return this.isClientSide;
		}

		/// <summary>
		/// The local certificate is sent by SendCertificate, drives signature scheme choice in
		/// GetUsableSignatureSchemes and is passed to cipher suite selection on a server.
		/// ProcessClientHello may replace it when the connection-request event returns different
		/// store values.
		/// </summary>
		public void SetLocalCertificate(CertificateHandle value)
		{
			this.localCertificate = value;
		}

		public void SetRequireClientCertificate(bool value)
		{
			this.requireClientCertificate = value;
		}

		public object GetResumableSession()
		{
			return this.resumableSession;
		}

		/// <summary>
		/// Anything that is not a TlsResumableSession, null included, is ignored and the current
		/// session stays in place.
		/// </summary>
		public void SetResumableSession(object value)
		{
			if (value is TlsResumableSession)
			{
				this.resumableSession = (TlsResumableSession)value;
			}
		}

		/// <summary>
		/// On a server, StoreSession and LookupSession go through this cache; with no cache every
		/// ClientHello is treated as new and gets a fresh random session id.
		/// </summary>
		public void SetSessionCache(ISessionOwner value)
		{
			this.sessionCache = value;
		}

		/// <summary>
		/// Each Supports* method tests a two-bit field of this mask: 48 for SSL 3.0, 192 for TLS
		/// 1.0, 768 for TLS 1.1, 3072 for TLS 1.2 and 12288 for TLS 1.3. Either bit of a pair
		/// enables that version. A server whose mask is exactly 12288 refuses clients that do not
		/// negotiate TLS 1.3.
		/// </summary>
		public void SetProtocolMask(int value)
		{
			this.protocolMask = value;
		}

		/// <summary>
		/// Handed to both record contexts of every session built by CreateSession.
		/// </summary>
		public void SetTicketsEnabled(bool value)
		{
			this.ticketsEnabled = value;
		}

		/// <summary>
		/// A non-empty path makes WriteKeyLog append one line per derived secret. The field's
		/// Length is read without a null check, so an empty string rather than null turns logging
		/// off.
		/// </summary>
		public void SetKeyLogFile(string value)
		{
			this.keyLogFile = value;
		}

		/// <summary>
		/// Comma-separated group names. A TLS 1.2 or older server intersects them with the client's
		/// supported_groups, and a client that offers elliptic-curve suites without TLS 1.3 lists
		/// them in its supported_groups extension.
		/// </summary>
		public void SetEcGroups(string value)
		{
			this.ecGroups = value;
		}

		/// <summary>
		/// Hash-sign pairs such as "sha256-rsa". EncodeSignatureAlgorithms turns them into the
		/// signature_algorithms extension of a non-TLS 1.3 ClientHello, and a TLS 1.2 client also
		/// passes the list to chain verification.
		/// </summary>
		public void SetHashSignatureList(string value)
		{
			this.hashSignatureList = value;
		}

		/// <summary>
		/// TLS 1.3 scheme names. They feed the client's signature_algorithms extension and the
		/// server's CertificateRequest, and GetUsableSignatureSchemes filters them by the local
		/// certificate's key.
		/// </summary>
		public void SetSignatureAlgorithms(string value)
		{
			this.signatureAlgorithms = value;
		}

		/// <summary>
		/// Groups a TLS 1.3 client offers and a TLS 1.3 server accepts; in FIPS mode both sides
		/// drop names outside the fixed NIST and ffdhe list.
		/// </summary>
		public void SetSupportedGroups13(string value)
		{
			this.supportedGroups13 = value;
		}

		/// <summary>
		/// Groups for which a TLS 1.3 client generates a key share up front. BuildClientExtensions
		/// tests membership with string.Contains on this raw comma list.
		/// </summary>
		public void SetKeyShareGroups(string value)
		{
			this.keyShareGroups = value;
		}

		/// <summary>
		/// When true, TraceRecord fires a status event with a hex dump of each record sent or
		/// received, and plaintext is kept so decrypted records can be shown next to their
		/// ciphertext.
		/// </summary>
		public void SetTraceEnabled(bool value)
		{
			this.traceEnabled = value;
		}

		/// <summary>
		/// Passed to the local certificate's m() when SendCertificate builds the chain to send.
		/// </summary>
		public void SetKeyPassword(string value)
		{
			this.keyPassword = value;
		}

		/// <summary>
		/// Passed through to CertificateHelper.VerifyCertificateChain together with crlPath.
		/// </summary>
		public void SetRevocationUrl(string value)
		{
			this.revocationUrl = value;
		}

		/// <summary>
		/// ValidationSettings flags change the handshake: when v is true the extended master secret
		/// extension is sent or accepted, and when u is true a handshake that was not resumed
		/// finishes with error 293 instead of success.
		/// </summary>
		public void SetClientOptions(ValidationSettings value)
		{
			this.clientOptions = value;
		}

		/// <summary>
		/// Comma-separated names for the ALPN extension; BuildClientExtensions skips any name
		/// longer than 255 characters because each entry has a one-byte length.
		/// </summary>
		public void SetApplicationProtocols(string value)
		{
			this.applicationProtocols = value;
		}

		/// <summary>
		/// Filled from the ALPN extension in ServerHello or EncryptedExtensions; StartHandshake
		/// resets it to an empty string.
		/// </summary>
		public string GetNegotiatedProtocol()
		{
			return this.negotiatedProtocol;
		}

		/// <summary>
		/// When false, a client rejects a ServerKeyExchange whose DH prime is shorter than 1024
		/// bits; the flag is also passed to cipher suite selection on both sides.
		/// </summary>
		public void SetAllowWeakDh(bool value)
		{
			this.allowWeakDh = value;
		}

		/// <summary>
		/// Key size handed to SetGroup when a server builds its finite-field DH ServerKeyExchange.
		/// </summary>
		public void SetDhKeySize(int value)
		{
			this.dhKeySize = value;
		}

		public void SetCrlPath(string value)
		{
			this.crlPath = value;
		}

		/// <summary>
		/// Example: a mask of 15360 (3072 | 12288) makes SupportsTls12 and SupportsTls13 true and
		/// the other three false.
		/// </summary>
		public bool SupportsSsl3()
		{
			return (this.protocolMask & 48) != 0;
		}

		public bool SupportsTls10()
		{
			return (this.protocolMask & 192) != 0;
		}

		public bool SupportsTls11()
		{
			return (this.protocolMask & 768) != 0;
		}

		public bool SupportsTls12()
		{
			return (this.protocolMask & 3072) != 0;
		}

		public bool SupportsTls13()
		{
			return (this.protocolMask & 12288) != 0;
		}

		/// <summary>
		/// The server name goes into the server_name extension, into the host check of chain
		/// verification unless bit 31 of validationFlags is set, and into resumable sessions and
		/// tickets so they are reused only for the same host.
		/// </summary>
		public void SetServerName(string value)
		{
			this.serverName = value;
		}

		public string GetHostPattern()
		{
			return this.hostPattern;
		}

		/// <summary>
		/// Null or empty becomes "*". The pattern is upper-cased with the invariant culture, so
		/// "tls_rsa" is stored as "TLS_RSA", and it is passed to CipherNames.OX and CipherNames.M
		/// when suites are listed or chosen.
		/// </summary>
		public void SetHostPattern(string value)
		{
			if (value == null || value.Length == 0)
			{
				value = "*";
			}
			this.hostPattern = value.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Gates CanResume and the reuse of a stored session in CreateSession; false makes every
		/// client handshake a full one.
		/// </summary>
		public void SetAllowResumption(bool value)
		{
			this.allowResumption = value;
		}

		public bool GetAllowEmptyCertificate()
		{
			return this.allowEmptyCertificate;
		}

		/// <summary>
		/// In ProcessCertificate a zero-length certificate entry ends parsing of the list unless
		/// this is true, in which case the entry is skipped and parsing goes on.
		/// </summary>
		public void SetAllowEmptyCertificate(bool value)
		{
			this.allowEmptyCertificate = value;
		}

		/// <summary>
		/// A client copies this into secureRenegotiation at StartHandshake. When false, a
		/// HelloRequest or a repeated ClientHello after completion is answered with a warning-level
		/// no_renegotiation alert instead of a new handshake.
		/// </summary>
		public void SetAllowRenegotiation(bool value)
		{
			this.allowRenegotiation = value;
		}

		public bool AllowsRenegotiation()
		{
			return this.allowRenegotiation;
		}

		/// <summary>
		/// Raw bytes appended unchanged to the ClientHello extension block, so the caller must
		/// supply complete type and length fields.
		/// </summary>
		public void SetExtraExtensions(byte[] value)
		{
			this.extraExtensions = value;
		}

		/// <summary>
		/// True in every state except 10 (handshake finished) and 20 (closed); the write path waits
		/// on this before sending application data.
		/// </summary>
		public bool IsHandshakeInProgress()
		{
			return this.state != 10 && this.state != 20;
		}

		public object GetEmptySession()
		{
			return null;
		}

		public Hashtable GetConnectionInfo()
		{
			return this.connectionInfo;
		}

		/// <summary>
		/// Reads through activeSession, which stays null until the first ChangeCipherSpec or, for
		/// TLS 1.3, until the handshake secrets are derived.
		/// </summary>
		public CipherNames GetReadCipherSuite()
		{
			return this.activeSession.ReadContext.t;
		}

		/// <summary>
		/// The four secret getters return null until DeriveHandshakeSecrets or
		/// DeriveApplicationSecrets has run, which only happens on a TLS 1.3 connection.
		/// </summary>
		public byte[] GetClientHandshakeSecret()
		{
			return this.clientHandshakeSecret;
		}

		public byte[] GetServerHandshakeSecret()
		{
			return this.serverHandshakeSecret;
		}

		public byte[] GetClientAppSecret()
		{
			return this.clientAppSecret;
		}

		public byte[] GetServerAppSecret()
		{
			return this.serverAppSecret;
		}

		/// <summary>
		/// When true, SendRecord hands the bare payload to Output without a record header,
		/// ProcessFinished switches the read context itself because no ChangeCipherSpec record
		/// arrives, and the ClientHello carries extension 57 with the transport parameters.
		/// </summary>
		public void SetDeferredSend(bool value)
		{
			this.deferredSend = value;
		}

		public byte[] GetTransportParameters()
		{
			return this.transportParameters;
		}

		/// <summary>
		/// Sent as extension 57 in the ClientHello when deferredSend is on; a client overwrites it
		/// with the server's extension 57 from EncryptedExtensions.
		/// </summary>
		public void SetTransportParameters(byte[] value)
		{
			this.transportParameters = value;
		}

		/// <summary>
		/// clientSide fixes the role for the life of the object. flags are handed unchanged to
		/// chain verification, except that a set bit 31 stops the server name from being passed
		/// there.
		/// </summary>
		public TlsConnection(bool clientSide, int flags)
		{
			this.isClientSide = clientSide;
			this.validationFlags = flags;
		}

		/// <summary>
		/// Starts or restarts a handshake: sessions and negotiated values are cleared, then a
		/// client sends its hello at once while a server only enters state 2 and waits for a
		/// ClientHello.
		/// </summary>
		public void StartHandshake(IDataSink sink)
		{
			this.dataSink = sink;
			try
			{
				this.activeSession = (this.pendingSession = null);
				this.negotiatedProtocol = "";
				this.extendedMasterSecret = false;
				this.renegotiating = false;
				if (this.isClientSide)
				{
					// A client offers renegotiation_info only when renegotiation is allowed; a
					// server starts with it off and turns it on only when the client sends the
					// extension or the 0x00FF suite.
					this.secureRenegotiation = this.allowRenegotiation;
					this.StartClientHandshake();
				}
				else
				{
					this.secureRenegotiation = false;
					this.state = 2;
				}
			}
			catch (System.Exception ex)
			{
				// HandleFailure notifies the sink and the event component and ends the handshake
				// with the error before the exception is wrapped and rethrown.
				this.HandleFailure(ex);
				throw new MailProtocolException(ex);
			}
		}

		/// <summary>
		/// The first call tries to send close_notify, ignores any error from that, and marks the
		/// connection closed (state 20). A later call, once already closed, only drops the sink
		/// reference. After state 20 incoming bytes go to the sink unparsed and writes bypass
		/// encryption.
		/// </summary>
		public void CloseConnection()
		{
			if (this.state != 20)
			{
				try
				{
					this.SendCloseNotify();
				}
				catch (System.Exception)
				{
				}
				this.state = 20;
			}
			else
			{
				this.dataSink = null;
			}
		}

		public bool HasPendingAppData()
		{
			return this.pendingAppData != null;
		}

		/// <summary>
		/// Copies at most count bytes and never more than the buffer or the pending data allow,
		/// keeping the rest for the next call. Example: with 10 pending bytes and count 4, it
		/// returns 4 and 6 bytes stay pending. It needs pendingAppData to be non-null, which
		/// HasPendingAppData reports.
		/// </summary>
		public int ReadPendingData(byte[] buffer, int offset, int count)
		{
			count = System.Math.Min(buffer.Length - offset, count);
			count = System.Math.Min(this.pendingAppData.Length, count);
			Array.Copy(this.pendingAppData, 0, buffer, offset, count);
			if (count < this.pendingAppData.Length)
			{
				this.pendingAppData = ByteSlicer.T(this.pendingAppData, count, this.pendingAppData.Length - count);
			}
			else
			{
				this.pendingAppData = null;
			}
			return count;
		}

		/// <summary>
		/// A zero count returns at once. Leftover bytes from the previous call are merged with the
		/// new ones under readLock; the records are then processed outside the lock. The last
		/// ExtractRecord call of ProcessRecords rewrites pendingInput with whatever incomplete tail
		/// remains.
		/// </summary>
		public void ProcessIncoming(byte[] data, int offset, int count)
		{
			if (count == 0)
			{
				return;
			}
			System.Exception failure = null;
			PacketBuffer input = null;
			lock (this.readLock)
			{
				int pendingLength = (this.pendingInput != null) ? this.pendingInput.Length : 0;
				input = new PacketBuffer(pendingLength + count);
				if (pendingLength > 0)
				{
					input.WriteBytes(this.pendingInput);
				}
				input.WriteRange(data, offset, count);
			}
			try
			{
				this.ProcessRecords(input);
			}
			catch (System.Exception ex)
			{
				failure = ex;
			}
			// Any failure is reported once through HandleFailure and then rethrown, with
			// non-MailProtocolException errors wrapped so callers see a single exception type.
			if (failure != null)
			{
				this.HandleFailure(failure);
				if (failure is MailProtocolException)
				{
					throw (MailProtocolException)failure;
				}
				throw new MailProtocolException(failure);
			}
			// Reached after a close_notify or a local close moved the state to 20; the sink is
			// then told through NN(true).
			if (this.state == 20 && this.dataSink != null)
			{
				this.dataSink.NN(true);
			}
		}

		/// <summary>
		/// writeLock serializes writers. On a closed connection the bytes go straight to the sink.
		/// Otherwise the call waits, by calling PumpEvents, until no handshake is running or a
		/// renegotiation is under way, then sends the data as records; errors are reported through
		/// HandleFailure and rethrown as MailProtocolException.
		/// </summary>
		public void WriteAppData(byte[] data, int offset, int count, int mode)
		{
			lock (this.writeLock)
			{
				if (this.state == 20 && this.dataSink != null)
				{
					this.dataSink.Ol(data, offset, count, mode, count);
				}
				else
				{
					while (this.IsHandshakeInProgress() && !this.renegotiating)
					{
						this.PumpEvents();
					}
					try
					{
						this.WriteApplicationRecords(data, offset, count, mode);
					}
					catch (System.Exception ex)
					{
						this.HandleFailure(ex);
						if (ex is MailProtocolException)
						{
							throw;
						}
						throw new MailProtocolException(ex);
					}
				}
			}
		}

		/// <summary>
		/// One object may implement both interfaces, and each is captured separately; an object
		/// implementing neither leaves the current sinks unchanged.
		/// </summary>
		public void SetEventSinks(object sink)
		{
			if (sink is ISslEvents)
			{
				this.component = (ISslEvents)sink;
			}
			if (sink is ITlsEvents)
			{
				this.tlsEvents = (ITlsEvents)sink;
			}
		}

		private HashAlgorithm CreateSignatureHash(string hashName)
		{
			bool useDefault = this.activeSession != null && this.activeSession.IsTls() && !this.activeSession.IsSsl3() && !this.activeSession.IsTls12();
			if (!useDefault)
			{
				useDefault = (this.pendingSession != null && this.pendingSession.IsTls() && !this.pendingSession.IsSsl3() && !this.pendingSession.IsTls12());
			}
			if (useDefault)
			{
				return HashHelper.CreateHash(hashName);
			}
			return HashHelper.CreateHash(hashName);
		}

		/// <summary>
		/// Reports a non-fatal problem: the sink receives the error through NF and, when the event
		/// component is a ProviderBase, FireError is raised, but the handshake goes on.
		/// </summary>
		private void ReportError(int code, string message)
		{
			if (this.dataSink != null)
			{
				this.dataSink.NF(new MailProtocolException(code, message));
			}
			if (this.component != null)
			{
				ProviderBase provider = this.component as ProviderBase;
				if (provider != null)
				{
					provider.FireError(code, message);
				}
			}
		}

		/// <summary>
		/// Turns any failure into a MailProtocolException, passes it to the sink and the event
		/// component, and unless the handshake had already finished (state 10) ends it through
		/// CompleteHandshake with that error.
		/// </summary>
		private void HandleFailure(System.Exception failure)
		{
			MailProtocolException ex;
			if (failure is MailProtocolException)
			{
				ex = (MailProtocolException)failure;
			}
			else
			{
				ex = new MailProtocolException(failure);
			}
			if (this.dataSink != null)
			{
				this.dataSink.NF(ex);
			}
			if (this.component != null)
			{
				ProviderBase provider = this.component as ProviderBase;
				if (provider != null)
				{
					provider.FireError(ex.GetErrorCode(), failure.Message);
				}
			}
			if (this.state != 10)
			{
				this.CompleteHandshake(ex);
			}
		}

		/// <summary>
		/// Status text from every part of the class, including LogDebug, LogHexDump and TraceRecord
		/// output, goes through here, and it is dropped when no ISslEvents component is set.
		/// </summary>
		private void FireStatus(string message)
		{
			if (this.component != null)
			{
				this.component.FireSSLStatus(message);
			}
		}

		/// <summary>
		/// Without a component the server certificate is accepted. With one, the negotiated key
		/// exchange is first stored in connectionInfo, then the handler gets a one-element array
		/// preset to status == Ok that it may flip, and its final value decides acceptance.
		/// </summary>
		private bool ConfirmServerCertificate(byte[] encoded, CertificateHandle certificate, uint status, string message)
		{
			if (this.component != null)
			{
				// For TLS 1.3 the name comes from the group of the active key exchange; for older
				// versions it comes from the pending read context's CipherNames through W().
				string keyExchange = this.isTls13 ? HostNameMatcher.GroupName(this.activeSession.KeyExchange.GetGroup()) : this.pendingSession.ReadContext.t.W();
				PlatformUtil.SetDictionaryValue(this.connectionInfo, "SSLNegotiatedKeyExchange", keyExchange);
				bool[] accept = new bool[]
				{
					status == HostNameMatcher.Ok
				};
				if (status != HostNameMatcher.Ok)
				{
					// A non-Ok status is put in front of the message in square brackets in hex, so
					// the handler sees both the code and the text.
					message = "[" + ByteSlicer.ToHexString((int)status) + "] " + message;
				}
				this.component.FireSSLServerAuthentication(encoded, certificate.ag(), certificate.aU(), message, accept);
				return accept[0];
			}
			return true;
		}

		/// <summary>
		/// Runs on success (null) and on failure. When the component implements
		/// ISslCertificateSettings the error is also kept in lastException before OnHandshakeEnded
		/// is called; the sink is then told through NE().
		/// </summary>
		private void CompleteHandshake(MailProtocolException error)
		{
			if (this.component != null && this.component is ISslCertificateSettings)
			{
				ISslCertificateSettings settings = (ISslCertificateSettings)this.component;
				this.lastException = error;
				settings.OnHandshakeEnded(error);
			}
			if (this.dataSink != null)
			{
				this.dataSink.NE();
			}
		}

		/// <summary>
		/// The four arrays are in/out values: the handler may overwrite the store type, store,
		/// password or subject, and ProcessClientHello then loads a different local certificate.
		/// </summary>
		private void FireConnectionRequest(string cipherSuites, string signatureSchemes, int[] storeType, string[] store, string[] password, string[] subject)
		{
			if (this.tlsEvents != null)
			{
				this.tlsEvents.M("", cipherSuites, signatureSchemes, storeType, store, password, subject);
			}
		}

		/// <summary>
		/// Server-side counterpart of ConfirmServerCertificate, raised through the ITlsEvents sink
		/// with the same preset accept flag and status prefix.
		/// </summary>
		private bool ConfirmClientCertificate(byte[] encoded, CertificateHandle certificate, uint status, string message)
		{
			if (this.tlsEvents != null)
			{
				bool[] accept = new bool[]
				{
					status == HostNameMatcher.Ok
				};
				if (status != HostNameMatcher.Ok)
				{
					message = "[" + ByteSlicer.ToHexString((int)status) + "] " + message;
				}
				this.tlsEvents.M("", encoded, certificate.ag(), certificate.aU(), message, accept);
				return accept[0];
			}
			return true;
		}

		/// <summary>
		/// Lets the sink do pending work through Ni() while a writer waits for a handshake; nothing
		/// is called when no event component is set.
		/// </summary>
		private void PumpEvents()
		{
			if (this.component != null)
			{
				this.dataSink.Ni();
			}
		}

		/// <summary>
		/// While outputBatch is set, Output appends to it instead of sending, so a whole flight of
		/// handshake records leaves in one write; the 16384 is only the starting capacity.
		/// </summary>
		private void BeginBatch()
		{
			this.outputBatch = new PacketBuffer(16384);
		}

		/// <summary>
		/// The field is cleared before Output is called; otherwise Output would append the batch to
		/// itself instead of passing it to the sink.
		/// </summary>
		private void FlushBatch()
		{
			PacketBuffer batch = this.outputBatch;
			this.outputBatch = null;
			this.Output(batch);
		}

		/// <summary>
		/// Splits the data into records of at most 16384 bytes. Example: 40000 bytes become records
		/// of 16384, 16384 and 7232. The handshake check runs before each chunk, so a renegotiation
		/// started during a long write is waited for.
		/// </summary>
		private void WriteApplicationRecords(byte[] data, int offset, int count, int mode)
		{
			int remaining = count;
			while (remaining > 0)
			{
				int chunk = System.Math.Min(16384, remaining);
				while (this.IsHandshakeInProgress() && !this.renegotiating)
				{
					this.PumpEvents();
				}
				this.SendRecordBytes(23, this.activeSession.Version, data, offset, chunk);
				// With mode 2 the sink gets a copy of each chunk just sent through NK; with mode 3
				// it gets NK(null) once per chunk; other modes report nothing.
				if (mode == 2 && this.dataSink != null)
				{
					byte[] sent = ByteSlicer.T(data, offset, chunk);
					this.dataSink.NK(sent);
				}
				else
				{
					if (mode == 3 && this.dataSink != null)
					{
						this.dataSink.NK(null);
					}
				}
				offset += chunk;
				remaining -= chunk;
			}
		}

		/// <summary>
		/// In deferred mode the payload leaves with no record header or encryption, and tracing
		/// shows it as is; otherwise it is framed and, when keys are active, encrypted.
		/// </summary>
		private void SendRecord(byte contentType, short version, PacketBuffer payload)
		{
			if (this.deferredSend)
			{
				this.Output(payload);
				if (this.traceEnabled)
				{
					this.TraceRecord(payload, null, true);
				}
			}
			else
			{
				this.SendRecordBytes(contentType, version, payload.GetRawBuffer(), 0, payload.GetLength());
			}
		}

		private void SendRecordBytes(byte contentType, short version, byte[] data, int offset, int count)
		{
			// A TLS 1.3 record always carries 771 (0x0303) in its header, whatever version the
			// session holds.
			if (this.isTls13)
			{
				version = 771;
			}
			PacketBuffer record = this.CreateRecordHeader(contentType, version);
			record.WriteUInt16(count);
			record.WriteRange(data, offset, count);
			// Position is reset because EncryptAndSend reads the header it was just given back
			// from the start of the buffer.
			if (this.activeSession != null && this.activeSession.IsWriteActive())
			{
				record.ResetPosition();
				this.EncryptAndSend(record);
			}
			else
			{
				this.Output(record);
				if (this.traceEnabled)
				{
					this.TraceRecord(record, null, true);
				}
			}
		}

		/// <summary>
		/// The length is filled in and the message is added to the transcript before it is sent, so
		/// every later hash over handshakeMessages, including the peer's Finished check, covers it.
		/// </summary>
		private void SendHandshake(PacketBuffer message)
		{
			this.SetHandshakeLength(message);
			this.handshakeMessages.WriteBytes(message.GetRawBuffer());
			this.SendRecord(22, this.pendingSession.Version, message);
		}

		/// <summary>
		/// A handshake message starts with a type byte and a 24-bit body length. Example: a 40-byte
		/// message gets 36 written at offset 1.
		/// </summary>
		private void SetHandshakeLength(PacketBuffer message)
		{
			int length = message.GetLength() - 4;
			message.WriteInt24At(1, length);
		}

		/// <summary>
		/// Sends a fatal alert with the given code and then throws; a continue placed after a Fail
		/// call in a switch is never reached.
		/// </summary>
		private void Fail(int alert, string message)
		{
			this.SendAlert(2, alert);
			throw new MailProtocolException(message);
		}

		/// <summary>
		/// Reads back the record SendRecordBytes built (type, version, length, data) and writes an
		/// encrypted record in its place, either with a nonce and additional data or with MAC and
		/// block padding, depending on the write context.
		/// </summary>
		private void EncryptAndSend(PacketBuffer record)
		{
			byte contentType = record.ReadByte();
			byte realContentType = contentType;
			short version = record.ReadInt16();
			// In TLS 1.3 the outer type is always 23 (application data); the real type travels
			// inside the encrypted part.
			if (this.isTls13)
			{
				contentType = 23;
			}
			int length = (int)record.ReadInt16();
			PacketBuffer plain = new PacketBuffer();
			int blockSize = (int)this.activeSession.WriteContext.t.o();
			byte[] data = record.ReadBytes(length);
			// The TLS 1.3 inner plaintext is the data, then the real content type byte, then zero
			// padding; paddingLength is 0, so 100 bytes of data become 101 bytes to encrypt.
			if (this.isTls13)
			{
				this.LogHexDump("AEAD plainText", data);
				int paddingLength = 0;
				byte[] padded = new byte[data.Length + 1 + paddingLength];
				Array.Copy(data, 0, padded, 0, data.Length);
				padded[data.Length] = realContentType;
				for (int i = 0; i < paddingLength; i++)
				{
					padded[data.Length + i + 1] = 0;
				}
				data = padded;
				this.LogHexDump("AEAD plainTextWithPadding", padded);
			}
			PacketBuffer output = this.CreateRecordHeader(contentType, version);
			if (this.activeSession.WriteContext.t.pD())
			{
				PacketBuffer nonce = new PacketBuffer();
				PacketBuffer additionalData = new PacketBuffer();
				long sequence = this.activeSession.WriteContext.f();
				// TLS 1.3: the nonce is the base IV with the record sequence number XORed into its
				// last eight bytes. The additional data is the outer header, whose length is the
				// data length plus pV(), the byte count DecryptRecord later splits off as the tag.
				if (this.isTls13)
				{
					byte[] baseNonce = this.activeSession.WriteContext.m();
					nonce.WriteBytes(this.XorSequenceIntoNonce(baseNonce, sequence));
					additionalData.WriteByte(contentType);
					additionalData.WriteInt16(version);
					additionalData.WriteUInt16(data.Length + this.activeSession.WriteContext.t.pV());
				}
				else
				{
					nonce.WriteBytes(this.activeSession.WriteContext.m());
					nonce.WriteInt64(sequence);
					additionalData.WriteInt64(sequence);
					additionalData.WriteByte(contentType);
					additionalData.WriteInt16(version);
					additionalData.WriteUInt16(length);
				}
				// The nonce and additional data are handed to t.I before t.vh processes the data;
				// debug output then dumps nonce, additional data and key.
				this.activeSession.WriteContext.t.I(nonce.ToArray(), additionalData.ToArray(), null);
				if (this.debugEnabled)
				{
					this.LogHexDump("AEAD encrypt Nonce", nonce.ToArray());
					this.LogHexDump("AEAD encrypt additional_data", additionalData.ToArray());
					this.LogHexDump("AEAD encrypt Key", this.activeSession.WriteContext.t.Z());
				}
				byte[] encrypted = this.activeSession.WriteContext.t.vh(data);
				this.LogHexDump("AEAD encrypted data+tag", encrypted);
				if (this.isTls13)
				{
					output.WriteUInt16(encrypted.Length);
					output.WriteBytes(encrypted);
				}
				else
				{
					// The TLS 1.2 body repeats the 8-byte sequence number in front of the
					// encrypted output, so the length field is 8 more than the encrypted length.
					output.WriteUInt16(8 + encrypted.Length);
					output.WriteInt64(sequence);
					output.WriteBytes(encrypted);
				}
				this.Output(output);
			}
			else
			{
				// For this kind of cipher, when the session uses explicit IVs a fresh random block
				// of blockSize bytes goes in front of the data.
				if (!this.activeSession.WriteContext.t.pa() && this.activeSession.HasExplicitIv())
				{
					byte[] explicitIv = HashHelper.GetRandomBytes(blockSize);
					plain.WriteBytes(explicitIv);
				}
				plain.WriteBytes(data);
				long sequence = this.activeSession.WriteContext.f();
				// The MAC covers the record data only, not the random IV block, and is appended
				// after it.
				this.AppendMac(data, plain, sequence, contentType);
				if (!this.activeSession.WriteContext.t.pa())
				{
					int plainLength = plain.GetLength();
					// Padding fills the plaintext plus one length byte to a whole number of
					// blocks. Example: block 16 and 37 bytes give (38 % 16) = 6, so 10 padding
					// bytes of value 10 plus a final 10, 48 bytes in all. With 47 bytes the
					// formula yields 16, which is cut to 0, and only the length byte 0 is added.
					int padding = blockSize - (plainLength + 1) % blockSize;
					if (padding == blockSize)
					{
						padding = 0;
					}
					for (int j = 0; j < padding; j++)
					{
						plain.WriteByteValue(padding);
					}
					plain.WriteByteValue(padding);
				}
				byte[] plainBytes = plain.ToArray();
				this.LogHexDump("Plain", plainBytes);
				byte[] encrypted = this.activeSession.WriteContext.t.vh(plainBytes);
				this.LogHexDump("Encrypted", encrypted);
				output.WriteUInt16(encrypted.Length);
				output.WriteBytes(encrypted);
				this.Output(output);
			}
			if (this.traceEnabled)
			{
				this.TraceRecord(record, output, true);
			}
		}

		/// <summary>
		/// Without a batch the bytes go to the sink with mode 1; if neither a batch nor a sink
		/// exists they are dropped.
		/// </summary>
		private void Output(PacketBuffer data)
		{
			byte[] buffer = data.GetRawBuffer();
			int length = data.GetLength();
			if (this.outputBatch == null)
			{
				if (this.dataSink != null)
				{
					this.dataSink.Ol(buffer, 0, length, 1, length);
				}
			}
			else
			{
				this.outputBatch.WriteRange(buffer, 0, length);
			}
		}

		/// <summary>
		/// Only type and version are written; the caller adds the two-byte length and payload.
		/// </summary>
		private PacketBuffer CreateRecordHeader(byte contentType, short version)
		{
			PacketBuffer record = new PacketBuffer();
			record.WriteByte(contentType);
			record.WriteInt16(version);
			return record;
		}

		/// <summary>
		/// The 24-bit length is written as 0 and patched later by SetHandshakeLength once the body
		/// is complete.
		/// </summary>
		private PacketBuffer CreateHandshakeHeader(byte messageType)
		{
			PacketBuffer message = new PacketBuffer();
			message.WriteByte(messageType);
			message.WriteInt24(0);
			return message;
		}

		/// <summary>
		/// Reads a length prefix of sizeBytes, then values of intSize bytes until that many bytes
		/// are consumed, and returns the bytes consumed including the prefix. Example: 00 04 00 17
		/// 00 18 read with (2, 2) adds 23 and 24 and returns 6. Callers compare the result with the
		/// extension length to catch a malformed list.
		/// </summary>
		private static int ReadIntList(PacketBuffer data, int sizeBytes, int intSize, ObjectList2 values)
		{
			int read = 0;
			int total = 0;
			switch (sizeBytes)
			{
			case 1:
				total = (int)data.ReadByte();
				break;
			case 2:
				total = (int)data.ReadInt16();
				break;
			case 3:
				total = data.ReadInt24();
				break;
			case 4:
				total = data.ReadInt32();
				break;
			default:
				throw new MailProtocolException("Invalid sizeBytes=" + sizeBytes.ToString());
			}
			while (read < total)
			{
				switch (intSize)
				{
				case 1:
				{
					int value = (int)data.ReadByte();
					values.Add(value);
					read += intSize;
					break;
				}
				case 2:
				{
					int value = (int)data.ReadInt16();
					values.Add(value);
					read += intSize;
					break;
				}
				case 3:
				{
					int value = data.ReadInt24();
					values.Add(value);
					read += intSize;
					break;
				}
				case 4:
				{
					int value = data.ReadInt32();
					values.Add(value);
					read += intSize;
					break;
				}
				default:
					read += intSize;
					throw new MailProtocolException("Invalid intSize=" + intSize.ToString());
				}
			}
			return read + sizeBytes;
		}

		/// <summary>
		/// Reads a length-prefixed list of (optional type, length, bytes) items; typeSize 0 means
		/// items have no type field. The return value counts the prefix too. Example: 00 06 00 2B
		/// 00 02 03 04 read with (2, 2, 2) adds type 43 and item 03 04 and returns 8.
		/// </summary>
		private static int ReadItemList(PacketBuffer data, int sizeBytes, int typeSize, int itemLengthSize, ObjectList2 types, ObjectList2 items)
		{
			int read = 0;
			int total = 0;
			switch (sizeBytes)
			{
			case 1:
				total = (int)data.ReadByte();
				break;
			case 2:
				total = (int)data.ReadInt16();
				break;
			case 3:
				total = data.ReadInt24();
				break;
			case 4:
				total = data.ReadInt32();
				break;
			default:
				throw new MailProtocolException("Invalid sizeBytes=" + sizeBytes.ToString());
			}
			read += sizeBytes;
			while (read < total + sizeBytes)
			{
				int type = 0;
				switch (typeSize)
				{
				case 0:
					break;
				case 1:
					type = (int)data.ReadByte();
					types.Add(type);
					break;
				case 2:
					type = (int)data.ReadInt16();
					types.Add(type);
					break;
				case 3:
					type = data.ReadInt24();
					types.Add(type);
					break;
				case 4:
					type = data.ReadInt32();
					types.Add(type);
					break;
				default:
					throw new MailProtocolException("Invalid typeSize=" + typeSize.ToString());
				}
				read += typeSize;
				int itemLength = 0;
				switch (itemLengthSize)
				{
				case 1:
					itemLength = (int)data.ReadByte();
					break;
				case 2:
					itemLength = (int)data.ReadInt16();
					break;
				case 3:
					itemLength = data.ReadInt24();
					break;
				case 4:
					itemLength = data.ReadInt32();
					break;
				default:
					throw new MailProtocolException("Invalid itemLenSize=" + itemLengthSize.ToString());
				}
				read += itemLengthSize;
				byte[] item = data.ReadBytes(itemLength);
				read += itemLength;
				items.Add(item);
			}
			return read;
		}

		/// <summary>
		/// A TLS 1.3 client parses the server's EncryptedExtensions here. server_name is skipped,
		/// supported_groups is only length-checked, ALPN and extension 57 are stored, and any other
		/// type gets a fatal illegal_parameter alert (47). It returns the bytes read including the
		/// 2-byte list length so the caller can compare with the message length.
		/// </summary>
		private int ProcessEncryptedExtensions(PacketBuffer message)
		{
			int total = (int)message.ReadInt16();
			int read = 0;
			while (read < total)
			{
				int type = (int)message.ReadInt16() & 65535;
				int length = (int)message.ReadInt16();
				read += 4 + length;
				switch (type)
				{
				case 0:
					message.AdvancePosition(length);
					continue;
				case 1:
					message.AdvancePosition(length);
					this.Fail(47, "Unsupported extension: EXT_MAX_FRAGMENT_LENGTH");
					continue;
				case 10:
				{
					ObjectList2 groups = new ObjectList2();
					int groupsLength = TlsConnection.ReadIntList(message, 2, 2, groups);
					if (groupsLength != length)
					{
						this.Fail(50, "Invalid EXT_SUPPORTED_GROUPS size.");
						continue;
					}
					continue;
				}
				case 14:
					message.AdvancePosition(length);
					this.Fail(47, "Unsupported extension: EXT_USE_SRTP");
					continue;
				case 15:
					message.AdvancePosition(length);
					this.Fail(47, "Unsupported extension: EXT_HEARTBEAT");
					continue;
				// The 2-byte list length is skipped, then each one-byte-length name is appended,
				// joined with commas; position starts at 2 to count the skipped length.
				case 16:
				{
					message.ReadInt16();
					int position = 2;
					this.negotiatedProtocol = "";
					while (position < length)
					{
						int nameLength = (int)(message.ReadByte() & 255);
						if (nameLength > 0 && this.negotiatedProtocol.Length > 0)
						{
							this.negotiatedProtocol += ",";
						}
						if (nameLength > 0)
						{
							this.negotiatedProtocol += ByteSlicer.ToText(message.ReadBytes(nameLength));
						}
						position += nameLength + 1;
					}
					continue;
				}
				case 19:
					message.AdvancePosition(length);
					this.Fail(47, "Unsupported extension: EXT_CLIENT_CERTIFICATE_TYPE");
					continue;
				case 42:
					message.AdvancePosition(length);
					this.Fail(47, "Unsupported extension: EXT_EARLY_DATA");
					continue;
				case 57:
					this.transportParameters = message.ReadBytes(length);
					continue;
				default:
					message.AdvancePosition(length);
					this.Fail(47, "Unsupported extension: " + type.ToString());
					continue;
				}
			}
			// A resumed handshake expects Finished next (state 8); a full one expects
			// CertificateRequest or Certificate (state 31).
			this.state = (this.sessionResumed ? 8 : 31);
			return read + 2;
		}

		/// <summary>
		/// A client stores a received ticket into resumableSession. For TLS 1.3 it keeps lifetime,
		/// age add, nonce, ticket, the resumption master secret and suite, and needs
		/// resumableSession to exist, which OnHandshakeComplete arranges; for older versions it
		/// keeps lifetime and ticket with the session id, or a fresh one. It returns bytes read for
		/// the length check.
		/// </summary>
		private int ProcessNewSessionTicket(PacketBuffer message, bool tls13)
		{
			int start = message.GetPosition();
			if (tls13)
			{
				long lifetime = message.ReadIntegerBytes(4);
				long ageAdd = message.ReadIntegerBytes(4);
				byte[] nonce = message.ReadBytes((int)message.ReadByte());
				byte[] ticket = message.ReadBytes((int)message.ReadInt16());
				ObjectList2 types = new ObjectList2();
				ObjectList2 values = new ObjectList2();
				TlsConnection.ReadItemList(message, 2, 2, 2, types, values);
				this.resumableSession.SetTls13Ticket(this.activeSession.SessionId, this.activeSession.ResumptionMasterSecret, ticket, lifetime, ageAdd, nonce, this.serverName, this.activeSession.ReadContext.t.Ip());
			}
			else
			{
				long lifetime = message.ReadIntegerBytes(4);
				byte[] ticket = message.ReadBytes((int)message.ReadInt16());
				byte[] sessionId = (this.pendingSession.SessionId != null && this.pendingSession.SessionId.Length != 0) ? this.pendingSession.SessionId : this.NewSessionId();
				this.resumableSession.SetSessionTicket(sessionId, this.pendingSession.MasterSecret, ticket, lifetime, this.serverName);
			}
			return message.GetPosition() - start;
		}

		/// <summary>
		/// A TLS 1.3 server issues one ticket after the handshake: lifetime 604800 seconds, a
		/// random 4-byte age add, an empty nonce and no extensions. The empty nonce matches
		/// FindPsk, which recomputes binders with an empty nonce.
		/// </summary>
		private void SendNewSessionTicket(bool send)
		{
			if (!send)
			{
				return;
			}
			PacketBuffer message = this.CreateHandshakeHeader(4);
			byte[] ticket = this.EncryptTicket(this.activeSession.ReadContext.t.Ip(), this.activeSession.ResumptionMasterSecret, ByteSlicer.UnixSeconds());
			message.WriteInt32(604800);
			message.WriteBytes(FipsCryptoFacade.GenerateRandomBytes(4));
			message.WriteByteValue(0);
			message.WriteUInt16(ticket.Length);
			message.WriteBytes(ticket);
			message.WriteUInt16(0);
			this.SetHandshakeLength(message);
			this.SendRecord(22, this.pendingSession.Version, message);
			this.FireStatus("NewSessionTicket message sent");
		}

		/// <summary>
		/// Handles one complete record. Once closed, bytes go to the sink untouched. When a read
		/// context is active the record is decrypted first; in TLS 1.3 only outer type 23 is
		/// decrypted, so plaintext ChangeCipherSpec and alert records are read as they are.
		/// </summary>
		private void ProcessRecord(PacketBuffer input)
		{
			PacketBuffer record = input;
			PacketBuffer encrypted = new PacketBuffer();
			if (this.state == 20)
			{
				this.DeliverData(record.GetRawBuffer(), 0, record.GetLength());
				return;
			}
			byte contentType = record.GetByteAt(0);
			if (this.activeSession != null && this.activeSession.IsReadActive() && (!this.isTls13 || contentType == 23))
			{
				if (this.traceEnabled)
				{
					encrypted.WriteBytes(input.ToArray());
				}
				record = this.DecryptRecord(record);
			}
			// The version falls back from the active session to the pending one to the highest
			// enabled version; it is overwritten by the record header unless a split handshake
			// message is being joined.
			int version = (this.activeSession != null) ? this.activeSession.Version : ((this.pendingSession != null) ? this.pendingSession.Version : this.GetHighestVersion());
			int length = 0;
			// A handshake message split across records was saved earlier; this record's payload
			// (after its 5-byte header) is appended and the whole is treated as a handshake
			// record.
			if (this.partialHandshake != null)
			{
				byte[] combined = HostNameMatcher.Concat(this.partialHandshake, record.CopyFromOffset(5));
				record = new PacketBuffer(combined);
				contentType = 22;
				length = combined.Length;
				this.partialHandshake = null;
			}
			else
			{
				contentType = record.ReadByte();
				version = (int)record.ReadInt16();
				length = (int)record.ReadInt16();
			}
			if (this.traceEnabled)
			{
				this.TraceRecord(record, (encrypted.GetLength() > 0) ? encrypted : null, false);
			}
			switch (contentType)
			{
			case 20:
				// A server receiving ChangeCipherSpec before any master secret exists rejects it
				// as unexpected.
				if (!this.isClientSide && this.pendingSession.MasterSecret == null)
				{
					this.UnexpectedMessage("ChangeCipherSpec");
				}
				this.ProcessChangeCipherSpec();
				return;
			case 21:
				this.ProcessAlert(record);
				return;
			case 22:
				this.ProcessHandshakeRecord(record, length);
				return;
			case 23:
				this.DeliverApplicationData(record, length);
				return;
			}
			// A server still waiting for its first ClientHello (state 2) treats any other type
			// byte as an SSL 2 formatted ClientHello.
			if (this.state == 2)
			{
				this.ProcessSsl2Record(input);
				return;
			}
			throw new MailProtocolException(278, "SSL data packet with unknown Content Type");
		}

		/// <summary>
		/// The SSL 2 header is two bytes with the top bit set, so the length is the low 15 bits.
		/// Only message type 1 (client hello) is accepted; the transcript starts fresh from offset
		/// 2, after that header.
		/// </summary>
		private void ProcessSsl2Record(PacketBuffer record)
		{
			record.ResetPosition();
			int length = (int)record.ReadInt16() & 32767;
			byte messageType = record.ReadByte();
			if (messageType == 1)
			{
				this.handshakeMessages = new PacketBuffer();
				this.AppendHandshakeMessage(messageType, record, 2, length);
				this.ProcessSsl2ClientHello(record);
				return;
			}
			throw new MailProtocolException(278, "SSL 2.0 not supported");
		}

		/// <summary>
		/// Type 0 (HelloRequest) never enters the transcript.
		/// </summary>
		private void AppendHandshakeMessage(byte messageType, PacketBuffer message, int offset, int length)
		{
			if (messageType == 0)
			{
				return;
			}
			this.handshakeMessages.WriteRange(message.GetRawBuffer(), offset, length);
		}

		/// <summary>
		/// XORs the 64-bit sequence number, big-endian, into the last eight bytes of a copy of the
		/// IV. Example: sequence 1 flips the lowest bit of the last byte. The IV must be at least
		/// eight bytes long.
		/// </summary>
		internal byte[] XorSequenceIntoNonce(byte[] nonce, long sequence)
		{
			byte[] result = ByteSlicer.CopyOf(nonce);
			for (int i = 0; i < 8; i++)
			{
				result[result.Length - i - 1] ^= (byte)((sequence >> i * 8 & 255L));
			}
			return result;
		}

		/// <summary>
		/// Returns a new plaintext record (type, version, length, data) with its position at 0.
		/// Failures send a fatal alert and throw error 286.
		/// </summary>
		private PacketBuffer DecryptRecord(PacketBuffer record)
		{
			PacketBuffer result = new PacketBuffer();
			byte contentType = (byte)record.ReadByte();
			short version = (short)record.ReadInt16();
			int length = (int)record.ReadInt16();
			if (this.activeSession.ReadContext.t.pD())
			{
				PacketBuffer nonce = new PacketBuffer();
				PacketBuffer additionalData = new PacketBuffer();
				byte[] cipherText = ProviderBase.EmptyBytes;
				byte[] tag = ProviderBase.EmptyBytes;
				if (this.isTls13)
				{
					// A TLS 1.3 record must be longer than the tag; otherwise decode_error (50) is
					// sent.
					if (length <= this.activeSession.ReadContext.t.pV())
					{
						this.SendAlert(2, 50);
						throw new MailProtocolException(286, "AEAD encrypted packet is too short.");
					}
					byte[] baseNonce = this.activeSession.ReadContext.m();
					long sequence = this.activeSession.ReadContext.f();
					nonce.WriteBytes(this.XorSequenceIntoNonce(baseNonce, sequence));
					// The ciphertext is everything before the last pV() bytes, which are the tag;
					// the additional data is the outer header exactly as received.
					cipherText = record.ReadBytes(record.GetRemaining() - this.activeSession.ReadContext.t.pV());
					tag = record.ReadBytes(this.activeSession.ReadContext.t.pV());
					additionalData.WriteByte(contentType);
					additionalData.WriteInt16(version);
					additionalData.WriteUInt16(length);
				}
				else
				{
					// A TLS 1.2 body holds an 8-byte explicit nonce, the ciphertext and the tag.
					// Example: length 45 with a 16-byte tag leaves 21 bytes of data, and that 21
					// goes into the additional data.
					if (length < 8 + this.activeSession.ReadContext.t.pV())
					{
						this.SendAlert(2, 50);
						throw new MailProtocolException(286, "AEAD encrypted packet is too short.");
					}
					long sequence = this.activeSession.ReadContext.f();
					byte[] explicitNonce = record.ReadBytes(8);
					int dataLength = length - 8 - this.activeSession.ReadContext.t.pV();
					nonce.WriteBytes(this.activeSession.ReadContext.t.pI());
					nonce.WriteBytes(explicitNonce);
					additionalData.WriteInt64(sequence);
					additionalData.WriteByte(contentType);
					additionalData.WriteInt16(version);
					additionalData.WriteUInt16(dataLength);
					cipherText = record.ReadBytes(dataLength);
					tag = record.ReadBytes(this.activeSession.ReadContext.t.pV());
				}
				try
				{
					this.activeSession.ReadContext.t.I(nonce.ToArray(), additionalData.ToArray(), tag);
					if (this.debugEnabled)
					{
						this.LogHexDump("AEAD decrypt Nonce", nonce.ToArray());
						this.LogHexDump("AEAD decrypt additional_data", additionalData.ToArray());
						this.LogHexDump("AEAD decrypt tag", tag);
						this.LogHexDump("AEAD encrypt Key", this.activeSession.ReadContext.t.Z());
						this.LogHexDump("AEAD encrypted data", cipherText);
					}
					byte[] plain = this.activeSession.ReadContext.t.vM(cipherText);
					this.LogHexDump("PlainText from Decrypted", plain);
					if (this.isTls13)
					{
						// Trailing zero bytes are padding and the last non-zero byte is the real
						// content type. Example: plaintext "hello", 23, 0, 0 gives type 23 and
						// data "hello". An all-zero plaintext makes the index negative; the
						// exception is caught below and reported as a decrypt failure.
						int padding = 0;
						for (int i = plain.Length - 1; i >= 0; i--)
						{
							if (plain[i] != 0)
							{
								break;
							}
							padding++;
						}
						byte realContentType = plain[plain.Length - padding - 1];
						if (this.debugEnabled)
						{
							this.LogDebug("Data realContentType:" + realContentType.ToString());
						}
						plain = ByteSlicer.T(plain, 0, plain.Length - padding - 1);
						result.WriteByte(realContentType);
					}
					else
					{
						result.WriteByte(contentType);
					}
					result.WriteInt16(version);
					this.LogHexDump("AEAD decrypted plaintext", plain);
					result.WriteUInt16(plain.Length);
					result.WriteBytes(plain);
				}
				catch (System.Exception ex)
				{
					if (this.debugEnabled)
					{
						this.LogDebug("AEAD decrypt failed. (" + MailProtocolException.DescribeError(ex) + ")");
					}
					// Any failure inside the try, tag mismatch included, ends in a fatal
					// bad_record_mac alert (20).
					this.SendAlert(2, 20);
					throw new MailProtocolException(286, "AEAD decrypt failed.");
				}
			}
			else
			{
				result.WriteByte(contentType);
				result.WriteInt16(version);
				byte[] encryptedData = record.ReadBytes(length);
				this.LogHexDump("Encrypted data", encryptedData);
				byte[] decrypted = this.activeSession.ReadContext.t.vM(encryptedData);
				this.LogHexDump("Decrypted data", decrypted);
				int decryptedLength = decrypted.Length;
				int padding = 0;
				int start = 0;
				// For block ciphers the last decrypted byte gives the padding length and must be
				// smaller than the plaintext; with explicit IVs the first block is skipped by
				// moving start.
				if (!this.activeSession.ReadContext.t.pa())
				{
					padding = ((int)decrypted[decryptedLength - 1] & 255);
					if (padding >= decryptedLength)
					{
						this.SendAlert(2, 20);
						throw new MailProtocolException(286, "Invalid padding found in encrypted packet");
					}
					if (this.activeSession.HasExplicitIv())
					{
						start += this.activeSession.ReadContext.t.o();
					}
				}
				int macLength = this.activeSession.ReadContext.t.D();
				// Data ends before the MAC and, for block ciphers, before the padding bytes and
				// the length byte. Example: 64 bytes, MAC 20, padding 10 and a 16-byte IV give
				// start 16 and end 33, so 17 data bytes.
				int end = decryptedLength - macLength - ((!this.activeSession.ReadContext.t.pa()) ? (padding + 1) : 0);
				long sequence = this.activeSession.ReadContext.f();
				byte[] mac = this.ComputeMac(this.activeSession.ReadContext, decrypted, start, end - start, sequence, contentType);
				// For TLS each padding byte must equal the padding length; SSL 3.0 padding content
				// is not checked.
				if (!this.activeSession.ReadContext.t.pa() && this.activeSession.IsTls())
				{
					for (int j = decryptedLength - 2; j >= decryptedLength - 1 - padding; j--)
					{
						if (decrypted[j] != (byte)padding)
						{
							this.SendAlert(2, 20);
							throw new MailProtocolException(286, "Invalid padding found in encrypted packet");
						}
					}
				}
				// The received MAC is compared byte by byte with one computed over the recovered
				// data and the read sequence number.
				for (int k = 0; k < macLength; k++)
				{
					if (decrypted[end + k] != mac[k])
					{
						this.SendAlert(2, 20);
						throw new MailProtocolException(286, "Invalid MAC found in encrypted packet");
					}
				}
				result.WriteUInt16(end - start);
				result.WriteRange(decrypted, start, end - start);
			}
			result.ResetPosition();
			return result;
		}

		/// <summary>
		/// Keeps the unprocessed tail for the next ProcessIncoming call, or clears it when
		/// everything was used.
		/// </summary>
		private void SaveRemainder(PacketBuffer input, int offset)
		{
			int remaining = input.GetLength() - offset;
			if (remaining == 0)
			{
				this.pendingInput = null;
				return;
			}
			this.pendingInput = input.CopyFromOffset(offset);
		}

		/// <summary>
		/// Returns the record at offset or null when more bytes are needed, saving the tail in that
		/// case. A TLS header needs 5 bytes; a length of 256 needs 261 available. Unknown type
		/// bytes are an error on a client and an SSL 2 header on a server.
		/// </summary>
		private PacketBuffer ExtractRecord(PacketBuffer input, int offset)
		{
			int available = input.GetLength() - offset;
			if (available < 5)
			{
				this.SaveRemainder(input, offset);
				return null;
			}
			byte contentType = input.GetByteAt(offset);
			if (HostNameMatcher.IsRecordContentType(contentType))
			{
				int payloadLength = input.ReadShortAt(offset + 3);
				if (available < payloadLength + 5)
				{
					this.SaveRemainder(input, offset);
					return null;
				}
				int recordLength = payloadLength + 5;
				return new PacketBuffer(input.GetRawBuffer(), offset, recordLength);
			}
			else
			{
				if (this.isClientSide)
				{
					throw new MailProtocolException(276, "Unrecognized SSL packet data received.");
				}
				int ssl2Length = input.ReadShortAt(0) & 32767;
				if (available < ssl2Length + 2)
				{
					this.SaveRemainder(input, offset);
					return null;
				}
				return new PacketBuffer(input.GetRawBuffer(), offset, ssl2Length + 2);
			}
		}

		/// <summary>
		/// Walks the buffer record by record; the loop ends when ExtractRecord returns null, which
		/// also stores any incomplete tail.
		/// </summary>
		private void ProcessRecords(PacketBuffer input)
		{
			int offset = 0;
			bool more = true;
			while (more)
			{
				PacketBuffer record = this.ExtractRecord(input, offset);
				if (record != null && record.GetLength() != 0)
				{
					offset += record.GetLength();
					this.ProcessRecord(record);
				}
				else
				{
					more = false;
				}
			}
		}

		/// <summary>
		/// The sink's OE returns how many bytes it took and the rest waits in pendingAppData. When
		/// older pending data is still not fully taken, the new record is queued behind it without
		/// being offered, which keeps order. Example: 10 pending, sink takes 4, new record 100,
		/// leaves 106 pending.
		/// </summary>
		private void DeliverApplicationData(PacketBuffer record, int length)
		{
			if (this.dataSink != null)
			{
				int delivered = 0;
				int position = record.GetPosition();
				byte[] buffer = record.GetRawBuffer();
				if (this.pendingAppData != null)
				{
					delivered = this.DeliverData(this.pendingAppData, 0, this.pendingAppData.Length);
					if (delivered < this.pendingAppData.Length)
					{
						PacketBuffer combined = new PacketBuffer(this.pendingAppData.Length - delivered + length);
						combined.WriteRange(this.pendingAppData, delivered, this.pendingAppData.Length - delivered);
						combined.WriteRange(buffer, position, length);
						this.pendingAppData = combined.GetRawBuffer();
						return;
					}
				}
				delivered = this.DeliverData(buffer, position, length);
				if (delivered < length)
				{
					this.pendingAppData = ByteSlicer.T(buffer, position + delivered, length - delivered);
					return;
				}
				this.pendingAppData = null;
			}
		}

		/// <summary>
		/// Without a sink all bytes count as delivered.
		/// </summary>
		private int DeliverData(byte[] data, int offset, int count)
		{
			if (this.dataSink != null)
			{
				return this.dataSink.OE(data, offset, count);
			}
			return count;
		}

		/// <summary>
		/// Offers the queued data once before the connection closes; the count the sink accepts is
		/// not used.
		/// </summary>
		private void FlushPendingAppData()
		{
			if (this.dataSink != null && this.pendingAppData != null)
			{
				this.DeliverData(this.pendingAppData, 0, this.pendingAppData.Length);
			}
		}

		private void AppendAlert(PacketBuffer record)
		{
			this.AppendHandshakeMessage(21, record, 0, record.GetLength());
		}

		private void SendCloseNotify()
		{
			this.SendAlert(1, 0);
		}

		/// <summary>
		/// close_notify (0) delivers queued data, answers with close_notify unless already closed,
		/// and moves to state 20. Other fatal alerts (level 2) go to HandleFailure without
		/// throwing; warnings only produce a status event.
		/// </summary>
		private void ProcessAlert(PacketBuffer record)
		{
			byte level = record.ReadByte();
			byte alertId = record.ReadByte();
			string description = HostNameMatcher.AlertName((int)alertId, this.isTls13);
			if (this.isTls13 && alertId == 1)
			{
				this.AppendAlert(record);
			}
			if (alertId == 0)
			{
				this.FlushPendingAppData();
				this.FireStatus("Received ALERT_CLOSE_NOTIFY, closing SSL connection");
				if (this.state != 20)
				{
					try
					{
						this.SendCloseNotify();
					}
					catch (MailProtocolException)
					{
					}
				}
				this.state = 20;
				return;
			}
			if (level == 2)
			{
				this.HandleFailure(new MailProtocolException(286, "Received fatal alert: " + description));
				return;
			}
			this.FireStatus("Warning Alert: " + description);
		}

		/// <summary>
		/// The first ChangeCipherSpec makes pendingSession the active one. Only the read side
		/// switches here, to the pending read context; the write side switches in
		/// SendChangeCipherSpec.
		/// </summary>
		private void ProcessChangeCipherSpec()
		{
			if (this.activeSession == null)
			{
				this.activeSession = this.pendingSession;
			}
			this.activeSession.ReadContext = this.pendingSession.ReadContext;
			this.activeSession.ReadContext.H();
			this.FireStatus("ChangeCipherSpec message received. Switching read context");
			this.activeSession.TakeNegotiated(this.pendingSession);
			this.activeSession.SelectHandshakeHash();
		}

		/// <summary>
		/// A record may carry several handshake messages or only part of one. The length is peeked
		/// without moving position: an exact fit is processed in place, a smaller one is cut out,
		/// and a larger one is saved from its header onward in partialHandshake for the next
		/// record. Example: 100 bytes as 40 plus 60 gives two calls.
		/// </summary>
		private void ProcessHandshakeRecord(PacketBuffer record, int length)
		{
			while (length > 0)
			{
				int position = record.GetPosition();
				int bodyLength = record.ReadInt24At(position + 1);
				int messageLength = bodyLength + 4;
				if (messageLength == length)
				{
					this.ProcessHandshakeMessage(record);
					this.partialHandshake = null;
					length -= messageLength;
				}
				else
				{
					if (messageLength < length)
					{
						PacketBuffer message = new PacketBuffer(record.ReadBytes(messageLength));
						this.ProcessHandshakeMessage(message);
						this.partialHandshake = null;
						length -= messageLength;
					}
					else
					{
						this.partialHandshake = record.CopyFromOffset(position);
						length = 0;
					}
				}
			}
		}

		/// <summary>
		/// Takes handshake messages that arrive without record framing. Bytes are joined with
		/// pendingInput under readLock, whole messages (4-byte header plus body) are processed, and
		/// the rest goes back into pendingInput.
		/// </summary>
		public void FeedHandshakeData(byte[] data)
		{
			PacketBuffer input = null;
			lock (this.readLock)
			{
				int pendingLength = (this.pendingInput != null) ? this.pendingInput.Length : 0;
				input = new PacketBuffer(pendingLength + data.Length);
				if (pendingLength > 0)
				{
					input.WriteBytes(this.pendingInput);
				}
				input.WriteBytes(data);
			}
			input.ResetPosition();
			while (input.GetRemaining() > 4)
			{
				int bodyLength = ByteSlicer.ReadBigEndianInt(input.CopyRange(input.GetPosition() + 1, 3), 0, 3);
				if (input.GetRemaining() < bodyLength + 4)
				{
					break;
				}
				PacketBuffer message = new PacketBuffer(input.ReadBytes(bodyLength + 4));
				this.ProcessHandshakeMessage(message);
			}
			lock (this.readLock)
			{
				this.pendingInput = input.ReadBytes(input.GetRemaining());
			}
		}

		/// <summary>
		/// Routes one handshake message by type. Most types enter the transcript before processing;
		/// CertificateVerify and Finished are checked first and added afterwards, because their
		/// check covers only the messages before them.
		/// </summary>
		public void ProcessHandshakeMessage(PacketBuffer message)
		{
			int start = message.GetPosition();
			byte messageType = (byte)message.ReadByte();
			int bodyLength = message.ReadInt24();
			int messageLength = bodyLength + 4;
			switch (messageType)
			{
			case 0:
				this.ProcessHelloRequest(message, bodyLength);
				return;
			case 1:
				// The transcript restarts with each ClientHello except the second one after a TLS
				// 1.3 HelloRetryRequest, where the synthetic hash of the first hello must stay.
				if (!this.isTls13 || this.pendingSession == null || !this.pendingSession.HelloRetryRequestSeen)
				{
					this.handshakeMessages = new PacketBuffer();
				}
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				if (this.debugEnabled)
				{
					this.LogHexDump("ClientHello", message.CopyRange(start, messageLength));
				}
				this.ProcessClientHello(message, bodyLength);
				return;
			case 2:
				if (this.debugEnabled)
				{
					this.LogHexDump("ServerHello", message.CopyRange(start, messageLength));
				}
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				this.ProcessServerHello(message, bodyLength);
				return;
			case 4:
			{
				if (this.debugEnabled)
				{
					this.LogHexDump("NEW_SESSION_TICKET", message.CopyRange(start, messageLength));
				}
				// TLS 1.3 tickets arrive after the handshake and stay out of the transcript.
				if (!this.isTls13)
				{
					this.AppendHandshakeMessage(messageType, message, start, messageLength);
				}
				int read = this.ProcessNewSessionTicket(message, this.isTls13);
				if (read != bodyLength)
				{
					this.Fail(50, "Invalid NEW_SESSION_TICKET length.");
				}
				return;
			}
			case 6:
				if (this.debugEnabled)
				{
					this.LogHexDump("Tls_1_3_HELLO_RETRY_REQUEST", message.CopyRange(start, messageLength));
				}
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				this.ProcessHelloRetryRequest(message, bodyLength);
				return;
			case 8:
			{
				if (this.debugEnabled)
				{
					this.LogHexDump("EncryptedExtensions", message.CopyRange(start, messageLength));
				}
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				int read = this.ProcessEncryptedExtensions(message);
				if (read != bodyLength)
				{
					this.Fail(50, "Invalid Encrypted Extensions length.");
				}
				return;
			}
			case 11:
				if (this.debugEnabled)
				{
					this.LogHexDump("CERTIFICATE", message.CopyRange(start, messageLength));
				}
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				this.ProcessCertificate(message, bodyLength);
				return;
			case 12:
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				this.ProcessServerKeyExchange(message, bodyLength);
				return;
			case 13:
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				if (this.isTls13)
				{
					this.ProcessTls13CertificateRequest(message, bodyLength);
					return;
				}
				this.ProcessCertificateRequest(message, bodyLength);
				return;
			case 14:
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				this.ProcessServerHelloDone(bodyLength);
				return;
			case 15:
				if (this.debugEnabled)
				{
					this.LogHexDump("CERTIFICATE_VERIFY", message.CopyRange(start, messageLength));
				}
				this.ProcessCertificateVerify(message, bodyLength);
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				return;
			case 16:
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				this.ProcessClientKeyExchange(message, bodyLength);
				// The key block is derived as soon as the server has the master secret from
				// ClientKeyExchange.
				this.DeriveKeyBlock(this.pendingSession);
				return;
			case 20:
			{
				if (this.debugEnabled)
				{
					this.LogHexDump("FINISHED", message.CopyRange(start, messageLength));
				}
				this.ProcessFinished(message, bodyLength);
				this.AppendHandshakeMessage(messageType, message, start, messageLength);
				// TLS 1.3: a client derives application secrets over the transcript through the
				// server Finished, sends its own certificate messages if asked and its Finished,
				// and then both roles switch to application keys.
				if (this.isTls13)
				{
					if (this.pendingSession.IsClient)
					{
						this.DeriveApplicationSecrets(false);
						if (this.pendingSession.CertificateRequested)
						{
							this.SendCertificate();
							this.SendCertificateVerify();
						}
						this.SendFinished(this.pendingSession);
					}
					this.ActivateApplicationKeys(this.pendingSession);
				}
				else
				{
					// In TLS 1.2 and older the side that speaks second answers with
					// ChangeCipherSpec and Finished: the client on a resumed session, the server
					// on a full handshake.
					if ((this.isClientSide && this.sessionResumed) || (!this.isClientSide && !this.sessionResumed))
					{
						this.SendChangeCipherSpec();
						this.SendFinished(this.pendingSession);
					}
				}
				this.OnHandshakeComplete();
				// A TLS 1.3 server issues a session ticket once the handshake is complete.
				if (this.isTls13 && !this.pendingSession.IsClient)
				{
					this.SendNewSessionTicket(true);
				}
				return;
			}
			default:
				this.FireStatus("Unexpected Handshake message: " + messageType.ToString());
				return;
			}
		}

		/// <summary>
		/// Derives TLS 1.3 client and server application secrets, the exporter secret, and keys and
		/// IVs of lengths Q() and o(). Both roles call it when the transcript ends with the server
		/// Finished: a client after adding the received Finished, a server after sending its own.
		/// </summary>
		private void DeriveApplicationSecrets(bool sending)
		{
			byte[] messages = this.GetHandshakeMessages();
			this.LogHexDump("data for h4, hsMessages", messages);
			byte[] transcriptHash = this.activeSession.TranscriptHash(messages);
			this.LogHexDump("h4", transcriptHash);
			CipherNames cipher = this.activeSession.DirectionCipher(sending);
			this.clientAppSecret = CipherNames.Ow(cipher.pZ(), this.activeSession.MasterSecret, HostNameMatcher.ClientApplicationTrafficLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
			if (this.keyLogFile.Length > 0)
			{
				this.WriteKeyLog("CLIENT_TRAFFIC_SECRET_0", this.activeSession.ClientRandom, this.clientAppSecret);
			}
			this.LogHexDump("context.Tls13_ClientTrafficSecret", this.clientAppSecret);
			this.serverAppSecret = CipherNames.Ow(cipher.pZ(), this.activeSession.MasterSecret, HostNameMatcher.ServerApplicationTrafficLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
			if (this.keyLogFile.Length > 0)
			{
				this.WriteKeyLog("SERVER_TRAFFIC_SECRET_0", this.activeSession.ClientRandom, this.serverAppSecret);
			}
			this.LogHexDump("context.Tls13_ServerTrafficSecret", this.serverAppSecret);
			this.activeSession.ExporterMasterSecret = CipherNames.Ow(cipher.pZ(), this.activeSession.MasterSecret, HostNameMatcher.ExporterMasterLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
			if (this.keyLogFile.Length > 0)
			{
				this.WriteKeyLog("EXPORTER_SECRET", this.activeSession.ClientRandom, this.activeSession.ExporterMasterSecret);
			}
			this.LogHexDump("context.Tls13_ExportSecret", this.activeSession.ExporterMasterSecret);
			this.activeSession.ClientApplicationKey = CipherNames.x(cipher.pZ(), this.clientAppSecret, ByteSlicer.ToBytes("key"), ProviderBase.EmptyBytes, cipher.Q(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("context.Tls13_ClientTrafficKey", this.activeSession.ClientApplicationKey);
			this.activeSession.ClientApplicationIv = CipherNames.x(cipher.pZ(), this.clientAppSecret, ByteSlicer.ToBytes("iv"), ProviderBase.EmptyBytes, cipher.o(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("context.Tls13_ClientTrafficIV", this.activeSession.ClientApplicationIv);
			this.activeSession.ServerApplicationKey = CipherNames.x(cipher.pZ(), this.serverAppSecret, ByteSlicer.ToBytes("key"), ProviderBase.EmptyBytes, cipher.Q(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("context.Tls13_ServerTrafficKey", this.activeSession.ServerApplicationKey);
			this.activeSession.ServerApplicationIv = CipherNames.x(cipher.pZ(), this.serverAppSecret, ByteSlicer.ToBytes("iv"), ProviderBase.EmptyBytes, cipher.o(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("context.Tls13_ServerTrafficIV", this.activeSession.ServerApplicationIv);
		}

		/// <summary>
		/// Ignored unless the handshake has finished (state 10); with renegotiation disabled the
		/// answer is a warning no_renegotiation alert (100), otherwise a new ClientHello.
		/// </summary>
		private void ProcessHelloRequest(PacketBuffer message, int length)
		{
			this.FireStatus("HelloRequest message received; server wants to renegotiate connection");
			if (this.state != 10)
			{
				return;
			}
			if (!this.AllowsRenegotiation())
			{
				this.FireStatus("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
				this.SendAlert(1, 100);
				return;
			}
			this.SendClientHello();
		}

		/// <summary>
		/// Older-form retry request (type 6): after 2 bytes the extension list is read, key_share
		/// (51) supplies the two-byte group id, which must be one of the fixed known groups, and a
		/// new ClientHello is sent with a share for that group. A second retry is a fatal error.
		/// </summary>
		private void ProcessHelloRetryRequest(PacketBuffer message, int length)
		{
			if (this.pendingSession.HelloRetryRequestSeen)
			{
				this.Fail(10, "HELLO_RETRY_REQUEST can only be sent once.");
			}
			this.pendingSession.HelloRetryRequestSeen = true;
			message.ReadInt16();
			int read = 2;
			ObjectList2 types = new ObjectList2();
			ObjectList2 values = new ObjectList2();
			read += TlsConnection.ReadItemList(message, 2, 2, 2, types, values);
			if (read != length)
			{
				this.Fail(50, "Invalid length of HELLO_RETRY_REQUEST");
			}
			int groupId = 0;
			for (int i = 0; i < types.Count; i++)
			{
				if ((int)types[i] == 51)
				{
					byte[] value = (byte[])values[i];
					groupId = ((int)value[0] & 255);
					groupId <<= 8;
					groupId |= ((int)value[1] & 255);
					break;
				}
			}
			if (groupId == 0)
			{
				this.Fail(50, "Cannot find group id in HELLO_RETRY_REQUEST");
			}
			bool found = false;
			string[] groups = ByteSlicer.Tokenize("ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192", ",", true, false);
			for (int k = 0; k < groups.Length; k++)
			{
				if (HostNameMatcher.GroupId(groups[k]) == groupId)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				this.Fail(50, "Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: " + groupId.ToString());
			}
			this.pendingSession.RetryGroup = groupId;
			this.SendClientHello();
		}

		/// <summary>
		/// Server side. Parses a ClientHello, negotiates version, suite, group and signature
		/// scheme, lets the event handler swap the certificate, then sends the server's flight
		/// through SendServerHandshake.
		/// </summary>
		private void ProcessClientHello(PacketBuffer message, int length)
		{
			this.FireStatus("ClientHello message received");
			if (this.state == 10 && !this.AllowsRenegotiation())
			{
				this.FireStatus("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
				this.SendAlert(1, 100);
				return;
			}
			// Only a first hello (state 2) or a renegotiation after completion (state 10) is
			// expected.
			if (this.state != 10 && this.state != 2)
			{
				this.UnexpectedMessage("ClientHello");
			}
			this.FireStatus(this.DescribeEnabledVersions());
			// After a HelloRetryRequest the pending session, with its server random and retry
			// flag, is kept for the second hello.
			if (!this.isTls13 || this.pendingSession == null || !this.pendingSession.HelloRetryRequestSeen)
			{
				this.pendingSession = this.CreateSession();
			}
			short version = (short)message.ReadInt16();
			this.pendingSession.OfferedVersion = version;
			// The legacy version is capped to the highest enabled one, at most 771; TLS 1.3 can
			// only come from supported_versions below.
			version = this.SelectVersion(version);
			this.pendingSession.Version = version;
			this.pendingSession.ClientRandom = message.ReadBytes(32);
			byte[] sessionId = message.ReadBytes((int)message.ReadByte());
			// A session id found in the cache lets a TLS 1.2 or older handshake resume with the
			// cached master secret.
			TlsResumableSession cachedSession = this.LookupSession(sessionId);
			if (cachedSession != null)
			{
				this.FireStatus("Resuming previous SSL session.");
			}
			int suiteCount = (int)message.ReadInt16() / 2;
			int[] suites = new int[suiteCount];
			for (int i = 0; i < suiteCount; i++)
			{
				suites[i] = ((int)message.ReadInt16() & 65535);
			}
			this.FireStatus(TlsConnection.DescribeCipherSuites(suites));
			byte[] compressionMethods = message.ReadBytes((int)message.ReadByte());
			int compression = -1;
			// Only the null method (0) is accepted; a list without it ends with a fatal
			// handshake_failure.
			for (int i = 0; i < compressionMethods.Length; i++)
			{
				if (compressionMethods[i] == 0)
				{
					compression = (int)compressionMethods[i];
					break;
				}
			}
			if (compression != 0)
			{
				this.SendAlert(2, 40);
				throw new MailProtocolException(278, "Could not agree on a compression method");
			}
			ObjectList2 extensionTypes = new ObjectList2();
			ObjectList2 extensionValues = new ObjectList2();
			int remaining = message.GetRemaining();
			// The extension list must exactly fill the rest of the message.
			if (remaining > 0 && TlsConnection.ReadItemList(message, 2, 2, 2, extensionTypes, extensionValues) != remaining)
			{
				this.Fail(50, "Invalid Extensions.");
			}
			ObjectList2 shareGroups = new ObjectList2();
			ObjectList2 shareKeys = new ObjectList2();
			ObjectList2 commonGroups13 = new ObjectList2();
			ObjectList2 commonEcGroups = new ObjectList2();
			ObjectList2 peerSignatureSchemes = new ObjectList2();
			this.selectedPskIndex = -1;
			for (int i = 0; i < extensionTypes.Count; i++)
			{
				int type = (int)extensionTypes[i] & 65535;
				byte[] value = (byte[])extensionValues[i];
				switch (type)
				{
				case 43:
				{
					ObjectList2 versions = new ObjectList2();
					TlsConnection.ReadIntList(new PacketBuffer(value), 1, 2, versions);
					// Versions are tried in the client's order; TLS 1.3 is taken when enabled,
					// others go through SelectVersion, and one that throws is skipped so the next
					// entry is tried.
					for (int j = 0; j < versions.Count; j++)
					{
						version = (short)((int)versions[j] & 65535);
						try
						{
							if (!(TlsSessionState.IsTls13Version(version) && this.SupportsTls13()))
							{
								version = this.SelectVersion(version);
							}
							this.isTls13 = TlsSessionState.IsTls13Version(version);
							this.pendingSession.Version = version;
						}
						catch (System.Exception)
						{
							continue;
						}
						break;
					}
					break;
				}
				case 10:
				{
					ObjectList2 groups = new ObjectList2();
					int read = TlsConnection.ReadIntList(new PacketBuffer(value), 2, 2, groups);
					if (read != value.Length)
					{
						this.Fail(50, "Invalid EXT_SUPPORTED_GROUPS");
					}
					string[] groups13 = ByteSlicer.Tokenize(this.supportedGroups13, ",", true, false);
					string[] ecGroupNames = ByteSlicer.Tokenize(this.ecGroups, ",", true, false);
					// Two intersections are built in the client's order: one with the TLS 1.3
					// groups and one with the older elliptic-curve groups; in FIPS mode TLS 1.3
					// groups outside the NIST and ffdhe names are left out.
					for (int j = 0; j < groups.Count; j++)
					{
						int group = (int)groups[j];
						for (int k = 0; k < groups13.Length; k++)
						{
							if (ProviderBase.UseFipsCompliantApi && !"ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192".Contains(groups13[k]))
							{
								continue;
							}
							if (HostNameMatcher.GroupId(groups13[k]) == group)
							{
								commonGroups13.Add(group);
								break;
							}
						}
						for (int k = 0; k < ecGroupNames.Length; k++)
						{
							if (HostNameMatcher.GroupId(ecGroupNames[k]) == group)
							{
								commonEcGroups.Add(group);
								break;
							}
						}
					}
					break;
				}
				case 51:
				{
					int read = TlsConnection.ReadItemList(new PacketBuffer(value), 2, 2, 2, shareGroups, shareKeys);
					if (read != value.Length)
					{
						this.Fail(50, "Invalid EXT_KEY_SHARE");
					}
					break;
				}
				case 45:
				{
					PacketBuffer modes = new PacketBuffer(value);
					// The mode list is only checked for consistent length; mode values are not
					// kept.
					int count = (int)modes.ReadByte();
					while (count > 0)
					{
						modes.ReadByte();
						count--;
					}
					if (modes.GetRemaining() != 0)
					{
						this.Fail(50, "Invalid EXT_PSK_KEY_EXCHANGE_MODES");
					}
					break;
				}
				case 0:
					break;
				case 16:
					break;
				case 13:
				{
					int read = TlsConnection.ReadIntList(new PacketBuffer(value), 2, 2, peerSignatureSchemes);
					if (read != value.Length)
					{
						this.Fail(50, "Invalid EXT_SIG_ALG");
					}
					break;
				}
				case 65281:
				{
					PacketBuffer info = new PacketBuffer(value);
					int infoLength = (int)info.ReadByte();
					// An empty value is the initial handshake and clears both stored verify data.
					// A non-empty value must be 12 or 36 bytes and equal the client verify data
					// from the previous handshake; after completion it marks a renegotiation.
					if (infoLength == 0)
					{
						this.serverVerifyData = ProviderBase.EmptyBytes;
						this.clientVerifyData = ProviderBase.EmptyBytes;
					}
					else
					{
						if (infoLength != 12 && infoLength != 36)
						{
							this.SendAlert(2, 47);
							throw new MailProtocolException(286, "Invalid EXT_RENEGOTIATION_INFO");
						}
						if (!ByteSlicer.AreEqual(info.ReadBytes(infoLength), this.clientVerifyData))
						{
							this.SendAlert(2, 47);
							throw new MailProtocolException(286, "Invalid EXT_RENEGOTIATION_INFO");
						}
						if (this.state == 10)
						{
							this.renegotiating = true;
							this.FireStatus("Rehandshake start");
						}
					}
					this.secureRenegotiation = true;
					break;
				}
				case 41:
				{
					// Copies length + 4 bytes starting at offset 5, where the handshake message
					// begins when it arrived as the whole of one record; FindPsk computes binders
					// over it.
					byte[] helloBytes = message.CopyRange(5, length + 4);
					int[] pskIndex = new int[]
					{
						-1
					};
					this.resumptionSecret = this.FindPsk(value, helloBytes, pskIndex);
					// The nonce is empty because tickets from SendNewSessionTicket carry an empty
					// nonce; a matched identity marks the handshake as resumed.
					this.pskNonce = ProviderBase.EmptyBytes;
					this.selectedPskIndex = pskIndex[0];
					this.sessionResumed = (this.selectedPskIndex >= 0);
					break;
				}
				case 23:
					if (this.clientOptions.v)
					{
						this.extendedMasterSecret = true;
					}
					break;
				}
			}
			string suiteNames = "";
			string schemeNames = "";
			for (int i = 0; i < suites.Length; i++)
			{
				// The 0x00FF suite value signals renegotiation support the same way as an empty
				// renegotiation_info extension.
				if (suites[i] == 255)
				{
					this.secureRenegotiation = true;
					this.clientVerifyData = ProviderBase.EmptyBytes;
					this.serverVerifyData = ProviderBase.EmptyBytes;
				}
				string suiteName = CipherNames.vq(suites[i]);
				if (!suiteName.StartsWith("Unknown", StringComparison.Ordinal))
				{
					if (suiteNames.Length > 0)
					{
						suiteNames += ",";
					}
					suiteNames += suiteName;
				}
			}
			for (int i = 0; i < peerSignatureSchemes.Count; i++)
			{
				string schemeName = HostNameMatcher.SchemeName((int)peerSignatureSchemes[i]);
				if (!schemeName.Equals(((int)peerSignatureSchemes[i]).ToString()))
				{
					if (schemeNames.Length > 0)
					{
						schemeNames += ",";
					}
					schemeNames += schemeName;
				}
			}
			string certificateStore = ByteSlicer.GetDefaultString(this.localCertificate.U());
			int[] storeType = new int[]
			{
				this.localCertificate.P()
			};
			string[] store = new string[]
			{
				certificateStore
			};
			string[] storePassword = new string[]
			{
				this.localCertificate.J()
			};
			string[] subject = new string[]
			{
				this.localCertificate.ag()
			};
			this.FireConnectionRequest(suiteNames, schemeNames, storeType, store, storePassword, subject);
			// A new certificate is loaded only when all three strings came back non-null and at
			// least one value differs from the current certificate.
			if (store[0] != null && storePassword[0] != null && subject[0] != null && (storeType[0] != this.localCertificate.P() || !store[0].Equals(certificateStore) || !storePassword[0].Equals(this.localCertificate.J()) || !subject[0].Equals(this.localCertificate.ag())))
			{
				this.localCertificate = new CertificateHandle(storeType[0], store[0], storePassword[0], subject[0]);
				this.pendingSession.LocalCertificate = this.localCertificate;
				this.FireStatus("The certificate is changed in the event SSLConnectionRequest.");
			}
			// Walks the client's schemes in its order and takes the first that the local
			// certificate can use; that scheme is recorded as both the peer's and the local one.
			int selectedScheme = 0;
			if (peerSignatureSchemes.Count != 0)
			{
				ObjectList2 usableSchemes = TlsConnection.GetUsableSignatureSchemes(this.localCertificate, this.signatureAlgorithms);
				for (int i = 0; i < peerSignatureSchemes.Count; i++)
				{
					int scheme = (int)peerSignatureSchemes[i];
					for (int j = 0; j < usableSchemes.Count; j++)
					{
						if (scheme == (int)usableSchemes[j])
						{
							this.pendingSession.PeerSignatureScheme = scheme;
							selectedScheme = scheme;
							break;
						}
					}
					if (selectedScheme != 0)
					{
						this.pendingSession.LocalSignatureScheme = selectedScheme;
						break;
					}
				}
				if (this.debugEnabled)
				{
					this.LogDebug("Selected Tls13_PeerSignatureScheme:" + HostNameMatcher.SchemeName(this.pendingSession.PeerSignatureScheme));
					this.LogDebug("Selected Tls13_OurSignatureScheme:" + HostNameMatcher.SchemeName(this.pendingSession.LocalSignatureScheme));
				}
			}
			// A mask of exactly 12288 enables TLS 1.3 only, so any other outcome is refused.
			if (this.protocolMask == 12288 && !this.isTls13)
			{
				this.SendAlert(2, 40);
				throw new MailProtocolException(278, "Could not agree on tls version. Only tls 1.3 is accepted.");
			}
			if (this.isTls13 && selectedScheme == 0)
			{
				this.Fail(40, "Cannot find a matching signature scheme.");
			}
			CipherNames cipher = CipherNames.M(suites, this.localCertificate, this.isTls13 ? commonGroups13 : commonEcGroups, this.hostPattern, this.requireClientCertificate, this.allowWeakDh, this.isTls13, version);
			if (cipher == null)
			{
				this.SendAlert(2, 40);
				throw new MailProtocolException(278, "Could not agree on a cipher suite");
			}
			// If the chosen suite's pW() is not 772 the connection falls back to the older version
			// it reports.
			if (this.isTls13 && cipher.pW() != 772)
			{
				this.isTls13 = false;
				version = (short)(cipher.pW() & 65535);
				this.pendingSession.Version = version;
			}
			this.FireStatus(TlsConnection.DescribeSelectedVersion((int)version));
			this.FireStatus("Selected Cipher Suite: " + ((cipher != null) ? cipher.ToString() : null));
			// When TLS 1.3 is enabled but TLS 1.2 or 1.1 was chosen, the matching downgrade
			// sentinel is copied over the last bytes of the server random.
			if (this.SupportsTls13() && !TlsSessionState.IsTls13Version(version) && !this.isTls13)
			{
				byte[] sentinel = null;
				if (version == 771)
				{
					sentinel = HostNameMatcher.Tls12DowngradeSentinel;
				}
				else
				{
					if (version == 770)
					{
						sentinel = HostNameMatcher.Tls11DowngradeSentinel;
					}
				}
				if (sentinel != null)
				{
					Array.Copy(sentinel, 0, this.pendingSession.ServerRandom, this.pendingSession.ServerRandom.Length - sentinel.Length, sentinel.Length);
				}
			}
			if (this.isTls13)
			{
				byte[] peerKey = null;
				int groupId = 0;
				if (commonGroups13.Count == 0)
				{
					this.SendAlert(2, 40);
					throw new MailProtocolException(278, "Could not agree on a group");
				}
				// The first client key share, in the client's order, whose group is also in the
				// common TLS 1.3 list is used.
				for (int i = 0; i < shareKeys.Count; i++)
				{
					int shareGroup = (int)shareGroups[i];
					for (int j = 0; j < commonGroups13.Count; j++)
					{
						if ((int)commonGroups13[j] == shareGroup)
						{
							peerKey = (byte[])shareKeys[i];
							groupId = shareGroup;
							break;
						}
					}
					if (peerKey != null)
					{
						break;
					}
				}
				this.FireStatus("Selected Group: " + HostNameMatcher.GroupName(groupId));
				if (peerKey == null)
				{
					// No usable share: the server asks for the first common group with a
					// HelloRetryRequest and replaces the transcript with a synthetic message of
					// type 254 holding the hash of the first hello. The 24-bit length is written
					// as two zero bytes and one length byte.
					if (commonGroups13.Count > 0 && !this.pendingSession.HelloRetryRequestSeen)
					{
						this.pendingSession.SessionId = sessionId;
						this.pendingSession.ReadContext.S(cipher);
						this.pendingSession.ReadContext.f(compression);
						this.pendingSession.SelectHandshakeHash();
						byte[] helloHash = this.pendingSession.TranscriptHash(this.handshakeMessages.GetRawBuffer());
						this.handshakeMessages.ClearBuffer();
						this.handshakeMessages.WriteByteValue(254);
						this.handshakeMessages.WriteBytes(new byte[2]);
						this.handshakeMessages.WriteByteValue(helloHash.Length);
						this.handshakeMessages.WriteBytes(helloHash);
						this.SendHelloRetryRequest(this.pendingSession, cipher.Ip(), (int)commonGroups13[0]);
						return;
					}
					this.Fail(50, "Invalid key share for DHE group.");
				}
				TlsKeyExchange keyExchange;
				if (TlsConnection.IsEcGroup(groupId))
				{
					keyExchange = TlsKeyExchange.CreateEllipticCurve();
					TlsEcdhKeyExchange ecdh = (TlsEcdhKeyExchange)keyExchange;
					ecdh.a(groupId, true);
					ecdh.T();
				}
				else
				{
					keyExchange = TlsKeyExchange.CreateFiniteFieldServer();
					keyExchange.SetGroup(false, groupId, true);
				}
				this.pendingSession.KeyExchange = keyExchange;
				this.LogHexDump("selectedKeyShare", peerKey);
				this.pendingSession.KeyExchange.SetPeerKey(peerKey);
			}
			else
			{
				// For older versions with an elliptic-curve suite (IC()), the curve comes from the
				// certificate's key when IK() is true, otherwise from the first common group.
				if (cipher.IC())
				{
					int curve;
					if (cipher.IK())
					{
						curve = TlsEcdhKeyExchange.vM(((EdKeyParameters)CertificateHelper.S(this.localCertificate)).CurveId);
					}
					else
					{
						if (commonEcGroups.Count == 0)
						{
							this.SendAlert(2, 40);
							throw new MailProtocolException(278, "Could not agree on a group");
						}
						curve = (int)commonEcGroups[0];
					}
					this.FireStatus("Selected Group: " + HostNameMatcher.GroupName(curve));
					TlsKeyExchange ecdhe = TlsKeyExchange.CreateEllipticCurve();
					((TlsEcdhKeyExchange)ecdhe).a(curve, false);
					this.pendingSession.KeyExchange = ecdhe;
				}
			}
			// A full TLS 1.2 or older handshake gets a fresh 32-byte session id; TLS 1.3 and
			// resumed sessions echo the client's.
			if (!this.isTls13 && cachedSession == null)
			{
				sessionId = this.NewSessionId();
			}
			this.pendingSession.SessionId = sessionId;
			this.pendingSession.ReadContext.S(cipher);
			this.pendingSession.ReadContext.f(compression);
			this.pendingSession.WriteContext.S(cipher);
			this.pendingSession.WriteContext.f(compression);
			this.pendingSession.SelectHandshakeHash();
			this.SendServerHandshake(cachedSession);
		}

		/// <summary>
		/// Keeps the configured schemes, in configured order, that fit the certificate's key type
		/// aZ(): type 1 keeps 2052 to 2054 (0x0804 to 0x0806), type 3 keeps the one ECDSA scheme
		/// for curve id 0, 1 or 2, and type 4 keeps 2055 or 2056 by curve. Type 2, other types or a
		/// null certificate give an empty list.
		/// </summary>
		private static ObjectList2 GetUsableSignatureSchemes(CertificateHandle certificate, string schemeList)
		{
			string[] names = ByteSlicer.Tokenize(schemeList, ",", true, false);
			int[] schemes = new int[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				schemes[i] = HostNameMatcher.SchemeId(names[i]);
			}
			ObjectList2 usable = new ObjectList2();
			int keyType = 0;
			if (certificate != null)
			{
				keyType = certificate.aZ();
			}
			switch (keyType)
			{
			case 1:
			{
				for (int j = 0; j < schemes.Length; j++)
				{
					int scheme = schemes[j];
					if (scheme == 2052 || scheme == 2053 || scheme == 2054)
					{
						usable.Add(scheme);
					}
				}
				break;
			}
			case 2:
				break;
			case 3:
			{
				int curve = ((EdKeyParameters)CertificateHelper.S(certificate)).CurveId;
				for (int k = 0; k < schemes.Length; k++)
				{
					int scheme = schemes[k];
					if (curve == 0 && scheme == 1027)
					{
						usable.Add(scheme);
					}
					else
					{
						if (curve == 1 && scheme == 1283)
						{
							usable.Add(scheme);
						}
						else
						{
							if (curve == 2 && scheme == 1539)
							{
								usable.Add(scheme);
							}
						}
					}
				}
				break;
			}
			case 4:
			{
				int curve = ((EdKeyParameters)CertificateHelper.V(certificate)).CurveId;
				for (int l = 0; l < schemes.Length; l++)
				{
					int scheme = schemes[l];
					if (curve == 3 && scheme == 2055)
					{
						usable.Add(scheme);
					}
					else
					{
						if (curve == 4 && scheme == 2056)
						{
							usable.Add(scheme);
						}
					}
				}
				break;
			}
			default:
				return usable;
			}
			return usable;
		}

		/// <summary>
		/// Built as a ServerHello with the fixed retry random, echoing the session id, naming only
		/// the chosen group in key_share and the version in supported_versions. It goes through
		/// SendHandshake, so it follows the synthetic hash in the transcript.
		/// </summary>
		private void SendHelloRetryRequest(TlsSessionState session, int cipherSuite, int groupId)
		{
			PacketBuffer message = null;
			message = this.CreateHandshakeHeader(2);
			message.WriteUInt16(771);
			message.WriteBytes(HostNameMatcher.HelloRetryRandom);
			message.WriteByteValue(session.SessionId.Length);
			message.WriteBytes(session.SessionId);
			message.WriteUInt16(cipherSuite);
			message.WriteByteValue(session.ReadContext.a());
			PacketBuffer extensions = new PacketBuffer();
			extensions.WriteUInt16(51);
			extensions.WriteUInt16(2);
			extensions.WriteUInt16(groupId);
			extensions.WriteUInt16(43);
			extensions.WriteUInt16(2);
			extensions.WriteInt16(session.Version);
			message.WriteUInt16(extensions.GetLength());
			message.WriteBytes(extensions.ToArray());
			this.SendHandshake(message);
			this.FireStatus("HelloRetryRequest message sent");
			session.HelloRetryRequestSeen = true;
		}

		/// <summary>
		/// Reads the SSL 2 hello: version, cipher spec length (three bytes per spec), session id
		/// length and challenge length, then 24-bit suites. The offered session id is read and
		/// replaced by a fresh one. The challenge becomes a 32-byte client random: shorter ones are
		/// left-padded with zeros, longer ones keep their last 32 bytes.
		/// </summary>
		private void ProcessSsl2ClientHello(PacketBuffer message)
		{
			this.FireStatus("ClientHello (SSL2) message received");
			short version = (short)message.ReadInt16();
			if (version < 768)
			{
				throw new MailProtocolException(278, "SSL2 not supported");
			}
			this.pendingSession = this.CreateSession();
			this.pendingSession.OfferedVersion = version;
			version = this.SelectVersion(version);
			this.pendingSession.Version = version;
			int suiteCount = (int)message.ReadInt16() / 3;
			int sessionIdLength = (int)message.ReadInt16();
			int challengeLength = (int)message.ReadInt16();
			int[] suites = new int[suiteCount];
			for (int i = 0; i < suiteCount; i++)
			{
				suites[i] = (int)message.ReadInt24();
			}
			this.FireStatus(TlsConnection.DescribeCipherSuites(suites));
			CipherNames cipher = CipherNames.M(suites, this.localCertificate, null, this.hostPattern, this.requireClientCertificate, this.allowWeakDh, false, version);
			if (cipher == null)
			{
				this.SendAlert(2, 40);
				throw new MailProtocolException(278, "Could not agree on a cipher suite");
			}
			this.FireStatus(TlsConnection.DescribeSelectedVersion((int)version));
			this.FireStatus("Selected Cipher Suite: " + ((cipher != null) ? cipher.ToString() : null));
			byte[] sessionId = message.ReadBytes(sessionIdLength);
			sessionId = this.NewSessionId();
			byte[] challenge = message.ReadBytes(challengeLength);
			if (challengeLength < 16)
			{
				throw new MailProtocolException(278, "SSL2 ClientHello challenge too short");
			}
			if (challengeLength >= 16 && challengeLength < 32)
			{
				byte[] padded = new byte[32];
				Array.Copy(challenge, 0, padded, padded.Length - challengeLength, challengeLength);
				challenge = padded;
			}
			else
			{
				if (challengeLength > 32)
				{
					byte[] truncated = new byte[32];
					Array.Copy(challenge, challenge.Length - truncated.Length, truncated, 0, truncated.Length);
					challenge = truncated;
				}
			}
			this.pendingSession.SessionId = sessionId;
			this.pendingSession.ClientRandom = challenge;
			this.pendingSession.ReadContext.S(cipher);
			this.pendingSession.WriteContext.S(cipher);
			this.pendingSession.ReadContext.f(0);
			this.pendingSession.WriteContext.f(0);
			this.pendingSession.SelectHandshakeHash();
			this.SendServerHandshake(null);
		}

		/// <summary>
		/// Sends an EncryptedExtensions message whose extension list is empty (a two-byte zero
		/// length).
		/// </summary>
		private void SendEncryptedExtensions(TlsSessionState session)
		{
			PacketBuffer message = null;
			message = this.CreateHandshakeHeader(8);
			PacketBuffer extensions = new PacketBuffer();
			message.WriteUInt16(extensions.GetLength());
			message.WriteBytes(extensions.ToArray());
			this.SendHandshake(message);
			this.FireStatus("Encrypted Extensions message sent");
		}

		/// <summary>
		/// TLS 1.3: ServerHello, then handshake keys, so what follows is encrypted:
		/// EncryptedExtensions, an optional CertificateRequest, Certificate and CertificateVerify
		/// unless a PSK was accepted, Finished, then application secrets. Older versions either
		/// resume at once with ChangeCipherSpec and Finished or batch Certificate,
		/// ServerKeyExchange, an optional CertificateRequest and ServerHelloDone into one write.
		/// </summary>
		private void SendServerHandshake(TlsResumableSession cachedSession)
		{
			this.SendServerHello(this.pendingSession);
			if (this.isTls13)
			{
				this.DeriveHandshakeSecrets();
				this.SendEncryptedExtensions(this.pendingSession);
				if (!this.sessionResumed)
				{
					if (this.requireClientCertificate && !this.pendingSession.ReadContext.t.II())
					{
						this.SendTls13CertificateRequest();
					}
					this.SendCertificate();
					this.SendCertificateVerify();
				}
				this.SendFinished(this.pendingSession);
				this.DeriveApplicationSecrets(true);
				// The next expected message is the client's Certificate (3) when one was
				// requested, otherwise its Finished (8).
				this.state = ((this.requireClientCertificate && !this.pendingSession.ReadContext.t.II()) ? 3 : 8);
				return;
			}
			this.state = 8;
			if (this.activeSession == null)
			{
				this.activeSession = this.CreateSession();
			}
			if (cachedSession != null)
			{
				this.pendingSession.MasterSecret = cachedSession.GetSecret();
				this.sessionResumed = true;
				this.DeriveKeyBlock(this.pendingSession);
				this.SendChangeCipherSpec();
				this.SendFinished(this.pendingSession);
				return;
			}
			this.BeginBatch();
			try
			{
				if (this.localCertificate != null && !this.pendingSession.ReadContext.t.II())
				{
					this.SendCertificate();
				}
				this.SendServerKeyExchange();
				if (this.requireClientCertificate && !this.pendingSession.ReadContext.t.II())
				{
					this.SendCertificateRequest();
				}
				this.SendServerHelloDone();
			}
			finally
			{
				this.FlushBatch();
			}
		}

		/// <summary>
		/// Runs the TLS 1.3 secret chain. An early secret comes from the PSK or a zero string of
		/// D() bytes; after a derive step it is combined with the shared key-exchange secret into
		/// the handshake secret. Client and server handshake secrets use the transcript through
		/// ServerHello; keys, IVs, finished keys and the next master secret follow from them. Both
		/// contexts switch keys and the pending session becomes active.
		/// </summary>
		private void DeriveHandshakeSecrets()
		{
			this.pendingSession.PreSharedKey = null;
			this.pendingSession.KeyExchange.StoreSharedSecret();
			byte[] sharedSecret = this.pendingSession.KeyExchange.GetSharedSecret();
			this.LogHexDump("dhSecret", sharedSecret);
			this.pendingSession.SelectHandshakeHash();
			CipherNames cipher = this.pendingSession.ReadContext.t;
			byte[] zeros = new byte[cipher.D()];
			if (this.sessionResumed)
			{
				this.pendingSession.PreSharedKey = CipherNames.x(cipher.pZ(), this.resumptionSecret, ByteSlicer.ToBytes("resumption"), this.pskNonce, cipher.D(), HostNameMatcher.Tls13LabelPrefix);
			}
			else
			{
				if (this.pendingSession.PreSharedKey == null)
				{
					this.pendingSession.PreSharedKey = zeros;
				}
			}
			this.LogHexDump("PSK", this.pendingSession.PreSharedKey);
			byte[] earlySecret = CipherNames.V(cipher.pZ(), zeros, this.pendingSession.PreSharedKey);
			if (this.keyLogFile.Length > 0)
			{
				this.WriteKeyLog("CLIENT_EARLY_TRAFFIC_SECRET", this.pendingSession.ClientRandom, earlySecret);
			}
			this.LogHexDump("Tls13_EarlySecret", earlySecret);
			byte[] emptyHash = HashHelper.CreateHash(cipher.pL()).ComputeHash(ProviderBase.EmptyBytes);
			this.LogHexDump("h0", emptyHash);
			byte[] preHandshakeSecret = earlySecret;
			preHandshakeSecret = CipherNames.Ow(cipher.pZ(), earlySecret, HostNameMatcher.DerivedLabel, emptyHash, HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("preHandshakeSecret", preHandshakeSecret);
			byte[] handshakeSecret = CipherNames.V(cipher.pZ(), preHandshakeSecret, sharedSecret);
			this.LogHexDump("Tls13_HandshakeSecret", handshakeSecret);
			if (this.debugEnabled)
			{
				this.LogHexDump("h2 bytes:", this.handshakeMessages.ToArray());
			}
			byte[] transcriptHash = this.pendingSession.TranscriptHash(this.handshakeMessages.ToArray());
			this.LogHexDump("h2", transcriptHash);
			this.clientHandshakeSecret = CipherNames.Ow(cipher.pZ(), handshakeSecret, HostNameMatcher.ClientHandshakeTrafficLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
			if (this.keyLogFile.Length > 0)
			{
				this.WriteKeyLog("CLIENT_HANDSHAKE_TRAFFIC_SECRET", this.pendingSession.ClientRandom, this.clientHandshakeSecret);
			}
			this.LogHexDump("Tls13_ClientHandshakeTrafficSecret", this.clientHandshakeSecret);
			this.serverHandshakeSecret = CipherNames.Ow(cipher.pZ(), handshakeSecret, HostNameMatcher.ServerHandshakeTrafficLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
			if (this.keyLogFile.Length > 0)
			{
				this.WriteKeyLog("SERVER_HANDSHAKE_TRAFFIC_SECRET", this.pendingSession.ClientRandom, this.serverHandshakeSecret);
			}
			this.LogHexDump("Tls13_ServerHandshakeTrafficSecret", this.serverHandshakeSecret);
			byte[] clientKey = CipherNames.x(cipher.pZ(), this.clientHandshakeSecret, ByteSlicer.ToBytes("key"), ProviderBase.EmptyBytes, cipher.Q(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("Tls13_ClientHandshakeKey", clientKey);
			byte[] clientIv = CipherNames.x(cipher.pZ(), this.clientHandshakeSecret, ByteSlicer.ToBytes("iv"), ProviderBase.EmptyBytes, cipher.o(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("Tls13_ClientHandshakeIV", clientIv);
			byte[] serverKey = CipherNames.x(cipher.pZ(), this.serverHandshakeSecret, ByteSlicer.ToBytes("key"), ProviderBase.EmptyBytes, cipher.Q(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("Tls13_ServerHandshakeKey", serverKey);
			byte[] serverIv = CipherNames.x(cipher.pZ(), this.serverHandshakeSecret, ByteSlicer.ToBytes("iv"), ProviderBase.EmptyBytes, cipher.o(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("Tls13_ServerHandshakeIV", serverIv);
			byte[] derivedSecret = CipherNames.Ow(cipher.pZ(), handshakeSecret, HostNameMatcher.DerivedLabel, emptyHash, HostNameMatcher.Tls13LabelPrefix);
			this.pendingSession.MasterSecret = CipherNames.V(cipher.pZ(), derivedSecret, zeros);
			this.LogHexDump("MasterSecret", this.pendingSession.MasterSecret);
			this.pendingSession.SetClientKey(clientKey, clientIv);
			this.pendingSession.SetServerKey(serverKey, serverIv);
			byte[] clientFinishedKey = CipherNames.x(cipher.pZ(), this.clientHandshakeSecret, HostNameMatcher.FinishedLabel, ProviderBase.EmptyBytes, cipher.D(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("client_finished_key", clientFinishedKey);
			byte[] serverFinishedKey = CipherNames.x(cipher.pZ(), this.serverHandshakeSecret, HostNameMatcher.FinishedLabel, ProviderBase.EmptyBytes, cipher.D(), HostNameMatcher.Tls13LabelPrefix);
			this.LogHexDump("server_finished_key", serverFinishedKey);
			this.pendingSession.SetMacKeys(clientFinishedKey, serverFinishedKey);
			this.pendingSession.SetFixedIvs(clientIv, serverIv);
			this.pendingSession.ReadContext.H();
			this.pendingSession.WriteContext.H();
			if (this.activeSession == null)
			{
				this.activeSession = this.pendingSession;
				return;
			}
			this.activeSession.TakeNegotiated(this.pendingSession);
		}

		/// <summary>
		/// Client side. Checks the version and random (including the retry marker), then either
		/// handles a TLS 1.3 answer, where a retry makes it send a second ClientHello, or a TLS 1.2
		/// or older one, where an echoed cached session id resumes the session.
		/// </summary>
		private void ProcessServerHello(PacketBuffer message, int length)
		{
			bool isRetryRequest = false;
			this.FireStatus("ServerHello message received");
			if (this.state != 0)
			{
				this.UnexpectedMessage("ServerHello");
			}
			short version = (short)message.ReadInt16();
			// A legacy version of 771 is accepted whenever TLS 1.3 is enabled, since the real
			// version is in supported_versions.
			if (!this.IsVersionEnabled(version))
			{
				throw new MailProtocolException(276, "Error during handshake: The client and server cannot communicate, because they do not possess a common algorithm.");
			}
			length -= 2;
			this.pendingSession.ServerRandom = message.ReadBytes(32);
			this.LogHexDump("ServerRandom", this.pendingSession.ServerRandom);
			// A server random equal to the fixed retry random marks a HelloRetryRequest; a second
			// one is fatal.
			if (ByteSlicer.AreEqual(this.pendingSession.ServerRandom, HostNameMatcher.HelloRetryRandom))
			{
				if (this.pendingSession.HelloRetryRequestSeen)
				{
					this.Fail(10, "HELLO_RETRY_REQUEST can only be sent once.");
				}
				isRetryRequest = true;
				this.pendingSession.HelloRetryRequestSeen = true;
			}
			length -= 32;
			this.pendingSession.Version = version;
			if (version == 771)
			{
				int[] supportedVersion = new int[]
				{
					(int)version
				};
				// The real version is peeked from supported_versions without moving the read
				// position.
				if (this.TryReadSupportedVersion(message, supportedVersion))
				{
					version = (short)(supportedVersion[0] & 65535);
					this.pendingSession.Version = version;
				}
			}
			this.isTls13 = TlsSessionState.IsTls13Version(version);
			if (this.isTls13)
			{
				bool versionOffered = false;
				// A TLS 1.3 answer must name a version from offeredVersions and a suite from
				// offeredCipherSuites, or the handshake fails.
				for (int i = 0; i < this.offeredVersions.Count; i++)
				{
					if (version == (int)this.offeredVersions[i])
					{
						versionOffered = true;
						break;
					}
				}
				if (!versionOffered)
				{
					this.Fail(70, "Invalid version.");
				}
				this.FireStatus(TlsConnection.DescribeSelectedVersion((int)version));
				this.pendingSession.SessionId = message.ReadBytes((int)message.ReadByte());
				length -= this.pendingSession.SessionId.Length + 1;
				short cipherSuite = message.ReadInt16();
				length -= 2;
				bool suiteOffered = false;
				for (int j = 0; j < this.offeredCipherSuites.Length; j++)
				{
					if (cipherSuite == this.offeredCipherSuites[j])
					{
						suiteOffered = true;
						break;
					}
				}
				if (!suiteOffered)
				{
					this.Fail(47, "Cipher suite invalid.");
				}
				this.FireStatus("Selected cipher suite: " + CipherNames.vq((int)cipherSuite));
				this.pendingSession.ReadContext.H((int)cipherSuite);
				this.pendingSession.WriteContext.H((int)cipherSuite);
				byte compression = message.ReadByte();
				length--;
				this.pendingSession.ReadContext.f((int)compression);
				this.pendingSession.WriteContext.f((int)compression);
				this.sessionResumed = false;
				if (length > 0)
				{
					int extensionsLength = (int)message.ReadInt16();
					short groupId = 0;
					short keyLength = 0;
					byte[] groupKey = null;
					while (extensionsLength > 0)
					{
						int extensionType = (int)message.ReadInt16();
						int extensionLength = (int)message.ReadInt16();
						switch (extensionType)
						{
						case 41:
						{
							int pskIndex = (int)message.ReadInt16();
							// The client offers at most one PSK identity, so only index 0 is
							// valid.
							if (pskIndex == 0)
							{
								this.sessionResumed = true;
							}
							else
							{
								this.Fail(47, "Invalid EXT_PRE_SHARED_KEY.");
							}
							break;
						}
						case 44:
							this.pendingSession.Cookie = message.ReadBytes(message.ReadInt16());
							break;
						case 51:
						{
							// In a retry, key_share holds only the group the server wants; it is
							// checked against the fixed list and kept for the next ClientHello.
							if (isRetryRequest)
							{
								bool groupFound = false;
								int selectedGroup = message.ReadInt16();
								string[] groups = ByteSlicer.Tokenize("ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192", ",", true, false);
								for (int k = 0; k < groups.Length; k++)
								{
									if (selectedGroup == HostNameMatcher.GroupId(groups[k]))
									{
										groupFound = true;
										break;
									}
								}
								if (!groupFound)
								{
									this.Fail(50, "Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: " + selectedGroup.ToString());
								}
								this.pendingSession.RetryGroup = selectedGroup;
								break;
							}
							if (this.pendingSession.KeyExchange != null)
							{
								this.Fail(47, "The server sent more than one server_share entry.");
							}
							groupId = message.ReadInt16();
							this.FireStatus("Selected Group: " + HostNameMatcher.GroupName((int)groupId));
							keyLength = message.ReadInt16();
							groupKey = message.ReadBytes(keyLength);
							this.LogHexDump("group_key", groupKey);
							// The server's group must match one of the shares generated for the
							// ClientHello; a second key_share entry is refused.
							for (int l = 0; l < this.keyShares.Count; l++)
							{
								TlsKeyExchange share = (TlsKeyExchange)this.keyShares[l];
								if (share.GetGroup() == groupId)
								{
									this.pendingSession.KeyExchange = share;
									break;
								}
							}
							if (this.pendingSession.KeyExchange == null)
							{
								this.Fail(47, "No matching group found.");
							}
							break;
						}
						default:
							message.ReadBytes(extensionLength);
							break;
						}
						extensionsLength -= 4 + extensionLength;
					}
					// Handshake keys are derived now so the following EncryptedExtensions can be
					// decrypted.
					if (!isRetryRequest)
					{
						this.LogHexDump("group_key", groupKey);
						this.pendingSession.KeyExchange.SetPeerKey(groupKey);
						this.DeriveHandshakeSecrets();
					}
				}
				if (isRetryRequest)
				{
					this.pendingSession.SessionId = null;
					this.pendingSession.SelectHandshakeHash();
					byte[] messages = this.handshakeMessages.GetRawBuffer();
					// The first hello's length is the transcript length minus the retry message,
					// whose length is taken as the buffer length less the 5-byte record header.
					// The transcript becomes the synthetic hash of the first hello followed by the
					// retry message.
					int helloLength = messages.Length - (message.GetLength() - 4 - 1);
					byte[] helloHash = this.pendingSession.TranscriptHash(this.handshakeMessages.CopyRange(0, helloLength));
					this.handshakeMessages.ClearBuffer();
					this.handshakeMessages.WriteByteValue(254);
					this.handshakeMessages.WriteBytes(new byte[2]);
					this.handshakeMessages.WriteByteValue(helloHash.Length);
					this.handshakeMessages.WriteBytes(helloHash);
					this.handshakeMessages.WriteRange(messages, helloLength, messages.Length - helloLength);
					this.SendClientHello();
					return;
				}
				this.state = 30;
				return;
			}
			else
			{
				// With TLS 1.3 enabled, a server random ending in the sentinel for the chosen
				// lower version is refused.
				if (this.SupportsTls13())
				{
					byte[] sentinel = null;
					string error = "";
					if (version == 771)
					{
						sentinel = HostNameMatcher.Tls12DowngradeSentinel;
						error = "tls 1.2 downgrade attack detected.";
					}
					else
					{
						sentinel = HostNameMatcher.Tls11DowngradeSentinel;
						error = "tls 1.1 downgrade attack detected.";
					}
					if (sentinel != null)
					{
						int start = this.pendingSession.ServerRandom.Length - sentinel.Length;
						int index;
						for (index = sentinel.Length - 1; index >= 0; index--)
						{
							if (sentinel[index] != this.pendingSession.ServerRandom[start + index])
							{
								break;
							}
						}
						if (index < 0)
						{
							this.Fail(47, error);
						}
					}
				}
				byte[] sessionId = message.ReadBytes((int)message.ReadByte());
				length -= sessionId.Length + 1;
				int cipherSuite = (int)message.ReadInt16() & 65535;
				byte compression = message.ReadByte();
				length -= 3;
				this.pendingSession.SessionId = sessionId;
				this.pendingSession.ReadContext.H(cipherSuite);
				this.pendingSession.ReadContext.f((int)compression);
				this.pendingSession.WriteContext.H(cipherSuite);
				this.pendingSession.WriteContext.f((int)compression);
				this.pendingSession.SelectHandshakeHash();
				if (length > 0)
				{
					int extensionsLength = (int)message.ReadInt16();
					this.ProcessServerExtensions(message, extensionsLength);
				}
				this.FireStatus(TlsConnection.DescribeSelectedVersion((int)this.pendingSession.Version));
				this.FireStatus("Selected " + this.pendingSession.ReadContext.t?.ToString() + " cipher suite");
				this.state = 1;
				this.sessionResumed = false;
				// If the server echoed the session id of the stored session, the client resumes:
				// keys come from the stored master secret and the server's ChangeCipherSpec and
				// Finished are expected next (state 8).
				if (this.resumableSession != null && sessionId.Length != 0)
				{
					if (this.resumableSession.HasSessionId(sessionId))
					{
						this.state = 8;
						this.DeriveKeyBlock(this.pendingSession);
						if (this.keyLogFile.Length > 0 && this.pendingSession.Version != 772)
						{
							this.WriteKeyLog("CLIENT_RANDOM", this.pendingSession.ClientRandom, this.pendingSession.MasterSecret);
						}
						if (this.activeSession == null)
						{
							this.activeSession = this.pendingSession;
						}
						else
						{
							this.activeSession.TakeNegotiated(this.pendingSession);
						}
						this.sessionResumed = true;
						this.FireStatus("Resuming previous SSL session.");
						return;
					}
				}
				return;
			}
		}

		/// <summary>
		/// Handles the TLS 1.2 or older ServerHello extensions: ALPN is stored, extended master
		/// secret is turned on when clientOptions.v allows, and others are skipped.
		/// </summary>
		private void ProcessServerExtensions(PacketBuffer message, int length)
		{
			while (length > 0)
			{
				int type = (int)message.ReadInt16();
				int extensionLength = (int)message.ReadInt16();
				switch (type)
				{
				case 16:
				{
					int listLength = (int)message.ReadInt16();
					while (listLength > 0)
					{
						int nameLength = (int)message.ReadByte();
						if (this.negotiatedProtocol.Length > 0)
						{
							this.negotiatedProtocol += ",";
						}
						this.negotiatedProtocol = ByteSlicer.ToText(message.ReadBytes(nameLength));
						listLength -= nameLength + 1;
					}
					break;
				}
				case 23:
					if (this.clientOptions.v)
					{
						this.extendedMasterSecret = true;
					}
					break;
				default:
					message.ReadBytes(extensionLength);
					break;
				}
				length -= 4 + extensionLength;
			}
		}

		/// <summary>
		/// Scans ServerHello from just after the random for extension 43 and returns its two-byte
		/// value. The finally block restores the position, and any parse error counts as not found.
		/// </summary>
		private bool TryReadSupportedVersion(PacketBuffer message, int[] version)
		{
			int position = message.GetPosition();
			try
			{
				message.ReadBytes((int)message.ReadByte());
				message.ReadInt16();
				message.ReadByte();
				if (message.GetRemaining() > 2)
				{
					int extensionsLength = (int)message.ReadInt16();
					int end = extensionsLength + message.GetPosition();
					while (message.GetPosition() < end)
					{
						int type = (int)message.ReadInt16();
						int extensionLength = (int)message.ReadInt16();
						if (type == 43)
						{
							version[0] = (int)message.ReadInt16();
							return true;
						}
						message.ReadBytes(extensionLength);
					}
				}
				return false;
			}
			catch (System.Exception)
			{
			}
			finally
			{
				message.SetPosition(position);
			}
			return false;
		}

		/// <summary>
		/// Parses the peer's Certificate (with a request context and per-entry extensions in TLS
		/// 1.3), takes the first entry as the leaf, verifies the chain, and sets state 4 on a
		/// server or in TLS 1.3, since CertificateVerify comes next.
		/// </summary>
		private void ProcessCertificate(PacketBuffer message, int length)
		{
			this.FireStatus("Certificate message received");
			if (this.isTls13)
			{
				if (this.state != 3 && this.state != 31)
				{
					this.UnexpectedMessage("Certificate");
				}
			}
			else
			{
				if ((this.isClientSide && this.state != 1) || (!this.isClientSide && this.state != 3))
				{
					this.UnexpectedMessage("Certificate");
				}
			}
			int read = 0;
			if (this.isTls13)
			{
				int contextLength = (int)message.ReadByte();
				read++;
				message.ReadBytes(contextLength);
				read += contextLength;
			}
			ObjectList2 chain = new ObjectList2();
			int total = message.ReadInt24();
			read += 3;
			int offset = 0;
			while (offset < total)
			{
				int certificateLength = message.ReadInt24();
				offset += 3;
				if (certificateLength > 0)
				{
					byte[] certificate = message.ReadBytes(certificateLength);
					chain.Add(certificate);
					offset += certificateLength;
					if (this.isTls13)
					{
						int extensionsLength = (int)message.ReadInt16();
						offset += 2;
						if (extensionsLength > 0)
						{
							ObjectList2 types = new ObjectList2();
							ObjectList2 values = new ObjectList2();
							int extensionsRead = TlsConnection.ReadItemList(message, 2, 2, 2, types, values);
							offset += extensionsRead;
							if (extensionsLength != extensionsRead)
							{
								this.Fail(50, "Invalid contentLen");
							}
						}
					}
				}
				else
				{
					if (!this.GetAllowEmptyCertificate())
					{
						break;
					}
				}
			}
			if (chain.Count > 0)
			{
				this.pendingSession.PeerCertificate = new CertificateHandle((byte[])chain[0]);
			}
			// A server that requires client certificates fails here when none arrived.
			if (this.pendingSession.PeerCertificate == null && !this.isClientSide && this.requireClientCertificate)
			{
				throw new MailProtocolException(276, "Client did not send any certificates and SSLAuthenticateClients is true");
			}
			this.VerifyPeerCertificate(this.pendingSession.PeerCertificate, chain);
			// When the read CipherNames' L() is 13 or 14, an elliptic-curve key exchange is built
			// from the peer certificate's key.
			if (this.pendingSession.ReadContext.t.L() == 13 || this.pendingSession.ReadContext.t.L() == 14)
			{
				TlsKeyExchange keyExchange = TlsKeyExchange.CreateEllipticCurve();
				TlsEcdhKeyExchange ecdh = (TlsEcdhKeyExchange)keyExchange;
				EdKeyParameters peerKey = (EdKeyParameters)CertificateHelper.S(this.pendingSession.PeerCertificate);
				ecdh.vv(peerKey);
				this.pendingSession.KeyExchange = keyExchange;
			}
			if (!this.isClientSide || this.isTls13)
			{
				this.state = 4;
			}
		}

		/// <summary>
		/// Checks the peer's signature over the transcript through its Certificate; this message is
		/// not yet in the transcript. TLS 1.2 and 1.3 messages begin with a scheme; TLS 1.2 takes
		/// its hash from the scheme's high byte. Success moves to state 8.
		/// </summary>
		private void ProcessCertificateVerify(PacketBuffer message, int length)
		{
			this.FireStatus("CertificateVerify message received");
			if (this.state != 4)
			{
				this.UnexpectedMessage("CertificateVerify");
			}
			string hashName = "";
			if (this.pendingSession.IsTls12() || this.pendingSession.IsTls13())
			{
				int scheme = message.ReadInt16();
				if (this.pendingSession.IsTls13())
				{
					this.pendingSession.PeerSignatureScheme = scheme;
				}
				else
				{
					this.pendingSession.PeerSignatureScheme = scheme;
					hashName = TlsConnection.GetHashNameFromSignature(scheme);
				}
				if (this.debugEnabled)
				{
					this.LogDebug("CertificateVerify SignatureScheme:" + HostNameMatcher.SchemeName(scheme));
				}
			}
			byte[] signature = message.ReadBytes((int)message.ReadInt16());
			this.LogHexDump("signature", signature);
			byte[] messages = this.GetHandshakeMessages();
			this.LogHexDump("data for h2 : hsMessages", messages);
			bool isRsa = this.pendingSession.PeerCertificate.aZ() == 1;
			// Without a scheme hash, RSA keys use MD5SHA1 (or SHA256 or SHA384 per HandshakeHash)
			// and other keys use SHA1.
			if (hashName.Length == 0)
			{
				hashName = (isRsa ? "MD5SHA1" : "SHA1");
				if (isRsa && this.pendingSession.HandshakeHash == 1)
				{
					hashName = "SHA256";
				}
				if (isRsa && this.pendingSession.HandshakeHash == 2)
				{
					hashName = "SHA384";
				}
			}
			byte[] toVerify = null;
			if (this.pendingSession.IsSsl3())
			{
				toVerify = this.ComputeSsl3Hash(null, this.pendingSession.MasterSecret, messages);
			}
			else
			{
				if (this.pendingSession.IsTls13())
				{
					hashName = HostNameMatcher.SchemeHashName(this.pendingSession.PeerSignatureScheme);
					toVerify = this.pendingSession.CertificateVerifyHash(messages, false);
				}
				else
				{
					toVerify = HashHelper.CreateHash(hashName).ComputeHash(messages);
				}
				this.LogHexDump("toVerify", toVerify);
			}
			if (this.pendingSession.VerifySignature(toVerify, signature, hashName))
			{
				this.state = 8;
				return;
			}
			this.FireStatus("Could not validate client certificate verify message");
			throw new MailProtocolException(276, "Could not verify certificate verify signature");
		}

		/// <summary>
		/// Expected only in state 1. L() values 1 and 2 read RSA parameters, 11, 12 and 15
		/// elliptic-curve ones, 13 and 14 refuse the message, and everything else reads
		/// finite-field DH.
		/// </summary>
		private void ProcessServerKeyExchange(PacketBuffer message, int length)
		{
			this.FireStatus("ServerKeyExchange message received");
			if (this.state != 1)
			{
				this.UnexpectedMessage("ServerKeyExchange");
			}
			switch (this.pendingSession.ReadContext.t.L())
			{
			case 1:
			case 2:
				this.ProcessServerRsaKeyExchange(message, length);
				return;
			case 11:
			case 12:
			case 15:
				this.ProcessServerEcdhKeyExchange(message, length);
				return;
			case 13:
			case 14:
				this.UnexpectedMessage("ServerKeyExchange");
				return;
			default:
				this.ProcessServerDhKeyExchange(message, length);
				return;
			}
		}

		/// <summary>
		/// TLS 1.3 client. Saves the request context for the Certificate reply and picks a local
		/// scheme from extensions 13 and 50. A choice from 50 wins over one from 13 whatever their
		/// order. Moves to state 3.
		/// </summary>
		private void ProcessTls13CertificateRequest(PacketBuffer message, int length)
		{
			this.FireStatus("CertificateRequest message received");
			if (this.state != 31)
			{
				this.UnexpectedMessage("CertificateRequest");
			}
			byte contextLength = message.ReadByte();
			length--;
			this.pendingSession.CertificateRequestContext = message.ReadBytes((int)contextLength);
			length -= (int)contextLength;
			PacketBuffer extensions = new PacketBuffer();
			int extensionsLength = (int)message.ReadInt16();
			length -= 2;
			extensions.SetBuffer(message.ReadBytes(extensionsLength));
			if (length < extensionsLength)
			{
				this.Fail(40, "Failed to parse the extensions of CertificateRequest.");
				return;
			}
			bool certificateSchemeSet = false;
			while (length > 0)
			{
				int type = (int)extensions.ReadInt16();
				length -= 2;
				int extensionLength = (int)extensions.ReadInt16();
				length = length - 2 - extensionLength;
				if (extensionLength > extensions.GetRemaining())
				{
					this.Fail(40, "Invalid extension: bad length.");
					return;
				}
				switch (type)
				{
				case 13:
				case 50:
				{
					ObjectList2 peerSchemes = new ObjectList2();
					TlsConnection.ReadIntList(extensions, 2, 2, peerSchemes);
					ObjectList2 usableSchemes = TlsConnection.GetUsableSignatureSchemes(this.localCertificate, this.signatureAlgorithms);
					// Without any usable local scheme the handshake fails with alert 40; without a
					// match against the server's list it fails with 109.
					if (usableSchemes.Count == 0)
					{
						this.Fail(40, "Invalid signature schemes: " + this.signatureAlgorithms);
					}
					int selected = 0;
					for (int i = 0; i < peerSchemes.Count; i++)
					{
						int scheme = (int)peerSchemes[i];
						for (int j = 0; j < usableSchemes.Count; j++)
						{
							if (scheme == (int)usableSchemes[j])
							{
								selected = scheme;
								break;
							}
						}
						if (selected > 0)
						{
							break;
						}
					}
					if (selected == 0)
					{
						this.Fail(109, "No matching signature scheme.");
					}
					if (type == 50)
					{
						if (this.debugEnabled)
						{
							this.LogDebug("Selected Tls13_OurSignatureScheme(EXT_SIG_ALG_CERT):" + HostNameMatcher.SchemeName(selected));
						}
						certificateSchemeSet = true;
						this.pendingSession.LocalSignatureScheme = selected;
					}
					else
					{
						if (!certificateSchemeSet)
						{
							if (this.debugEnabled)
							{
								this.LogDebug("Selected Tls13_OurSignatureScheme(EXT_SIG_ALG):" + HostNameMatcher.SchemeName(selected));
							}
							this.pendingSession.LocalSignatureScheme = selected;
						}
					}
					break;
				}
				default:
					extensions.AdvancePosition(extensionLength);
					this.FireStatus("Unknown extention \"" + type.ToString() + "\" in the CertificateRequest, ignore it.");
					break;
				}
			}
			this.state = 3;
			this.pendingSession.CertificateRequested = true;
		}

		/// <summary>
		/// TLS 1.2 or older: the certificate types and authority list are read and dropped; only
		/// the request flag is kept for ProcessServerHelloDone.
		/// </summary>
		private void ProcessCertificateRequest(PacketBuffer message, int length)
		{
			this.FireStatus("CertificateRequest message received");
			if (this.state != 1)
			{
				this.UnexpectedMessage("CertificateRequest");
			}
			int typeCount = (int)message.ReadByte() & 65535;
			int[] types = new int[typeCount];
			for (int i = 0; i < typeCount; i++)
			{
				types[i] = (int)message.ReadByte();
			}
			int authoritiesLength = (int)message.ReadInt16();
			message.ReadBytes(authoritiesLength);
			this.pendingSession.CertificateRequested = true;
		}

		/// <summary>
		/// Only curve type 3 is accepted. The signed parameters are the bytes from the curve type
		/// through the public point, which are covered with both randoms. In TLS 1.2 a hash byte
		/// from 1 to 6 picks the hash; other values are read as a full scheme for RSA-PSS. II()
		/// suites carry no signature.
		/// </summary>
		private void ProcessServerEcdhKeyExchange(PacketBuffer message, int length)
		{
			TlsKeyExchange keyExchange = TlsKeyExchange.CreateEllipticCurve();
			int start = message.GetPosition();
			byte curveType = message.ReadByte();
			if (curveType != 3)
			{
				throw new MailProtocolException("Unsupported curve type: " + curveType.ToString());
			}
			int curve = (int)message.ReadInt16() & 65535;
			this.FireStatus("Selected Group: " + HostNameMatcher.GroupName(curve));
			byte[] publicKey = message.ReadBytes((int)message.ReadByte() & 255);
			TlsEcdhKeyExchange ecdh = (TlsEcdhKeyExchange)keyExchange;
			ecdh.a(curve, false);
			ecdh.SetPeerKey(publicKey);
			int end = message.GetPosition();
			int paramsLength = end - start;
			byte[] parameters = message.CopyRange(start, paramsLength);
			if (!this.pendingSession.ReadContext.t.II())
			{
				bool isPss = false;
				string hashName = this.pendingSession.ReadContext.t.IE() ? "MD5SHA1" : "SHA1";
				if (this.pendingSession.IsTls12())
				{
					int hashId = (int)message.ReadByte();
					int scheme = (int)(hashId << 8 | (int)message.ReadByte());
					if (hashId == 1)
					{
						hashName = "MD5";
					}
					else
					{
						if (hashId == 2)
						{
							hashName = "SHA1";
						}
						else
						{
							if (hashId == 3)
							{
								hashName = "SHA224";
							}
							else
							{
								if (hashId == 4)
								{
									hashName = "SHA256";
								}
								else
								{
									if (hashId == 5)
									{
										hashName = "SHA384";
									}
									else
									{
										if (hashId == 6)
										{
											hashName = "SHA512";
										}
										else
										{
											if (scheme == 2052 || scheme == 2057)
											{
												hashName = "SHA256";
												isPss = true;
											}
											else
											{
												if (scheme == 2053 || scheme == 2058)
												{
													hashName = "SHA384";
													isPss = true;
												}
												else
												{
													if (scheme == 2054 || scheme == 2059)
													{
														hashName = "SHA512";
														isPss = true;
													}
													else
													{
														this.FireStatus("onServerECDHKeyExchange: Unknown hash algorithm value 0x" + ByteSlicer.ToHexString(scheme));
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				this.VerifyKeyExchangeSignature(parameters, message, hashName, isPss);
			}
			this.pendingSession.KeyExchange = keyExchange;
		}

		private void ProcessServerDhKeyExchange(PacketBuffer message, int length)
		{
			TlsKeyExchange keyExchange = TlsKeyExchange.CreateFiniteField();
			int start = message.GetPosition();
			keyExchange.SetPrime(message.ReadBytes((int)message.ReadInt16()));
			keyExchange.SetGenerator(message.ReadBytes((int)message.ReadInt16()));
			keyExchange.SetPeerKey(message.ReadBytes((int)message.ReadInt16()));
			// The prime length in bits must be at least 1024 unless weak DH is allowed. Example:
			// 128 bytes (1024 bits) passes, 96 bytes (768 bits) gets a fatal alert 47.
			if (!this.allowWeakDh && keyExchange.GetPrime().Length * 8 < 1024)
			{
				this.SendAlert(2, 47);
				throw new MailProtocolException(286, "Received a weak ephemeral Diffie-Hellman key (less than 1024 bits) in Server Key Exchange handshake message.");
			}
			int end = message.GetPosition();
			int paramsLength = end - start;
			byte[] parameters = message.CopyRange(start, paramsLength);
			if (!this.pendingSession.ReadContext.t.II())
			{
				bool isPss = false;
				string hashName = this.pendingSession.ReadContext.t.IE() ? "MD5SHA1" : "SHA1";
				if (this.pendingSession.IsTls12())
				{
					int scheme = (int)message.ReadInt16();
					if (this.pendingSession.ReadContext.t.IE())
					{
						hashName = "SHA256";
						if (this.pendingSession.HandshakeHash == 2)
						{
							hashName = "SHA384";
						}
					}
					// The TLS 1.2 scheme overrides the default: 513, 1025, 1281 and 1537 are the
					// PKCS#1 schemes for SHA1, SHA256, SHA384 and SHA512, and 2052 to 2059 are
					// PSS.
					if (scheme == 513)
					{
						hashName = "SHA1";
					}
					else
					{
						if (scheme == 1025)
						{
							hashName = "SHA256";
						}
						else if (scheme == 1281)
						{
							hashName = "SHA384";
						}
						else
						{
							if (scheme == 1537)
							{
								hashName = "SHA512";
							}
							else
							{
								if (scheme == 2052 || scheme == 2057)
								{
									hashName = "SHA256";
									isPss = true;
								}
								else
								{
									if (scheme == 2053 || scheme == 2058)
									{
										hashName = "SHA384";
										isPss = true;
									}
									else
									{
										if (scheme == 2054 || scheme == 2059)
										{
											hashName = "SHA512";
											isPss = true;
										}
										else
										{
											this.FireStatus("onServerDHKeyExchange: Unknown hash algorithm value 0x" + ByteSlicer.ToHexString(scheme));
										}
									}
								}
							}
						}
					}
				}
				this.VerifyKeyExchangeSignature(parameters, message, hashName, isPss);
			}
			this.pendingSession.KeyExchange = keyExchange;
		}

		/// <summary>
		/// Reads a temporary RSA modulus and exponent, checks the signature over them (always
		/// required here) and keeps the key for encrypting the pre-master secret.
		/// </summary>
		private void ProcessServerRsaKeyExchange(PacketBuffer message, int length)
		{
			RSAParameters rsaParameters = default(RSAParameters);
			int start = message.GetPosition();
			rsaParameters.Modulus = message.ReadBytes((int)message.ReadInt16());
			rsaParameters.Exponent = message.ReadBytes((int)message.ReadInt16());
			int end = message.GetPosition();
			int paramsLength = end - start;
			byte[] parameters = message.CopyRange(start, paramsLength);
			bool isPss = false;
			string hashName = this.pendingSession.ReadContext.t.IE() ? "MD5SHA1" : "SHA1";
			if (this.pendingSession.IsTls12())
			{
				int scheme = (int)message.ReadInt16();
				if (this.pendingSession.ReadContext.t.IE())
				{
					hashName = "SHA256";
					if (this.pendingSession.HandshakeHash == 2)
					{
						hashName = "SHA384";
					}
				}
				if (scheme == 513)
				{
					hashName = "SHA1";
				}
				else
				{
					if (scheme == 1025)
					{
						hashName = "SHA256";
					}
					else if (scheme == 1281)
					{
						hashName = "SHA384";
					}
					else
					{
						if (scheme == 1537)
						{
							hashName = "SHA512";
						}
						else
						{
							if (scheme == 2052 || scheme == 2057)
							{
								hashName = "SHA256";
								isPss = true;
							}
							else
							{
								if (scheme == 2053 || scheme == 2058)
								{
									hashName = "SHA384";
									isPss = true;
								}
								else
								{
									if (scheme == 2054 || scheme == 2059)
									{
										hashName = "SHA512";
										isPss = true;
									}
									else
									{
										this.FireStatus("onServerRSAKeyExchange: Unknown hash algorithm value 0x" + ByteSlicer.ToHexString(scheme));
									}
								}
							}
						}
					}
				}
			}
			this.VerifyKeyExchangeSignature(parameters, message, hashName, isPss);
			this.pendingSession.SetServerRsaKey(rsaParameters);
		}

		/// <summary>
		/// Sends the client's second flight in one batch: Certificate if asked, ClientKeyExchange,
		/// CertificateVerify if asked, ChangeCipherSpec, Finished. ChangeCipherSpec switches the
		/// write keys, so only Finished is encrypted; state 8 is set first so the server's Finished
		/// is accepted.
		/// </summary>
		private void ProcessServerHelloDone(int length)
		{
			this.FireStatus("ServerHelloDone message received");
			this.state = 8;
			this.BeginBatch();
			try
			{
				if (this.pendingSession.CertificateRequested)
				{
					this.SendCertificate();
				}
				this.SendClientKeyExchange();
				if (this.pendingSession.CertificateRequested)
				{
					this.SendCertificateVerify();
				}
				this.SendChangeCipherSpec();
				this.SendFinished(this.pendingSession);
			}
			finally
			{
				this.FlushBatch();
			}
		}

		private void ProcessFinished(PacketBuffer message, int length)
		{
			// In deferred mode no ChangeCipherSpec record arrives, so the read context is switched
			// here.
			if (this.deferredSend)
			{
				this.ProcessChangeCipherSpec();
			}
			if (this.state != 8)
			{
				this.UnexpectedMessage("Finished");
			}
			byte[] theirVerify = message.ReadBytes(length);
			this.LogHexDump("theirVerify", theirVerify);
			byte[] label = this.activeSession.FinishedLabel(false);
			this.LogHexDump("label", label);
			// The expected value is computed over the transcript before this Finished. The
			// received value is kept for the renegotiation_info of a later handshake.
			byte[] ourVerify = this.ComputeVerifyData(this.activeSession, label, false);
			this.LogHexDump("ourVerify", ourVerify);
			if (!ByteSlicer.AreEqual(ourVerify, theirVerify))
			{
				this.SendAlert(2, 40);
				throw new MailProtocolException(286, "Could not verify the Finished message received");
			}
			if (this.IsServer())
			{
				this.serverVerifyData = theirVerify;
			}
			else
			{
				this.clientVerifyData = theirVerify;
			}
			this.FireStatus("Finished message received and verified successfully");
		}

		private void ProcessClientKeyExchange(PacketBuffer message, int length)
		{
			// Accepted after the server's flight (8) or after the client's Certificate (4).
			if (this.state != 8 && this.state != 4)
			{
				this.UnexpectedMessage("ClientKeyExchange");
			}
			switch (this.pendingSession.ReadContext.t.L())
			{
			case 1:
			case 2:
				this.ProcessRsaClientKeyExchange(message, length);
				return;
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				this.ProcessEcdhClientKeyExchange(message);
				return;
			default:
				this.ProcessDhClientKeyExchange(message, length);
				return;
			}
		}

		/// <summary>
		/// TLS puts a two-byte length before the encrypted secret; SSL 3.0 uses the whole body. A
		/// failed decryption or a version mismatch in the first two bytes is replaced by 48 random
		/// bytes and the handshake continues, so the failure shows up as a Finished mismatch.
		/// </summary>
		private void ProcessRsaClientKeyExchange(PacketBuffer message, int length)
		{
			this.FireStatus("ClientKeyExchange message with rsa encrypted pre-master-secret received");
			int size = length;
			if (this.pendingSession.IsTls())
			{
				size = (int)message.ReadInt16();
			}
			byte[] encryptedData = message.ReadBytes(size);
			byte[] preMasterSecret = null;
			try
			{
				preMasterSecret = this.pendingSession.DecryptPreMasterSecret(encryptedData);
			}
			catch (System.Exception)
			{
			}
			short major = (short)(this.pendingSession.OfferedVersion >> 8);
			short minor = (short)(this.pendingSession.OfferedVersion & 255);
			if (preMasterSecret == null || preMasterSecret[0] != (byte)major || preMasterSecret[1] != (byte)minor)
			{
				preMasterSecret = HashHelper.GetRandomBytes(48);
				this.FireStatus("Failed to decrypt Client RSA pre-master-secret, generating new random one");
			}
			this.GenerateMasterSecret(preMasterSecret);
			this.ClearBytes(preMasterSecret);
		}

		/// <summary>
		/// An empty public key means a fixed-DH certificate, which is refused. Leading zero bytes
		/// of the shared secret are stripped before the master secret is derived.
		/// </summary>
		private void ProcessDhClientKeyExchange(PacketBuffer message, int length)
		{
			this.FireStatus("ClientKeyExchange with client's diffie-hellman public key received");
			byte[] publicKey = message.ReadBytes((int)message.ReadInt16());
			if (publicKey.Length != 0)
			{
				this.pendingSession.KeyExchange.SetPeerKey(publicKey);
			}
			else
			{
				if (this.pendingSession.PeerCertificate == null)
				{
					throw new MailProtocolException(276, "Client has no certificate and didn't provide DH keys");
				}
				throw new MailProtocolException(278, "Certificates with Fixed Diffie-Hellman keys not supported at this time");
			}
			byte[] sharedSecret = this.pendingSession.KeyExchange.ComputeSharedSecret();
			this.GenerateMasterSecret(TlsSessionState.StripLeadingZeros(sharedSecret));
			this.ClearBytes(sharedSecret);
		}

		/// <summary>
		/// The point has a one-byte length. For L() 13 and 14 the local certificate's key is
		/// installed into the key exchange before the shared secret is computed; this secret is not
		/// stripped.
		/// </summary>
		private void ProcessEcdhClientKeyExchange(PacketBuffer message)
		{
			this.FireStatus("ClientKeyExchange with client's Elliptic Curve Diffie-Hellman public key received");
			int keyLength = (int)message.ReadByte() & 255;
			byte[] publicKey = message.ReadBytes(keyLength);
			if (publicKey.Length != 0)
			{
				this.pendingSession.KeyExchange.SetPeerKey(publicKey);
			}
			else
			{
				if (this.pendingSession.PeerCertificate == null)
				{
					throw new MailProtocolException(276, "Client has no certificate and didn't provide ECDH keys");
				}
				throw new MailProtocolException(278, "Certificates with Fixed Elliptic Curve Diffie-Hellman keys not supported at this time");
			}
			if (this.pendingSession.ReadContext.t.L() == 14 || this.pendingSession.ReadContext.t.L() == 13)
			{
				EdKeyParameters localKey = (EdKeyParameters)CertificateHelper.S(this.localCertificate);
				((TlsEcdhKeyExchange)this.pendingSession.KeyExchange).vN(localKey);
			}
			byte[] sharedSecret = this.pendingSession.KeyExchange.ComputeSharedSecret();
			this.GenerateMasterSecret(sharedSecret);
			this.ClearBytes(sharedSecret);
		}

		/// <summary>
		/// Builds the negotiated-parameters status text and the connectionInfo entries. For TLS 1.3
		/// it derives the resumption master secret over the transcript through the client Finished.
		/// It then drops the transcript and sets state 10.
		/// </summary>
		private void OnHandshakeComplete()
		{
			string text = "Negotiated SSL parameters:";
			text += " Protocol: ";
			string versionName = "";
			switch (this.activeSession.Version)
			{
			case 768:
				versionName = "SSL3";
				break;
			case 769:
				versionName = "TLS1";
				break;
			case 770:
				versionName = "TLS1.1";
				break;
			case 771:
				versionName = "TLS1.2";
				break;
			case 772:
				versionName = "TLS1.3";
				break;
			default:
				versionName = "";
				break;
			}
			text += versionName;
			CipherNames cipher = this.activeSession.ReadContext.t;
			text = text + " Cipher: " + cipher.r() + " Cipher strength: " + (cipher.Q() * 8).ToString();
			if (!cipher.pD())
			{
				text = text + " Hash: " + cipher.pL();
				text = text + " Hash Strength: " + ByteSlicer.ToHexString(cipher.D(), 4);
			}
			string keyExchange = "";
			if (this.isTls13)
			{
				keyExchange = HostNameMatcher.GroupName(this.activeSession.KeyExchange.GetGroup());
			}
			else
			{
				keyExchange = cipher.W();
			}
			text = text + " Key exchange: " + keyExchange + " Key exchange strength: " + this.activeSession.KeyExchangeBits().ToString();
			if (this.isTls13)
			{
				text = text + " Local Signature scheme: " + ((this.activeSession.LocalSignatureScheme == 0) ? "None" : HostNameMatcher.SchemeName(this.activeSession.LocalSignatureScheme));
				text = text + " Remote Signature scheme: " + ((this.activeSession.PeerSignatureScheme == 0) ? "None" : HostNameMatcher.SchemeName(this.activeSession.PeerSignatureScheme));
			}
			PlatformUtil.SetDictionaryValue(this.connectionInfo, "SSLNegotiatedVersion", versionName);
			PlatformUtil.SetDictionaryValue(this.connectionInfo, "SSLNegotiatedCipher", cipher.r());
			PlatformUtil.SetDictionaryValue(this.connectionInfo, "SSLNegotiatedCipherSuite", cipher.It());
			PlatformUtil.SetDictionaryValue(this.connectionInfo, "SSLNegotiatedKeySize", (cipher.Q() * 8).ToString() ?? "");
			PlatformUtil.SetDictionaryValue(this.connectionInfo, "SSLNegotiatedKeyExchange", keyExchange);
			PlatformUtil.SetDictionaryValue(this.connectionInfo, "SSLNegotiatedKeyExchangeSize", this.activeSession.KeyExchangeBits().ToString() ?? "");
			if (this.isTls13)
			{
				try
				{
					byte[] transcriptHash = this.activeSession.TranscriptHash(this.handshakeMessages.ToArray());
					this.activeSession.ResumptionMasterSecret = CipherNames.Ow(this.activeSession.ReadContext.t.pZ(), this.activeSession.MasterSecret, HostNameMatcher.ResumptionMasterLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
				}
				catch (System.Exception ex)
				{
					throw new MailProtocolException(ex);
				}
				// A TLS 1.3 client needs a resumable session to store later tickets in.
				if (this.resumableSession == null)
				{
					this.resumableSession = new TlsResumableSession(ProviderBase.EmptyBytes, ProviderBase.EmptyBytes);
				}
			}
			this.FireStatus(text);
			this.handshakeMessages = null;
			this.state = 10;
			this.activeSession.HelloRetryRequestSeen = false;
			// With clientOptions.u set, a handshake that did not resume ends with error 293
			// instead of success.
			if (this.clientOptions.u && !this.sessionResumed)
			{
				this.CompleteHandshake(new MailProtocolException(293, "TLS session is not resumed"));
				return;
			}
			// A finished renegotiation only clears the flag; CompleteHandshake is not called
			// again.
			if (this.renegotiating)
			{
				this.renegotiating = false;
				this.FireStatus("Rehandshake done");
				return;
			}
			this.CompleteHandshake(null);
		}

		/// <summary>
		/// Sends a fatal unexpected_message alert (10), reports it and throws error 276.
		/// </summary>
		private void UnexpectedMessage(string messageName)
		{
			this.SendAlert(2, 10);
			this.FireStatus("Unexpected " + messageName + " message received from peer. Aborting.");
			throw new MailProtocolException(276, messageName);
		}

		/// <summary>
		/// An SSL 2 formatted hello is used only when SSL 3.0 is enabled and TLS 1.3 is not.
		/// </summary>
		private void StartClientHandshake()
		{
			if (this.SupportsSsl3() && !this.SupportsTls13())
			{
				this.SendSsl2ClientHello();
				return;
			}
			this.SendClientHello();
		}

		/// <summary>
		/// Header: two bytes with the top bit set, then type 1, version, cipher spec length (3 per
		/// suite, so 10 suites give 30), session id length and challenge length 16, then 24-bit
		/// suites. The first 16 bytes of the client random are zeroed and the last 16 sent as
		/// challenge, so the random matches a server's zero-padded challenge. The transcript takes
		/// the bytes after the header.
		/// </summary>
		private void SendSsl2ClientHello()
		{
			this.state = 0;
			this.partialHandshake = null;
			this.handshakeMessages = new PacketBuffer();
			this.pendingSession = this.CreateSession();
			PacketBuffer message = new PacketBuffer();
			message.WriteUInt16(0);
			message.WriteByte(1);
			this.pendingSession.OfferedVersion = this.GetHighestVersion();
			message.WriteInt16(this.pendingSession.OfferedVersion);
			this.FireStatus(this.DescribeEnabledVersions());
			int[] suites = CipherNames.OX(this.hostPattern, (int)this.pendingSession.OfferedVersion, this.allowWeakDh, this.protocolMask, ProviderBase.UseFipsCompliantApi);
			byte[] sessionId = this.pendingSession.SessionId;
			if (sessionId == null)
			{
				sessionId = ProviderBase.EmptyBytes;
			}
			message.WriteUInt16(suites.Length * 3);
			message.WriteUInt16(sessionId.Length);
			message.WriteUInt16(16);
			for (int i = 0; i < suites.Length; i++)
			{
				message.WriteInt24(suites[i]);
			}
			this.FireStatus(TlsConnection.DescribeCipherSuites(suites));
			message.WriteBytes(sessionId);
			for (int j = 0; j < 16; j++)
			{
				this.pendingSession.ClientRandom[j] = 0;
			}
			message.WriteRange(this.pendingSession.ClientRandom, 16, 16);
			int length = message.GetLength() - 2;
			length = ((length & 32767) | 32768);
			message.WriteShortAt(0, (long)length);
			this.handshakeMessages.WriteRange(message.GetRawBuffer(), 2, message.GetLength() - 2);
			this.Output(message);
			this.FireStatus("ClientHello (SSL2) message sent");
		}

		/// <summary>
		/// Starts a new transcript and session except for the second hello after a TLS 1.3 retry,
		/// which keeps both. Suites are listed for 772 when TLS 1.3 is on. Clearing groupIds and
		/// keyShares makes BuildClientExtensions generate fresh shares.
		/// </summary>
		private void SendClientHello()
		{
			this.state = 0;
			this.partialHandshake = null;
			if (this.handshakeMessages == null || !this.SupportsTls13() || (this.pendingSession != null && !this.pendingSession.HelloRetryRequestSeen))
			{
				this.handshakeMessages = new PacketBuffer();
				this.pendingSession = this.CreateSession();
			}
			this.pendingSession.OfferedVersion = this.GetHighestVersion();
			if (!this.isTls13 && !this.pendingSession.HelloRetryRequestSeen)
			{
				this.pendingSession.Version = this.pendingSession.OfferedVersion;
			}
			this.offeredCipherSuites = CipherNames.OX(this.hostPattern, this.SupportsTls13() ? 772 : ((int)this.pendingSession.OfferedVersion), this.allowWeakDh, this.protocolMask, ProviderBase.UseFipsCompliantApi);
			this.FireStatus(this.DescribeEnabledVersions());
			this.FireStatus(TlsConnection.DescribeCipherSuites(this.offeredCipherSuites));
			this.groupIds.Clear();
			this.keyShares.Clear();
			if (this.SupportsTls13())
			{
				// For a TLS 1.3 ticket the hello is first built once to compute the PSK binder;
				// that build also creates the key shares, so the final hello carries the same
				// shares the binder covered.
				if (this.CanResume())
				{
					TlsResumableSession session = this.resumableSession;
					if (session.GetTicket().Length != 0)
					{
						if (session.IsTls13())
						{
							this.PreparePskResumption();
						}
					}
				}
			}
			PacketBuffer message = this.BuildClientHello();
			if (this.debugEnabled)
			{
				this.LogHexDump("ClientHello", message.ToArray());
			}
			this.SendHandshake(message);
			this.FireStatus("ClientHello message sent");
		}

		/// <summary>
		/// Layout: version, 32-byte random, session id, 2-byte suite list, one compression method
		/// (null), then the extension block with its 2-byte length.
		/// </summary>
		private PacketBuffer BuildClientHello()
		{
			PacketBuffer message = this.CreateHandshakeHeader(1);
			message.WriteInt16(this.pendingSession.OfferedVersion);
			message.WriteBytes(this.pendingSession.ClientRandom);
			if (this.pendingSession.SessionId != null)
			{
				message.WriteByteValue(this.pendingSession.SessionId.Length);
				message.WriteBytes(this.pendingSession.SessionId);
			}
			else
			{
				message.WriteByteValue(0);
			}
			message.WriteUInt16(this.offeredCipherSuites.Length * 2);
			for (int i = 0; i < this.offeredCipherSuites.Length; i++)
			{
				message.WriteUInt16(this.offeredCipherSuites[i]);
			}
			message.WriteByteValue(1);
			message.WriteByteValue(0);
			PacketBuffer extensions = this.BuildClientExtensions();
			message.WriteUInt16(extensions.GetLength());
			if (extensions.GetLength() > 0)
			{
				message.WriteBytes(extensions.ToArray());
			}
			return message;
		}

		/// <summary>
		/// Writes type, a total length of data plus the inner prefix, and a 1- or 2-byte inner
		/// length. Example: 4 bytes with lengthSize 1 give 00 2B 00 05 04 followed by the data when
		/// type is 43.
		/// </summary>
		private void WriteExtension(PacketBuffer output, int type, byte[] data, int lengthSize)
		{
			output.WriteUInt16(type);
			output.WriteUInt16(data.Length + lengthSize);
			if (lengthSize == 1)
			{
				output.WriteByteValue(data.Length);
			}
			else
			{
				output.WriteUInt16(data.Length);
			}
			output.WriteBytes(data);
		}

		private PacketBuffer BuildClientExtensions()
		{
			PacketBuffer extensions = new PacketBuffer();
			if (this.SupportsTls13())
			{
				// supported_versions lists 772 first, then the enabled lower versions;
				// offeredVersions keeps them so ProcessServerHello can check the server's choice.
				PacketBuffer versions = new PacketBuffer();
				this.offeredVersions.Clear();
				versions.WriteUInt16(772);
				this.offeredVersions.Add(772);
				if (this.SupportsTls12())
				{
					versions.WriteUInt16(771);
					this.offeredVersions.Add(771);
				}
				if (this.SupportsTls11())
				{
					versions.WriteUInt16(770);
					this.offeredVersions.Add(770);
				}
				if (this.SupportsTls10())
				{
					versions.WriteUInt16(769);
					this.offeredVersions.Add(769);
				}
				if (this.SupportsSsl3())
				{
					versions.WriteUInt16(768);
					this.offeredVersions.Add(768);
				}
				this.WriteExtension(extensions, 43, versions.ToArray(), 1);
				// Each listed group enters groupIds. A share is made for groups in keyShareGroups,
				// or after a retry only for the requested group, and the loop then stops, which
				// also leaves later groups out of groupIds.
				if (this.keyShares.Count == 0 || this.groupIds.Count == 0)
				{
					string[] groupNames = ByteSlicer.Tokenize(this.supportedGroups13, ",", true, false);
					for (int i = 0; i < groupNames.Length; i++)
					{
						string groupName = groupNames[i];
						if (!ProviderBase.UseFipsCompliantApi || "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192".Contains(groupName))
						{
							int groupId = HostNameMatcher.GroupId(groupName);
							this.groupIds.Add(groupId);
							bool sendShare = this.keyShareGroups.Contains(groupName);
							if (this.pendingSession.HelloRetryRequestSeen)
							{
								sendShare = (groupId == this.pendingSession.RetryGroup);
							}
							if (sendShare)
							{
								TlsKeyExchange share;
								if (TlsConnection.IsEcGroup(groupId))
								{
									share = TlsKeyExchange.CreateEllipticCurve();
									TlsEcdhKeyExchange ecdh = (TlsEcdhKeyExchange)share;
									ecdh.a(groupId, true);
									ecdh.T();
								}
								else
								{
									share = TlsKeyExchange.CreateFiniteField();
									share.SetGroup(false, groupId, true);
								}
								this.keyShares.Add(share);
								if (this.pendingSession.HelloRetryRequestSeen)
								{
									break;
								}
							}
						}
					}
				}
				PacketBuffer groupList = new PacketBuffer();
				PacketBuffer shareList = new PacketBuffer();
				for (int j = 0; j < this.groupIds.Count; j++)
				{
					groupList.WriteUInt16((int)this.groupIds[j]);
				}
				for (int k = 0; k < this.keyShares.Count; k++)
				{
					TlsKeyExchange share = (TlsKeyExchange)this.keyShares[k];
					shareList.WriteUInt16(share.GetGroup());
					byte[] publicKey = share.GetPublicKey();
					shareList.WriteUInt16(publicKey.Length);
					shareList.WriteBytes(publicKey);
					this.LogHexDump("send keyshare pbk", publicKey);
				}
				this.WriteExtension(extensions, 10, groupList.ToArray(), 2);
				this.WriteExtension(extensions, 51, shareList.ToArray(), 2);
				if (this.SupportsTls13() && this.pendingSession.HelloRetryRequestSeen && this.pendingSession.Cookie != null)
				{
					this.WriteExtension(extensions, 44, this.pendingSession.Cookie, 2);
				}
				// One PSK mode, value 1 (PSK with key exchange), is offered.
				PacketBuffer pskModes = new PacketBuffer();
				pskModes.WriteByteValue(1);
				this.WriteExtension(extensions, 45, pskModes.ToArray(), 1);
			}
			// server_name is written when IsIpAddress returns true, which it does for a non-empty
			// name that IPAddress.Parse rejects; the single entry has name type 0.
			if (TlsConnection.IsIpAddress(this.serverName))
			{
				byte[] hostBytes = ByteSlicer.ToUtf8Bytes(this.serverName);
				extensions.WriteUInt16(0);
				extensions.WriteUInt16(hostBytes.Length + 1 + 2 + 2);
				extensions.WriteUInt16(hostBytes.Length + 1 + 2);
				extensions.WriteByteValue(0);
				extensions.WriteUInt16(hostBytes.Length);
				extensions.WriteBytes(hostBytes);
			}
			if (this.SupportsTls13())
			{
				PacketBuffer schemes = new PacketBuffer();
				string[] schemeNames = ByteSlicer.Tokenize(this.signatureAlgorithms, ",", true, false);
				for (int l = 0; l < schemeNames.Length; l++)
				{
					schemes.WriteUInt16(HostNameMatcher.SchemeId(schemeNames[l]));
				}
				this.WriteExtension(extensions, 13, schemes.ToArray(), 2);
			}
			else
			{
				// Without TLS 1.3, and only if an elliptic-curve suite is offered,
				// supported_groups and ec_point_formats are added; CertificateTypes holds one
				// format, 0.
				if (CipherNames.vR(this.offeredCipherSuites))
				{
					PacketBuffer curves = new PacketBuffer();
					string[] curveNames = ByteSlicer.Tokenize(this.ecGroups, ",", true, false);
					for (int m = 0; m < curveNames.Length; m++)
					{
						int curveId = HostNameMatcher.GroupId(curveNames[m]);
						curves.WriteUInt16(curveId);
					}
					this.WriteExtension(extensions, 10, curves.ToArray(), 2);
					curves.ClearBuffer();
					int n = 0;
					while (n < TlsConnection.CertificateTypes.Length)
					{
						curves.WriteByteValue(TlsConnection.CertificateTypes[n]);
						n++;
					}
					this.WriteExtension(extensions, 11, curves.ToArray(), 1);
				}
				if (this.SupportsTls12() && !ByteSlicer.IsEmpty(this.hashSignatureList))
				{
					byte[] algorithms = TlsConnection.EncodeSignatureAlgorithms(this.hashSignatureList);
					if (algorithms.Length != 0)
					{
						extensions.WriteUInt16(13);
						extensions.WriteUInt16(algorithms.Length + 2);
						extensions.WriteUInt16(algorithms.Length);
						extensions.WriteBytes(algorithms);
					}
				}
			}
			if (!ByteSlicer.IsEmpty(this.applicationProtocols))
			{
				string[] protocols = ByteSlicer.SplitOn(this.applicationProtocols, ",");
				if (protocols.Length != 0)
				{
					PacketBuffer protocolList = new PacketBuffer();
					for (int p = 0; p < protocols.Length; p++)
					{
						if (protocols[p].Length <= 255)
						{
							protocolList.WriteByte((byte)(protocols[p].Length & 255));
							protocolList.WriteBytes(ByteSlicer.ToBytes(protocols[p]));
						}
					}
					byte[] protocolBytes = protocolList.ToArray();
					extensions.WriteUInt16(16);
					extensions.WriteUInt16(protocolBytes.Length + 2);
					extensions.WriteUInt16(protocolBytes.Length);
					extensions.WriteBytes(protocolBytes);
				}
			}
			// The extended master secret extension is four fixed bytes: type 0x0017 and an empty
			// body.
			if (this.clientOptions.v)
			{
				extensions.WriteBytes(new byte[]
				{
					0,
					23,
					0,
					0
				});
			}
			// renegotiation_info carries the previous client verify data, empty on a first
			// handshake; it is left out when TLS 1.3 is offered.
			if (this.secureRenegotiation && !this.SupportsTls13())
			{
				this.WriteExtension(extensions, 65281, this.clientVerifyData, 1);
			}
			if (this.deferredSend && this.transportParameters != null)
			{
				// Extension 57 is written without its own inner length field.
				extensions.WriteUInt16(57);
				extensions.WriteUInt16(this.transportParameters.Length);
				extensions.WriteBytes(this.transportParameters);
			}
			if (this.extraExtensions != null && this.extraExtensions.Length != 0)
			{
				extensions.WriteBytes(this.extraExtensions);
			}
			// pre_shared_key is written last. Its tail is the 2-byte binders length, the 1-byte
			// binder length and the binder, together 3 + D() bytes, which ComputePskBinder cuts
			// off before hashing. The first build uses a zero binder of the final size so the
			// lengths do not change.
			if (this.CanResume() && this.resumableSession.GetTicket().Length != 0)
			{
				if (this.resumableSession.IsTls13())
				{
					byte[] ticket = this.resumableSession.GetTicket();
					PacketBuffer psk = new PacketBuffer();
					psk.WriteUInt16(2 + ticket.Length + 4);
					psk.WriteUInt16(ticket.Length);
					psk.WriteBytes(ticket);
					psk.WriteUInt32(this.obfuscatedTicketAge);
					psk.WriteUInt16(1 + this.pskBinder.Length);
					psk.WriteByteValue(this.pskBinder.Length);
					psk.WriteBytes(this.pskBinder);
					extensions.WriteUInt16(41);
					extensions.WriteUInt16(psk.GetLength());
					extensions.WriteBytes(psk.ToArray());
				}
				else
				{
					extensions.WriteUInt16(35);
					extensions.WriteUInt16(this.resumableSession.GetTicket().Length);
					extensions.WriteBytes(this.resumableSession.GetTicket());
				}
			}
			else
			{
				// With no usable ticket an empty session_ticket extension is sent.
				extensions.WriteBytes(new byte[]
				{
					0,
					35,
					0,
					0
				});
			}
			return extensions;
		}

		/// <summary>
		/// TLS 1.3 sends legacy version 771 with key_share, supported_versions and, when a PSK
		/// matched, its index. Older versions add ec_point_formats for elliptic-curve suites,
		/// renegotiation_info (empty, or both verify data on renegotiation) and extended master
		/// secret. An empty extension block is left out entirely.
		/// </summary>
		private void SendServerHello(TlsSessionState session)
		{
			bool tls13 = TlsSessionState.IsTls13Version(session.Version);
			PacketBuffer message = this.CreateHandshakeHeader(2);
			if (tls13)
			{
				message.WriteUInt16(771);
			}
			else
			{
				message.WriteInt16(session.Version);
			}
			message.WriteBytes(session.ServerRandom);
			message.WriteByteValue(session.SessionId.Length);
			message.WriteBytes(session.SessionId);
			int cipherSuite = session.ReadContext.t.Ip();
			message.WriteUInt16(cipherSuite);
			PacketBuffer extensions = new PacketBuffer();
			if (this.isTls13)
			{
				message.WriteByteValue(session.ReadContext.a());
				extensions.WriteUInt16(51);
				PacketBuffer entry = new PacketBuffer();
				entry.WriteUInt16(session.KeyExchange.GetGroup());
				byte[] publicKey = session.KeyExchange.GetPublicKey();
				entry.WriteUInt16(publicKey.Length);
				entry.WriteBytes(publicKey);
				extensions.WriteUInt16(entry.GetLength());
				extensions.WriteBytes(entry.ToArray());
				entry.ClearBuffer();
				entry.WriteInt16(session.Version);
				extensions.WriteUInt16(43);
				extensions.WriteUInt16(entry.GetLength());
				extensions.WriteBytes(entry.ToArray());
				if (this.selectedPskIndex >= 0)
				{
					extensions.WriteUInt16(41);
					extensions.WriteUInt16(2);
					extensions.WriteUInt16(this.selectedPskIndex);
				}
			}
			else
			{
				message.WriteByteValue(session.ReadContext.a());
				if (CipherNames.vi(cipherSuite))
				{
					PacketBuffer formats = new PacketBuffer();
					for (int i = 0; i < TlsConnection.CertificateTypes.Length; i++)
					{
						formats.WriteByteValue(TlsConnection.CertificateTypes[i]);
					}
					this.WriteExtension(extensions, 11, formats.ToArray(), 1);
				}
				if (this.secureRenegotiation)
				{
					if (this.clientVerifyData.Length == 0)
					{
						this.WriteExtension(extensions, 65281, ProviderBase.EmptyBytes, 1);
					}
					else
					{
						this.WriteExtension(extensions, 65281, ByteSlicer.Concat(this.clientVerifyData, this.serverVerifyData), 1);
					}
				}
				if (this.extendedMasterSecret)
				{
					extensions.WriteBytes(new byte[]
					{
						0,
						23,
						0,
						0
					});
				}
			}
			int extensionsLength = extensions.GetLength();
			if (extensionsLength > 0)
			{
				message.WriteUInt16(extensionsLength);
				message.WriteBytes(extensions.ToArray());
			}
			this.SendHandshake(message);
			if (this.debugEnabled)
			{
				this.LogHexDump("ServerHello", message.ToArray());
			}
			this.FireStatus("ServerHello message sent");
		}

		/// <summary>
		/// ServerHelloDone has an empty body.
		/// </summary>
		private void SendServerHelloDone()
		{
			PacketBuffer message = this.CreateHandshakeHeader(14);
			this.SendHandshake(message);
			this.FireStatus("ServerHelloDone message sent");
		}

		/// <summary>
		/// Requests certificate types 1 and 2, adds TLS 1.2 signature pairs, then lists authority
		/// entries from OcspCertificateStore, each with a 2-byte length. The list stops before the
		/// message would pass 16384 bytes and its length is patched in afterwards. Moves to state
		/// 3.
		/// </summary>
		private void SendCertificateRequest()
		{
			PacketBuffer message = this.CreateHandshakeHeader(13);
			message.WriteByteValue(2);
			message.WriteByteValue(1);
			message.WriteByteValue(2);
			if (this.pendingSession.IsTls12())
			{
				byte[] algorithms = TlsConnection.EncodeSignatureAlgorithms("sha256-rsa,sha1-dsa");
				message.WriteUInt16(algorithms.Length);
				message.WriteBytes(algorithms);
			}
			OcspCertificateStore store = new OcspCertificateStore();
			ObjectList2 authorities = store.GetCertificates();
			int lengthPosition = message.GetPosition();
			message.WriteUInt16(0);
			int total = 0;
			for (int i = 0; i < authorities.Count; i++)
			{
				byte[] authority = (byte[])authorities[i];
				if (message.GetPosition() + authority.Length + 2 > 16384)
				{
					this.FireStatus("CA certificates list exceeds 16K. The list will be truncated.");
					break;
				}
				message.WriteUInt16(authority.Length);
				message.WriteBytes(authority);
				total += authority.Length + 2;
			}
			message.WriteShortAt(lengthPosition, (long)total);
			this.SendHandshake(message);
			this.state = 3;
			this.FireStatus("CertificateRequest message sent");
		}

		/// <summary>
		/// Writes the request context (empty when none is set) and a single signature_algorithms
		/// extension built from the configured scheme names.
		/// </summary>
		private void SendTls13CertificateRequest()
		{
			PacketBuffer message = this.CreateHandshakeHeader(13);
			int contextLength = (this.pendingSession.CertificateRequestContext != null) ? this.pendingSession.CertificateRequestContext.Length : 0;
			message.WriteByteValue(contextLength);
			if (contextLength > 0)
			{
				message.WriteBytes(this.pendingSession.CertificateRequestContext);
			}
			PacketBuffer extensions = new PacketBuffer();
			extensions.WriteUInt16(13);
			string[] schemeNames = ByteSlicer.Tokenize(this.signatureAlgorithms, ",", true, false);
			extensions.WriteUInt16(schemeNames.Length * 2 + 2);
			extensions.WriteUInt16(schemeNames.Length * 2);
			for (int i = 0; i < schemeNames.Length; i++)
			{
				extensions.WriteUInt16(HostNameMatcher.SchemeId(schemeNames[i]));
			}
			message.WriteUInt16(extensions.GetLength());
			message.WriteBytes(extensions.ToArray());
			this.SendHandshake(message);
			this.FireStatus("CertificateRequest message sent");
		}

		/// <summary>
		/// The one-byte record goes out under the old keys before the write context switches. A
		/// client keeps a resumable session for this server name; a server stores the session in
		/// the cache.
		/// </summary>
		private void SendChangeCipherSpec()
		{
			PacketBuffer message = new PacketBuffer();
			message.WriteByteValue(1);
			this.SendRecord(20, (short)this.pendingSession.Version, message);
			if (this.isClientSide)
			{
				this.resumableSession = new TlsResumableSession(this.pendingSession.SessionId, this.pendingSession.MasterSecret);
				this.resumableSession.SetHost(this.serverName);
			}
			else
			{
				this.StoreSession(new TlsResumableSession(this.pendingSession.SessionId, this.pendingSession.MasterSecret));
			}
			if (!this.isClientSide || this.activeSession == null)
			{
				this.activeSession = this.pendingSession;
			}
			this.activeSession.WriteContext = this.pendingSession.WriteContext;
			this.activeSession.WriteContext.H();
			this.FireStatus("ChangeCipherSpec message sent. Switching write context");
		}

		/// <summary>
		/// The verify data covers the transcript so far; SendHandshake then adds this Finished, so
		/// both peers check it against the same transcript. The value is kept for
		/// renegotiation_info.
		/// </summary>
		private void SendFinished(TlsSessionState session)
		{
			byte[] label = session.FinishedLabel(true);
			PacketBuffer message = this.CreateHandshakeHeader(20);
			if (this.IsServer())
			{
				this.clientVerifyData = this.ComputeVerifyData(session, label, true);
				message.WriteBytes(this.clientVerifyData);
			}
			else
			{
				this.serverVerifyData = this.ComputeVerifyData(session, label, true);
				message.WriteBytes(this.serverVerifyData);
			}
			this.SendHandshake(message);
			this.FireStatus("Finished message sent");
		}

		/// <summary>
		/// Re-creates both contexts for the same suite, installs the application keys and IVs, and
		/// switches to them.
		/// </summary>
		private void ActivateApplicationKeys(TlsSessionState session)
		{
			session.ReadContext.H(session.ReadContext.t.Ip());
			session.WriteContext.H(session.WriteContext.t.Ip());
			session.SetClientKey(session.ClientApplicationKey, session.ClientApplicationIv);
			session.SetServerKey(session.ServerApplicationKey, session.ServerApplicationIv);
			session.SetFixedIvs(session.ClientApplicationIv, session.ServerApplicationIv);
			session.ReadContext.H();
			session.WriteContext.H();
		}

		/// <summary>
		/// Two bytes, level and description, in a record using the pending session's version, or
		/// the active one's when nothing is pending.
		/// </summary>
		private void SendAlert(int level, int description)
		{
			PacketBuffer alert = new PacketBuffer(2);
			alert.WriteByteValue(level);
			alert.WriteByteValue(description);
			short version = (this.pendingSession != null) ? this.pendingSession.Version : this.activeSession.Version;
			this.SendRecord(21, version, alert);
		}

		private byte[] GetHandshakeMessages()
		{
			return this.handshakeMessages.ToArray();
		}

		/// <summary>
		/// Writes the request context in TLS 1.3, then the chain with 3-byte lengths (plus an empty
		/// extension field per entry in TLS 1.3). With no local certificate an empty list is sent.
		/// If the chain cannot be built only the leaf is sent; a chain of more than one entry is
		/// sent without its last entry.
		/// </summary>
		private void SendCertificate()
		{
			PacketBuffer message = this.CreateHandshakeHeader(11);
			if (this.isTls13)
			{
				message.WriteByteValue((this.pendingSession.CertificateRequestContext == null) ? 0 : this.pendingSession.CertificateRequestContext.Length);
				if (this.pendingSession.CertificateRequestContext != null)
				{
					message.WriteBytes(this.pendingSession.CertificateRequestContext);
				}
			}
			if (this.localCertificate == null)
			{
				message.WriteInt24(0);
				if (this.pendingSession.IsClient && this.pendingSession.CertificateRequested)
				{
					this.FireStatus("Client certificate is not specified.");
				}
			}
			else
			{
				PacketBuffer chainData = new PacketBuffer();
				CertificateHandle[] chain = null;
				try
				{
					chain = this.localCertificate.m(this.keyPassword);
				}
				catch (MailProtocolException)
				{
					this.ReportError(279, "Could not get certificate chain for our certificate");
					chain = new CertificateHandle[]
					{
						this.localCertificate
					};
				}
				for (int i = 0; chain != null && i < chain.Length; i++)
				{
					if (i == chain.Length - 1 && i > 0)
					{
						break;
					}
					byte[] encoded = chain[i].aS();
					if (encoded != null && encoded.Length != 0)
					{
						chainData.WriteInt24(encoded.Length);
						chainData.WriteBytes(encoded);
						if (this.isTls13)
						{
							int extensionsLength = 0;
							chainData.WriteUInt16(extensionsLength);
						}
					}
				}
				message.WriteInt24(chainData.GetLength());
				message.WriteRange(chainData.GetRawBuffer(), 0, chainData.GetLength());
			}
			this.SendHandshake(message);
			if (this.localCertificate != null)
			{
				this.FireStatus("Certificate sent to peer");
			}
		}

		/// <summary>
		/// L() 2 sends a temporary RSA key only for export suites; 5 to 10 send DH, 11, 12 and 15
		/// elliptic-curve parameters, and others send nothing.
		/// </summary>
		private void SendServerKeyExchange()
		{
			switch (this.pendingSession.ReadContext.t.L())
			{
			case 2:
				if (this.pendingSession.IsExportSuite())
				{
					this.SendRsaServerKeyExchange();
					return;
				}
				break;
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
				this.SendDhServerKeyExchange();
				return;
			case 11:
			case 12:
			case 15:
				this.SendEcdhServerKeyExchange();
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// A temporary RSA key from DefaultRsaKey is sent without leading zero bytes and signed
		/// over both randoms and the parameters; TLS 1.2 puts the hash-sign pair before the
		/// signature.
		/// </summary>
		private void SendRsaServerKeyExchange()
		{
			RSAParameters rsaParameters = TlsSessionState.DefaultRsaKey();
			byte[] modulus = TlsSessionState.StripLeadingZeros(rsaParameters.Modulus);
			byte[] exponent = TlsSessionState.StripLeadingZeros(rsaParameters.Exponent);
			this.pendingSession.SetServerRsaKey(rsaParameters);
			PacketBuffer parameters = new PacketBuffer(modulus.Length + exponent.Length + 4);
			parameters.WriteUInt16(modulus.Length);
			parameters.WriteBytes(modulus);
			parameters.WriteUInt16(exponent.Length);
			parameters.WriteBytes(exponent);
			byte[] parameterBytes = parameters.ToArray();
			PacketBuffer message = this.CreateHandshakeHeader(12);
			message.WriteBytes(parameterBytes);
			bool isRsa = this.pendingSession.ReadContext.t.IE();
			string hashName = isRsa ? "MD5SHA1" : "SHA1";
			if (this.pendingSession.IsTls12())
			{
				string algorithm = "sha1";
				if (isRsa && this.pendingSession.HandshakeHash == 1)
				{
					algorithm = "sha256";
					hashName = "SHA256";
				}
				if (isRsa && this.pendingSession.HandshakeHash == 2)
				{
					algorithm = "sha384";
					hashName = "SHA384";
				}
				message.WriteBytes(TlsConnection.EncodeSignatureAlgorithms(algorithm + (isRsa ? "-rsa" : "-dsa")));
			}
			byte[] signature = this.SignKeyExchange(parameterBytes, hashName);
			message.WriteUInt16(signature.Length);
			message.WriteBytes(signature);
			this.SendHandshake(message);
			this.FireStatus("ServerKeyExchange message with ephemeral RSA keys sent");
		}

		/// <summary>
		/// A DH group is chosen from IV() and dhKeySize; prime, generator and public value are sent
		/// with 2-byte lengths and, unless II() is true, signed.
		/// </summary>
		private void SendDhServerKeyExchange()
		{
			TlsKeyExchange keyExchange = TlsKeyExchange.CreateFiniteFieldServer();
			keyExchange.SetGroup(this.pendingSession.ReadContext.t.IV(), this.dhKeySize, false);
			byte[] prime = TlsSessionState.StripLeadingZeros(keyExchange.GetPrime());
			byte[] generator = keyExchange.GetGenerator();
			byte[] publicKey = TlsSessionState.StripLeadingZeros(keyExchange.GetPublicKey());
			PacketBuffer parameters = new PacketBuffer(prime.Length + generator.Length + publicKey.Length + 6);
			parameters.WriteUInt16(prime.Length);
			parameters.WriteBytes(prime);
			parameters.WriteUInt16(generator.Length);
			parameters.WriteBytes(generator);
			parameters.WriteUInt16(publicKey.Length);
			parameters.WriteBytes(publicKey);
			byte[] parameterBytes = parameters.ToArray();
			PacketBuffer message = this.CreateHandshakeHeader(12);
			message.WriteBytes(parameterBytes);
			if (!this.pendingSession.ReadContext.t.II())
			{
				bool isRsa = this.pendingSession.ReadContext.t.IE();
				string hashName = isRsa ? "MD5SHA1" : "SHA1";
				if (this.pendingSession.IsTls12())
				{
					string algorithm = "sha1";
					if (isRsa && this.pendingSession.HandshakeHash == 1)
					{
						algorithm = "sha256";
						hashName = "SHA256";
					}
					if (isRsa && this.pendingSession.HandshakeHash == 2)
					{
						algorithm = "sha384";
						hashName = "SHA384";
					}
					message.WriteBytes(TlsConnection.EncodeSignatureAlgorithms(algorithm + (isRsa ? "-rsa" : "-dsa")));
				}
				byte[] signature = this.SignKeyExchange(parameterBytes, hashName);
				message.WriteUInt16(signature.Length);
				message.WriteBytes(signature);
			}
			this.pendingSession.KeyExchange = keyExchange;
			this.SendHandshake(message);
			this.FireStatus("ServerKeyExchange message with Diffie-Hellman keys sent");
		}

		/// <summary>
		/// The curve chosen in ProcessClientHello gets a key pair through T(). TLS 1.2 sends hash
		/// id 4, 5 or 2 from HandshakeHash and signature id 3 when L() is 11, otherwise 1.
		/// </summary>
		private void SendEcdhServerKeyExchange()
		{
			TlsEcdhKeyExchange ecdh = (TlsEcdhKeyExchange)this.pendingSession.KeyExchange;
			ecdh.T();
			byte[] publicKey = ecdh.GetPublicKey();
			PacketBuffer parameters = new PacketBuffer();
			parameters.WriteByteValue(3);
			parameters.WriteUInt16((int)ecdh.n());
			parameters.WriteByteValue(publicKey.Length);
			parameters.WriteBytes(publicKey);
			byte[] parameterBytes = parameters.ToArray();
			PacketBuffer message = this.CreateHandshakeHeader(12);
			message.WriteBytes(parameterBytes);
			if (!this.pendingSession.ReadContext.t.II())
			{
				string hashAlgorithm = "MD5SHA1";
				if (this.pendingSession.IsTls12())
				{
					int hashId;
					if (this.pendingSession.HandshakeHash == 1)
					{
						hashId = 4;
						hashAlgorithm = "sha256";
					}
					else
					{
						if (this.pendingSession.HandshakeHash == 2)
						{
							hashId = 5;
							hashAlgorithm = "sha384";
						}
						else
						{
							hashId = 2;
							hashAlgorithm = "sha1";
						}
					}
					int signatureId = (this.pendingSession.ReadContext.t.L() == 11) ? 3 : 1;
					message.WriteByteValue(hashId);
					message.WriteByteValue(signatureId);
				}
				byte[] signature = this.SignKeyExchange(parameterBytes, hashAlgorithm);
				message.WriteUInt16(signature.Length);
				message.WriteBytes(signature);
			}
			this.SendHandshake(message);
			this.FireStatus("ServerKeyExchange message with Elliptic Curve Diffie-Hellman keys sent");
		}

		/// <summary>
		/// The key block is derived right after the master secret; the ChangeCipherSpec sent later
		/// in the flight uses it.
		/// </summary>
		private void SendClientKeyExchange()
		{
			switch (this.pendingSession.WriteContext.t.L())
			{
			case 1:
			case 2:
				this.SendRsaClientKeyExchange();
				break;
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				this.SendEcdhClientKeyExchange();
				break;
			default:
				this.SendDhClientKeyExchange();
				break;
			}
			this.DeriveKeyBlock(this.pendingSession);
		}

		/// <summary>
		/// The 48-byte secret starts with the offered version, which ProcessRsaClientKeyExchange
		/// checks on the server. It is wiped after the master secret is derived.
		/// </summary>
		private void SendRsaClientKeyExchange()
		{
			byte[] preMasterSecret = HashHelper.GetRandomBytes(48);
			preMasterSecret[0] = (byte)(this.pendingSession.OfferedVersion >> 8);
			preMasterSecret[1] = (byte)(this.pendingSession.OfferedVersion & 255);
			PacketBuffer message = this.CreateHandshakeHeader(16);
			this.pendingSession.WritePreMasterSecret(preMasterSecret, message);
			this.SendHandshake(message);
			this.FireStatus("ClientKeyExchange message with encrypted pre-master-secret sent");
			this.GenerateMasterSecret(preMasterSecret);
			this.ClearBytes(preMasterSecret);
		}

		/// <summary>
		/// The point is sent with a one-byte length and the shared secret is used as it is.
		/// </summary>
		private void SendEcdhClientKeyExchange()
		{
			this.pendingSession.KeyExchange.GenerateKeyPair();
			byte[] publicKey = this.pendingSession.KeyExchange.GetPublicKey();
			int keyLength = publicKey.Length;
			PacketBuffer message = this.CreateHandshakeHeader(16);
			message.WriteByteValue(keyLength);
			message.WriteBytes(publicKey);
			this.SendHandshake(message);
			this.FireStatus("ClientKeyExchange message with Elliptic Curve Diffie-Hellman public key sent");
			byte[] sharedSecret = this.pendingSession.KeyExchange.ComputeSharedSecret();
			this.GenerateMasterSecret(sharedSecret);
			this.ClearBytes(sharedSecret);
		}

		private void SendDhClientKeyExchange()
		{
			this.pendingSession.KeyExchange.GenerateKeyPair();
			byte[] publicKey = this.pendingSession.KeyExchange.GetPublicKey();
			PacketBuffer message = this.CreateHandshakeHeader(16);
			// A public key of odd length has its first byte dropped. Example: 257 bytes go out as
			// the last 256.
			if ((publicKey.Length & 1) != 0)
			{
				message.WriteUInt16(publicKey.Length - 1);
				message.WriteRange(publicKey, 1, publicKey.Length - 1);
			}
			else
			{
				message.WriteUInt16(publicKey.Length);
				message.WriteBytes(publicKey);
			}
			this.SendHandshake(message);
			this.FireStatus("ClientKeyExchange message with Diffie-Hellman public key sent");
			byte[] sharedSecret = this.pendingSession.KeyExchange.ComputeSharedSecret();
			this.GenerateMasterSecret(TlsSessionState.StripLeadingZeros(sharedSecret));
			this.ClearBytes(sharedSecret);
		}

		/// <summary>
		/// Skipped when there is no local certificate. The signature covers the transcript through
		/// the Certificate just sent: SSL 3.0 hashes, the TLS 1.3 verify hash, the transcript hash
		/// for RSA keys, or SHA1 for other keys. TLS 1.2 puts a hash-sign pair first, TLS 1.3 the
		/// chosen scheme.
		/// </summary>
		private void SendCertificateVerify()
		{
			if (this.localCertificate == null)
			{
				return;
			}
			PacketBuffer message = this.CreateHandshakeHeader(15);
			byte[] messages = this.GetHandshakeMessages();
			this.LogHexDump("Calc certificate verify, hsMessages:", messages);
			byte[] toSign = null;
			if (this.pendingSession.IsSsl3())
			{
				toSign = this.ComputeSsl3Hash(null, this.pendingSession.MasterSecret, messages);
			}
			else
			{
				if (this.pendingSession.IsTls13())
				{
					toSign = this.pendingSession.CertificateVerifyHash(messages, true);
				}
				else
				{
					toSign = ((this.pendingSession.LocalCertificate.aZ() == 1) ? this.pendingSession.TranscriptHash(messages) : HashHelper.CreateHash("SHA1").ComputeHash(messages));
				}
			}
			this.LogHexDump("Calc certificate verify, toVerify:", toSign);
			byte[] signature = this.pendingSession.Sign(toSign);
			this.LogHexDump("Calc certificate verify, signature:", signature);
			if (this.pendingSession.IsTls12())
			{
				bool isRsa = this.pendingSession.LocalCertificate.aZ() == 1;
				string algorithm = "sha1";
				if (isRsa && this.pendingSession.HandshakeHash == 1)
				{
					algorithm = "sha256";
				}
				if (isRsa && this.pendingSession.HandshakeHash == 2)
				{
					algorithm = "sha384";
				}
				message.WriteBytes(TlsConnection.EncodeSignatureAlgorithms(algorithm + (isRsa ? "-rsa" : "-dsa")));
			}
			else
			{
				if (this.pendingSession.IsTls13())
				{
					message.WriteUInt16(this.pendingSession.LocalSignatureScheme);
				}
			}
			message.WriteUInt16(signature.Length);
			message.WriteBytes(signature);
			this.SendHandshake(message);
		}

		/// <summary>
		/// SSL 3.0 uses the MD5 and SHA1 construction with the sender label; TLS 1.3 runs vv() of
		/// the direction's CipherNames over the transcript hash; other versions run the active
		/// session's Prf over master secret, label and transcript hash, for Ia() bytes.
		/// </summary>
		private byte[] ComputeVerifyData(TlsSessionState session, byte[] label, bool sending)
		{
			byte[] masterSecret = session.MasterSecret;
			byte[] messages = this.GetHandshakeMessages();
			this.LogHexDump("masterSecret", masterSecret);
			this.LogHexDump("data for hsMessages", messages);
			if (session.IsSsl3())
			{
				return this.ComputeSsl3Hash(label, masterSecret, messages);
			}
			if (session.IsTls13())
			{
				byte[] transcriptHash = session.TranscriptHash(messages);
				this.LogHexDump("hash", transcriptHash);
				CipherNames cipher = session.DirectionCipher(sending);
				this.LogHexDump("cipher hmac base key", cipher.pr());
				return cipher.vv(transcriptHash);
			}
			byte[] messagesHash = session.TranscriptHash(messages);
			CipherNames writeCipher = session.WriteContext.t;
			if (writeCipher == null)
			{
				writeCipher = session.ReadContext.t;
			}
			return this.activeSession.Prf(masterSecret, label, messagesHash, writeCipher.Ia());
		}

		/// <summary>
		/// Each hash runs twice: an inner pass over messages, optional sender label, master secret
		/// and one pad, then an outer pass over master secret, a second pad and the inner result.
		/// The MD5 and SHA1 results are concatenated.
		/// </summary>
		private byte[] ComputeSsl3Hash(byte[] sender, byte[] masterSecret, byte[] messages)
		{
			HashAlgorithm md5 = HashHelper.CreateHash("MD5");
			HashAlgorithm sha1 = HashHelper.CreateHash("SHA1");
			PacketBuffer data = new PacketBuffer();
			data.WriteBytes(messages);
			if (sender != null)
			{
				data.WriteBytes(sender);
			}
			data.WriteBytes(masterSecret);
			byte[] md5Hash = this.HashOuter(md5, masterSecret, CipherNames.P, this.HashInner(md5, data.ToArray(), CipherNames.qeg));
			byte[] sha1Hash = this.HashOuter(sha1, masterSecret, CipherNames.y, this.HashInner(sha1, data.ToArray(), CipherNames.E));
			return HostNameMatcher.Concat(md5Hash, sha1Hash);
		}

		/// <summary>
		/// TLS and SSL 3.0 use different seeds. With a key log file a CLIENT_RANDOM line is written
		/// so the master secret can be matched to the client random.
		/// </summary>
		private void GenerateMasterSecret(byte[] preMasterKey)
		{
			this.LogHexDump("pre-master-secret", preMasterKey);
			this.pendingSession.MasterSecret = (this.pendingSession.IsTls() ? this.DeriveTlsMasterSecret(preMasterKey) : this.DeriveSsl3MasterSecret(preMasterKey));
			if (this.keyLogFile.Length > 0)
			{
				this.WriteKeyLog("CLIENT_RANDOM", this.pendingSession.ClientRandom, this.pendingSession.MasterSecret);
			}
			this.LogHexDump("master-secret", this.pendingSession.MasterSecret);
			this.FireStatus("Master Secret Key generated");
		}

		/// <summary>
		/// Without extended master secret the seed is label, client random and server random. With
		/// it the seed is its label followed by the transcript hash through ClientKeyExchange,
		/// which both sides have added by the time this runs.
		/// </summary>
		private byte[] DeriveTlsMasterSecret(byte[] preMasterKey)
		{
			if (!this.extendedMasterSecret)
			{
				byte[] label = HostNameMatcher.MasterSecretLabel;
				byte[] clientRandom = this.pendingSession.ClientRandom;
				this.LogHexDump("client-random", clientRandom);
				byte[] serverRandom = this.pendingSession.ServerRandom;
				this.LogHexDump("server-random", serverRandom);
				byte[] seed = HostNameMatcher.Concat(label, clientRandom, serverRandom);
				return this.pendingSession.Prf(preMasterKey, seed, 48);
			}
			byte[] sessionHash = ProviderBase.EmptyBytes;
			this.FireStatus("Use extended master secret");
			byte[] messages = this.GetHandshakeMessages();
			sessionHash = this.pendingSession.TranscriptHash(messages);
			byte[] extendedSeed = HostNameMatcher.Concat(HostNameMatcher.ExtendedMasterSecretLabel, sessionHash, ProviderBase.EmptyBytes);
			this.LogHexDump("calc Session hash, hsMessages", messages);
			this.LogHexDump("seed", extendedSeed);
			return this.pendingSession.Prf(preMasterKey, extendedSeed, 48);
		}

		/// <summary>
		/// The SSL 3.0 seed is the client random followed by the server random, with no label.
		/// </summary>
		private byte[] DeriveSsl3MasterSecret(byte[] preMasterKey)
		{
			byte[] clientRandom = this.pendingSession.ClientRandom;
			this.LogHexDump("client-random", clientRandom);
			byte[] serverRandom = this.pendingSession.ServerRandom;
			this.LogHexDump("server-random", serverRandom);
			byte[] seed = HostNameMatcher.Concat(clientRandom, serverRandom);
			return this.pendingSession.Prf(preMasterKey, seed, 48);
		}

		/// <summary>
		/// Initialize clears any state left from an earlier use of the same object.
		/// </summary>
		private byte[] HashInner(HashAlgorithm hash, byte[] data, byte[] pad)
		{
			hash.Initialize();
			hash.TransformBlock(data, 0, data.Length, data, 0);
			hash.TransformFinalBlock(pad, 0, pad.Length);
			return HashHelper.GetHashValue(hash);
		}

		private byte[] HashOuter(HashAlgorithm hash, byte[] secret, byte[] pad, byte[] innerHash)
		{
			hash.Initialize();
			hash.TransformBlock(secret, 0, secret.Length, secret, 0);
			hash.TransformBlock(pad, 0, pad.Length, pad, 0);
			hash.TransformFinalBlock(innerHash, 0, innerHash.Length);
			return HashHelper.GetHashValue(hash);
		}

		/// <summary>
		/// Starts a session at version 769. On renegotiation it takes id, peer certificate and
		/// master secret from the active session; a stored session for the same host, when
		/// resumption is on, overrides them. The random is 4 bytes of J() / 1000 plus 28 random
		/// bytes, stored as client or server random by role.
		/// </summary>
		private TlsSessionState CreateSession()
		{
			TlsSessionState session = new TlsSessionState();
			session.ReadContext.a(this.ticketsEnabled);
			session.WriteContext.a(this.ticketsEnabled);
			session.IsClient = this.isClientSide;
			session.Version = 769;
			session.LocalCertificate = this.localCertificate;
			if (this.activeSession != null)
			{
				session.SessionId = this.activeSession.SessionId;
				session.PeerCertificate = this.activeSession.PeerCertificate;
				session.MasterSecret = this.activeSession.MasterSecret;
			}
			if (this.resumableSession != null && this.resumableSession.CanResume())
			{
				if (this.allowResumption && this.resumableSession.IsForHost(this.serverName))
				{
					session.SessionId = this.resumableSession.GetSessionId();
					session.MasterSecret = this.resumableSession.GetSecret();
					this.FireStatus("Resuming previous SSL session.");
				}
			}
			PacketBuffer random = new PacketBuffer();
			random.WriteUInt32(Clock2.J() / 1000L);
			random.WriteBytes(HashHelper.GetRandomBytes(28));
			if (this.isClientSide)
			{
				session.ClientRandom = random.ToArray();
			}
			else
			{
				session.ServerRandom = random.ToArray();
			}
			return session;
		}

		/// <summary>
		/// The seed is server random then client random. When pD() is true the block is 2 * (Q() +
		/// 4) bytes, two keys and two 4-byte IVs (Q() = 16 gives 40). Otherwise 256 bytes give MAC
		/// keys of D(), keys of Q() and IVs of o(); when IV() is true the keys are stretched to U()
		/// bytes and the IVs come from a separate derivation.
		/// </summary>
		private void DeriveKeyBlock(TlsSessionState session)
		{
			byte[] masterSecret = session.MasterSecret;
			CipherNames cipher = session.ReadContext.t;
			byte[] label = session.IsSsl3() ? ProviderBase.EmptyBytes : HostNameMatcher.KeyExpansionLabel;
			byte[] seed = HostNameMatcher.Concat(session.ServerRandom, session.ClientRandom);
			if (cipher.pD())
			{
				byte[] keyBlock = session.Prf(masterSecret, label, seed, 2 * (cipher.Q() + 4));
				this.LogHexDump("Key Block", keyBlock);
				PacketBuffer reader = new PacketBuffer(keyBlock);
				byte[] clientKey = reader.ReadBytes((int)cipher.Q());
				byte[] serverKey = reader.ReadBytes((int)cipher.Q());
				byte[] clientIv = reader.ReadBytes(4);
				byte[] serverIv = reader.ReadBytes(4);
				session.SetClientKey(clientKey, ProviderBase.EmptyBytes);
				session.SetServerKey(serverKey, ProviderBase.EmptyBytes);
				session.SetFixedIvs(clientIv, serverIv);
				return;
			}
			byte[] block = session.Prf(masterSecret, label, seed, 256);
			this.LogHexDump("Key Block", block);
			PacketBuffer blockReader = new PacketBuffer(block);
			byte[] clientMacKey = blockReader.ReadBytes(cipher.D());
			this.LogHexDump("Client MAC Key", clientMacKey);
			byte[] serverMacKey = blockReader.ReadBytes(cipher.D());
			this.LogHexDump("Server MAC Key", serverMacKey);
			byte[] clientEncryptionKey = blockReader.ReadBytes(cipher.Q());
			byte[] serverEncryptionKey = blockReader.ReadBytes(cipher.Q());
			if (cipher.IV())
			{
				seed = HostNameMatcher.Concat(session.ClientRandom, session.ServerRandom);
				clientEncryptionKey = session.Prf(clientEncryptionKey, HostNameMatcher.ClientWriteKeyLabel, seed, (int)cipher.U());
				serverEncryptionKey = session.Prf(serverEncryptionKey, HostNameMatcher.ServerWriteKeyLabel, seed, (int)cipher.U());
				blockReader = new PacketBuffer(session.Prf(ProviderBase.EmptyBytes, HostNameMatcher.IvBlockLabel, seed, 2 * (int)cipher.o()));
			}
			byte[] clientIvBytes = blockReader.ReadBytes(cipher.o());
			byte[] serverIvBytes = blockReader.ReadBytes(cipher.o());
			this.LogHexDump("Client Encryption Key", clientEncryptionKey);
			this.LogHexDump("Server Encryption Key", serverEncryptionKey);
			this.LogHexDump("Client IV", clientIvBytes);
			this.LogHexDump("server IV", serverIvBytes);
			session.SetMacKeys(clientMacKey, serverMacKey);
			session.SetClientKey(clientEncryptionKey, clientIvBytes);
			session.SetServerKey(serverEncryptionKey, serverIvBytes);
		}

		/// <summary>
		/// With TLS 1.3 enabled, 771 is also accepted because a TLS 1.3 ServerHello carries it as
		/// its legacy version.
		/// </summary>
		private bool IsVersionEnabled(short version)
		{
			if (version == 768 && this.SupportsSsl3())
			{
				return true;
			}
			if (version == 769 && this.SupportsTls10())
			{
				return true;
			}
			if (version == 770 && this.SupportsTls11())
			{
				return true;
			}
			if (version == 771 && this.SupportsTls12())
			{
				return true;
			}
			if (this.SupportsTls13())
			{
				return TlsSessionState.IsTls13Version(version) || version == 771;
			}
			return false;
		}

		/// <summary>
		/// Converts the chain to PEM, calls the chain check, and reports warnings and errors.
		/// Status 280 throws at once; any other result goes to the confirm event, whose answer
		/// decides. A rejection sends bad_certificate (46) and throws.
		/// </summary>
		private bool VerifyPeerCertificate(CertificateHandle certificate, ObjectList2 chain)
		{
			string[] warnings = new string[1];
			string[] messages = new string[1];
			ObjectList2 pemChain = new ObjectList2();
			string pemText = "";
			for (int i = 0; i < chain.Count; i++)
			{
				if (pemText.Length > 0)
				{
					pemText += "\r\n";
				}
				pemChain.Add(ByteSlicer.ToText(ByteSlicer.ToPem((byte[])chain[i], "CERTIFICATE")));
				pemText += (string)pemChain[i];
			}
			int checkMode = this.clientOptions.I();
			// Bit 31 of validationFlags suppresses the host name, and only a TLS 1.2 client passes
			// its signature pair list.
			uint status = CertificateHelper.VerifyCertificateChain(certificate, pemChain, this.revocationUrl, this.clientOptions.r, this.crlPath, this.validationFlags, (this.isClientSide && (this.validationFlags & 2147483648L) == 0L) ? this.serverName : "", (this.isClientSide && this.pendingSession.IsTls12()) ? this.hashSignatureList : "", warnings, messages, checkMode, this.checkRevocation);
			if (checkMode != 0 && status == HostNameMatcher.Ok)
			{
				this.FireStatus("OCSP/CRL check OK.");
			}
			if (!ByteSlicer.IsEmpty(warnings[0]))
			{
				this.ReportError(280, warnings[0]);
			}
			if (status == 280u)
			{
				this.FireStatus(messages[0]);
				throw new MailProtocolException(280, messages[0]);
			}
			string side = this.isClientSide ? "Server" : "Client";
			if (status != HostNameMatcher.Ok)
			{
				string error = string.Concat(new string[]
				{
					"Error verifying ",
					side,
					" certificate: ",
					ByteSlicer.ToHexString(status, 4, true),
					" ",
					messages[0]
				});
				this.FireStatus(error);
				this.ReportError(280, error);
			}
			bool accepted = false;
			if (this.isClientSide)
			{
				accepted = this.ConfirmServerCertificate(ByteSlicer.ToBytes(pemText), certificate, status, messages[0]);
			}
			else
			{
				accepted = this.ConfirmClientCertificate(ByteSlicer.ToBytes(pemText), certificate, status, messages[0]);
			}
			if (!accepted)
			{
				this.SendAlert(2, 46);
				this.FireStatus(side + " certificate validation failed. Aborting connection...");
				throw new MailProtocolException(280, side + " certificate validation failed. Connection aborted.");
			}
			return accepted;
		}

		private void AppendMac(byte[] data, PacketBuffer output, long sequence, byte contentType)
		{
			byte[] mac = this.ComputeMac(this.activeSession.WriteContext, data, 0, data.Length, sequence, contentType);
			output.WriteBytes(mac);
		}

		/// <summary>
		/// The MAC format follows the active session's version, TLS or SSL 3.0.
		/// </summary>
		private byte[] ComputeMac(TlsRecordContext context, byte[] data, int offset, int count, long sequence, byte contentType)
		{
			if (this.activeSession.IsTls())
			{
				return this.ComputeTlsMac(context, data, offset, count, sequence, contentType);
			}
			return this.ComputeSsl3Mac(context, data, offset, count, sequence, contentType);
		}

		/// <summary>
		/// MAC input: sequence (8), type (1), version (2), length (2) and data, which is why the
		/// buffer is sized 13 + count.
		/// </summary>
		private byte[] ComputeTlsMac(TlsRecordContext context, byte[] data, int offset, int count, long sequence, byte contentType)
		{
			PacketBuffer input = new PacketBuffer(13 + count);
			input.WriteInt64(sequence);
			input.WriteByte(contentType);
			input.WriteInt16(this.activeSession.Version);
			input.WriteUInt16(count);
			input.WriteRange(data, offset, count);
			return context.t.vv(input.ToArray());
		}

		/// <summary>
		/// The inner hash covers MAC key, inner pad, sequence, type, length and data, with no
		/// version; the outer hash covers MAC key, outer pad and the inner result.
		/// </summary>
		private byte[] ComputeSsl3Mac(TlsRecordContext context, byte[] data, int offset, int count, long sequence, byte contentType)
		{
			CipherNames cipher = context.t;
			byte[] macKey = cipher.pr();
			byte[] innerPad = cipher.pU();
			PacketBuffer input = new PacketBuffer(macKey.Length + 8 + 1 + 2 + count + innerPad.Length);
			input.WriteBytes(macKey);
			input.WriteBytes(innerPad);
			input.WriteInt64(sequence);
			input.WriteByte(contentType);
			input.WriteUInt16(count);
			input.WriteRange(data, offset, count);
			string hashName = cipher.pL();
			byte[] innerHash = TlsConnection.HashBytes(hashName, input.ToArray());
			byte[] outer = HostNameMatcher.Concat(macKey, cipher.po(), innerHash);
			return TlsConnection.HashBytes(hashName, outer);
		}

		private static byte[] HashBytes(string hashName, byte[] data)
		{
			HashAlgorithm hashAlgorithm = HashHelper.CreateHash(hashName);
			return hashAlgorithm.ComputeHash(data);
		}

		/// <summary>
		/// The signed data is client random, server random and the parameters; the signature
		/// follows in the message with a 2-byte length. A bad signature sends alert level 1, code
		/// 40, then throws.
		/// </summary>
		private void VerifyKeyExchangeSignature(byte[] parameters, PacketBuffer message, string hashName, bool isPss)
		{
			byte[] signed = HostNameMatcher.Concat(this.pendingSession.ClientRandom, this.pendingSession.ServerRandom, parameters);
			HashAlgorithm hash = this.CreateSignatureHash(hashName);
			signed = hash.ComputeHash(signed);
			byte[] signature = message.ReadBytes((int)message.ReadInt16());
			if (!this.pendingSession.VerifySignature(signed, signature, hashName, isPss))
			{
				this.SendAlert(1, 40);
				throw new MailProtocolException(276, "Failed to verify key exchange signature");
			}
		}

		private byte[] SignKeyExchange(byte[] parameters, string hashName)
		{
			byte[] data = HostNameMatcher.Concat(this.pendingSession.ClientRandom, this.pendingSession.ServerRandom, parameters);
			HashAlgorithm hashAlgorithm = this.CreateSignatureHash(hashName);
			data = hashAlgorithm.ComputeHash(data);
			return this.pendingSession.Sign(data);
		}

		private byte[] NewSessionId()
		{
			return HashHelper.GetRandomBytes(32);
		}

		/// <summary>
		/// Overwrites the array in place so secret material does not stay in it after use.
		/// </summary>
		private void ClearBytes(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = 0;
			}
		}

		private void StoreSession(TlsResumableSession session)
		{
			if (this.sessionCache != null)
			{
				this.sessionCache.B(session);
			}
		}

		private TlsResumableSession LookupSession(byte[] sessionId)
		{
			if (this.sessionCache != null)
			{
				return this.sessionCache.c(sessionId);
			}
			return null;
		}

		/// <summary>
		/// The legacy version field never goes above 771; TLS 1.3 is offered through
		/// supported_versions.
		/// </summary>
		private short GetHighestVersion()
		{
			if (this.SupportsTls12() || this.SupportsTls13())
			{
				return 771;
			}
			if (this.SupportsTls11())
			{
				return 770;
			}
			if (this.SupportsTls10())
			{
				return 769;
			}
			if (this.SupportsSsl3())
			{
				return 768;
			}
			throw new MailProtocolException(278, "No supported protocol versions enabled");
		}

		private short GetLowestVersion()
		{
			if (this.SupportsSsl3())
			{
				return 768;
			}
			if (this.SupportsTls10())
			{
				return 769;
			}
			if (this.SupportsTls11())
			{
				return 770;
			}
			if (this.SupportsTls12() || this.SupportsTls13())
			{
				return 771;
			}
			throw new MailProtocolException(278, "No supported protocol versions enabled");
		}

		private string VersionName(short version)
		{
			switch (version)
			{
			case 768:
				return "SSL3.0";
			case 769:
				return "TLS1.0";
			case 770:
				return "TLS1.1";
			case 771:
				return "TLS1.2";
			case 772:
				return "TLS1.3";
			default:
				return "Unknown SSL/TLS version";
			}
		}

		/// <summary>
		/// Returns the highest enabled version not above the requested one. Example: 770 with only
		/// TLS 1.0 and 1.2 enabled gives 769; 769 with only TLS 1.2 enabled sends a fatal alert and
		/// throws.
		/// </summary>
		private short SelectVersion(short requested)
		{
			if (requested < 768)
			{
				throw new MailProtocolException(278, "SSL 2.0 not supported");
			}
			if ((this.SupportsTls12() || this.SupportsTls13()) && requested >= 771)
			{
				return 771;
			}
			if (this.SupportsTls11() && requested >= 770)
			{
				return 770;
			}
			if (this.SupportsTls10() && requested >= 769)
			{
				return 769;
			}
			if (this.SupportsSsl3() && requested >= 768)
			{
				return 768;
			}
			this.SendAlert(2, 40);
			throw new MailProtocolException(276, "Client wants " + this.VersionName(requested) + " protocol, but the lowest enabled protocol is " + this.VersionName(this.GetLowestVersion()));
		}

		private bool CanResume()
		{
			return this.allowResumption && this.resumableSession != null && this.resumableSession.CanResume();
		}

		/// <summary>
		/// Prepares TLS 1.3 ticket resumption: a temporary session finds the ticket suite's hash
		/// length, a zero binder of that length lets the hello reach its final size, the binder is
		/// computed over that hello, and nonce and secret are kept for DeriveHandshakeSecrets.
		/// </summary>
		private void PreparePskResumption()
		{
			try
			{
				TlsSessionState session = new TlsSessionState();
				session.Version = 772;
				session.ReadContext.H(this.resumableSession.GetCipherSuite());
				session.SelectHandshakeHash();
				CipherNames cipher = session.ReadContext.t;
				this.pskBinder = new byte[cipher.D()];
				this.obfuscatedTicketAge = this.resumableSession.ObfuscatedTicketAge();
				PacketBuffer hello = this.BuildClientHello();
				this.SetHandshakeLength(hello);
				this.pskBinder = this.ComputePskBinder(hello.ToArray(), cipher, this.resumableSession.GetSecret(), this.resumableSession.GetNonce());
				this.pskNonce = this.resumableSession.GetNonce();
				this.resumptionSecret = this.resumableSession.GetSecret();
			}
			catch (System.Exception ex)
			{
				throw new MailProtocolException(ex);
			}
		}

		/// <summary>
		/// The hello loses its last 3 + D() bytes (binder list length, binder length and binder)
		/// before being hashed. A PSK comes from the resumption secret and nonce; early secret,
		/// binder secret and finished key follow, and the result is an HMAC of the truncated
		/// hello's hash.
		/// </summary>
		private byte[] ComputePskBinder(byte[] clientHello, CipherNames cipher, byte[] resumptionMasterSecret, byte[] nonce)
		{
			this.LogHexDump("CalcPSKBinder ClientHello", clientHello);
			this.LogHexDump("CalcPSKBinder Cipher", ByteSlicer.ToBytes(cipher.r()));
			this.LogHexDump("CalcPSKBinder ResumptionSecret", resumptionMasterSecret);
			this.LogHexDump("CalcPSKBinder Nonce", nonce);
			PacketBuffer truncatedHello = new PacketBuffer(clientHello, 0, clientHello.Length - (3 + cipher.D()));
			byte[] psk = CipherNames.x(cipher.pZ(), resumptionMasterSecret, HostNameMatcher.ResumptionLabel, nonce, cipher.D(), HostNameMatcher.Tls13LabelPrefix);
			byte[] earlySecret = CipherNames.V(cipher.pZ(), new byte[cipher.D()], psk);
			byte[] binderSecret = CipherNames.Ow(cipher.pZ(), earlySecret, HostNameMatcher.ResumptionBinderLabel, TlsConnection.HashBytes(cipher.pL(), ProviderBase.EmptyBytes), HostNameMatcher.Tls13LabelPrefix);
			byte[] helloHash = TlsConnection.HashBytes(cipher.pL(), truncatedHello.ToArray());
			byte[] bindingKey = CipherNames.x(cipher.pZ(), binderSecret, HostNameMatcher.FinishedLabel, ProviderBase.EmptyBytes, cipher.D(), HostNameMatcher.Tls13LabelPrefix);
			FipsCryptoFacade hmac = new FipsCryptoFacade();
			hmac.InitializeHmac(CipherNames.vN(cipher.pZ()), bindingKey);
			hmac.UpdateHmac(helloHash, true);
			return hmac.GetMacOutput();
		}

		/// <summary>
		/// Reads identities (2-byte length, bytes, 4-byte age) and binders (1-byte length, bytes),
		/// whose counts must match. Each identity is decrypted as a ticket, skipped if that fails
		/// or if it was issued more than 604800 seconds ago, and accepted when its binder matches.
		/// It returns the secret and index, or -1 and an empty array.
		/// </summary>
		private byte[] FindPsk(byte[] extension, byte[] clientHello, int[] selectedIndex)
		{
			try
			{
				ObjectList2 identities = new ObjectList2();
				ObjectList2 ages = new ObjectList2();
				ObjectList2 binders = new ObjectList2();
				PacketBuffer reader = new PacketBuffer(extension);
				int remaining = (int)reader.ReadInt16();
				while (remaining > 0)
				{
					int identityLength = (int)reader.ReadInt16();
					identities.Add(reader.ReadBytes(identityLength));
					ages.Add(reader.ReadInt32());
					remaining -= 2 + identityLength + 4;
				}
				remaining = (int)reader.ReadInt16();
				while (remaining > 0)
				{
					int binderLength = (int)reader.ReadByte();
					binders.Add(reader.ReadBytes(binderLength));
					remaining -= 1 + binderLength;
				}
				if (identities.Count != binders.Count)
				{
					throw new MailProtocolException(276, "Invalid Pre-Shared Key extension");
				}
				for (int i = 0; i < identities.Count; i++)
				{
					int[] cipherSuite = new int[1];
					long[] issued = new long[1];
					byte[] secret = ProviderBase.EmptyBytes;
					try
					{
						secret = this.DecryptTicket((byte[])identities[i], cipherSuite, issued);
					}
					catch (System.Exception)
					{
						continue;
					}
					if (ByteSlicer.UnixSeconds() - issued[0] <= 604800L)
					{
						TlsSessionState session = new TlsSessionState();
						session.Version = 772;
						session.ReadContext.H(cipherSuite[0]);
						session.SelectHandshakeHash();
						CipherNames cipher = session.ReadContext.t;
						byte[] binder = this.ComputePskBinder(clientHello, cipher, secret, new byte[0]);
						if (ByteSlicer.AreEqual(binder, (byte[])binders[i]))
						{
							selectedIndex[0] = i;
							return secret;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				throw new MailProtocolException(ex);
			}
			selectedIndex[0] = -1;
			return ProviderBase.EmptyBytes;
		}

		/// <summary>
		/// The 32-byte key splits into an AES key and an HMAC key. State is version 772, suite,
		/// secret and issue time. The ticket is the text label, the 16-byte IV, 2-byte length,
		/// encrypted state and an HMAC-SHA256 over everything before it. Example: a 32-byte secret
		/// makes 42 bytes of state.
		/// </summary>
		private byte[] EncryptTicket(int cipherSuite, byte[] secret, long issued)
		{
			byte[] encryptionKey = ByteSlicer.T(TlsConnection.TicketKey, 0, 16);
			byte[] macKey = ByteSlicer.T(TlsConnection.TicketKey, 16, 16);
			byte[] iv = FipsCryptoFacade.GenerateRandomBytes(16);
			PacketBuffer state = new PacketBuffer();
			state.WriteUInt16(772);
			state.WriteUInt16(cipherSuite);
			state.WriteUInt16(secret.Length);
			state.WriteBytes(secret);
			state.WriteUInt32(issued);
			FipsCryptoFacade aes = new FipsCryptoFacade();
			aes.InitializeSymmetric("AES", encryptionKey, iv, false, TlsConnection.CounterMode, PaddingMode.None, 0, "");
			byte[] encrypted = aes.TransformSymmetric(state.ToArray(), 0, state.GetLength(), true);
			PacketBuffer ticket = new PacketBuffer();
			ticket.WriteBytes(ByteSlicer.ToBytes("TLS13 Ticket Key"));
			ticket.WriteBytes(iv);
			ticket.WriteUInt16(encrypted.Length);
			ticket.WriteBytes(encrypted);
			FipsCryptoFacade hmac = new FipsCryptoFacade();
			hmac.InitializeHmac("HMACSHA256", macKey);
			hmac.UpdateHmac(ticket.ToArray(), true);
			ticket.WriteBytes(hmac.GetMacOutput());
			return ticket.ToArray();
		}

		/// <summary>
		/// The leading 16 label bytes are skipped without comparison, and the MAC covers the first
		/// 34 + n bytes. TicketKey is generated per process, so tickets from another process fail
		/// the MAC check and throw.
		/// </summary>
		private byte[] DecryptTicket(byte[] ticket, int[] cipherSuite, long[] issued)
		{
			byte[] encryptionKey = ByteSlicer.T(TlsConnection.TicketKey, 0, 16);
			byte[] macKey = ByteSlicer.T(TlsConnection.TicketKey, 16, 16);
			PacketBuffer reader = new PacketBuffer(ticket, 0, ticket.Length);
			reader.ReadBytes(16);
			byte[] iv = reader.ReadBytes(16);
			byte[] encrypted = reader.ReadBytes(reader.ReadInt16());
			byte[] mac = reader.ReadBytes(32);
			byte[] signedPart = ByteSlicer.T(ticket, 0, 34 + encrypted.Length);
			FipsCryptoFacade hmac = new FipsCryptoFacade();
			hmac.InitializeHmac("HMACSHA256", macKey);
			hmac.UpdateHmac(signedPart, true);
			if (!ByteSlicer.AreEqual(hmac.GetMacOutput(), mac))
			{
				throw new MailProtocolException("Invalid ticket mac");
			}
			FipsCryptoFacade aes = new FipsCryptoFacade();
			aes.InitializeSymmetric("AES", encryptionKey, iv, false, TlsConnection.CounterMode, PaddingMode.None, 0, "");
			byte[] decrypted = aes.TransformSymmetric(encrypted, 0, encrypted.Length, true);
			reader = new PacketBuffer(decrypted);
			reader.ReadInt16();
			cipherSuite[0] = (int)reader.ReadInt16();
			byte[] result = reader.ReadBytes((int)reader.ReadInt16());
			issued[0] = (long)reader.ReadInt32();
			return result;
		}

		/// <summary>
		/// Appends one line: label, space, hex client random, space, hex secret, newline.
		/// label.Length is used as the byte count, so labels must be single-byte characters.
		/// </summary>
		private void WriteKeyLog(string label, byte[] clientRandom, byte[] secret)
		{
			if (!File.Exists(this.keyLogFile))
			{
				File.Create(this.keyLogFile).Close();
			}
			FileStream fileStream = File.Open(this.keyLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			fileStream.Write(ByteSlicer.ToBytes(label), 0, label.Length);
			fileStream.WriteByte(32);
			fileStream.Write(ByteSlicer.ToLowerHexBytes(clientRandom), 0, 2 * clientRandom.Length);
			fileStream.WriteByte(32);
			fileStream.Write(ByteSlicer.ToLowerHexBytes(secret), 0, 2 * secret.Length);
			fileStream.WriteByte(10);
			fileStream.Close();
		}

		/// <summary>
		/// Returns true only for a non-empty string that IPAddress.Parse rejects; false for null,
		/// empty or a parseable address.
		/// </summary>
		internal static bool IsIpAddress(string host)
		{
			if (host == null || host.Length == 0)
			{
				return false;
			}
			try
			{
				IPAddress.Parse(host);
				return false;
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Turns hash-sign pairs into byte pairs; unknown names and entries without exactly one
		/// hyphen are dropped. Example: "sha256-rsa,sha1-dsa" becomes 04 01 02 02.
		/// </summary>
		internal static byte[] EncodeSignatureAlgorithms(string list)
		{
			string[] entries = ByteSlicer.Tokenize(list, ",", true, true);
			ByteBuffer result = new ByteBuffer();
			for (int i = 0; i < entries.Length; i++)
			{
				string[] parts = ByteSlicer.Tokenize(entries[i], "-", true, true);
				if (parts.Length == 2)
				{
					int hashId = -1;
					int signatureId = -1;
					string hash = parts[0].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
					string signature = parts[1].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
					if (hash.Equals("none"))
					{
						hashId = 0;
					}
					else
					{
						if (hash.Equals("md5"))
						{
							hashId = 1;
						}
						else
						{
							if (hash.Equals("sha1"))
							{
								hashId = 2;
							}
							else
							{
								if (hash.Equals("sha224"))
								{
									hashId = 3;
								}
								else
								{
									if (hash.Equals("sha256"))
									{
										hashId = 4;
									}
									else
									{
										if (hash.Equals("sha384"))
										{
											hashId = 5;
										}
										else
										{
											if (hash.Equals("sha512"))
											{
												hashId = 6;
											}
											else
											{
												if (hash.Equals("all"))
												{
													hashId = 255;
												}
											}
										}
									}
								}
							}
						}
					}
					if (signature.Equals("anonymous"))
					{
						signatureId = 0;
					}
					else
					{
						if (signature.Equals("rsa"))
						{
							signatureId = 1;
						}
						else
						{
							if (signature.Equals("dsa"))
							{
								signatureId = 2;
							}
							else
							{
								if (signature.Equals("ecdsa"))
								{
									signatureId = 3;
								}
								else
								{
									if (signature.Equals("all"))
									{
										signatureId = 255;
									}
								}
							}
						}
					}
					if (hashId >= 0 && signatureId >= 0)
					{
						result.AppendBytes(new byte[]
						{
							(byte)hashId,
							(byte)signatureId
						});
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Maps a scheme's high byte to a hash name. Example: 1025 (0x0401) gives "SHA256", while
		/// 2052 (0x0804) has high byte 8 and gives "".
		/// </summary>
		internal static string GetHashNameFromSignature(int scheme)
		{
			int hashId = (scheme & 65280) >> 8;
			if (hashId == 0)
			{
				return "";
			}
			if (hashId == 1)
			{
				return "MD5";
			}
			if (hashId == 2)
			{
				return "SHA1";
			}
			if (hashId == 3)
			{
				return "SHA224";
			}
			if (hashId == 4)
			{
				return "SHA256";
			}
			if (hashId == 5)
			{
				return "SHA384";
			}
			if (hashId == 6)
			{
				return "SHA512";
			}
			if (hashId == 255)
			{
				return "";
			}
			return "";
		}

		internal static string DescribeCipherSuites(int[] suites)
		{
			CharBuilder builder = new CharBuilder();
			builder.hs("Cipher Suites:\r\n    ");
			for (int i = 0; i < suites.Length; i++)
			{
				if (i > 0)
				{
					builder.hs(";\r\n    ");
				}
				builder.hs(CipherNames.vq(suites[i]));
			}
			return builder.r();
		}

		internal static string DescribeSelectedVersion(int version)
		{
			CharBuilder builder = new CharBuilder();
			builder.hs("Selected TLS Version: ");
			switch (version)
			{
			case 768:
				builder.hs("SSL3.0");
				break;
			case 769:
				builder.hs("TLS1.0");
				break;
			case 770:
				builder.hs("TLS1.1");
				break;
			case 771:
				builder.hs("TLS1.2");
				break;
			default:
				if (TlsSessionState.IsTls13Version((short)(version & 65535)))
				{
					builder.hs("TLS1.3");
				}
				else
				{
					builder.hs("Unknown (" + version.ToString() + ")");
				}
				break;
			}
			return builder.r();
		}

		internal string DescribeEnabledVersions()
		{
			CharBuilder builder = new CharBuilder();
			builder.hs("Enabling TLS versions: ");
			if (this.SupportsTls13())
			{
				builder.hs("TLS1.3 ");
			}
			if (this.SupportsTls12())
			{
				builder.hs("TLS1.2 ");
			}
			if (this.SupportsTls11())
			{
				builder.hs("TLS1.1 ");
			}
			if (this.SupportsTls10())
			{
				builder.hs("TLS1.0 ");
			}
			if (this.SupportsSsl3())
			{
				builder.hs("SSL3.0");
			}
			return builder.r();
		}

		internal void LogDebug(string message)
		{
			if (!this.debugEnabled)
			{
				return;
			}
			this.FireStatus("==" + message);
		}

		/// <summary>
		/// Only with debug on: prints 16 bytes per line as hex plus a character column where bytes
		/// outside 32 to 126 show as '.'. A short last line is padded by three spaces per missing
		/// byte so its column lines up.
		/// </summary>
		internal void LogHexDump(string title, byte[] data)
		{
			if (!this.debugEnabled)
			{
				return;
			}
			string text = string.Concat(new string[]
			{
				"==",
				title,
				"==(",
				data.Length.ToString(),
				" bytes)\r\n"
			});
			string hexDigits = "0123456789ABCDEF";
			string printable = "";
			for (int i = 0; i < data.Length; i++)
			{
				text = string.Concat(new string[]
				{
					text,
					hexDigits[(int)((data[i] & 255) >> 4)].ToString(),
					hexDigits[(int)(data[i] & 15)].ToString(),
					" "
				});
				if (data[i] < 32 || data[i] > 126)
				{
					printable += ".";
				}
				else
				{
					printable += ((char)data[i]).ToString();
				}
				if ((i + 1) % 16 == 0)
				{
					text = text + "    " + printable + "\r\n";
					printable = "";
				}
			}
			if (printable.Length > 0)
			{
				for (int j = 0; j < 16 - printable.Length; j++)
				{
					text += "   ";
				}
				text = text + "    " + printable;
			}
			this.FireStatus(text);
		}

		/// <summary>
		/// Names the record by its first byte and, for handshake records, the byte after the 5-byte
		/// header, so only the first message of a record is named. The size shown is the encrypted
		/// size when an encrypted copy is given.
		/// </summary>
		internal void TraceRecord(PacketBuffer record, PacketBuffer encrypted, bool outgoing)
		{
			if (!this.traceEnabled)
			{
				return;
			}
			byte[] recordData = record.ToArray();
			byte[] encryptedData = (encrypted != null) ? encrypted.ToArray() : ProviderBase.EmptyBytes;
			TextBuffer output = new TextBuffer();
			TextBuffer description = new TextBuffer();
			int contentType = (int)recordData[0];
			if (contentType != 20)
			{
				if (contentType != 22)
				{
					if (contentType == 21)
					{
						description.k("Alert");
					}
					else
					{
						if (contentType != 23)
						{
							description.Format("Unknown SSL Content Type (%d)", new object[]
							{
								contentType
							});
						}
						else
						{
							description.k("Application Data Protocol: Application Data");
						}
					}
				}
				else
				{
					int messageType = (int)recordData[5];
					switch (messageType)
					{
					case 0:
						description.k("Handshake Protocol: Hello Request");
						break;
					case 1:
						description.k("Handshake Protocol: Client Hello");
						break;
					case 2:
						description.k("Handshake Protocol: Server Hello");
						break;
					case 4:
						description.k("Handshake Protocol: New Session Ticket");
						break;
					case 6:
						description.k("Handshake Protocol: Hello Retry Request");
						break;
					case 8:
						description.k("Handshake Protocol: Encrypted Extensions");
						break;
					case 11:
						description.k("Handshake Protocol: Certificate");
						break;
					case 12:
						description.k("Handshake Protocol: Server Key Exchange");
						break;
					case 13:
						description.k("Handshake Protocol: Certificate Request");
						break;
					case 14:
						description.k("Handshake Protocol: Server Hello Done");
						break;
					case 15:
						description.k("Handshake Protocol: Certificate Verify");
						break;
					case 16:
						description.k("Handshake Protocol: Client Key Exchange");
						break;
					case 20:
						description.k("Handshake Protocol: Finished");
						break;
					default:
						description.Format("Handshake Protocol: Unknown (%d)", new object[]
						{
							messageType
						});
						break;
					}
				}
			}
			else
			{
				description.k("ChangeCipherSpecProtocol: ChangeCipherSpec");
			}
			output.Format("[TLS] %s %s (%d bytes)\r\n", new object[]
			{
				outgoing ? "Outgoing" : "Incoming",
				description.n(),
				(encryptedData.Length != 0) ? encryptedData.Length : recordData.Length
			});
			if (encrypted != null)
			{
				output.AppendHex(encryptedData);
				output.AppendFormat("\r\n-----Decrypted (%d bytes)-----\r\n", new object[]
				{
					recordData.Length
				});
			}
			output.AppendHex(recordData);
			this.FireStatus(output.n());
		}

		/// <summary>
		/// Ids 23, 24, 25, 29 and 30 are the elliptic-curve groups (P-256, P-384, P-521, X25519,
		/// X448); other ids are treated as finite-field DH groups.
		/// </summary>
		public static bool IsEcGroup(int groupId)
		{
			return (groupId == 23 || groupId == 24 || groupId == 25 || groupId == 29 || groupId == 30);
		}

		/// <summary>
		/// Null or blank gives an empty string; otherwise each entry must be one hash and one
		/// signature name from the fixed sets, or error 202 is thrown. It returns the trimmed
		/// value.
		/// </summary>
		public static string ValidateTls12SignatureAlgorithms(string value)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length == 0)
			{
				return "";
			}
			string[] entries = ByteSlicer.Tokenize(value, ",", true, false);
			for (int i = 0; i < entries.Length; i++)
			{
				string[] parts = ByteSlicer.Tokenize(entries[i], "-", true, false);
				if (parts.Length != 2)
				{
					throw new MailProtocolException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[i] + "'.");
				}
				string hash = parts[0].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
				string signature = parts[1].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if ((!hash.Equals("none") && !hash.Equals("md5") && !hash.Equals("sha1") && !hash.Equals("sha224") && !hash.Equals("sha256") && !hash.Equals("sha384") && !hash.Equals("sha512") && !hash.Equals("all")) || (!signature.Equals("anonymous") && !signature.Equals("rsa") && !signature.Equals("dsa") && !signature.Equals("ecdsa") && !signature.Equals("all")))
				{
					throw new MailProtocolException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[i] + "'.");
				}
			}
			return value;
		}

		/// <summary>
		/// Each comma-separated entry is checked with string.Contains against the built-in scheme
		/// list; otherwise error 202 is thrown.
		/// </summary>
		public static string ValidateTls13SignatureAlgorithms(string value)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length == 0)
			{
				return "";
			}
			string[] entries = ByteSlicer.Tokenize(value, ",", true, false);
			for (int i = 0; i < entries.Length; i++)
			{
				if (!"rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448".Contains(entries[i]))
				{
					throw new MailProtocolException(202, "Invalid TLS13SignatureAlgorithms value '" + entries[i] + "'.");
				}
			}
			return value;
		}

		/// <summary>
		/// TLS 1.3 entries are checked against the full group list, others against the three NIST
		/// curve names.
		/// </summary>
		public static string ValidateSupportedGroups(string value, bool tls13)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length == 0)
			{
				return "";
			}
			string[] entries = ByteSlicer.Tokenize(value, ",", true, false);
			string allowed = tls13 ? "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192" : "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
			for (int i = 0; i < entries.Length; i++)
			{
				if (!allowed.Contains(entries[i]))
				{
					throw new MailProtocolException(202, "Invalid TLSSupportedGroups value '" + entries[i] + "'.");
				}
			}
			return value;
		}

		/// <summary>
		/// Cipher mode shared by EncryptTicket and DecryptTicket; the two must use the same mode or
		/// tickets will not decrypt.
		/// </summary>
		private const CipherMode CounterMode = (CipherMode)6;

		private bool isClientSide = true;

		private object writeLock = new object();

		private object readLock = new object();

		/// <summary>
		/// Tail of an incomplete record, or of an unframed handshake message, kept until more bytes
		/// arrive.
		/// </summary>
		private byte[] pendingInput = null;

		/// <summary>
		/// Session whose contexts currently protect records; null until the first key switch.
		/// </summary>
		private TlsSessionState activeSession = null;

		/// <summary>
		/// Session under negotiation; key switches copy its contexts into activeSession.
		/// </summary>
		private TlsSessionState pendingSession = null;

		/// <summary>
		/// Handshake state: 0 client hello sent, 1 client after an older ServerHello, 2 server
		/// waiting, 3 expecting a peer Certificate, 4 expecting CertificateVerify or
		/// ClientKeyExchange, 8 expecting Finished, 10 established, 20 closed, 30 TLS 1.3 client
		/// after ServerHello, 31 after EncryptedExtensions.
		/// </summary>
		private int state = 0;

		/// <summary>
		/// Set when a renegotiation ClientHello arrives after completion; lets WriteAppData keep
		/// sending while that handshake runs.
		/// </summary>
		private bool renegotiating = false;

		/// <summary>
		/// Handshake transcript; restarted with each new hello and set to null in
		/// OnHandshakeComplete.
		/// </summary>
		private PacketBuffer handshakeMessages = null;

		private bool requireClientCertificate = false;

		private CertificateHandle localCertificate = null;

		private TlsResumableSession resumableSession = null;

		private bool allowResumption = true;

		private bool allowEmptyCertificate = false;

		/// <summary>
		/// Whether the current handshake reuses a previous secret (cached id, echoed id or accepted
		/// PSK).
		/// </summary>
		private bool sessionResumed = false;

		private ISessionOwner sessionCache = null;

		/// <summary>
		/// All bits set by default, so every version from SSL 3.0 to TLS 1.3 starts enabled.
		/// </summary>
		private int protocolMask = 65535;

		private string serverName = null;

		/// <summary>
		/// Non-null only between BeginBatch and FlushBatch.
		/// </summary>
		private PacketBuffer outputBatch = null;

		private string hostPattern = "*";

		/// <summary>
		/// Decrypted application data the sink has not yet accepted, in arrival order.
		/// </summary>
		private byte[] pendingAppData = null;

		/// <summary>
		/// Handshake message, from its header onward, still waiting for the rest of its bytes in
		/// the next record.
		/// </summary>
		private byte[] partialHandshake = null;

		private int validationFlags = 0;

		private bool allowRenegotiation = true;

		private string hashSignatureList = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";

		private string applicationProtocols = "";

		private string negotiatedProtocol = "";

		private bool allowWeakDh = false;

		private int dhKeySize = 2048;

		private string ecGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";

		private bool ticketsEnabled = true;

		private bool debugEnabled = false;

		private bool traceEnabled = false;

		private string keyPassword = "";

		private string revocationUrl = "";

		private string keyLogFile = "";

		private ValidationSettings clientOptions = new ValidationSettings();

		private bool isTls13 = false;

		/// <summary>
		/// Versions written into supported_versions, checked against the server's choice.
		/// </summary>
		private ObjectList2 offeredVersions = new ObjectList2();

		/// <summary>
		/// Suites in the last ClientHello; a TLS 1.3 ServerHello must pick one of them.
		/// </summary>
		private int[] offeredCipherSuites = new int[0];

		private string signatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";

		private string supportedGroups13 = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";

		private string keyShareGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";

		/// <summary>
		/// Key shares and group ids of the current ClientHello; BuildClientExtensions regenerates
		/// them only when one of the lists is empty.
		/// </summary>
		private ObjectList2 keyShares = new ObjectList2();

		private ObjectList2 groupIds = new ObjectList2();

		/// <summary>
		/// Binder written into the pre_shared_key extension; zeros of the final length until
		/// ComputePskBinder fills it.
		/// </summary>
		private byte[] pskBinder = ProviderBase.EmptyBytes;

		private long obfuscatedTicketAge = 0L;

		/// <summary>
		/// Index of the accepted client PSK identity, or -1; echoed in the TLS 1.3 ServerHello.
		/// </summary>
		private int selectedPskIndex = -1;

		/// <summary>
		/// Resumption secret and nonce that DeriveHandshakeSecrets turns into the PSK when the
		/// handshake resumes.
		/// </summary>
		private byte[] resumptionSecret = ProviderBase.EmptyBytes;

		private byte[] pskNonce = ProviderBase.EmptyBytes;

		private bool extendedMasterSecret = false;

		private byte[] extraExtensions = ProviderBase.EmptyBytes;

		private string crlPath = "";

		/// <summary>
		/// Negotiated version, cipher, suite, key size and key exchange, filled during and after
		/// the handshake.
		/// </summary>
		private Hashtable connectionInfo = new Hashtable(6);

		/// <summary>
		/// Whether renegotiation_info is exchanged; decides whether ClientHello and ServerHello
		/// carry it.
		/// </summary>
		private bool secureRenegotiation = false;

		/// <summary>
		/// Verify data of the last Finished messages, sent in renegotiation_info on a later
		/// handshake.
		/// </summary>
		private byte[] clientVerifyData = ProviderBase.EmptyBytes;

		private byte[] serverVerifyData = ProviderBase.EmptyBytes;

		/// <summary>
		/// Error from the most recent CompleteHandshake call that reached an
		/// ISslCertificateSettings component; null on success.
		/// </summary>
		protected internal MailProtocolException lastException = null;

		private IDataSink dataSink = null;

		private ISslEvents component = null;

		private ITlsEvents tlsEvents = null;

		private bool checkRevocation = true;

		private bool deferredSend = false;

		private byte[] clientHandshakeSecret = null;

		private byte[] serverHandshakeSecret = null;

		private byte[] clientAppSecret = null;

		private byte[] serverAppSecret = null;

		private byte[] transportParameters = null;

		/// <summary>
		/// Point format list for ec_point_formats; one entry with value 0.
		/// </summary>
		public static int[] CertificateTypes = new int[1];

		/// <summary>
		/// 32 random bytes created once per process: the first half encrypts tickets, the second
		/// half authenticates them.
		/// </summary>
		private static byte[] TicketKey = FipsCryptoFacade.GenerateRandomBytes(32);
	}
}
