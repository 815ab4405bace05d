/*
 * Accepts TCP clients and filters them against a connection limit and allowed and blocked host
 * lists. Each accepted socket becomes a ClientConnection, registered in the Connections hashtable
 * under a generated string ID. HandleConnection copies the server's settings into the new
 * connection and queues it on the thread pool, where ProcessConnection starts it under the
 * connection's lock. The connection reports back through this class, which forwards events to the
 * owner when the owner implements IListPartEvents (connection, data, close, error) or ITlsEvents
 * (TLS status, authentication, certificate requests). Public send and close methods look
 * connections up by ID. GetBindExclusively tears everything down, using pendingClose and
 * Connections as shared bookkeeping. Settings are read and written as named entries through
 * GetProperty.
 */
using System;

using System.Collections;
using System.Globalization;
using System.Threading;
using System.Net.Sockets;

namespace BlobStorage 
{

    class ConnectionServer : TcpListenerBase
    {
        /// <summary>
        /// Compared with Connections.Count in HandleConnection and HasConnectionSlot; a client is
        /// admitted only while the count is strictly below this value.
        /// </summary>
        protected internal int MaxConnections = 100000;

        /// <summary>
        /// Set for the duration of GetBindExclusively, so a second shutdown call, concurrent or
        /// re-entrant, returns at once instead of running the teardown twice.
        /// </summary>
        private bool shuttingDown = false;

        protected internal bool IsActive = false;

        /// <summary>
        /// The owner cast to ITlsEvents; while null, SendStatus, SendSslAuthentication and
        /// SendSslCertRequest do nothing.
        /// </summary>
        protected internal ITlsEvents eventHandler = null;

        protected internal ISessionOwner connectionSettings = new ISessionOwner();

        private int preferredDhGroupBits = 2048;

        /// <summary>
        /// Maps connection ID strings to connection objects. Entries are added in HandleConnection
        /// and removed in OnConnectionClosed (nonzero code) or RemoveConnection.
        /// </summary>
        public Hashtable Connections = new Hashtable();
        /// <summary>
        /// IDs of connections that reported a close with code 0. GetBindExclusively waits until
        /// this list is at least as long as Connections, and RemoveConnection takes IDs out again.
        /// </summary>
        public ObjectList2 pendingClose = new ObjectList2();

        /// <summary>
        /// Handed to every new connection through Hx when it is accepted; IsListening returns it.
        /// </summary>
        private byte[] initialData = ProviderBase.EmptyBytes;
        private bool connectionFlag = false;

        private int logLevel = 0;

        private int timeout = 0;

        /// <summary>
        /// Default 0x0800 (2048). MaxLineLength and DefaultMaxLineLength both read and write this
        /// value, and each new connection receives it through HJ.
        /// </summary>
        private int lineLength = 0x0800;

        private int idleTimeout = 0;

        /// <summary>
        /// A value of "*", null or whitespace lets every client through IsClientAllowed.
        /// </summary>
        private string allowedHosts = "*";

        /// <summary>
        /// Empty means nobody is blocked; its getter and setter both lock SyncRoot.
        /// </summary>
        private string blockedHosts = "";

        /// <summary>
        /// The owner cast to IListPartEvents; every Raise method checks it for null, so without
        /// such an owner these events are dropped.
        /// </summary>
        private IListPartEvents listEvents = null;
        //End of member variables

        //Constructor	
        public ConnectionServer(Object owner, Object options):base(owner, options)
        {
            if (owner is IListPartEvents)
            {
                this.listEvents = (IListPartEvents)owner;
            }
            // Defaults are restored first; the TLS calls below run only when the owner also
            // implements ITlsEvents.
            this.ResetState();
            if (owner is ITlsEvents)
            {
                this.eventHandler = (ITlsEvents)owner;
                this.ag(false);
                try
                {
                    // A MailProtocolException from aN(3) is swallowed, so construction still
                    // succeeds.
                    this.aN(3);
                }
                catch (MailProtocolException)
                {
                }
            }
        }

        /// <summary>
        /// Disposal returns every setting handled by ResetState to its default.
        /// </summary>
        public override void OnDispose()
        {
            this.ResetState();
        }

