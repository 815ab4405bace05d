using System;

namespace BlobStorage
{
    // A Drive shared drive as DriveClient reads it.
    internal class SharedDriveItem
    {
        private string id = "";
        private string name = "";
        private string createdTime = "";
        private bool hidden;
        private int capabilities;
        private int restrictions;

        public string x() { return id; }
        public string U() { return name; }
        public string G() { return createdTime; }
        public bool e() { return hidden; }
        public int J() { return capabilities; }
        public int m() { return restrictions; }

        public void H(string value) { id = value; }
        public void r(string value) { name = value; }
        public void n(string value) { createdTime = value; }
        public void L(bool value) { hidden = value; }
        public void T(int value) { capabilities = value; }
        public void y(int value) { restrictions = value; }

        public object Clone() { return MemberwiseClone(); }
    }
}
