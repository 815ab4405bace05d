using System.Collections.Generic;
using DiskCloningClasses;

namespace DynamicDisk
{
    // LDM database of a GPT dynamic disk (kept in its LDM metadata partition)
    public class GptDynamicDisk
    {
        public bool isValid;
        public List<DynamicVolume> dynamicVolumes = new List<DynamicVolume>();

        public GptDynamicDisk(uint diskNumber)
        {
            var volumes = NativeMethods.ReadLdmDatabase(diskNumber);
            isValid = volumes != null;
            if (isValid)
                dynamicVolumes = volumes;
        }
    }
}