        /// <summary>
        /// Restores settings to their defaults and replaces Connections and pendingClose with new
        /// empty collections rather than clearing the old ones.
        /// </summary>
        private void ResetState()
        {
            this.MaxConnections = 100000;
            this.shuttingDown = false;
            this.IsActive = false;
            this.connectionSettings = new ISessionOwner();
            this.preferredDhGroupBits = 2048;
            this.Connections = new Hashtable();
            this.pendingClose = new ObjectList2();
            this.initialData = ProviderBase.EmptyBytes;
            this.connectionFlag = false;
            this.logLevel = 0;
            this.timeout = 0;
            this.lineLength = 0x0800;
            this.Kv(0);
            // The vK and va calls are made only when the OS major version is 6 or higher.
            if (!(EnvironmentInfo.GetOsMajorVersion() < 6))
            {
                this.vK(65536);
                this.va(16384);
            }
            base.UseDefaultLocalHost = false;
            this.raw = true;
        }

        public override void OnShutdown(bool disposing)
        {
            // With disposing set and the object not yet disposed, all connections are closed
            // through GetBindExclusively before the base class runs its own shutdown.
            if (disposing && !Disposed)
            {
                this.GetBindExclusively();
            }
            base.OnShutdown(disposing);
        }

        /// <summary>
        /// All send and close methods go through GetConnection, so an unknown ID throws error 126.
        /// </summary>
        public virtual void SendText(Object connectionId, String text)
        {
            ((ISslCertificateSettings)this.GetConnection(connectionId)).Hg(text);
        }

        public void SendBytes(Object connectionId, byte[] data)
        {
            ((ISslCertificateSettings)this.GetConnection(connectionId)).HC(data);
        }

        public void SendRaw(Object connectionId, byte[] data)
        {
            ((ISslCertificateSettings)this.GetConnection(connectionId)).Hf(data);
        }

        public virtual void SendEncoded(Object connectionId, String text)
        {
            // ByteSlicer.gs receives the text and GetCharset(), and its byte result goes out
            // through SendRaw.
            this.SendRaw(connectionId, ByteSlicer.gs(text, this.GetCharset()));
        }

        public virtual void CloseConnection(Object connectionId)
        {
            ((ISslCertificateSettings)this.GetConnection(connectionId)).KY(false);
        }

        /// <summary>
        /// Stops listening and closes every connection, blocking until the Connections table is
        /// empty. The shuttingDown flag, set under SyncRoot, makes overlapping calls return
        /// immediately.
        /// </summary>
        public virtual void GetBindExclusively()
        {
            lock (this.SyncRoot)
            {
                if (this.shuttingDown)
                {
                    return;
                }
                this.shuttingDown = true;
                try
                {
                    // A failure to stop listening is ignored, so the connections are still closed.
                    this.SetListening(false);
                }
                catch (MailProtocolException)
                {
                }
            }
            try
            {
                // Calls Kl repeatedly until at least as many connections have reported a code-0
                // close as there are entries in Connections.
                while (this.pendingClose.Count < PlatformUtil.GetDictionaryCount(this.Connections))
                    this.Kl();
                // Enumerates a clone because connections leave Connections while they close, which
                // would invalidate an enumerator over the live table.
                Hashtable snapshot = (Hashtable)this.Connections.Clone();
                IEnumerator keys = PlatformUtil.GetDictionaryKeyEnumerator(snapshot);
                while (keys.MoveNext())
                {
                    Object key = keys.Current;
                    Object connection = null;
                    lock (this.SyncRoot)
                    {
                        // Re-reads the live table under the lock; a connection that has already
                        // left it yields null and is skipped.
                        connection = PlatformUtil.GetDictionaryValue(this.Connections, key);
                    }
                    if (connection != null && connection is ISslCertificateSettings)
                    {
                        ((ISslCertificateSettings)connection).gp(false, false);
                    }
                }
                // Keeps calling Kl until every connection has been removed through
                // OnConnectionClosed or RemoveConnection.
                while (PlatformUtil.GetDictionaryCount(this.Connections) > 0)
                {
                    this.Kl();
                }
                this.pendingClose.Clear();
            }
            finally
            {
                // Cleared even if the teardown throws, so a later shutdown can still run.
                this.shuttingDown = false;
            }
        }

        /// <summary>
        /// KM and KX() are the setter and getter of IsActive.
        /// </summary>
        public override void KM(bool value)
        {
            this.IsActive = value;
        }

