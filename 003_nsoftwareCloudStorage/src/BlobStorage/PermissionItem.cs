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

        public int GetAction() { return action; }
        public string GetId() { return id; }
        public int GetRole() { return role; }
        public int GetPermissionType() { return permissionType; }
        public string GetEmail() { return email; }
        public string GetDomain() { return domain; }
        public bool GetAllowFileDiscovery() { return allowFileDiscovery; }

        public void SetAction(int value) { action = value; }
        public void SetId(string value) { id = value; }
        public void SetRole(int value) { role = value; }
        public void SetPermissionType(int value) { permissionType = value; }
        public void SetEmail(string value) { email = value; }
        public void SetDomain(string value) { domain = value; }
        public void SetAllowFileDiscovery(bool value) { allowFileDiscovery = value; }

        public object Clone() { return MemberwiseClone(); }
    }
}
