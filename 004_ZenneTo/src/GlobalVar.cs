namespace ZenneTo
{
    class GlobalVar
    {
        public const string VERSION = "2.2.2.3";
        public const string EXTERNAL_SUCCESS = "SUCCESS";
        public const string EXTERNAL_ERROR = "ERROR";
        public const string EXTERNAL_WARNING = "WARNING";
        public const string COPYRIGHTS = "http://www.vendor.example";

        public const int E_SHOWERROR = 1;
		public const int REQUEST_STARTED = 0;
		public const int REQUEST_UPDATED = 1;
		public const int REQUEST_FINISHED = 2;
		public const int REQUEST_ERROR = 3;
        public static ArgumentsManager CommandLine;
        public static LogManager LogController;
        public static WebUploader webUploader;

        public class VirtualMachineParameterInfo
        {
            private string _name;
            private bool _startAfter;
            private bool _registerVM;
            private string _esx;
            private string _dataCenter;
            private string _dataStore;

            public VirtualMachineParameterInfo(string _name, bool _startAfter, bool _registerVM, string _dataCenter, string _dataStore)
            {
                this._name = _name;
                this._startAfter = _startAfter;
                this._registerVM = _registerVM;
                this._dataCenter = _dataCenter;
                this._dataStore = _dataStore;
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
        }
    }
}
