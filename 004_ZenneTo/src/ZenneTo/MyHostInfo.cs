using System.Collections.Generic;

namespace ZenneTo
{

    public class MyHostInfo
    {
        public string _name { get; }
        public HostIpConfig[] _ip { get; }
        public HostHardwareSummary _hardwareInfo { get; }
        public ManagedEntityStatus _status { get; }
        public HostRuntimeInfo _runtimeInfo { get; }
        public HostConfigSummary _configSummary { get; }
        public HostConfigInfo _configInfo { get; }
        public List<MyDataStoreInfo> _Datastores { get; }

        public MyHostInfo(string name, HostIpConfig[] ip, HostHardwareSummary hardwareInfo, ManagedEntityStatus status, HostRuntimeInfo runtimeInfo, HostConfigSummary configSummary, HostConfigInfo configInfo)
        {
            _name = name;
            _ip = ip;
            _hardwareInfo = hardwareInfo;
            _status = status;
            _runtimeInfo = runtimeInfo;
            _configSummary = configSummary;
            _configInfo = configInfo;
            _Datastores = new List<MyDataStoreInfo>();
        }

        //search datastore in the list of the host, if absent add the datastore else return existing datastore
        public MyDataStoreInfo addDataStore(MyDataStoreInfo ds)
        {
            MyDataStoreInfo foundDataStore = _Datastores.Find(x => x._name.Equals(ds._name));
            if (foundDataStore == null)
            {
                _Datastores.Add(ds);
                foundDataStore = ds;
            }
            return foundDataStore;
        }

    }
}
