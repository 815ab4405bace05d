using System;
using System.IO;
using System.Management;
using ValviTia;
using Xunit;
using ZenneTo;

namespace BackEnd.Tests.p2vcore
{
    // The disk inventory through Main, against the WMI / disk IOCTL stand-in (stubs/wmi)
    public class P2vcoreTests : IDisposable
    {
        static readonly string RepoRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(P2vcoreTests).Assembly.Location), "..", "..", ".."));
        readonly string dir = Path.Combine(Path.GetTempPath(), "p2vcore-" + Guid.NewGuid().ToString("N"));

        public P2vcoreTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("P2V_DISK_DESCRIPTION", null);
            Directory.Delete(dir, true);
        }

        int Run(string description, out IniFile ini)
        {
            Environment.SetEnvironmentVariable("P2V_DISK_DESCRIPTION", description);
            string iniPath = Path.Combine(dir, "disks.ini");
            int rc = Program.Main(new[] { "-log", "YES", "-logfile", Path.Combine(dir, "p2v.log"), "-ini", iniPath });
            ini = new IniFile(iniPath, false);
            return rc;
        }

        string Description(string text)
        {
            string path = Path.Combine(dir, "disks.txt");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Main_WritesTheDisksOfTheDescription()
        {
            IniFile ini;
            Assert.Equal(0, Run(Path.Combine(RepoRoot, "stubs", "wmi", "two-disks.txt"), out ini));
            Assert.Equal("OK", varglobal.result);

            // disk 0: basic MBR, a primary partition (the Windows volume) and an extended one holding a logical drive
            Assert.Equal("1A2B3C4D", ini.IniReadValue("DISK_0", "Guid"));
            Assert.Equal("Random Access|Supports Writing", ini.IniReadValue("DISK_0", "Capabilities"));
            Assert.Equal("MBR", ini.IniReadValue("DISK_0", "Type"));
            Assert.Equal("No", ini.IniReadValue("DISK_0", "IsDynamic"));
            Assert.Equal("No", ini.IniReadValue("DISK_0", "IsVirtual"));
            Assert.Equal(@"1|1048576|104857600000|IFS|NTFS|3|52428800000|104857595904|System|4096|C:|\\?\Volume{6b1a9c2e-0000-0000-0000-100000000000}\|WIN|", ini.IniReadValue("DISK_0", "Partition_1"));
            Assert.Equal(@"2|104859697152|52427751424|IFS|NTFS|3|41943040000|52427747328|Data|4096|D:|\\?\Volume{6b1a9c2e-0000-0000-0000-d0b000000000}\||", ini.IniReadValue("DISK_0", "Partition_2"));
            Assert.Equal("0|104858648576|52428800000|EXT|||||||||", ini.IniReadValue("DISK_0", "ExtendedPartition_0"));

            // disk 1: GPT dynamic, the MSR partition, then a simple and a spanned volume (from its first extent), then the LDM partitions
            Assert.Equal("GPT", ini.IniReadValue("DISK_1", "Type"));
            Assert.Equal("Yes", ini.IniReadValue("DISK_1", "IsDynamic"));
            Assert.Equal("Yes", ini.IniReadValue("DISK_1", "IsVirtual"));
            Assert.Equal("1|17408|134217728|MSR|||||||||", ini.IniReadValue("DISK_1", "Partition_1"));
            Assert.Equal(@"2|135283712|||NTFS|3|20000000000|21474832384|Simple|4096|E:|\\?\Volume{3f2504e0-4f89-11d3-9a0c-0305e82c3301}\||Simple|21474836480", ini.IniReadValue("DISK_1", "Partition_2"));
            Assert.Equal(@"3|21610120192|||NTFS|3|40000000000|42949668864|Spanned|4096|F:|\\?\Volume{3f2504e0-4f89-11d3-9a0c-0305e82c3302}\||Spanned|21474836480", ini.IniReadValue("DISK_1", "Partition_3"));
            Assert.Equal("2|134235136|1048576|LDM_METADATA", ini.IniReadValue("DISK_1", "LDMPartition_0"));
            Assert.Equal("3|135283712|107236473856|LDM_DATA", ini.IniReadValue("DISK_1", "LDMPartition_1"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Main_MissingOrUnreadableDescription_EndsInError(bool unreadable)
        {
            string description = unreadable ? Description("[Win32_DiskDrive]\nnot a property\n") : Path.Combine(dir, "none.txt");
            IniFile ini;
            Assert.Equal(1, Run(description, out ini));
            Assert.Equal("E", varglobal.result);
            Assert.Contains("Errore durante la lettura dei dischi", File.ReadAllText(Path.Combine(dir, "p2v.log")));
        }

        [Fact]
        public void Win32Share_Create_SucceedsThenFailsOnADuplicate()
        {
            var share = new Win32Share(new ManagementScope(@"\\.\root\CIMV2"));
            string name = "P2V" + Guid.NewGuid().ToString("N");
            varglobal.result = "OK";
            CommandLine.Parameters.Logging = "YES";
            CommandLine.Parameters.Logfilename = Path.Combine(dir, "p2v.log");
            Assert.True(share.Create(dir, name, Win32Share.Type.DiskDrive, 0, "backup", ""));
            var ex = Assert.Throws<Exception>(() => share.Create(dir, name, Win32Share.Type.DiskDrive, 0, "backup", ""));
            Assert.Equal("DuplicateShare", ex.Message);
            Assert.Equal("E", varglobal.result);
            Assert.Contains("Error while creating share: DuplicateShare", File.ReadAllText(Path.Combine(dir, "p2v.log")));
        }

        const string MbrDynamicDisk = @"
[Win32_DiskDrive]
Index=0
Caption=Disk
PNPDeviceID=SCSI\DISK
[Win32_Volume]
DeviceID=\\?\Volume{11111111-2222-3333-4444-555555555555}\
DriveLetter=G:
[DriveLayout]
Disk=0
Style=MBR
Id=0000ABCD
Partition=1|32256|2147450880|42
[VolumeDiskExtents]
Volume=\\?\Volume{11111111-2222-3333-4444-555555555555}\
Extent=0|1073774592|536870912
Extent=0|32256|536870912
";

        // The LDM database names the volume's type; without a database a volume of several extents is spanned
        [Theory]
        [InlineData("[LdmDatabase]\nDisk=0\nVolume=11111111-2222-3333-4444-555555555555|Striped\n", "Striped")]
        [InlineData("", "Spanned")]
        public void Main_MbrDynamicDisk_VolumeTypeFromTheLdmDatabase(string ldm, string type)
        {
            IniFile ini;
            Assert.Equal(0, Run(Description(MbrDynamicDisk + ldm), out ini));
            Assert.Equal("Yes", ini.IniReadValue("DISK_0", "IsDynamic"));
            Assert.Equal(@"1|32256|||||||||G:|\\?\Volume{11111111-2222-3333-4444-555555555555}\||" + type + "|536870912", ini.IniReadValue("DISK_0", "Partition_1"));
            Assert.Equal("1|32256|2147450880|LDM", ini.IniReadValue("DISK_0", "LDMPartition_0"));
        }

        // Without the drive layout the WMI partitions are written, and a GPT partition type marks the disk GPT;
        // a single capability is still an array (CapabilityDescriptions is string[] in WMI)
        [Fact]
        public void Main_WithoutDriveLayout_WritesTheWmiPartitions()
        {
            IniFile ini;
            Assert.Equal(0, Run(Description(@"
[Win32_DiskDrive]
Index=3
CapabilityDescriptions=Random Access
PNPDeviceID=USBSTOR\DISK
[Win32_DiskPartition]
DiskIndex=3
Index=0
Type=GPT: Basic Data
Size=1048576
BlockSize=512
NumberOfBlocks=2048
StartingOffset=17408
PrimaryPartition=True
Bootable=False
BootPartition=False
"), out ini));
            Assert.Equal("GPT", ini.IniReadValue("DISK_3", "Type"));
            Assert.Equal("Random Access", ini.IniReadValue("DISK_3", "Capabilities"));
            Assert.Equal("GPT:BasicData|1048576|512|2048|17408|True|False|False|||||||||", ini.IniReadValue("DISK_3", "Partition_0"));
        }
    }
}
