using System;

namespace BlobStorage
{
    // A Drive permission; the action tells DriveClient what to send for it (0 none, 1 create, 2 update, 3 delete).
    internal class PermissionItem
    {
        private int action;
        private string id = "";
        private int role;
        private int permissionType;
        private string email = "";
        private string domain = "";
        private bool allowFileDiscovery;

        public int y() { return action; }
        public string e() { return id; }
        public int W() { return role; }
        public int r() { return permissionType; }
        public string c() { return email; }
        public string P() { return domain; }
        public bool U() { return allowFileDiscovery; }

        public void hj(int value) { action = value; }
        public void hs(string value) { id = value; }
        public void hd(int value) { role = value; }
        public void hz(int value) { permissionType = value; }
        public void hA(string value) { email = value; }
        public void hR(string value) { domain = value; }
        public void hi(bool value) { allowFileDiscovery = value; }

        public object Clone() { return MemberwiseClone(); }
    }
}
