using System.IO;

namespace ZenneTo
{
    // The front end asks a running job to stop by creating the abort file beside the status INI.
    static class AbortManager
    {
        private static string AbortFile
        {
            get { return Path.ChangeExtension(GlobalVar.LogController._getPath, ".abort"); }
        }

        public static bool ShouldAbortNow
        {
            get { return File.Exists(AbortFile); }
        }

        public static void ResetAbortFile()
        {
            if (File.Exists(AbortFile))
            {
                File.Delete(AbortFile);
            }
        }
    }
}
