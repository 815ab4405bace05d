using System;
using System.Collections.Generic;

namespace ZenneTo
{
    /// <summary>
    /// Questa classe serve per mapparci in chiaro i nomi dei datastore che trova e le machine che trova da aggungere, casmo una delle virtual machine in questione è cancellata
    /// </summary>
    public class DSInfo
    {
        public List<Datastore> DataStores { get; }
        public DSInfo()
        {
            DataStores = new List<Datastore>();
        }

        /// <summary>
        /// There is no duplicate check, so adding the same host and name twice creates two entries.
        /// </summary>
        public void AddDataStore(string DatastoreHost, string DataStoreName)
        {
            DataStores.Add(new Datastore(DatastoreHost, DataStoreName));
        }

        /// <summary>
        /// Returns false and drops vmconfig when no datastore matches both host and name exactly
        /// (case-sensitive). If several entries match, only the first receives it.
        /// </summary>
        public bool addVirtualMachineInfoToDS(string DatastoreHost, string DataStoreName, VirtualMachineConfigInfo vmconfig)
        {
            bool found = true;
            // Throws if a stored entry has a null host or name, because Equals is called on that
            // value.
            Datastore stor = DataStores.Find(x => x._host.Equals(DatastoreHost) && x._name.Equals(DataStoreName));
            if (stor != null)
            {
                stor.addVirtualMachineConfigInfo(vmconfig);
            }
            else
            {
                found = false;
            }
            return found;
        }

        /// <summary>
        /// questa classe comprende nome Host, nome datastore e una lista di macchine virtuali
        /// </summary>
        public class Datastore
        {

            public string _host { get; }
            public string _name { get; }

            private List<VirtualMachineConfigInfo> VirtualMachineConfigInfo { get; }

            public Datastore(string host, string name)
            {
                _host = host;
                _name = name;
                VirtualMachineConfigInfo = new List<VirtualMachineConfigInfo>();
            }
            public void addVirtualMachineConfigInfo(VirtualMachineConfigInfo vmconfigInfo)
            {
                VirtualMachineConfigInfo.Add(vmconfigInfo);
            }
        }

    }

}
