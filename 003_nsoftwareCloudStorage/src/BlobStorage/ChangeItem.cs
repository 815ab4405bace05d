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

        public string MM() { return fileId; }
        public string Ml() { return driveId; }
        public bool Mh() { return removed; }
        public string Mu() { return time; }
        public int MY() { return changeType; }

        public void Q(string value) { fileId = value; }
        public void n(string value) { driveId = value; }
        public void T(bool value) { removed = value; }
        public void e(string value) { time = value; }
        public void J(int value) { changeType = value; }

        public object Clone() { return MemberwiseClone(); }
    }
}
