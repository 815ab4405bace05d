/*
 * Handles the outgoing side of a connection that may pass through a firewall or proxy and may be
 * upgraded to TLS. WriteLoopAsync routes each outgoing buffer by connectionState and the proxy's
 * firewall type. While expectedHost is unset, it holds early bytes in sendQueue until expectedHost
 * can be taken from them. FirewallCompleteAsync leads into ReconnectAsync, which turns receiving
 * off, picks a timeout and, depending on effectiveVersion and handshakeCount, calls SetupSslAsync.
 * SetupSslAsync builds either a platform SslConnection or an internal ClientHandshake, attaches it
 * and waits for the handshake. CompleteConnectAsync resets handshakeCount and reports the result
 * according to connectionState.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
namespace BlobStorage
{
    internal partial class ProxyConnection: ExpectClient, ISslEvents
    {
        private async Task WriteLoopAsync(byte[] buffer, bool flush)
        {
            // Once an error is held, every later write returns at once and its buffer is dropped.
            if (this.heldError != null) {
                return;
            }

            if (this.connectionState == 2) {
                if (this.expectedHost == null) {
                    // When isDebug is set, only debugLevel bytes are taken instead of the whole
                    // buffer, and the forwarding calls below use the same count.
                    this.sendQueue.AppendOrAssignRange(buffer, 0, this.isDebug ? this.debugLevel : buffer.Length);
                    // The queue is drained on an explicit flush, or once retryWindow is positive
                    // and reached. For example, with retryWindow 512, 300 queued bytes wait for
                    // the next write, and a further 250 bytes (550 in all) trigger the drain. With
                    // a retryWindow of 0, only a flush drains it.
                    if (flush || (this.retryWindow > 0 && this.sendQueue.GetLength() >= this.retryWindow)) {
                        await this.Rs(false);
                        // Without proxyUser the queue's own charset text is used; otherwise the
                        // raw bytes are decoded with proxyUser as the charset.
                        if (this.proxyUser == null) {
                            this.expectedHost = this.sendQueue.GetTextWithCharset();
                        }
                        else {
                            this.expectedHost = StringUtil.GetCharsetString(this.sendQueue.ToArray(), this.proxyUser);
                        }

                        // Waiters on t are woken only after expectedHost is set and the queue is
                        // cleared.
                        this.sendQueue.Reset();
                        ThreadUtil.PulseAll(((Defaults)this).t);
                    }
                }
                else {
                    // Once expectedHost is known, each buffer also goes to alertInfo when it
                    // exists. Any exception from that call is passed to V and does not stop the
                    // write below.
                    try {
                        if (this.alertInfo != null) {
                            await this.alertInfo.T(buffer, 0, this.isDebug ? this.debugLevel : buffer.Length);
                        }
                    }
                    catch (System.Exception cs) {
                        this.V(cs);
                    }
                }

                // In both branches the buffer is still written: through d with the debug-limited
                // count when lastError is positive, otherwise through K with the whole buffer.
                if (this.lastError > 0) {
                    await this.d(buffer, 0, this.isDebug ? this.debugLevel : buffer.Length, flush);
                }
                else {
                    await this.K(buffer, flush);
                }

                return;
            }

            try {
                // Firewall routing applies only when a proxy exists, its type is non-zero and it
                // is enabled.
                if (this.proxy != null && this.proxy.GetFirewallType() != 0 && this.proxy.GetEnabled()) {
                    if (this.proxy.GetFirewallType() != 1) {
                        this.ON(buffer);
                    }

                    // Types 4 and 5 share one call, as do 2 and 10, and any type not listed writes
                    // nothing. Every type except 1 has already gone through ON above.
                    switch (this.proxy.GetFirewallType())
                    {
                        case 1:
                            await this.y(buffer, flush);
                            break;
                        case 8:
                            await this.k(buffer, flush);
                            break;
                        case 4:
                        case 5:
                            await this.s(buffer, flush);
                            break;
                        case 2:
                        case 10:
                            await this.n(buffer, flush);
                            break;
                        case 3:
                            await this.v(buffer, flush);
                            break;
                        default:
                            break;
                    }
                }
                else {
                    // Without an active firewall, the write polls on t every 100 ms until
                    // connectionState becomes 2 on the same socket. It gives up without writing if
                    // the socket changes or becomes null, or if state 3 is reached.
                    object lastTarget = this.connection.GetSocket();
                    while (lastTarget == this.connection.GetSocket() && this.connectionState != 3) {
                        await ThreadUtil.WaitOrDelay(((Defaults)this).t, 100);
                        if (this.connectionState == 2) {
                            await this.X(buffer, flush);
                            break;
                        }

                        if (this.connection.GetSocket() == null) {
                            break;
                        }
                    }
                }
            }
            catch (MailException cs) {
                // A MailException ends the write. It is recorded through V, state drops to 0 when
                // recvState is 1, and RunSessionAsync(false, false) is attempted with any further
                // MailException ignored.
                this.V(cs);
                if (this.recvState == 1) {
                    this.connectionState = 0;
                }

                try {
                    await this.connection.RunSessionAsync(false, false);
                }
                catch (MailException) { }
            }
        }

        /// <summary>
        /// Finishes a connect attempt with an optional error: records it, stops recording, clears
        /// handshakeCount, reports by state, then marks any proxy disconnected.
        /// </summary>
        private async Task CompleteConnectAsync(MailException error)
        {
            if (error != null) {
                this.V(error);
            }
            this.StopRecording();
            this.handshakeCount = 0;
            switch (this.connectionState)
            {
                case 0:
                    break;
                case 1:
                    // In state 1 the error passed to dF falls back to heldError and then to a new
                    // 32000 exception, so dF never receives null here.
                    await this.dF(error ?? (this.heldError != null ? this.heldError : new MailException(32000, "Could not establish connection.")));
                    break;
                default:
                    // Any state other than 0 or 1 goes to dh with heldError, which may be null.
                    // State 0 reports nothing.
                    await this.dh(this.heldError);
                    break;
            }

            if (this.proxy != null) {
                this.proxy.SetConnected(false);
            }
        }

        /// <summary>
        /// Calls gQ when connectionState is 2, but with tlsVersion 1 the condition becomes
        /// handshakeCount equal to 3 regardless of state. For example, state 2 with tlsVersion 1
        /// and handshakeCount 2 makes no call.
        /// </summary>
        private async Task PreConnectCheckAsync()
        {
            bool useSsl = this.connectionState == 2;
            if (this.tlsVersion == 1) {
                useSsl = this.handshakeCount == 3;
            }

            if (useSsl) {
                await this.gQ();
            }
        }

        private async Task <bool> SetupSslAsync(int timeoutSeconds)
        {
            bool isSecure;
            this.gr();
            // True selects the internal ClientHandshake; false selects the platform SslConnection.
            isSecure = this.IsInternalSecurity();
            //Negotiate SSL.
            this.isLocked = true;
            IAsyncStreamReader session = null;
            // The platform path throws error 702 when the Defaults.A() check returns false.
            if (!isSecure && Defaults.A() == false) {
                throw new MailException(702, "Functionality not available on " + RuntimeInfo.GetFrameworkName() + ".");
            }
            if (!isSecure) {
                //Use platform-specific SSL implementation.
                session = new SslConnection(this.useSessionCache, this.compressionFlag, this.GetFragmentSize(), this.GetProviderName(), this.GetMinVersion(), this.verifiedFlag, this.maxVersion, this.legacyResumeFlag);
                ((SslConnection)session).SetAlpnProtocols(this.sessionTicket);
                ((SslConnection)session).SetVerificationOptions(this.tlsOptions);
                // A credential handle that is not a CredentialsHandle is discarded before the
                // platform session receives it.
                if (this.credentialHandle != null && !(this.credentialHandle is CredentialsHandle))
                    this.credentialHandle = null;
                this.FireSSLStatus("Using platform security API.");
            }
            else {
                //Use internal SSL implementation.
                session = new ClientHandshake(this.useSessionCache, this.GetMinVersion());
                ((ClientHandshake)session).SetVerifyPeers(this.sslEnabledFlag);
                ((ClientHandshake)session).SetSignatureHashList(this.signatureAlgorithms);
                ((ClientHandshake)session).SetCipherSuiteList(this.ecdheCurves);
                ((ClientHandshake)session).SetSignatureAlgorithms(this.allSignatureSchemes);
                ((ClientHandshake)session).SetSupportedGroups(this.allGroups);
                ((ClientHandshake)session).SetOfferedGroupNames(this.supportedGroups);
                ((ClientHandshake)session).SetAlpnProtocols(this.sessionTicket);
                ((ClientHandshake)session).SetEmptyKey(this.masterSecret);
                ((ClientHandshake)session).SetAllowWeakDh(this.resumableFlag);
                ((ClientHandshake)session).SetDhKeySize(this.maxMessageSize);
                ((ClientHandshake)session).Z(this.caBundlePaths);
                ((ClientHandshake)session).SetRecordLogging(this.handshakeFinished);
                ((ClientHandshake)session).G(this.sniName);
                ((ClientHandshake)session).SetSecureRenegotiation(this.tlsOptions);
                ((ClientHandshake)session).a(this.useSystemTrust);
                ((ClientHandshake)session).SetCaCertificatePath(this.clientAuthPolicy);
                ((ClientHandshake)session).SetKeyLogFile(this.clientCertName);
                // For the internal implementation, only an HttpProxySettings handle is kept.
                if (this.credentialHandle != null && !(this.credentialHandle is HttpProxySettings))
                    this.credentialHandle = null;
                this.FireSSLStatus("Using internal security API.");
            }
            ProxyConnection.Q(isSecure, this.allowedHosts);

            // These settings apply to both implementations. The target host is hostNameOverride
            // when useSessionCache is set and the override is non-empty, the remote host when it
            // is set and the override is empty, and the local host when useSessionCache is clear.
            session.SetStatusListener(this);
            session.SetClientCertificate(this.sslCertificate);
            session.SetVerifyCertificate(HasNoSession());
            session.SetCredentials(this.credentialHandle);
            session.SetLogSink(this.certValidator);
            session.SetProtocols(this.protocolFlags);
            //must set common name to host connected to. This prevents man-in-the-middle attacks.
            session.SetTargetHost(this.useSessionCache ? StringUtil.IsNullOrEmpty(this.hostNameOverride) ? this.GetRemoteHost() : this.hostNameOverride : this.GetLocalHost());
            session.SetResumeSession(this.verifiedFlag);
            // The chain-info flag comes from sessionAllowed for the internal implementation but
            // from legacyResumeFlag for the platform one.
            session.SetReturnChainInfo(isSecure ? this.sessionAllowed : this.legacyResumeFlag);
            session.SetCertificateName(this.allowedHosts);
            session.SetAllowRenegotiation(this.keyUpdateFlag);
            session.SetCaCertificatePath(this.clientAuthPolicy);
            await this.connection.AttachTransformAsync(session);

            // With a zero or negative timeout the method returns true at once, without waiting and
            // leaving tlsExtensions unchanged.
            if (timeoutSeconds > 0) {
                // The deadline is the current Clock.a() reading plus timeoutSeconds times 1000,
                // and each poll is given the remaining difference.
                long deadlineTicks = Clock.a() + timeoutSeconds * 1000;
                int previousState = this.connectionState;
                // The loop exits only when handshakeCount reaches 3 or connectionState changes
                // from its value at entry.
                while (this.handshakeCount != 3 && this.connectionState == previousState) {
                    //wait at most the timeout period
                    await this.PollAsync((int)(deadlineTicks - Clock.a()));
                }

                // A state of 0 or 3 after waiting counts as failure. The session's own held error
                // is rethrown if present; otherwise a generic 32000 error is thrown.
                if (this.connectionState == 0 || this.connectionState == 3) {
                    if (!isSecure) {
                        SslConnection platformSession;
                        platformSession = (SslConnection)session;
                        if (platformSession.GetHeldError() != null) {
                            throw platformSession.GetHeldError();
                        }

                    }
                    else {
                        ClientHandshake internalSession;
                        internalSession = (ClientHandshake)session;
                        if (internalSession.cdk != null) {
                            throw internalSession.cdk;
                        }

                    }

                    throw new MailException(32000, "Remote host disconnected during SSL negotiation.");
                }

                //Update SecurityInfo property.
                if (!isSecure) {
                    this.tlsExtensions = ((SslConnection)session).GetSynchronizeEvents();
                }
                else {
                    this.tlsExtensions = ((ClientHandshake)session).GetSelectedAlpn();
                }

            }

            // Every path that does not throw returns true.
            return true;
        }

        private async Task FirewallCompleteAsync()
        {
            // A firewall message is logged first when EU() is true. The remote-host message is
            // always logged before continuing into ReconnectAsync.
            this.UpdateInputTimestamp();
            if (this.EU()) {
                this.h("Firewall connection complete.", (MailException)null);
            }

            this.h("Remote host connection complete.", (MailException)null);
            await this.ReconnectAsync();
        }

        private async Task ReconnectAsync()
        {
            try {
                try {
                    // the connect's caller waits until reading is set as the owner asks (at the end), as for TLS
                    this.isLocked = true;
                    // Receiving stays off while the handshake is set up and is turned back on at
                    // the end.
                    await this.connection.SetReceivingAsync(false);
                    bool retry = true;
                    // The timeout is Timeout when StartTicks is non-zero, otherwise 20, and a
                    // positive ConnectAsync() result overrides either. For example, StartTicks 0
                    // with ConnectAsync() returning 0 gives 20, passed to SetupSslAsync as
                    // seconds.
                    int timeout = this.StartTicks != 0L ? this.Timeout : 20;
                    if (this.ConnectAsync() > 0) {
                        timeout = this.ConnectAsync();
                    }

                    // effectiveVersion 1 negotiates TLS at once, and 2 does so only on the second
                    // pass. Any other value skips TLS but still runs the completion below.
                    switch (this.effectiveVersion)
                    {
                        case 1:
                            retry = await this.SetupSslAsync(timeout);
                            break;
                        case 2:
                            switch (this.handshakeCount)
                            {
                                case 1:
                                    // The first pass under version 2 only advances handshakeCount
                                    // to 2, sets CRLF line endings and resumes receiving.
                                    // Returning here skips dF, while the finally block still
                                    // clears isLocked.
                                    this.handshakeCount = 2;
                                    this.connection.SetEol(Defaults.CrLfBytes);
                                    await this.connection.SetReceivingAsync(true);
                                    return;
                                case 2:
                                    retry = await this.SetupSslAsync(timeout);
                                    break;
                            }
                            break;
                    }

                    // SetupSslAsync only returns true or throws, so this completion runs on every
                    // path that neither returns early nor throws. That includes a handshakeCount
                    // other than 1 or 2 under version 2.
                    if (retry) {
                        this.gV();
                        await this.dF(null);
                        // Receiving is restored to isEnabled rather than forced on.
                        await this.connection.SetReceivingAsync(this.isEnabled);
                    }
                }
                catch (System.Exception cs) {
                    // Any failure is recorded, then reported to dF with the held error, and
                    // RunSessionAsync(false, false) is attempted with a further MailException
                    // ignored.
                    this.V(cs);
                    await this.dF(this.GetHeldError());
                    try {
                        await this.connection.RunSessionAsync(false, false);
                    }
                    catch (MailException) { }
                }
            }
            finally {
                // isLocked is cleared on every exit, including the early return and failures.
                this.isLocked = false;
            }
        }

    }
}
