/*
 * Opens a password-authenticated SSH connection to one host and runs commands on it or reads its
 * version string. The constructor only builds the ConnectionInfo. Connect must run before
 * SendCommandConnected, because it creates the shared _sshClient that the command method checks
 * for. GetHostVersion opens its own short-lived client from the same ConnectionInfo. Every client
 * passes host key checks to KnownHosts.Check.
 */
using Renci.SshNet;
using System;

namespace ZenneTo
{
    class SSHFunctions : IDisposable
    {
        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            Dispose(true);
            // tell the GC that the Finalize process no longer needs
            // to be run for this object.
            GC.SuppressFinalize(this);
        }

        public Renci.SshNet.ConnectionInfo _connectionInfo;
        /// <summary>
        /// Null until Connect runs, and replaced by a new client on each Connect call.
        /// </summary>
        public Renci.SshNet.SshClient _sshClient;
        /// <summary>
        /// Set on the first Dispose so that later calls return at once.
        /// </summary>
        private bool disposed = false;

        public SSHFunctions(string host, string user, string password)
        {
            _connectionInfo = new Renci.SshNet.ConnectionInfo(host, user, new AuthenticationMethod[]
                                    {
                                        new PasswordAuthenticationMethod(user, password)
                                    });
        }

        /// <summary>
        /// disposing is true from Dispose() and false from the finalizer, where only the flag is
        /// set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                _connectionInfo = null;
                // Only disconnects; the client object stays referenced.
                if (_sshClient != null && _sshClient.IsConnected)
                    _sshClient.Disconnect();
            }

            disposed = true;
        }

        ~SSHFunctions() { Dispose(false); }

        public bool Connect()
        {                                                
            try
            {                                                         
                _sshClient = new SshClient(_connectionInfo);
                // Subscribed before Connect so the handler sees the server key during the
                // handshake.
                _sshClient.HostKeyReceived += KnownHosts.Check;
                _sshClient.Connect();                
                return _sshClient.IsConnected;
            }
            catch (Exception)
            {
                // Any exception from creating the client or from the handshake becomes false
                // instead of propagating.
                return false;
            }            
        }

        /// <summary>
        /// Reports through result, with "OK|" followed by the command output, or "ERR|" followed by
        /// the reason, so one string carries both the status and the text.
        /// </summary>
        public void SendCommandConnected(string cmd, ref string result)
        {
            try
            {
                if (_sshClient != null && _sshClient.IsConnected)
                {
                    SshCommand x = _sshClient.CreateCommand(cmd);
                    x.Execute();
                    result = "OK|" + x.Result;
                }
                else
                    result = "ERR|Client not connected";
            }
            catch (Exception ex)
            {
                GlobalVar.LogController.WriteError("ERCRED", "SSH error: " + ex.Message, "");
                result = "ERR|" + ex.Message;
            }
        }

        public string GetHostVersion()
        {
            string ret = "";
            // Uses a separate client that is disposed at the end of the block and leaves
            // _sshClient untouched. Unlike Connect, connection exceptions propagate to the caller.
            // The result is "" when the client does not end up connected.
            using (SshClient ssh = new SshClient(_connectionInfo))
            {
                ssh.HostKeyReceived += KnownHosts.Check;
                ssh.Connect();
                if (ssh.IsConnected)
                {
                    ret = ssh.ConnectionInfo.ServerVersion;
                }                
            }
            return ret;
        }
    }
}