        public override bool KX()
        {
            return this.IsActive;
        }

        /// <summary>
        /// Handles one named setting. When entry.IsFlag() is true, the current value is returned as
        /// a string; otherwise the entry's value is applied and "" is returned. Names not listed
        /// here fall through to base.GetProperty.
        /// </summary>
        protected internal override String GetProperty(ConfigEntry entry)
        {
            if (entry.NameEquals("MaxConnections"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.GetMaxConnections();
                }
                this.SetMaxConnections(entry.AsInt());
            }
            else if (entry.NameEquals("MaxLineLength") || entry.NameEquals("DefaultMaxLineLength"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.GetLineLength();
                }
                this.SetLineLength(entry.AsInt());
            }
            else if (entry.NameEquals("PreferredDHGroupBits"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.preferredDhGroupBits;
                }
                this.preferredDhGroupBits = entry.AsInt();
            }
            else if (entry.NameEquals("SSLProvider"))
            {
                if (entry.IsFlag())
                {
                    return "" + Ha();
                }
                this.aP(entry.GetValue());
            }
            else if (entry.NameEquals("SSLCipherStrength"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.HS();
                }
                this.aZ(entry.AsInt());
            }
            else if (entry.NameEquals("SSLEnabledProtocols"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.Hf();
                }
                this.Ha(entry.AsInt());
            }
            else if (entry.NameEquals("SSLEnabledCipherSuites") || entry.NameEquals("DefaultSSLEnabledCipherSuites"))
            {
                // When ByteSlicer.pH reports false for the qualifier, the qualifier is taken as a
                // connection ID and the setting goes to that connection's SetSubject or
                // GetSubject. An unknown ID throws error 126. Otherwise the server-wide value is
                // used.
                if (!ByteSlicer.pH(entry.GetQualifier()))
                {
                    ClientConnection connection = (ClientConnection)this.GetConnection(entry.GetQualifier());
                    if (entry.IsFlag())
                        return connection.GetSubject();
                    connection.SetSubject(entry.GetValue());
                }
                else
                {
                    if (entry.IsFlag())
                        return this.Hi();
                    // The server-wide write uses the raw value rather than GetValue.
                    this.HK(entry.GetRawValue());
                }
            }
            else if (entry.NameEquals("SSLSecurityFlags"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.Hd();
                }
                this.HH(entry.AsInt());
            }
            else if (entry.NameEquals("SSLClientMode"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.aC();
                }
                this.ag(entry.AsBool());
            }
            else if (entry.NameEquals("KeepAlive"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.KR();
                }
                this.KX(entry.AsBool());
            }
            else if (entry.NameEquals("Linger"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.vH();
                }
                this.Hl(entry.AsBool());
            }
            else if (entry.NameEquals("DefaultConnectionTimeout"))
            {
                if (entry.IsFlag())
                {
                    return "" + this.GetTimeout();
                }
                this.SetTimeout(entry.AsInt());
            }
            else if (entry.NameEquals("AllowedClients"))
            {
                if (entry.IsFlag())
                    return this.AcceptLoop();
                this.SetAllowedHosts(entry.GetValue());
            }
            else if (entry.NameEquals("BlockedClients"))
            {
                if (entry.IsFlag())
                    return this.GetBlockedHosts();
                this.SetBlockedHosts(entry.GetValue());
            }
            else if (entry.NameEquals("DefaultIdleTimeout"))
            {
                if (entry.IsFlag())
                    return "" + this.GetIdleTimeout();
                this.SetIdleTimeout(entry.AsInt());
            }
            else if (entry.NameEquals("IdleTimeout"))
            {
                // Applies only per connection; without a qualifier it neither reads nor writes,
                // and the method returns "".
                if (!ByteSlicer.pH(entry.GetQualifier()))
                {
                    ISslCertificateSettings connection = this.GetConnection(entry.GetQualifier());
                    if (entry.IsFlag())
                        return "" + ((ITimeoutSettings)connection).a();
                    ((ITimeoutSettings)connection).m(entry.AsInt());
                }
            }
            else if ((entry.NameEquals("SSLNegotiatedVersion") || entry.NameEquals("SSLNegotiatedCipherEncAlg") || entry.NameEquals("SSLNegotiatedCipher") || entry.NameEquals("SSLNegotiatedCipherSuite") || entry.NameEquals("SSLNegotiatedKeySize") || entry.NameEquals("SSLNegotiatedKeyExchange") || entry.NameEquals("SSLNegotiatedKeyExchangeSize")) && entry.IsFlag())
            {
                // These names are read-only and per connection. A write falls through to
                // base.GetProperty, because the branch condition requires IsFlag, and a read
                // without a connection qualifier returns "".
                if (!ByteSlicer.pH(entry.GetQualifier()))
                {
                    ISslCertificateSettings connection = this.GetConnection(entry.GetQualifier());
                    return connection.ApplyConfig(entry.GetName());
                }
            }
            else
            {
                return base.GetProperty(entry);
            }
            // Reached after every write handled above, and after the qualifier-less IdleTimeout
            // and negotiated-value reads.
            return "";
        }

