using System;

namespace BlobStorage
{
    // A Drive change as DriveClient reads it (change type 0 file, 1 drive).
    internal class ChangeItem
    {
        private string fileId = "";
        private string driveId = "";
        private bool removed;
        private string time = "";
        private int changeType;

        public string GetFileId() { return fileId; }
        public string GetDriveId() { return driveId; }
        public bool IsRemoved() { return removed; }
        public string GetTime() { return time; }
        public int GetChangeType() { return changeType; }

        public void SetFileId(string value) { fileId = value; }
        public void SetDriveId(string value) { driveId = value; }
        public void SetRemoved(bool value) { removed = value; }
        public void SetTime(string value) { time = value; }
        public void SetChangeType(int value) { changeType = value; }

        public object Clone() { return MemberwiseClone(); }
    }
}
