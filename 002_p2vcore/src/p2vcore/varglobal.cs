using System;
using System.IO;
using ZenneTo;

namespace ValviTia
{
    public static class varglobal
    {
        // the output INI read by the front end
        public static IniFile ini;
        // "OK", or "E" after an error
        public static string result = "OK";
        public static string default_log_filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "p2vcore.log");
    }
}
