/*
 * Abstract TCP listener: Ns(true) resolves the local address, creates and configures a socket, and
 * binds it, optionally trying ports from a range. It then starts thread g on f and spins until f
 * sets R. f accepts connections and hands each one to the subclass through NC and No; W closes the
 * socket and signals omw to stop. R, g and serverSocket are shared between the caller and the
 * accept thread and are read and written under the omw lock in most places.
 */
namespace cs220J {
    internal abstract class XzB : XCK {
        public System.Threading.Thread g=null;
        private System.Net.Sockets.Socket serverSocket=null;
        protected internal bool F=true;
        protected internal int B=0;
        protected internal bool R=false;
        protected internal bool E=false;
        protected internal bool J=false;
        private string portRange="";
        private int currentPort=-1;
        private bool useBackgroundThread=false;
        internal XzB(object owner, object context) : base(owner, context) {
        }
        /// <summary>
        /// Exclusive binding is exposed twice: BindExclusively maps straight to F, and
        /// ShareLocalPort is its inverse. ServerSocketHandle can only be read, and
        /// UseBackgroundThread takes effect when the next accept thread is created.
        /// </summary>
        protected internal override string Fh(XOi setting) {
            if (setting.d("BindExclusively")) {
                if (setting.U()) {
                    return X().ToString() ?? "";
                }
                this.U(setting.e());
            } else if (setting.d("ShareLocalPort")) {
                if (setting.U()) {
                    return (X() ? "false" : "true");
                }
                this.U(!setting.e());
            } else if (setting.d("ServerSocketHandle") && setting.U()) {
                return (serverSocket != null && serverSocket.Handle!=System.IntPtr.Zero) ? serverSocket.Handle.ToString() : "";
            } else if (setting.d("UseBackgroundThread")) {
                if (setting.U()) {
                    return useBackgroundThread.ToString() ?? "";
                }
            
                useBackgroundThread = setting.e();
            } else {
                return base.Fh(setting);
            }
            return "";
        }
        /// <summary>
        /// Port and host changes are refused while listening, because the socket is already bound.
        /// </summary>
        public override void to(int port) {
            lock(omw) {
                if (R) {
                    throw new XOr(106, "Cannot change LocalPort when Listening is true.");
                }
                base.to(port);
            }
        }
        public override void ts(string host) {
            lock(omw) {
                if (R) {
                    throw new XOr(107, "Cannot change LocalHost when Listening is true.");
                }
                oom=host;
                ooo.tN(XOV.W(host));
            }
        }
        /// <summary>
        /// While listening, the answer comes from the bound socket, not the configured value.
        /// </summary>
        public override int tF() {
            lock(omw) {
                return (R) ? XOj.O(serverSocket) : base.tF();
            }
        }
        /// <summary>
        /// Order of precedence: the listening socket, then the configured host, then T() when E is
        /// set, otherwise empty.
        /// </summary>
        public override string tE() {
            lock(omw) {
                if (R) {
                    return XOj.i(serverSocket);
                }
                if (oom!=null && oom.Length>0) {
                    return oom;
                }
                if (E) {
                    return T();
                }
                return "";
            }
        }
        protected internal virtual string T() {
            return XOj.p();
        }
        public void U(bool exclusive) {
            F=exclusive;
        }
        public bool X() {
            return F;
        }
        public bool V() {
            return R;
        }
        /// <summary>
        /// Calling with true while already listening stops the old socket first, so this call
        /// restarts the listener.
        /// </summary>
        public virtual void Ns(bool listen) {
            if (listen) {
                if (R) {
                    c();
                }
                this.tK();
                if (eu() == 1 || eu() == 0) {
                    if (eF() == null) {
                        string message = "A valid certificate is required before the server can be activated.";
                        throw new XOr(282, message);
                    }
                    XCK.X(((XOh)this).l(), this.rn());
                }
                System.Net.IPAddress address=null;
                string host=tE();
                int port=tF();
                System.Exception error=null;
                try {
                    address= (ee()) ? System.Net.IPAddress.IPv6Any : System.Net.IPAddress.Any;
                    if (host.Length>0) {
                        // A literal IP address is used directly; a name is resolved through DNS.
                        // From the result, the first address in the family chosen by ee() is
                        // preferred, or else the first address returned.
                        System.Net.IPHostEntry entry = (!System.Net.IPAddress.TryParse(host.Trim(), out address)) ? System.Net.Dns.GetHostEntry(host) : null;
                        if (entry!=null && entry.AddressList.Length!=0) {
                            address=entry.AddressList[0];
                            for (int i=0; i<entry.AddressList.Length; i++) {
                                if (entry.AddressList[i].AddressFamily == ((ee()) ? System.Net.Sockets.AddressFamily.InterNetworkV6 : System.Net.Sockets.AddressFamily.InterNetwork))  {
                                    address=entry.AddressList[i];
                                    break;
                                }
                            }
                        }
                    }
                    serverSocket=new System.Net.Sockets.Socket(address.AddressFamily,System.Net.Sockets.SocketType.Stream,System.Net.Sockets.ProtocolType.Tcp);
                } catch (System.Exception ex) {
                    serverSocket=null;
                    error=ex;
                }
                try {
                    // If creation failed and no host was given, a second attempt uses YtK.G() when
                    // J is set.
                    if (serverSocket==null && (host==null || host.Length==0)) {
                        if (J) {
                            address=YtK.G();
                            serverSocket=new System.Net.Sockets.Socket(address.AddressFamily,System.Net.Sockets.SocketType.Stream,System.Net.Sockets.ProtocolType.Tcp);
                        } 
                    }
                } catch (System.Exception ex) {
                    serverSocket=null;
                    error=ex;
                }
                if (serverSocket==null) {
                    string message="Could not create server socket";
                    if (error!=null) {
                        message=message+": "+XOr.i(error);
                    } else {
                        message+=".";
                    }
                    // Socket errors keep their code through XOr.W; other failures use 0.
                    throw new XOr(((error is System.Net.Sockets.SocketException)?XOr.W(error):0),message);
                }
                try {
                    try {
                        // For IPv6 addresses with er() equal to 2, IPv6Only is turned off so the
                        // socket also accepts IPv4.
                        if (address.AddressFamily==System.Net.Sockets.AddressFamily.InterNetworkV6 && er()==2) {
                            serverSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IPv6,System.Net.Sockets.SocketOptionName.IPv6Only, false);
                        }
                    } catch (System.Exception) {
                    }
                    try {
                        // ExclusiveAddressUse is set only when the Mono runtime type is absent.
                        if (System.Type.GetType("Mono.Runtime", false) == null) {
                            serverSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,System.Net.Sockets.SocketOptionName.ExclusiveAddressUse,(F)?1:0);
                        }
                    } catch (System.TypeLoadException) {
                        // in case we're on Mono...
                    }
                    // ReuseAddress is set to the opposite of F, and is changed only when it does
                    // not already match.
                    bool reuseDisabled=((int)serverSocket.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,System.Net.Sockets.SocketOptionName.ReuseAddress) == 1) ? false : true;
                    if (reuseDisabled!=F) {
                        serverSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,System.Net.Sockets.SocketOptionName.ReuseAddress,F ? 0 : 1);
                    }
                } catch (System.Exception ex) {
                    serverSocket=null;
                    string message="Could not configure server socket: "+XOr.i(ex);
                    throw new XOr(((ex is System.Net.Sockets.SocketException)?XOr.W(ex):0),message);
                }
                if (portRange!=null && portRange.Length>0) {
                    currentPort=NextPort(portRange,currentPort);
                    port=currentPort;
                }
                // firstPort marks where the range walk began, so a full cycle back to it ends the
                // retries.
                int firstPort=currentPort;
                while (true) {
                    try {
                        // On a failed bind the next port from the range is tried, with an error
                        // fired for each failure. Retries stop when there is no range, NextPort
                        // returns -1 or the walk returns to firstPort. Without a range, the first
                        // failure throws. The backlog defaults to 50 when B is 0.
                        serverSocket.Bind(new System.Net.IPEndPoint(address, port));
                        serverSocket.Listen(B==0 ? 50 : B);
                        currentPort=port;
                    } catch (System.Exception ex) {
                        int code=XOr.W(ex);
                        string message="Could not bind server socket: "+XOr.i(ex);
                        if (portRange==null || portRange.Length==0 || (currentPort = NextPort(portRange, currentPort)) == -1) {
                            serverSocket=null;
                            throw new XOr(code,message);
                        }
                        if (currentPort== firstPort) {
                            serverSocket=null;
                            throw new XOr(code,message);
                        }
                        port=currentPort;
                        FireError(code,message);
                        continue;
                    }
                    break;
                }
                try {
                    g=new System.Threading.Thread(f);
                    g.IsBackground=this.useBackgroundThread; 
                    g.Start();
                    // The accept thread sets R as its first step, so this loop waits until the
                    // thread is actually running.
                    while (!R) {
                        this.FZ(1);
                    }
                } catch (XOr ex) {
                    c();
                    throw ex;
                }
            } else if (R) {
                c();
            }
        }
        /// <summary>
        /// Returns the port after previous within comma-separated ranges, wrapping to the first
        /// one. For "8000-8002,9000": -1 gives 8000, 8000 gives 8001, 8002 gives 9000, and 9000
        /// wraps to 8000. A trailing "-" means up to 65535, unparsable items are skipped, and an
        /// empty list gives -1.
        /// </summary>
        private static int NextPort(string ranges, int previous) {
            string[] items=XOV.l(ranges, ",", true);
            int first=-1;
            int i=0;
            while (i<items.Length) {
                if (items[i].Length==0) {
                    i++;
                    continue;
                }
                if (items[i].Trim().EndsWith("-", System.StringComparison.Ordinal)) {
                    items[i]+="65535";
                }
                string[] bounds=XOV.l(items[i], "-", true);
                int low=0;
                int high=0;
                try {
                    if (bounds.Length!=0) {
                        low=int.Parse(bounds[0]);
                        if (first<0) first=low;
                        if (low>previous) {
                            return low;
                        }
                    }
                    if (bounds.Length>1) {
                        high=int.Parse(bounds[1]);
                        if (previous<high) {
                            return previous+1;
                        }
                    } else if (low==previous) {
                        i++;
                        continue;
                    }
                } catch (System.Exception) {}
                i++;
            }
            return first;
        }
        protected internal void c() {
            W(true);
        }
        /// <summary>
        /// Clearing R and closing the socket makes a blocked Accept in f fail so the loop can exit.
        /// With wait set, XOj.b(omw, 20) is called repeatedly until f sets g to null on its way
        /// out.
        /// </summary>
        protected internal virtual void W(bool wait) {
            lock(omw) {
                if (!R && g==null) {
                    return;
                }
                R=false;
                if (serverSocket!=null) {
                    try {
                        serverSocket.Close();
                    } catch (System.IO.IOException) {}
                }
                XOj.U(omw);
                if (wait) {
                    while (g!=null) {
                        XOj.b(omw, 20);
                    }
                }
            }
        }
        protected internal virtual void f() {
            // Setting R here releases the spin-wait in Ns.
            R=true;
            while (R) {
                lock(omw) {
                    if (!R) {
                        break;
                    }
                }
                try {
                    System.Net.Sockets.Socket client=serverSocket.Accept();
                    lock(omw) {
                        // When NC() returns false, the client is shut down and closed with an "Out
                        // of connection slots." error. When No(client) returns false, the client
                        // is closed without an error.
                        if (!NC()) {
                            FireError(0,"Out of connection slots.");
                            try {
                                client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                            } catch (System.Exception)  {}
                            try {
                                client.Close();
                            } catch (System.Exception) {}
                        } else {
                            try {
                                if (!No(client)) {
                                    try {
                                        client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                                    } catch (System.Exception)  {}
                                    try {
                                        client.Close();
                                    } catch (System.Exception) {}
                                }
                                // If the handover stopped listening, the thread clears its state
                                // and exits straight away, skipping the normal exit block.
                                if (!R) {
                                    serverSocket=null;
                                    g=null;
                                    XOj.U(omw);
                                    return;
                                }
                            } catch (System.Exception ex) {
                                try {
                                    client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                                } catch (System.Exception)  {}
                                try {
                                    client.Close();
                                } catch (System.Exception) {}
                                string message="Listening error: "+XOr.i(ex);
                                FireError(0,message);
                                k(ex);
                            }
                        }
                    }
                } catch (System.Net.Sockets.SocketException) {
                } catch (System.IO.IOException) {
                } catch (System.Exception ex) {
                    FireError(0,XOr.i(ex));
                }
            }
            lock(omw) {
                serverSocket=null;
                XOj.U(omw);
            }
            g=null;
        }
        protected abstract internal bool NC();
        protected abstract internal bool No(System.Net.Sockets.Socket client);
    }
}
