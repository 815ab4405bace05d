using System.Collections.Generic;
using DiskCloningClasses;

namespace DynamicDisk
{
    // LDM database of an MBR dynamic disk (kept in the last megabyte of the disk)
    public class BiosDynamicDisk
    {
        public bool isValid;
        public List<DynamicVolume> dynamicVolumes = new List<DynamicVolume>();

        public BiosDynamicDisk(uint diskNumber)
        {
            var volumes = NativeMethods.ReadLdmDatabase(diskNumber);
            isValid = volumes != null;
            if (isValid)
                dynamicVolumes = volumes;
        }
    }
}
