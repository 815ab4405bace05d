// Stand-in for System.Management.ManagementObjectSearcher (WMI, which Mono lacks): answers
// "SELECT * FROM <class>" with the description's blocks named <class> (see DiskDescription.cs);
// each property is a string, or a string array when the description gives it on several lines or when
// WMI types it as an array (ArrayProperties: answered as an array whatever its count, as WMI does).
using System.Collections.Generic;
using WmiStandIn;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        static readonly HashSet<string> ArrayProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Win32_DiskDrive.CapabilityDescriptions" };
        readonly string queryString;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        public List<ManagementBaseObject> Get()
        {
            int from = queryString.LastIndexOf(" FROM ", StringComparison.OrdinalIgnoreCase);
            if (!queryString.Trim().StartsWith("SELECT * ", StringComparison.OrdinalIgnoreCase) || from < 0)
                throw new NotSupportedException("Query not answered by the WMI stand-in: " + queryString);
            var result = new List<ManagementBaseObject>();
            string className = queryString.Substring(from + 6).Trim();
            foreach (var block in DiskDescription.Blocks(className))
            {
                var mo = new ManagementBaseObject();
                foreach (var property in block.Values)
                    mo[property.Key] = property.Value.Count == 1 && !ArrayProperties.Contains(className + "." + property.Key) ? (object)property.Value[0] : property.Value.ToArray();
                result.Add(mo);
            }
            return result;
        }
    }
}