        /// <summary>
        /// Returns initialData, which HandleConnection passes to each new connection through Hx.
        /// </summary>
        public byte[] IsListening()
        {
            return this.initialData;
        }

        /// <summary>
        /// Returns connectionFlag, which SetListening2 sets and each new connection receives
        /// through ad.
        /// </summary>
        public bool StopListening()
        {
            return this.connectionFlag;
        }

        public void SetListening2(bool value)
        {
            this.connectionFlag = value;
        }

        /// <summary>
        /// Returns the allowed-hosts list; GetProperty uses it when AllowedClients is read.
        /// </summary>
        public String AcceptLoop()
        {
            return this.allowedHosts;
        }

        public void SetAllowedHosts(String hosts)
        {
            this.allowedHosts = hosts;
        }

        public String GetBlockedHosts()
        {
            lock (this.SyncRoot)
            {
                return this.blockedHosts;
            }
        }

        public void SetBlockedHosts(String hosts)
        {
            lock (this.SyncRoot)
            {
                this.blockedHosts = hosts;
            }
        }

        public int GetLogLevel()
        {
            return this.logLevel;
        }

        public virtual void SetLogLevel(int level)
        {
            this.logLevel = level;
            // pqj.Fg receives true for any positive level and false for zero or negative ones.
            pqj.Fg((level > 0));
        }

        public int GetTimeout()
        {
            return this.timeout;
        }

        public void SetTimeout(int value)
        {
            this.timeout = value;
        }

        public virtual int GetIdleTimeout()
        {
            return this.idleTimeout;
        }

        public virtual void SetIdleTimeout(int value)
        {
            this.idleTimeout = value;
        }

        public int GetLineLength()
        {
            return this.lineLength;
        }

        public void SetLineLength(int value)
        {
            this.lineLength = value;
        }

        /// <summary>
        /// True while one more client can be admitted under MaxConnections.
        /// </summary>
        protected internal override bool HasConnectionSlot()
        {
            return ((this.Connections.Count < this.MaxConnections));
        }

        /// <summary>
        /// The activation checks run only when enabling and aY() is true; disabling always goes
        /// straight to the base class.
        /// </summary>
        public override void SetListening(bool enable)
        {
            if (enable && this.aY())
            {
                // Without a certificate from aB(), activation fails with error 282 before
                // base.SetListening runs.
                if (this.aB() == null)
                {
                    String message = "A valid certificate is required before the server can be activated.";
                    throw (new MailProtocolException(282, message));
                }
                else if (this.psc == 1 && (this.Hf() & 12288) == 12288)
                {
                    // Reached when psc is 1 and both bits of mask 12288 (0x1000 and 0x2000) are
                    // set in Hf(); activation then fails with error 202 unless SH() returns true.
                    if (!this.SH())
                    {
                        throw (new MailProtocolException(202, "TLS1.3 is not supported on the current version of Windows."));
                    }
                }
                // ISslCertificateSettings.gw receives IsStateDirty() and Hi() only after all
                // checks have passed.
                ISslCertificateSettings.gw(this.IsStateDirty(), this.Hi());
            }
            base.SetListening(enable);
        }

