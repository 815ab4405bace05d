using System;

namespace BlobStorage
{
    // The Drive account (the API's about resource) as DriveClient reads it.
    internal class AboutInfo
    {
        private bool canCreateDrives;
        private string email = "";
        private string displayName = "";
        private string permissionId = "";
        private long quotaLimit;
        private long quotaUsage;
        private long usageInDrive;
        private long usageInDriveTrash;

        // Clears the values read before.
        public void Mv()
        {
            canCreateDrives = false;
            email = "";
            displayName = "";
            permissionId = "";
            quotaLimit = 0;
            quotaUsage = 0;
            usageInDrive = 0;
            usageInDriveTrash = 0;
        }

        // Read by GDriveAccount (Googledrive.Account).
        public bool GetCanCreateDrives() { return canCreateDrives; }
        public string GetEmail() { return email; }
        public string GetDisplayName() { return displayName; }
        public string GetPermissionId() { return permissionId; }
        public long GetQuotaLimit() { return quotaLimit; }
        public long GetQuotaUsage() { return quotaUsage; }
        public long GetUsageInDrive() { return usageInDrive; }
        public long GetUsageInDriveTrash() { return usageInDriveTrash; }

        public void hi(bool value) { canCreateDrives = value; }
        public void hA(string value) { email = value; }
        public void hs(string value) { displayName = value; }
        public void hj(string value) { permissionId = value; }
        public void hd(long value) { quotaLimit = value; }
        public void hz(long value) { quotaUsage = value; }
        public void hR(long value) { usageInDrive = value; }
        public void Mt(long value) { usageInDriveTrash = value; }
    }
}
