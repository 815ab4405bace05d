/*
 * Groups the hosts and datastores found under one compute resource, and its add methods keep only
 * one entry per name.
 */
using System.Collections.Generic;

namespace ZenneTo
{

    public class MyComputerResource
    {
        public string _name { get; }
        public bool _cluster { get; }
        public ComputeResourceSummary _summary { get; }
        public List<MyHostInfo> _hosts { get; }
        public List<MyDataStoreInfo> _Datastores { get; }


        public MyComputerResource(string name, ComputeResourceSummary summary)
        {
            _name = name;
            _summary = summary;

            // A resource counts as a cluster only with two or more hosts, so one or zero hosts
            // gives false.
            if (_summary.numHosts > 1)
            {
                _cluster = true;
            }
            else
            {
                _cluster = false;
            }
            _hosts = new List<MyHostInfo>();
            _Datastores = new List<MyDataStoreInfo>();
        }

        //check inside the list of a MyComputerResource instance host, search host._name in the list, if absent add the host else return existing host
        public MyHostInfo addHost(MyHostInfo host)
        {
            // Callers should keep the returned object: for a duplicate name this returns the
            // instance already stored, and the argument is not added.
            MyHostInfo foundHost = _hosts.Find(x => x._name.Equals(host._name));
            if (foundHost == null)
            {
                _hosts.Add(host);
                foundHost = host;
            }
            return foundHost;
        }

        public MyDataStoreInfo addDataStore(MyDataStoreInfo datastore)
        {
            // Follows the same rule as addHost, with matching by exact, case-sensitive _name.
            MyDataStoreInfo foundDataStore = _Datastores.Find(x => x._name.Equals(datastore._name));
            if (foundDataStore == null)
            {
                _Datastores.Add(datastore);
                foundDataStore = datastore;
            }
            return foundDataStore;

        }

    }
}