        /// <summary>
        /// Decides whether to take a new socket and, if so, builds and starts its connection; the
        /// return value reports the final decision.
        /// </summary>
        protected internal override bool HandleConnection(System.Net.Sockets.Socket socket)
        {
            // A one-element array, so OnConnectionRequest handlers can overwrite the decision. It
            // starts true only if a slot is free, the address is not blocked and the address is
            // allowed. Because of &&, once one check fails the later ones, including their DNS
            // lookups, are skipped.
            bool[] accept = { Connections.Count < MaxConnections };
            accept[0] = accept[0] && !this.IsClientBlocked(PlatformUtil.GetRemoteAddress(socket));
            accept[0] = accept[0] && this.IsClientAllowed(PlatformUtil.GetRemoteAddress(socket));
            // The owner sees the request even when the checks already rejected it, and can still
            // accept it by setting accept[0] to true.
            this.OnConnectionRequest(PlatformUtil.GetRemoteAddress(socket), PlatformUtil.GetRemotePort(socket), accept);
            if (accept[0])
            {
                // The ID joins the socket's hash code and Clock2.J() into the string key used for
                // Connections and for every later lookup.
                String connectionId = socket.GetHashCode().ToString() + Clock2.J();
                // Each setting below is copied from the server at accept time, so the connection
                // starts with the server's values as they are at that moment.
                ISslCertificateSettings connection = this.CreateConnection(socket, connectionId);
                connection.H(false);
                connection.Kv(this.GetLogLevel());
                connection.W(this.GetTimeout());
                connection.Hx(this.IsListening());
                connection.ad(this.StopListening());
                connection.HJ(this.GetLineLength());
                connection.Hl(this.vH());
                connection.HP(this.vS());
                connection.HB(this.vi());
                connection.KX(this.KR());
                connection.va(this.vm());
                connection.vK(this.vd());
                connection.af(this.aQ());
                connection.vH(this.vQ());
                connection.SetCharsetMode(this.GetCharsetMode());				
				connection.SetCharset(this.GetCharset());
                ((ITimeoutSettings)connection).P(((ITimeoutSettings)this).H());
                connection.y(base.r());
                connection.HZ(this.vf());
				connection.m(this.Q());
                connection.L(pow);
                connection.aR(this.HK());
                connection.aZ(this.HS());
                connection.HK(this.Hi());
                connection.Ha(this.Hf());
                connection.x(this.U());
                connection.P(this.B());
                connection.J(this.P());
                connection.U(this.J());
                connection.HH(this.Hd());
                connection.at(this.ag());
                connection.aN(this.aU());
                connection.aR(this.HK());
                connection.ag(false);
                connection.al(this.aB());
                connection.B(this.Z());
                connection.KM(this.KX());
                connection.aO(this);
                connection.aU(this.aJ());
                // The PreferredDHGroupBits setting reaches each connection through prg.
                connection.prg = this.preferredDhGroupBits;
                ((ITimeoutSettings)connection).m(this.GetIdleTimeout());
                connection.aY(this.aE());
                connection.f(this.f());
                connection.Z(this.aK());
                connection.aS(this.af());
                connection.ai(this.ad());
                connection.aE(this.aZ());
                // Registered before the work item is queued, so GetConnection and the event
                // handlers can already resolve the ID once the connection starts running.
                PlatformUtil.SetDictionaryValue(this.Connections, connectionId, connection);
                // Startup runs on a pool thread, leaving the accepting thread free for the next
                // client.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.ProcessConnection), connection);
            }
            return accept[0];
        }

        /// <summary>
        /// Runs on a thread-pool thread: applies the server's culture names to this thread, then
        /// starts the connection with gp(true, false) while holding the connection's sync root.
        /// </summary>
        protected internal virtual void ProcessConnection(Object state)
        {
            try
            {
                // Each culture name is applied only when ByteSlicer.pH reports false for it. An
                // invalid name makes CultureInfo throw; the empty catch absorbs this, skipping any
                // culture not yet set, and the connection still starts.
                if (!ByteSlicer.pH(base.r()))
                {
                    Thread.CurrentThread.CurrentUICulture =
                        new System.Globalization.CultureInfo(base.r());
                }
                if (!ByteSlicer.pH(((ITimeoutSettings)this).H()))
                {
                    Thread.CurrentThread.CurrentCulture =
                        new System.Globalization.CultureInfo(((ITimeoutSettings)this).H());
                }
            }
            catch (Exception exception)
            {

            }
            ClientConnection connection = (ClientConnection)state;
            lock (connection.GetSyncRoot())
            {
                connection.gp(true, false);
            }
        }

