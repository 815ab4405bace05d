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

        public string GetId() { return id; }
        public string GetName() { return name; }
        public string GetCreatedTime() { return createdTime; }
        public bool IsHidden() { return hidden; }
        public int GetCapabilities() { return capabilities; }
        public int GetRestrictions() { return restrictions; }

        public void SetId(string value) { id = value; }
        public void SetName(string value) { name = value; }
        public void SetCreatedTime(string value) { createdTime = value; }
        public void SetHidden(bool value) { hidden = value; }
        public void SetCapabilities(int value) { capabilities = value; }
        public void SetRestrictions(int value) { restrictions = value; }

        public object Clone() { return MemberwiseClone(); }
    }
}
