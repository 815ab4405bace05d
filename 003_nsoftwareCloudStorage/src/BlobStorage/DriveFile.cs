using System;

namespace BlobStorage
{
    // A Drive file, folder or revision as DriveClient reads it from the API's JSON.
    internal class DriveFile
    {
        private string id = "";
        private string name = "";
        private string extension = "";
        private string description = "";
        private int resourceType;
        private string sharedDriveId = "";
        private string createdTime = "";
        private string modifiedTime = "";
        private long size;
        private bool trashed;
        private bool starred;
        private bool viewedByMe;
        private bool copyable = true;
        private string mimeType = "";
        private string md5Checksum = "";
        private string originalFilename = "";
        private string iconLink = "";
        private string resourceKey = "";
        private string ownerName = "";
        private string ownerEmail = "";
        private string parentIds = "";
        private string webViewLink = "";

        // Getters.
        public string W() { return id; }
        public string Q() { return name; }
        public string T() { return extension; }
        public string o() { return description; }
        public int PR() { return resourceType; }
        public string Pg() { return sharedDriveId; }
        public string c() { return createdTime; }
        public string k() { return modifiedTime; }
        public long Pn() { return size; }
        public bool Ps() { return trashed; }
        public bool PP() { return starred; }
        public bool P() { return !copyable; }
        public string y() { return mimeType; }
        public string L() { return iconLink; }
        public string Z() { return resourceKey; }
        public string I() { return parentIds; }

        // Setters.
        public void H(string value) { id = value; }
        public void L(string value) { name = value; }
        public void a(string value) { extension = value; }
        public void r(string value) { description = value; }
        public void pU(int value) { resourceType = value; }
        public void pH(string value) { sharedDriveId = value; }
        public void V(string value) { createdTime = value; }
        public void o(string value) { modifiedTime = value; }
        public void pa(long value) { size = value; }
        public void pQ(bool value) { trashed = value; }
        public void pD(bool value) { starred = value; }
        public void po(bool value) { viewedByMe = value; }
        public void I(bool value) { copyable = value; }
        public void U(string value) { mimeType = value; }
        public void Q(string value) { md5Checksum = value; }
        public void W(string value) { originalFilename = value; }
        public void D(string value) { iconLink = value; }
        public void pr(string value) { resourceKey = value; }
        public void Z(string value) { ownerName = value; }
        public void pI(string value) { ownerEmail = value; }
        public void pV(string value) { parentIds = value; }
        public void pL(string value) { webViewLink = value; }

        // Cloudfiles (CloudStorageCore's Google Drive file system): id and name by their readable names
        public string GetId() { return W(); }
        public void SetId(string value) { H(value); }
        public string GetName() { return Q(); }
        public void SetName(string value) { L(value); }

        public object Clone() { return MemberwiseClone(); }
    }
}