        /// <summary>
        /// Overridable factory. The default gives the new connection the server's SyncRoot and
        /// hands it connectionSettings through Hv.
        /// </summary>
        protected internal virtual ISslCertificateSettings CreateConnection(System.Net.Sockets.Socket socket, String connectionId)
        {
            ClientConnection connection = new ClientConnection(this, socket, this.SyncRoot, connectionId);
            connection.Hv(this.connectionSettings);
            return connection;
        }

        public void SetMaxConnections(int value)
        {
            lock (this.SyncRoot)
            {
                this.MaxConnections = value;
            }
        }

        public int GetMaxConnections()
        {
            lock (this.SyncRoot)
            {
                return this.MaxConnections;
            }
        }

        /// <summary>
        /// Reads under SyncRoot. An unknown or already removed ID throws MailProtocolException 126
        /// instead of returning null.
        /// </summary>
        protected internal ISslCertificateSettings GetConnection(Object connectionId)
        {
            Object connection = null;
            lock (this.SyncRoot)
            {
                connection = PlatformUtil.GetDictionaryValue(this.Connections, connectionId);
            }
            if (connection == null)
            {
                throw (new MailProtocolException(126, "Invalid connectionID."));
            }
            return (ISslCertificateSettings)connection;
        }

        public bool IsDnsName(String host)
        {			
			if (host.Contains(":"))
				return false;
			else
			{
				for (int index = 0; index < host.Length; index++)
				{
					if (((host[index] >= 'a' && host[index] <= 'z') || (host[index] >= 'A' && host[index] <= 'Z')) || (host[index] == '-'))
					{
						return true;
					}
                }
                return false;
			}
        }

        public bool IsClientAllowed(String address)
        {
            if (!(this.allowedHosts != null && !this.allowedHosts.Equals("*")) || this.allowedHosts.Trim().Equals(""))
                return true;
            String[] hosts = ByteSlicer.gM(this.allowedHosts, ",");
            for (int index = 0; index < hosts.Length; index++)
            {
                String host = hosts[index].Trim();
                if (TUC.r(address, host))
                    return true;
                if (this.IsDnsName(host))
                {
                    String[] resolved = PlatformUtil.GetHostAddressStrings(host);
                    for (int position = 0; position < resolved.Length; position++)
                    {
                        if (resolved[position].ToString().Equals(address))
                            return true;
                    }
                }
            }
            return false;
        }

		/// <summary>
		/// Same matching as IsClientAllowed, but an empty list (per ByteSlicer.pH) blocks nobody,
		/// and the list is read under SyncRoot.
		/// </summary>
		public bool IsClientBlocked(String address)
		{
			String blocked = this.GetBlockedHosts();
			if (ByteSlicer.pH(blocked))
				return false;
			String[] hosts = ByteSlicer.gM(blocked, ",");
            for (int index = 0; index < hosts.Length; index++)
            {
                String host = hosts[index].Trim();
                if (TUC.r(address, host))
                    return true;
                if (this.IsDnsName(host))
                {
                    String[] resolved = PlatformUtil.GetHostAddressStrings(host);
                    for (int position = 0; position < resolved.Length; position++)
                    {
                        if (resolved[position].ToString().Equals(address))
                            return true;
                    }
                }
            }
			return false;
		}

		/// <summary>
		/// accept is the array HandleConnection reads afterwards, so the listener's value in
		/// accept[0] decides the outcome.
		/// </summary>
		protected internal virtual void OnConnectionRequest(String address, int port, bool[] accept)
		{
			if (this.listEvents != null)
			{
				this.listEvents.D(address, port, accept);
			}
		}

		/// <summary>
		/// Called by ClientConnection.NotifyError; IDs not in Connections are ignored. Code 0 marks
		/// the connection as pending close and leaves it in Connections. A nonzero code removes it
		/// once the event has been raised.
		/// </summary>
		public void OnConnectionClosed(Object connectionId, int code, String description)
		{
			if (this.Connections.ContainsKey(connectionId))
			{
				if (code == 0)
				{
					this.pendingClose.Add(connectionId);
				}
				// Raised before any removal, so a handler can still look the connection up.
				this.RaiseConnectionClosed((String)connectionId, code, description);
				if (code != 0 && this.Connections.ContainsKey(connectionId))
				{
					this.Connections.Remove(connectionId);
				}
			}
		}

