using System;

namespace DynamicDisk
{
    // A volume record of the LDM database
    public class DynamicVolume
    {
        public Guid guid;
        // Simple, Spanned, Striped, Mirror, RAID5
        public string volumeType;
    }
}
