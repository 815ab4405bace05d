// Stand-in for the Windows host's disks, as WMI (root\CIMV2) and the disk IOCTLs see them: reads the
// disk description file named by the environment variable P2V_DISK_DESCRIPTION, which the stand-ins
// ManagementObjectSearcher and NativeMethods answer from. The file is read anew at every call.
// Format: blocks "[Name]" followed by "Key=Value" lines; a key given on several lines is an array
// (so is an array-typed WMI property, whatever its count: see ManagementObjectSearcher.cs);
// lines starting with ';' are comments. Block names: a WMI class (Win32_DiskDrive, Win32_DiskPartition,
// Win32_Volume, Win32_OperatingSystem) with its properties, DriveLayout, VolumeDiskExtents, LdmDatabase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WmiStandIn
{
    internal static class DiskDescription
    {
        internal const string Setting = "P2V_DISK_DESCRIPTION";

        internal class Block
        {
            internal string Name;
            internal Dictionary<string, List<string>> Values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            internal string this[string key]
            {
                get { return All(key).FirstOrDefault(); }
            }

            internal List<string> All(string key)
            {
                List<string> values;
                return Values.TryGetValue(key, out values) ? values : new List<string>();
            }
        }

        // the blocks named name, in file order
        internal static List<Block> Blocks(string name)
        {
            string file = Environment.GetEnvironmentVariable(Setting);
            if (string.IsNullOrEmpty(file))
                throw new InvalidOperationException("No disk description: the environment variable " + Setting + " is not set");
            var blocks = new List<Block>();
            int n = 0;
            foreach (string raw in File.ReadAllLines(file))
            {
                n++;
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line == "" || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                    blocks.Add(new Block { Name = line.Substring(1, line.Length - 2).Trim() });
                else if (eq > 0 && blocks.Count > 0)
                {
                    var block = blocks[blocks.Count - 1];
                    string key = line.Substring(0, eq).Trim();
                    if (!block.Values.ContainsKey(key))
                        block.Values[key] = new List<string>();
                    block.Values[key].Add(line.Substring(eq + 1).Trim());
                }
                else
                    throw new FormatException(file + " line " + n + ": neither [Name] nor Key=Value");
            }
            return blocks.Where(b => b.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
