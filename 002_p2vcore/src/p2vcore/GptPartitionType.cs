using System;

namespace ValviTia.Utility
{
    public class GptPartitionType
    {
        // GPT partition type GUID -> label written in the INI (the GUID itself when unknown)
        public static string GetGptPartitionStyle(Guid partitionType)
        {
            switch (partitionType.ToString().ToUpper())
            {
                case "C12A7328-F81F-11D2-BA4B-00A0C93EC93B":
                    return "EFI"; // EFI system partition
                case "E3C9E316-0B5C-4DB8-817D-F92DF00215AE":
                    return "MSR"; // Microsoft reserved
                case "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7":
                    return "BASIC"; // Basic data
                case "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC":
                    return "RECOVERY"; // Windows recovery environment
                case "5808C8AA-7E8F-42E0-85D2-E1E90434CFB3":
                    return "LDM_METADATA"; // Logical Disk Manager metadata (dynamic disk)
                case "AF9B60A0-1431-4F62-BC68-3311714A69AD":
                    return "LDM_DATA"; // Logical Disk Manager data (dynamic disk)
                default:
                    return partitionType.ToString();
            }
        }
    }
}
