using System.Collections.Generic;

namespace ZenneTo
{

    public class MyDiskInfo
    {
        public string _key { get; }
        public string _diskMode { get; }
        public bool _exclude { get; }
        public List<string> _paths { get; }

        public MyDiskInfo(string key, string diskMode, int exclude)
        {
            _key = key;
            _diskMode = diskMode;
            _exclude = exclude != 0;
            _paths = new List<string>();
        }

        public void addPath(string p)
        {
            _paths.Add(p);
        }

    }
}
