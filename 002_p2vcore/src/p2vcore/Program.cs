using System;
using System.IO;
using System.Runtime.CompilerServices;
using ZenneTo;

[assembly: InternalsVisibleTo("BackEnd.Tests")]

namespace ValviTia
{
    public class Program
    {
        const string usage = "p2vcore [-log YES|NO] [-logfile <log file>] [-ini <output ini>]";

        // Writes the disks of this machine into the output INI; exit code 0, or 1 on error (result "E")
        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (value == null ? "" : args[i].ToLower())
                {
                    case "-log": CommandLine.Parameters.Logging = value; break;
                    case "-logfile": CommandLine.Parameters.Logfilename = value; break;
                    case "-ini": CommandLine.Parameters.Inifilename = value; break;
                    default:
                        Console.Error.WriteLine(usage);
                        return 2;
                }
            }

            varglobal.result = "OK";
            try
            {
                varglobal.ini = new IniFile(Path.GetFullPath(CommandLine.Parameters.Inifilename), true);
                DiskScanner.Scan();
            }
            catch (Exception ex)
            {
                Utilities.log("Errore durante la lettura dei dischi: " + ex.Message);
                varglobal.result = "E";
            }
            Utilities.log("Risultato: " + varglobal.result);
            return varglobal.result == "E" ? 1 : 0;
        }
    }
}
