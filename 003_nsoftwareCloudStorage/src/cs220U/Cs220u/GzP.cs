namespace cs220U
{
    using System;
    using System.Collections;

    /// <summary>
    ///     This class, which descends from GCN, is tied to a control that can be active.
    ///     This class handles the connections to a remote server on behalf
    ///     of the control. It can send and receive messages. Sending messages is mostly 
    ///     a pass-through operation. Messages that come back are reassembled
    ///     and handed to the owner control.
    /// </summary>
    internal sealed class Gzp : GCN
    {
        /// <summary>Reference to owner control.</summary>
        private GzN owner;
        private Gze errorHandler;

        /// <summary>Hashtable of half-complete messages.</summary>
        private Hashtable pendingMessages = new Hashtable();

        /// <summary>Is Control Active flag.</summary>
        private bool isActive;

        public Gzp(object errorTarget, object settings, GzN ownerControl)
            : base(null, settings)
        {
            this.owner = ownerControl;
            if (errorTarget is Gze)
            {
                this.errorHandler = (Gze)errorTarget;
            }
        }

        public bool b()
        {
            return this.isActive;
        }

        public void t(bool active)
        {
            // Activating twice throws error 104, but deactivating again is allowed. Either way,
            // any half-received messages are discarded.
            if (this.b() && active)
            {
                throw new GFF(104, "Control is already Active.");
            }

            this.isActive = active;
            this.pendingMessages = new Hashtable();
            if (!active)
            {
                this.SetConnected(false);
            }
        }

        public void E(byte[] data, int length)
        {
            // Null or empty data sends nothing and opens no connection.
            if (data == null || length == 0)
            {
                return;
            }

            // Each message is framed with a 4-byte length prefix, so a 10-byte payload goes out as
            // 14 bytes.
            byte[] lengthPrefix = GFh.CK(length);
            data = GFh.Nw(lengthPrefix, data);
            length += 4;
            string remoteHost = this.owner.Nm();
            int remotePort = this.owner.NB();

            this.Xz(0);
            if (this.ii())
            {
                // An open connection is reused unless the owner's host or port has changed. In
                // that case it is closed and reopened to the new target.
                if (!this.ew().Equals(remoteHost) || !(this.es() == remotePort))
                {
                    this.SetConnected(false);
                    this.Js(remoteHost);
                    this.JA(remotePort);
                    this.SetConnected(true);
                }
            }
            else
            {
                this.ic(this.owner.No());
                this.iO(this.owner.NC());
                this.Js(remoteHost);
                this.JA(remotePort);
                this.SetConnected(true);
            }

            this.H(data, 0, length);
        }

        private void SetConnected(bool connected)
        {
            // The value 60 applies only while the connection state changes. The owner's value is
            // restored afterwards for later operations.
            base.XF(60);
            this.iB(connected);
            base.XF(this.owner.l());
        }

        /// <summary>
        ///     reassembles message on first connected client connection,
        ///     and passes it to the owner control when complete
        /// </summary>
        /// <param name="data">buffer to reassemble from</param>
        /// <param name="remoteHost">remote ip address</param>
        /// <param name="remotePort">remote port</param>
        private void ReassembleMessage(byte[] data, string remoteHost, int remotePort)
        {
            /* set up key and look up the pending buffer */
            string key = remoteHost + ":" + remotePort;
            // Buffers are keyed by "host:port", so bytes from different endpoints never mix.
            GFd buffer;
            if (!this.pendingMessages.ContainsKey(key))
            {
                buffer = new GFd();
                GFC.M(this.pendingMessages, key, buffer);
            }
            else
            {
                buffer = (GFd)GFC.r(this.pendingMessages, key);
            }

            /* copy bytes into buffer */
            buffer.u(data);

            /* continue to reconstruct message if there are enough bytes */
            while (buffer.a() >= 4)
            {
                // One chunk may hold several messages or only part of one. With a prefix of 5 and
                // 9 bytes buffered, one message is delivered and the buffer empties. With a prefix
                // of 6, the loop waits for more bytes.
                int messageLength = GFh.f(buffer.S(), 0, 4);
                if (buffer.a() < messageLength + 4)
                {
                    break;
                }

                byte[] message = new byte[messageLength];
                Array.Copy(buffer.S(), 4, message, 0, messageLength);
                this.owner.ch(message, remoteHost, remotePort);
                // Dropping the message and its prefix puts the next prefix at offset 0.
                buffer.cL(0, messageLength + 4);
            }
        }

        public override void cL(int code, string description)
        {
        }

        public override void cR(byte[] data, bool endOfLine)
        {
            this.ReassembleMessage(data, this.ew(), this.es());
        }

        public override void cU(int code, string description)
        {
        }

        /// <summary>
        /// Errors go to the handler given at construction. If that object was not a Gze, they are
        /// dropped.
        /// </summary>
        public override void FireError(int code, string description)
        {

            /* pass everything back using this function */
            this.t(code, description);
        }

        public override void iw()
        {
        }

        public override void FireSSLStatus(string message)
        {
        }

        public override void FireSSLServerAuthentication(byte[] certificate, string certSubject, string certIssuer, string status, bool[] accept)
        {
        }

        public void t(int code, string description)
        {
            if (this.errorHandler != null)
            {
                this.errorHandler.E(code, description);
            }
        }
    }
}
