using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using ZenneTo;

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
                "vm vm1 datastore1 vm1/vm1.vmx", "disk vm1 2000 vm1/vm1-flat.vmdk", "disk vm1 2001 vm1/vm1_1-flat.vmdk", "memory vm1 256",
                "vm vm2 datastore1 vm2/vm2.vmx", "disk vm2 2000 vm2/vm2-flat.vmdk" });
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static readonly string bin = Path.GetDirectoryName(typeof(ZenneToJobsTests).Assembly.Location);
        string host = "127.0.0.1:1";
        int runs;

        (int code, string status) Run(params string[] args)
        {
            string exe = Path.Combine(bin, "ZenneTo.exe");
            string log = Path.Combine(dir, args[0] + (++runs) + ".ini");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args[0] + " -LogFile \"" + log + "\" -Host " + host + " " + String.Join(" ", args, 1, args.Length - 1))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["ZENNETO_VSPHERE_INVENTORY"] = inventory;
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = dir;
            using (Process p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, File.ReadAllText(log));
            }
        }

        string Ds(string path)
        {
            return Path.Combine(dir, "ds1", path);
        }

        // The VDDK wrapper library the backup loads from beside the program, in the Windows path form the code builds.
        static void InstallVddkWrapper()
        {
            string wrapper = bin + "\\IxlebexVDDK67\\IxlebexVDDK67.dll";
            if (!File.Exists(wrapper))
                File.WriteAllText(wrapper, "VDDK wrapper stand-in (DownloadDisks is in ZenneTo.exe)");
        }

        [Fact]
        public void Backup_FullThenIncremental_WritesBackupFolderWithChangedAreasOnly()
        {
            InstallVddkWrapper();
            string dest = Path.Combine(dir, "backups");
            Directory.CreateDirectory(dest);
            string vm = "-DestinationPath \"" + dest + "\" -BackupNumber 3 -VM \"vm1|ha-datacenter|datastore1|0|0|0\"";
            var (code, status) = Run("backup", "-Username root -Password secret -BackupType F " + vm);
            Assert.Equal(0, code);
            Assert.Contains("Result=Success", status);
            string vm1 = Path.Combine(dest, "vm1") + Path.DirectorySeparatorChar;
            Assert.Equal(3 << 20, new System.IO.FileInfo(vm1 + "001\\2000.ibd").Length);
            Assert.Equal(1 << 20, new System.IO.FileInfo(vm1 + "001\\2001.ibd").Length);
            Assert.True(File.Exists(vm1 + "001\\configuration.ibi"));
            Assert.Contains("reservation=256", File.ReadAllText(vm1 + "001\\configuration.ibi"));

            using (FileStream disk = File.OpenWrite(Ds("vm1/vm1-flat.vmdk")))
            {
                disk.Position = 5 * 65536;
                disk.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }
            (code, status) = Run("backup", "-Username root -Password secret -BackupType I " + vm);
            Assert.Equal(0, code);
            Assert.Contains("NUMBER=002", File.ReadAllText(vm1 + "bklist.ibi"));
            Assert.Equal(65536, new System.IO.FileInfo(vm1 + "002\\2000.ibd").Length);
            Assert.Equal(0, new System.IO.FileInfo(vm1 + "002\\2001.ibd").Length);
            Assert.Contains("Start=327680", File.ReadAllText(vm1 + "002\\2000.cha"));

            File.Delete(vm1 + "001\\2001.ibd");
            (code, status) = Run("backup", "-Username root -Password secret -BackupType I " + vm);
            Assert.Equal(0, code);
            Assert.Contains("NUMBER=001", File.ReadAllText(vm1 + "bklist.ibi"));
            Assert.Equal(1 << 20, new System.IO.FileInfo(vm1 + "001\\2001.ibd").Length);
        }

        [Fact]
        public void Restore_UploadsFolderToDatastore_RegistersAndStartsVm()
        {
            string src = Path.Combine(dir, "restore", "vm4");
            Directory.CreateDirectory(src);
            byte[] data = new byte[300000];
            new Random(4).NextBytes(data);
            File.WriteAllBytes(Path.Combine(src, "vm4.vmdk"), data);
            File.WriteAllText(Path.Combine(src, "vm4.vmx"), "displayName = \"old\"\nscsi0:0.fileName = \"vm4.vmdk\"\n");
            using (Process server = StartDatastoreServer())
            {
                try
                {
                    var (code, status) = Run("restore", "-Username root -Password secret -SourcePath \"" + src + "\" -VM \"vm4|ha-datacenter|datastore1|1|1|0\"");
                    Assert.Equal(0, code);
                    Assert.Contains("Result=Success", status);
                }
                finally
                {
                    try { if (!server.HasExited) server.Kill(); } catch (InvalidOperationException) { }
                    server.WaitForExit();
                }
            }
            Assert.Equal(data, File.ReadAllBytes(Ds("vm4/vm4.vmdk")));
            Assert.Contains("displayName = \"vm4\"", File.ReadAllText(Ds("vm4/vm4.vmx")));
            string inv = File.ReadAllText(inventory);
            Assert.Contains("disk vm4 2000 vm4/vm4.vmdk", inv);
            Assert.Contains("power vm4 poweredOn", inv);
        }

        // Starts the datastore stand-in; trust makes its certificate trusted in the runs' private Mono store (cert-sync --user).
        Process StartDatastoreServer(bool trust = true)
        {
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "DatastoreServer.exe") + "\" \"" + inventory + "\" " + port + " --cert \"" + Path.Combine(dir, "standin.crt") + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
            };
            Process server = Process.Start(psi);
            Assert.StartsWith("listening on", server.StandardOutput.ReadLine());
            host = "127.0.0.1:" + port;
            if (trust)
            {
                ProcessStartInfo sync = new ProcessStartInfo("cert-sync", "--user \"" + Path.Combine(dir, "standin.crt") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
                sync.EnvironmentVariables["XDG_CONFIG_HOME"] = dir;
                using (Process p = Process.Start(sync))
                {
                    p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                }
            }
            return server;
        }

        // WebDownloader: a datastore file over the host's /folder URL with the session's cookie.
        [Fact]
        public void WebDownloader_DownloadsDatastoreFile_AndMissingFileGivesError()
        {
            byte[] data = new byte[200000];
            new Random(2).NextBytes(data);
            File.WriteAllBytes(Ds("vm2/notes.bin"), data);
            string log = Path.Combine(dir, "download.ini");
            using (Process server = StartDatastoreServer())
            {
                try
                {
                    Environment.SetEnvironmentVariable("ZENNETO_VSPHERE_INVENTORY", inventory);
                    GlobalVar.CommandLine = new ArgumentsManager(new[] { "download", "-Host", host });
                    GlobalVar.LogController = new Log(log);
                    // Mono keeps this process's certificate store from its first TLS check: the stand-in's own certificate is trusted here
                    string trusted = new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(dir, "standin.crt")).GetCertHashString();
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.GetCertHashString() == trusted;
                    VimService service = new VimService { Url = "https://" + host + "/sdk", CookieContainer = new System.Net.CookieContainer() };
                    ServiceContent sc = service.RetrieveServiceContent(new ManagedObjectReference { type = "ServiceInstance", Value = "ServiceInstance" });
                    service.Login(sc.sessionManager, "root", "secret", null);
                    WebDownloader downloader = new WebDownloader(service, "root", "secret");

                    string err = "";
                    string target = Path.Combine(dir, "notes.bin");
                    long n = downloader.DownloadFile("https://" + host + "/folder/vm2/notes.bin?dcPath=ha-datacenter&dsName=datastore1", target, "root", "secret", data.Length, ref err);
                    Assert.Equal("", err);
                    Assert.Equal(data.Length, n);
                    Assert.Equal(data, File.ReadAllBytes(target));

                    n = downloader.DownloadFile("https://" + host + "/folder/vm2/missing.bin?dcPath=ha-datacenter&dsName=datastore1", Path.Combine(dir, "missing.bin"), "root", "secret", 10, ref err);
                    Assert.Equal(0, n);
                    Assert.Contains("404", err);
                }
                finally
                {
                    try { if (!server.HasExited) server.Kill(); } catch (InvalidOperationException) { }
                    server.WaitForExit();
                }
            }
        }

        // A certificate that is trusted nowhere is refused: by the session's check (VmwareAccess.Connect) and by the datastore listing.
        [Fact]
        public void Download_FromHostWithUntrustedCertificate_IsRefused()
        {
            using (Process server = StartDatastoreServer(false))
            {
                try
                {
                    Environment.SetEnvironmentVariable("ZENNETO_VSPHERE_INVENTORY", inventory);
                    GlobalVar.CommandLine = new ArgumentsManager(new[] { "download", "-Host", host, "-Username", "root", "-Password", "secret" });
                    GlobalVar.LogController = new Log(Path.Combine(dir, "untrusted.ini"));
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                    Type access = typeof(WebDownloader).Assembly.GetType("ZenneTo.VmwareAccess");
                    var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => access.GetMethod("GetVirtualMachineFilesAndSizeFromHtml", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { "[datastore1] vm1/vm1.vmx" }));
                    Assert.Contains("TrustFailure", e.InnerException.Message);

                    object[] args = { "https://" + host + "/sdk", "root", "secret", null, null, false };
                    VimService service = (VimService)access.GetMethod("Connect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, args);
                    string err = "";
                    Assert.Equal(0, new WebDownloader(service, "root", "secret").DownloadFile("https://" + host + "/folder/vm1/vm1.vmx?dcPath=ha-datacenter&dsName=datastore1", Path.Combine(dir, "vm1.vmx"), "root", "secret", 20, ref err));
                    Assert.Contains("TrustFailure", err);
                }
                finally
                {
                    try { if (!server.HasExited) server.Kill(); } catch (InvalidOperationException) { }
                    server.WaitForExit();
                }
            }
        }

        // VMWVddk.SaveVMConfiguration of the stand-in's vm2 whose device is a watchdog timer, which is no controller.
        [Fact]
        public void SaveVMConfiguration_OfVmWithWatchdog_SavesWatchdogSettings()
        {
            Environment.SetEnvironmentVariable("ZENNETO_VSPHERE_INVENTORY", inventory);
            GlobalVar.CommandLine = new ArgumentsManager(new[] { "backup" });
            GlobalVar.LogController = new Log(Path.Combine(dir, "config.ini"));
            VimService service = new VimService { Url = "https://127.0.0.1:1/sdk", CookieContainer = new System.Net.CookieContainer() };
            ServiceContent sc = service.RetrieveServiceContent(new ManagedObjectReference { type = "ServiceInstance", Value = "ServiceInstance" });
            service.Login(sc.sessionManager, "root", "secret", null);
            ObjectContent[] vm2 = service.RetrieveProperties(sc.propertyCollector, new[] { new PropertyFilterSpec {
                propSet = new[] { new PropertySpec { type = "VirtualMachine", pathSet = new[] { "config" } } },
                objectSet = new[] { new ObjectSpec { obj = new ManagedObjectReference { type = "VirtualMachine", Value = "vm-vm2" } } } } });
            VirtualMachineConfigInfo config = (VirtualMachineConfigInfo)vm2[0].propSet[0].val;
            config.hardware.device = new VirtualDevice[] { new VirtualWDT { key = 19000, deviceInfo = new Description { label = "Watchdog timer" }, running = true, runOnBoot = true } };

            string file = Path.Combine(dir, "configuration.ibi");
            var save = typeof(WebDownloader).Assembly.GetType("ZenneTo.VMWVddk").GetMethod("SaveVMConfiguration", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.True((bool)save.Invoke(null, new object[] { sc, config, file, new System.Collections.Generic.List<GlobalVar.VirtualMachineParameterInfoDiskExcluded>(), false }));
            string saved = File.ReadAllText(file);
            Assert.Contains("VirtualController.Type=VirtualWDT", saved);
            Assert.Contains("VirtualWDT.running=TRUE", saved);
        }

        // The same with a virtual TPM whose certificate is known and whose signing request is not.
        [Fact]
        public void SaveVMConfiguration_OfVmWithTpm_SavesItsCertificate()
        {
            Environment.SetEnvironmentVariable("ZENNETO_VSPHERE_INVENTORY", inventory);
            GlobalVar.CommandLine = new ArgumentsManager(new[] { "backup" });
            GlobalVar.LogController = new Log(Path.Combine(dir, "config.ini"));
            VimService service = new VimService { Url = "https://127.0.0.1:1/sdk", CookieContainer = new System.Net.CookieContainer() };
            ServiceContent sc = service.RetrieveServiceContent(new ManagedObjectReference { type = "ServiceInstance", Value = "ServiceInstance" });
            service.Login(sc.sessionManager, "root", "secret", null);
            ObjectContent[] vm2 = service.RetrieveProperties(sc.propertyCollector, new[] { new PropertyFilterSpec {
                propSet = new[] { new PropertySpec { type = "VirtualMachine", pathSet = new[] { "config" } } },
                objectSet = new[] { new ObjectSpec { obj = new ManagedObjectReference { type = "VirtualMachine", Value = "vm-vm2" } } } } });
            VirtualMachineConfigInfo config = (VirtualMachineConfigInfo)vm2[0].propSet[0].val;
            config.hardware.device = new VirtualDevice[] { new VirtualTPM { key = 11000, deviceInfo = new Description { label = "Virtual TPM" }, endorsementKeyCertificate = new byte[][] { new byte[] { 1, 2, 3 } } } };

            string file = Path.Combine(dir, "configuration.ibi");
            var save = typeof(WebDownloader).Assembly.GetType("ZenneTo.VMWVddk").GetMethod("SaveVMConfiguration", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.True((bool)save.Invoke(null, new object[] { sc, config, file, new System.Collections.Generic.List<GlobalVar.VirtualMachineParameterInfoDiskExcluded>(), false }));
            Assert.Contains("VirtualTPM.endorsementKeyCertificate=AQID", File.ReadAllText(file));
        }

        // VmwareAccess.searchDatastoreFiles on a 4.x host (the stand-in's tasks answer either form of the call).
        [Fact]
        public void SearchDatastoreFiles_OnVersion4Host_ListsTheFolder()
        {
            object[] args = { null, new ManagedObjectReference { type = "HostDatastoreBrowser", Value = "datastoreBrowser-datastore1" }, "[datastore1] vm1", new HostDatastoreBrowserSearchSpec(), null };
            HostDatastoreBrowserSearchResults found = (HostDatastoreBrowserSearchResults)CallVmwareAccess("searchDatastoreFiles", true, args);
            Assert.Equal("", args[4]);
            Assert.Contains(found.file, f => f.path == "vm1.vmx");
        }

        // A VmwareAccess method called on a logged-in stand-in host, 4.x or not; args[0] is set to the service (and args[1] to its ServiceContent when the method takes it).
        object CallVmwareAccess(string method, bool version4, object[] args)
        {
            Environment.SetEnvironmentVariable("ZENNETO_VSPHERE_INVENTORY", inventory);
            GlobalVar.CommandLine = new ArgumentsManager(new[] { "datastores" });
            GlobalVar.LogController = new Log(Path.Combine(dir, method + ".ini"));
            VimService service = new VimService { Url = "https://127.0.0.1:1/sdk", CookieContainer = new System.Net.CookieContainer() };
            ServiceContent sc = service.RetrieveServiceContent(new ManagedObjectReference { type = "ServiceInstance", Value = "ServiceInstance" });
            service.Login(sc.sessionManager, "root", "secret", null);
            var call = typeof(WebDownloader).Assembly.GetType("ZenneTo.VmwareAccess").GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            args[0] = service;
            if (call.GetParameters()[1].ParameterType == typeof(ServiceContent))
                args[1] = sc;
            GlobalVar.isVersion4 = version4;
            try
            {
                return call.Invoke(null, args);
            }
            finally
            {
                GlobalVar.isVersion4 = false;
            }
        }

        // VmwareAccess.CopyFileFromDStoDS on a 4.x host, of a file that is not there.
        [Fact]
        public void CopyFileFromDStoDS_OnVersion4Host_OfMissingFile_Fails()
        {
            ManagedObjectReference dc = new ManagedObjectReference { type = "Datacenter", Value = "ha-datacenter" };
            object[] args = { null, dc, dc, "[datastore1] vm1/none.vmx", "[datastore1] vm2/none.vmx", null };
            Assert.False((bool)CallVmwareAccess("CopyFileFromDStoDS", true, args));
            Assert.Contains(Ds("vm1/none.vmx"), (string)args[5]);
        }

        // VmwareAccess.CopyFileFromDStoDS on a 6.x host, whose tracked copy call throws (the stand-in answers only the Begin/End form).
        [Fact]
        public void CopyFileFromDStoDS_WhenTrackedCallThrows_OfMissingFile_Fails()
        {
            ManagedObjectReference dc = new ManagedObjectReference { type = "Datacenter", Value = "ha-datacenter" };
            object[] args = { null, dc, dc, "[datastore1] vm1/none.vmx", "[datastore1] vm2/none.vmx", null };
            Assert.False((bool)CallVmwareAccess("CopyFileFromDStoDS", false, args));
            Assert.Contains(Ds("vm1/none.vmx"), (string)args[5]);
        }

        // VmwareAccess.getDatastoreSubFolders on a 6.x host, whose tracked search call throws (the stand-in answers only the Begin/End form).
        [Fact]
        public void GetDatastoreSubFolders_WhenTrackedCallThrows_OfMissingFolder_SetsTheError()
        {
            object[] args = { null, null, "[datastore1] none", new ManagedObjectReference { type = "Datastore", Value = "datastore-datastore1" }, null };
            CallVmwareAccess("getDatastoreSubFolders", false, args);
            Assert.Contains(Ds("none"), (string)args[4]);
        }

        [Fact]
        public void Register_AddsExistingVmxToInventory()
        {
            Directory.CreateDirectory(Ds("vm3"));
            File.WriteAllBytes(Ds("vm3/vm3.vmdk"), new byte[65536]);
            File.WriteAllText(Ds("vm3/vm3.vmx"), "scsi0:0.fileName = \"vm3.vmdk\"\n");
            var (code, status) = Run("register", "-Username root -Password secret -VmxPath \"[datastore1] vm3/vm3.vmx\" -VM \"vm3|ha-datacenter|datastore1|0|1|0\"");
            Assert.Equal(0, code);
            Assert.Contains("Result=Success", status);
            Assert.Contains("vm vm3 datastore1 vm3/vm3.vmx", File.ReadAllText(inventory));
        }

        [Fact]
        public void Backup_OfVmTheHostLacks_EndsInNotFoundError()
        {
            InstallVddkWrapper();
            string dest = Path.Combine(dir, "backups");
            Directory.CreateDirectory(dest);
            var (code, status) = Run("backup", "-Username root -Password secret -BackupType F -DestinationPath \"" + dest + "\" -VM \"vm9|ha-datacenter|datastore1|0|0|0\"");
            Assert.Equal(3, code);
            Assert.Contains("VMNTF|Virtual machine \"vm9\" was not found", status);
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
        public void Inventory_WithBareLogFileName_WritesStatusIniInWorkingFolder()
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "ZenneTo.exe") + "\" inventory -LogFile status.ini -Host " + host + " -Username root -Password secret")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir
            };
            psi.EnvironmentVariables["ZENNETO_VSPHERE_INVENTORY"] = inventory;
            using (Process p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            Assert.Contains("Result=Success", File.ReadAllText(Path.Combine(dir, "status.ini")));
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