		protected internal virtual void RaiseConnectionClosed(String connectionId, int code, String description)
		{
			if (this.listEvents != null)
			{
				this.listEvents.n(connectionId, code, description);
			}
		}

		public void DataReceived(Object connectionId, byte[] data, bool isEndOfLine)
		{
			this.RaiseDataReceived((String)connectionId, data, isEndOfLine);
		}

		protected internal virtual void RaiseDataReceived(String connectionId, byte[] data, bool isEndOfLine)
		{
			if (this.listEvents != null)
			{
				this.listEvents.o(connectionId, data, isEndOfLine);
			}
		}

		/// <summary>
		/// Called by ClientConnection.NotifyStatus: raises the error event, then removes the ID
		/// from both pendingClose and Connections under SyncRoot. This is one of the removals
		/// GetBindExclusively waits for.
		/// </summary>
		public void RemoveConnection(Object connectionId, int code, String description)
		{
			if (this.Connections.ContainsKey(connectionId))
			{
				this.RaiseConnectionError((String)connectionId, code, description);
				lock (this.SyncRoot)
				{
					if (this.pendingClose.Contains(connectionId)) this.pendingClose.k(connectionId);
					this.Connections.Remove(connectionId);
				}
			}
		}

		protected internal virtual void RaiseConnectionError(String connectionId, int code, String description)
		{
			if (this.listEvents != null)
			{
				this.listEvents.e(connectionId, code, description);
			}
		}


        public void OnConnected(Object connectionId)
        {
            this.RaiseConnectionEstablished((String)connectionId);
        }

		public virtual void RaiseConnectionEstablished(String connectionId)
		{
			if (this.listEvents != null)
			{
				this.listEvents.l(connectionId);
			}
		}

		public void OnError(Object connectionId, int code, String description)
		{
			this.RaiseError((String)connectionId, code, description);
		}

		protected internal virtual void RaiseError(String connectionId, int code, String description)
		{
			if (this.listEvents != null)
			{
				// The description is prefixed with the connection ID, so ID "0" and "timeout"
				// become "0: timeout".
				this.listEvents.q(connectionId, code, connectionId + ": " + description);
			}
		}

		/// <summary>
		/// Errors not tied to a connection use "0" as the connection ID.
		/// </summary>
		public override void FireError(int code, String description)
		{
			this.RaiseError("0", code, description);
		}

        /// <summary>
        /// The connection ID is passed as sourceId; nothing happens without an ITlsEvents owner.
        /// </summary>
        public virtual void SendStatus(Object connectionId, String message)
        {
            if (this.eventHandler != null)
            {
                this.eventHandler.NotifyStatusText((String)connectionId, message);
            }
        }

        /// <summary>
        /// The accept array is handed to the owner unchanged, so its answer flows back to the
        /// connection that asked.
        /// </summary>
        public virtual void SendSslAuthentication(Object connectionId, byte[] certificate, String subject, String issuer, String status, bool[] accept)
        {
            if (this.eventHandler != null)
            {
                this.eventHandler.FireSslAuthentication((String)connectionId, certificate, subject, issuer, status, accept);
            }
        }

        public virtual void SendSslCertRequest(Object connectionId, String info, String details, int[] types, String[] items, String[] values, String[] extra)
        {
            if (this.eventHandler != null)
            {
                this.eventHandler.FireSslCertRequest((String)connectionId, info, details, types, items, values, extra);
            }
        }

        /// <summary>
        /// After the base class applies the value, it is pushed to each connection in a snapshot of
        /// Connections whose ITimeoutSettings.a() is above zero; a() is the value the IdleTimeout
        /// entry reads. Connections at 0 are left alone.
        /// </summary>
        internal override void ApplyTimeout(int value)
        {
            base.ApplyTimeout(value);
            Hashtable snapshot = (Hashtable)this.Connections.Clone();
			System.Collections.IEnumerator keys = PlatformUtil.GetDictionaryKeyEnumerator(snapshot);
			while (keys.MoveNext())
			{
				Object key = keys.Current;
				ISslCertificateSettings connection = (ISslCertificateSettings)PlatformUtil.GetDictionaryValue(snapshot, key);
				if (connection != null && ((ITimeoutSettings)connection).a() > 0)
				{
					connection.ApplyTimeout(value);
				}
			}
		}
    }
}
