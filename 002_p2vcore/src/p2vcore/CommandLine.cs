namespace ValviTia
{
    public static class CommandLine
    {
        public static class Parameters
        {
            // "YES" writes the log
            public static string Logging = "NO";
            public static string Logfilename = "";
            public static string Inifilename = "p2vcore.ini";
        }
    }
}
