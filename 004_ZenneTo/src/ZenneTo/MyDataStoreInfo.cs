/*
 * Bundles a named datastore's summary and info objects with the virtual machines found on it. The
 * folder field starts as null and is left for callers to fill in.
 */
using System.Collections.Generic;

namespace ZenneTo
{

    public class MyDataStoreInfo
    {
        public string _name { get; }
        public DatastoreSummary _dataStoreSummary; 
        public DatastoreInfo _datastoreInfo;

        public GlobalVar.DsFolder _dataStoreFolders;

        public List<MyVirtualMachineInfo> _virtualMachineInfo { get; }
        public MyDataStoreInfo(string name, DatastoreSummary dataStoreSummary, DatastoreInfo datastoreInfo)
        {
            _name = name;
            _virtualMachineInfo = new List<MyVirtualMachineInfo>();
            _datastoreInfo = datastoreInfo;
            _dataStoreSummary = dataStoreSummary;
            _dataStoreFolders = null;
        }

        public void addVirtualMachineInfo(MyVirtualMachineInfo virtualMachineInfo)
        {
            // Appends without any duplicate check, unlike the add methods of the datacenter
            // classes, so adding the same machine twice lists it twice.
            _virtualMachineInfo.Add(virtualMachineInfo);
        }

    }
}
