// Stand-in for System.Management.ManagementBaseObject (WMI, which Mono lacks): a WMI object's
// properties by name; a property the object lacks reads as null.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get
            {
                object value;
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
            set { properties[propertyName] = value; }
        }
    }
}
