using System;
using System.IO;

namespace ZenneTo
{
    static class MyNetworkUtility
    {
        // Rights to reach path: none needed for a local path or when no user is named; other users cannot be taken on this host.
        public static Impersonation getNetworkImpersonationRights(string path, string impUser, string impPass, string netUser, string netPass, out string error)
        {
            error = "";
            if (String.IsNullOrEmpty(impUser) && String.IsNullOrEmpty(netUser))
            {
                return null;
            }
            if (!Directory.Exists(path))
            {
                error = "Cannot reach " + path + " as " + (String.IsNullOrEmpty(impUser) ? netUser : impUser);
                return null;
            }
            return new Impersonation(path);
        }
    }
}
