using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using ZenneTo;

namespace BackEnd.Tests.ZenneTo
{
    // sFTP against Debian's OpenSSH server, started here on 127.0.0.1 on a port of its own,
    // with a user and password this run makes; its host key is in the known_hosts of a HOME made here.
    public class SftpTests : IDisposable
    {
        const string User = "zennetosftp", Password = "Sftp-Pass-1";
        readonly string dir = Path.Combine(Path.GetTempPath(), "zenneto-sftp-" + Guid.NewGuid().ToString("N"));
        readonly Process sshd;
        readonly int port;
        readonly string home = Environment.GetEnvironmentVariable("HOME");

        static void Run(string file, string args, string input = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                if (input != null) p.StandardInput.Write(input);
                p.StandardInput.Close();
                p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
            }
        }

        public SftpTests()
        {
            Directory.CreateDirectory(dir);
            Run("/bin/sh", "-c \"id " + User + " || useradd -M -d /nonexistent -s /bin/sh " + User + "\"");
            Run("chpasswd", "", User + ":" + Password + "\n");
            Directory.CreateDirectory("/run/sshd");
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + dir + "/hostkey");
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            File.WriteAllText(dir + "/sshd_config", "Port " + port + "\nListenAddress 127.0.0.1\nHostKey " + dir + "/hostkey\nPidFile " + dir + "/sshd.pid\n" +
                "UsePAM no\nPasswordAuthentication yes\nKbdInteractiveAuthentication no\nPermitRootLogin no\nStrictModes no\nAllowUsers " + User + "\nSubsystem sftp internal-sftp\n");
            sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -e -f " + dir + "/sshd_config") { UseShellExecute = false, RedirectStandardError = true });
            Assert.Contains("Server listening", sshd.StandardError.ReadLine());
            Directory.CreateDirectory(dir + "/home/.ssh");
            File.WriteAllText(dir + "/home/.ssh/known_hosts", "[127.0.0.1]:" + port + " " + File.ReadAllText(dir + "/hostkey.pub"));
            Environment.SetEnvironmentVariable("HOME", dir + "/home");

            GlobalVar.CommandLine = new ArgumentsManager(new[] { "download", "-Host", "127.0.0.1" });
            GlobalVar.LogController = new Log(Path.Combine(dir, "status.ini"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            try { if (!sshd.HasExited) sshd.Kill(); } catch (InvalidOperationException) { }
            sshd.WaitForExit();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Download_TwoFilesByteIdentical_WrongPasswordAndMissingFileFail()
        {
            byte[] big = new byte[1500000], small = new byte[777];
            new Random(1).NextBytes(big);
            new Random(2).NextBytes(small);
            File.WriteAllBytes(dir + "/big.bin", big);
            File.WriteAllBytes(dir + "/small.bin", small);

            sFTP client = new sFTP("127.0.0.1", User, Password, port);
            Assert.True(client.Connect());
            string err = "";
            Assert.Equal(big.Length, client.DownloadFile(dir + "/big.bin", dir + "/big.copy", ref err));
            Assert.Equal(small.Length, client.DownloadFile(dir + "/small.bin", dir + "/small.copy", ref err));
            Assert.Equal("", err);
            Assert.Equal(big, File.ReadAllBytes(dir + "/big.copy"));
            Assert.Equal(small, File.ReadAllBytes(dir + "/small.copy"));
            Assert.Equal("777", GlobalVar.LogController.ReadInfo("Status", "TotalByteToTransfer", ""));

            Assert.Equal(0, client.DownloadFile(dir + "/missing.bin", dir + "/missing.copy", ref err));
            Assert.NotEqual("", err);
            client.Disconnect();

            Assert.False(new sFTP("127.0.0.1", User, "wrong", port).Connect());
        }

        [Fact]
        public void Connect_HostKeyNotInKnownHosts_IsRefused_HashedEntryIsTrusted()
        {
            string knownHosts = dir + "/home/.ssh/known_hosts", entry = File.ReadAllText(knownHosts);
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + dir + "/otherkey");
            File.WriteAllText(knownHosts, "[127.0.0.1]:" + port + " " + File.ReadAllText(dir + "/otherkey.pub"));
            Assert.False(new sFTP("127.0.0.1", User, Password, port).Connect());
            File.Delete(knownHosts);
            Assert.False(new sFTP("127.0.0.1", User, Password, port).Connect());

            File.WriteAllText(knownHosts, entry);
            Run("ssh-keygen", "-H -f " + knownHosts);
            Assert.StartsWith("|1|", File.ReadAllText(knownHosts));
            Assert.True(new sFTP("127.0.0.1", User, Password, port).Connect());
        }

        [Fact]
        public void Download_AfterFailedDownload_SameDestinationDownloadsAgain()
        {
            Directory.CreateDirectory(dir + "/folder");
            byte[] data = new byte[5000];
            new Random(3).NextBytes(data);
            File.WriteAllBytes(dir + "/data.bin", data);

            sFTP client = new sFTP("127.0.0.1", User, Password, port);
            Assert.True(client.Connect());
            string err = "";
            Assert.Equal(0, client.DownloadFile(dir + "/folder", dir + "/data.copy", ref err));
            Assert.NotEqual("", err);
            Assert.Equal(data.Length, client.DownloadFile(dir + "/data.bin", dir + "/data.copy", ref err));
            Assert.Equal(data, File.ReadAllBytes(dir + "/data.copy"));
            client.Disconnect();
        }

        [Fact]
        public void FileTransferStatistics_ReportsSizeSpeedAndTime()
        {
            sFTP client = new sFTP("127.0.0.1", User, Password, port);
            client.FileTransferStatistics(TimeSpan.FromSeconds(65), 3L * 1024 * 1024, "disk.vmdk");
            Assert.Equal("disk.vmdk", GlobalVar.LogController.ReadInfo("Statistics", "File1", ""));
            Assert.Equal("3.00 MB", GlobalVar.LogController.ReadInfo("Statistics", "Size1", ""));
            Assert.Equal("0 h,1 m, 5 s", GlobalVar.LogController.ReadInfo("Statistics", "Time1", ""));
            client.FileTransferStatistics(TimeSpan.FromSeconds(2), 512, "small.txt");
            Assert.Equal("512 Byte", GlobalVar.LogController.ReadInfo("Statistics", "Size1", ""));
        }
    }
}
