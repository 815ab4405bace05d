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
        public string GetId() { return id; }
        public string GetName() { return name; }
        public string GetExtension() { return extension; }
        public string GetDescription() { return description; }
        public int GetResourceType() { return resourceType; }
        public string GetSharedDriveId() { return sharedDriveId; }
        public string GetCreatedTime() { return createdTime; }
        public string GetModifiedTime() { return modifiedTime; }
        public long GetSize() { return size; }
        public bool IsTrashed() { return trashed; }
        public bool IsStarred() { return starred; }
        public bool GetCopyRequiresWriterPermission() { return !copyable; }
        public string GetMimeType() { return mimeType; }
        public string GetIconLink() { return iconLink; }
        public string GetResourceKey() { return resourceKey; }
        public string GetParentIds() { return parentIds; }

        // Setters.
        public void SetId(string value) { id = value; }
        public void SetName(string value) { name = value; }
        public void SetExtension(string value) { extension = value; }
        public void SetDescription(string value) { description = value; }
        public void SetResourceType(int value) { resourceType = value; }
        public void SetSharedDriveId(string value) { sharedDriveId = value; }
        public void SetCreatedTime(string value) { createdTime = value; }
        public void SetModifiedTime(string value) { modifiedTime = value; }
        public void SetSize(long value) { size = value; }
        public void SetTrashed(bool value) { trashed = value; }
        public void SetStarred(bool value) { starred = value; }
        public void SetViewedByMe(bool value) { viewedByMe = value; }
        public void SetCopyable(bool value) { copyable = value; }
        public void SetMimeType(string value) { mimeType = value; }
        public void SetMd5Checksum(string value) { md5Checksum = value; }
        public void SetOriginalFilename(string value) { originalFilename = value; }
        public void SetIconLink(string value) { iconLink = value; }
        public void SetResourceKey(string value) { resourceKey = value; }
        public void SetOwnerName(string value) { ownerName = value; }
        public void SetOwnerEmail(string value) { ownerEmail = value; }
        public void SetParentIds(string value) { parentIds = value; }
        public void SetWebViewLink(string value) { webViewLink = value; }

        public object Clone() { return MemberwiseClone(); }
    }
}
