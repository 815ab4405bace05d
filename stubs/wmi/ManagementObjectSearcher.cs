// Stand-in for System.Management.ManagementObjectSearcher (WMI, which Mono lacks): answers
// "SELECT * FROM <class>" with the description's blocks named <class> (see DiskDescription.cs);
// each property is a string, or a string array when the description gives it on several lines.
using System.Collections.Generic;
using WmiStandIn;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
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
            foreach (var block in DiskDescription.Blocks(queryString.Substring(from + 6).Trim()))
            {
                var mo = new ManagementBaseObject();
                foreach (var property in block.Values)
                    mo[property.Key] = property.Value.Count == 1 ? (object)property.Value[0] : property.Value.ToArray();
                result.Add(mo);
            }
            return result;
        }
    }
}
