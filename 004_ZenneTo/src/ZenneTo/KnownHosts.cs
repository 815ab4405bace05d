using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZenneTo
{
    // Trusts an SSH server only when its host key is in the user's OpenSSH known_hosts file
    // (~/.ssh/known_hosts: plain or hashed |1|salt|hash host names, [host]:port for a port other than 22);
    // an unknown host, a different key or a @revoked one is refused.
    static class KnownHosts
    {
        public static void Check(object sender, HostKeyEventArgs e)
        {
            ConnectionInfo info = ((BaseClient)sender).ConnectionInfo;
            string name = info.Port == 22 ? info.Host.ToLowerInvariant() : "[" + info.Host.ToLowerInvariant() + "]:" + info.Port;
            string file = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ssh", "known_hosts");
            string key = Convert.ToBase64String(e.HostKey);
            e.CanTrust = false;
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int i = f.Length > 0 && f[0] == "@revoked" ? 1 : 0;
                if (f.Length < i + 3 || f[i + 2] != key || !Array.Exists(f[i].Split(','), p => Matches(p, name)))
                    continue;
                if (i == 1)
                {
                    e.CanTrust = false;
                    return;
                }
                e.CanTrust = true;
            }
        }

        static bool Matches(string pattern, string name)
        {
            if (!pattern.StartsWith("|1|"))
                return pattern.ToLowerInvariant() == name;
            string[] h = pattern.Split('|');
            if (h.Length < 4)
                return false;
            using (HMACSHA1 hmac = new HMACSHA1(Convert.FromBase64String(h[2])))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(name))) == h[3];
        }
    }
}
