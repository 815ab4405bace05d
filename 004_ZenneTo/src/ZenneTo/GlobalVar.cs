/*
 * Holds process-wide state as static fields: the parsed command line, the log controller, the
 * current web uploader, datacenter lists, and host version and SSL thumbprint values. It also
 * nests the plain data classes that carry one virtual machine's restore settings and a datastore
 * folder tree. VmwareRestore reads CommandLine.Parameters and LogController and assigns
 * webUploader. Every static is shared by all callers, and nothing here synchronizes access to
 * them.
 */
using System.Collections.Generic;

namespace ZenneTo
{
    public class GlobalVar
    {
        public const string VERSION = "2.2.2.3";
        public const string EXTERNAL_SUCCESS = "SUCCESS";
        public const string EXTERNAL_ERROR = "ERROR";
        public const string EXTERNAL_WARNING = "WARNING";
        public const string COPYRIGHTS = "http://www.vendor.example";

        /// <summary>
        /// These constants form separate groups whose values overlap: E_SHOWERROR and
        /// REQUEST_UPDATED are both 1. Compare a value only against constants from its own group.
        /// </summary>
        public const int E_SHOWERROR = 1;
		public const int REQUEST_STARTED = 0;
		public const int REQUEST_UPDATED = 1;
		public const int REQUEST_FINISHED = 2;
		public const int REQUEST_ERROR = 3;
        /// <summary>
        /// Must be assigned before VmwareRestore runs, because its methods dereference
        /// CommandLine.Parameters with no null check.
        /// </summary>
        public static ArgumentsManager CommandLine;
        public static Log LogController;
        /// <summary>
        /// RestoreVirtualMachine replaces this with a new WebUploader on each run, bound to that
        /// run's service and credentials.
        /// </summary>
        public static WebUploader webUploader;
        /// <summary>
        /// Both lists are created when the type is initialised, so readers get an empty list rather
        /// than null.
        /// </summary>
        public static List<MyDataCenterInfo> _DataCenterInfos = new List<MyDataCenterInfo>();
        public static List<MyDatacenter> _Datacenters = new List<MyDatacenter>();
        /// <summary>
        /// The version and thumbprint fields stay at 0 or null until something assigns them. Each
        /// Target field pairs with the field of the same name without the suffix.
        /// </summary>
        public static bool isVersion4;
        public static bool isVCenter;
        public static int ESXiVersionNumber;
        public static int ESXiMajorVersion;
        public static int ESXiMinorVersion;
        public static int ESXiReleaseVersion;
        public static int ESXiVersionNumberTarget;
        public static int ESXiMajorVersionTarget;
        public static int ESXiMinorVersionTarget;
        public static int ESXiReleaseVersionTarget;
        public static string sslThumbPrint;
        public static string sslThumbPrintTarget;

        /// <summary>
        /// Describes one machine to restore. Only the public quiesce field can change after
        /// construction. The five-argument constructor leaves host, credentials and quiesce null
        /// and the excluded-disk list empty.
        /// </summary>
        public class VirtualMachineParameterInfo
        {
            private string _name;
            private bool _startAfter;
            private bool _registerVM;
            private string _esx;
            private string _dataCenter;
            private string _dataStore;
            private string _host;
            private string _vmUsername;
            private string _vmPassword;
            private List<VirtualMachineParameterInfoDiskExcluded> _excludedDisks = new List<VirtualMachineParameterInfoDiskExcluded>();
            public string quiesce;

            public VirtualMachineParameterInfo(string _name, bool _startAfter, bool _registerVM, string _dataCenter, string _dataStore)
            {
                this._name = _name;
                this._startAfter = _startAfter;
                this._registerVM = _registerVM;
                this._dataCenter = _dataCenter;
                this._dataStore = _dataStore;
            }

            /// <summary>
            /// Chains to the short constructor, then replaces the empty excluded-disk list with the
            /// caller's list reference. Later changes the caller makes to that list are visible
            /// here, and passing null leaves the list null.
            /// </summary>
            public VirtualMachineParameterInfo(string _name, bool _startAfter, bool _registerVM, string _dataCenter, string _dataStore, string _host, string _vmUsername, string _vmPassword, string quiesce, List<VirtualMachineParameterInfoDiskExcluded> _excludedDisks)
                : this(_name, _startAfter, _registerVM, _dataCenter, _dataStore)
            {
                this._host = _host;
                this._vmUsername = _vmUsername;
                this._vmPassword = _vmPassword;
                this.quiesce = quiesce;
                this._excludedDisks = _excludedDisks;
            }

            public string getName
            {
                get { return _name; }
            }
            public bool getStartAfter
            {
                get { return _startAfter; }
            }
            public bool getRegisterVM
            {
                get { return _registerVM; }
            }
            public string getDataCenter
            {
                get { return _dataCenter; }
            }
            public string getDataStore
            {
                get { return _dataStore; }
            }
            public string getHost
            {
                get { return _host; }
            }
            public string getVmUsername
            {
                get { return _vmUsername; }
            }
            public string getVmPassword
            {
                get { return _vmPassword; }
            }
            /// <summary>
            /// Returns the live list, not a copy, so callers can change it.
            /// </summary>
            public List<VirtualMachineParameterInfoDiskExcluded> getExcludedDisks
            {
                get { return _excludedDisks; }
            }
        }

        /// <summary>
        /// Holds one disk identifier string, exposed read-only through getId.
        /// </summary>
        public class VirtualMachineParameterInfoDiskExcluded
        {
            private string _id;

            public VirtualMachineParameterInfoDiskExcluded(string _id)
            {
                this._id = _id;
            }

            public string getId
            {
                get { return _id; }
            }
        }

        public class DsFile
        {
            private string _path;
            private string _name;
            private long _size;

            public DsFile(string _path, string _name, long _size)
            {
                this._path = _path;
                this._name = _name;
                this._size = _size;
            }
        }

        /// <summary>
        /// A node in a folder tree: the constructor starts both child lists empty, and the add
        /// methods append to them in call order.
        /// </summary>
        public class DsFolder
        {
            private string _name;
            private string _path;
            private List<DsFolder> _folders;
            private List<DsFile> _files;

            public DsFolder(string _name, string _path)
            {
                this._name = _name;
                this._path = _path;
                this._folders = new List<DsFolder>();
                this._files = new List<DsFile>();
            }

            public void addFolder(DsFolder f)
            {
                _folders.Add(f);
            }

            /// <summary>
            /// Replaces the child at index i, which must be within 0..Count-1 or List throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public void setFolder(int i, DsFolder f)
            {
                _folders[i] = f;
            }

            public void addFile(DsFile f)
            {
                _files.Add(f);
            }

            /// <summary>
            /// Returns the live child list, so callers can walk or change the tree in place.
            /// </summary>
            public List<DsFolder> getFolders
            {
                get { return _folders; }
            }
            public string getPath
            {
                get { return _path; }
            }
        }

        public class VmDiskFile
        {
            private string _name;
            private string _path;

            public string getName
            {
                get { return _name; }
            }
            public string getPath
            {
                get { return _path; }
            }
        }
    }
}
