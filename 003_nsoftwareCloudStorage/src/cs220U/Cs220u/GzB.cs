/*
 * Passes a Gzj's received data, errors and AB events to an owning Gzi, if the constructor was
 * given one. It also handles the UseConnection, AcceptData and DataToSend settings itself and
 * passes any other setting to the base Xd. When qgo or qgp is nonzero, Ae calls Gzh.M after
 * base.Ae, and Aw calls it before base.Aw, with qgz in swapped argument positions.
 */
namespace cs220U
{
    /// <devdoc>
    /// Class that overrides Gzj class's data event handling
    /// </devdoc>
    internal class GzB : Gzj
    {
        /// <summary>
        /// Stays null when the owner object is not a Gzi, and then every forwarding method does
        /// nothing.
        /// </summary>
        private Gzi owner;

        internal GzB(object ownerControl, object settings)
            : base(settings)
        {
            if (ownerControl is Gzi)
            {
                this.owner = (Gzi)ownerControl;
            }
        }

        protected override string AP()
        {
            return "";
        }

        protected override void Ae()
        {
            base.Ae();
            if (this.qgo != 0 || this.qgp != 0)
            {
                Gzh.M(null, this.qgz, ref this.qgq, this.qgo, ref this.qgr, this.qgp);
            }
        }

        protected override void Aw()
        {
            if (this.qgo != 0 || this.qgp != 0)
            {
                Gzh.M(this.qgz, null, ref this.qgq, this.qgo, ref this.qgr, this.qgp);
            }

            base.Aw();
        }

        protected internal override string Xd(GFB setting)
        {
            // For each handled setting, S() returning false means a write that returns an empty
            // string; otherwise the current value is returned as text.
            if (setting.E("UseConnection"))
            {
                if (!setting.S())
                {
                    this.AX(setting.b());
                    return "";
                }

                return this.Ns().ToString() ?? "";
            }

            if (setting.E("AcceptData"))
            {
                if (!setting.S())
                {
                    this.Ah(setting.b());
                    return "";
                }

                return this.NI().ToString() ?? "";
            }

            // DataToSend is only written here; reading it falls through to base.Xd.
            if (setting.E("DataToSend") && !setting.S())
            {
                byte[] data = GFh.Cl(setting.N());
                this.AO(data);
                return "";
            }

            return base.Xd(setting);
        }

        public override void ch(byte[] data, string remoteHost, int remotePort)
        {
            // Data and AB are forwarded only while paf is null, but errors are forwarded whatever
            // paf holds.
            if (this.owner != null && this.paf == null)
            {
                this.owner.E(data, remoteHost, remotePort);
            }
        }

        public override void FireError(int code, string description)
        {
            if (this.owner != null)
            {
                this.owner.h(code, description);
            }
        }

        public override void AB()
        {
            if (this.owner != null && this.paf == null)
            {
                this.owner.X();
            }
        }
    }
}
