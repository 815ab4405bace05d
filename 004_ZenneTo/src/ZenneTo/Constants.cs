using System;
using System.IO;

namespace ZenneTo
{
    static class Constants
    {
        public static string ApplicationVersion
        {
            get { return GlobalVar.VERSION; }
        }

        public static string directoryExe
        {
            get { return Path.GetDirectoryName(typeof(Constants).Assembly.Location); }
        }
    }
}
