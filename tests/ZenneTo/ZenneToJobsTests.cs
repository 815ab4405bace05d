using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BackEnd.Tests.ZenneTo
{
    // Each job started as its user starts it (mono ZenneTo.exe COMMAND ...) against the vSphere stand-in,
    // on an inventory made here: a host with two VMs, one with two disks.
    public class ZenneToJobsTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "zenneto-" + Guid.NewGuid().ToString("N"));
        readonly string inventory;

        public ZenneToJobsTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "ds1", "vm1"));
            Directory.CreateDirectory(Path.Combine(dir, "ds1", "vm2"));
            File.WriteAllBytes(Path.Combine(dir, "ds1", "vm1", "vm1-flat.vmdk"), new byte[3 << 20]);
            File.WriteAllBytes(Path.Combine(dir, "ds1", "vm1", "vm1_1-flat.vmdk"), new byte[1 << 20]);
            File.WriteAllBytes(Path.Combine(dir, "ds1", "vm2", "vm2-flat.vmdk"), new byte[2 << 20]);
            File.WriteAllText(Path.Combine(dir, "ds1", "vm1", "vm1.vmx"), "config.version = \"8\"\n");
            File.WriteAllText(Path.Combine(dir, "ds1", "vm2", "vm2.vmx"), "config.version = \"8\"\n");
            inventory = Path.Combine(dir, "inventory.txt");
            File.WriteAllLines(inventory, new[] {
                "user root", "password secret", "version 6.7.0", "datacenter ha-datacenter", "host esx1 127.0.0.1",
                "datastore datastore1 " + Path.Combine(dir, "ds1"),
                "vm vm1 datastore1 vm1/vm1.vmx", "disk vm1 2000 vm1/vm1-flat.vmdk", "disk vm1 2001 vm1/vm1_1-flat.vmdk",
                "vm vm2 datastore1 vm2/vm2.vmx", "disk vm2 2000 vm2/vm2-flat.vmdk" });
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        (int code, string status) Run(params string[] args)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(ZenneToJobsTests).Assembly.Location), "ZenneTo.exe");
            string log = Path.Combine(dir, args[0] + ".ini");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args[0] + " -LogFile \"" + log + "\" -Host 127.0.0.1:1 " + String.Join(" ", args, 1, args.Length - 1))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["ZENNETO_VSPHERE_INVENTORY"] = inventory;
            using (Process p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, File.ReadAllText(log));
            }
        }

        [Fact]
        public void Inventory_WritesDatacenterHostDatastoreAndVmsIntoStatusIni()
        {
            var (code, status) = Run("inventory", "-Username root -Password secret");
            Assert.Equal(0, code);
            Assert.Contains("Result=Success", status);
            Assert.Contains("DC1=ha-datacenter", status);
            Assert.Contains("[ha-datacenter|esx1|datastore1|vm1]", status);
            Assert.Contains("DiskCount=2", status);
            Assert.Contains("VM2=vm2", status);
        }

        [Fact]
        public void Datastores_WritesHostsAndTheirDatastoresIntoStatusIni()
        {
            var (code, status) = Run("datastores", "-Username root -Password secret");
            Assert.Equal(0, code);
            Assert.Contains("HO1=esx1", status);
            Assert.Contains("DataStoresCount=1", status);
            Assert.Contains("[ha-datacenter|esx1|datastore1]", status);
        }

        [Fact]
        public void WrongPassword_EndsInConnectionFailure()
        {
            var (code, status) = Run("inventory", "-Username root -Password wrong");
            Assert.Equal(3, code);
            Assert.Contains("Result=Failure", status);
            Assert.Contains("CONFAIL|Cannot complete login", status);
        }
    }
}
