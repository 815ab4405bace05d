/*
 * Holds a named datacenter and its hosts, keeping host names unique: adding a name already listed
 * returns the stored host instead.
 */
using System.Collections.Generic;

namespace ZenneTo
{
    public class MyDataCenterInfo
    {
        public string _name { get; }
        public List<MyHostInfo> _hosts { get; }

        public MyDataCenterInfo(string name)
        {
            _name = name;
            _hosts = new List<MyHostInfo>();
        }

        public MyHostInfo addHost(MyHostInfo host)
        {
            // Find returns null when no listed host has this name, which is what triggers the add.
            MyHostInfo foundHost = _hosts.Find(x => x._name.Equals(host._name));
            if (foundHost == null)
            {
                _hosts.Add(host);
                foundHost = host;
            }
            return foundHost;
        }


    }
}
