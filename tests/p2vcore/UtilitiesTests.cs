using System;
using System.IO;
using ValviTia;
using Xunit;

namespace BackEnd.Tests.p2vcore
{
    // The rules of p2vcore's Utilities
    public class UtilitiesTests
    {
        // a size is labelled in a unit only when it is larger than one of that unit
        [Theory]
        [InlineData(1024UL, "1024 Bytes")]
        [InlineData(2UL * 1024 * 1024, "2 MB")]
        [InlineData(1024UL * 1024 * 1024 * 1024, "1024 GB")]
        [InlineData(3UL * 1024 * 1024 * 1024 * 1024, "3 TB")]
        public void ConvertSizeToLabel_PicksTheUnit(ulong bytes, string label)
        {
            Assert.Equal(label, Utilities.ConvertSizeToLabel(bytes));
        }

        [Theory]
        [InlineData(1000UL, 1000.0)]
        [InlineData(1234567UL, 1.18)]
        [InlineData(1610612736UL, 1.5)]
        public void ConvertFromBytes_RoundsToTwoDecimalsInTheUnit(ulong bytes, double value)
        {
            Assert.Equal(value, Utilities.ConvertFromBytes(bytes));
        }

        [Fact]
        public void BackupFolderNames_FullCopyThenNumbered()
        {
            Assert.Equal("X\\FULL_vm1", Utilities.GetBackupFolderName("X", "vm1", 0));
            Assert.Equal("X\\007_vm1", Utilities.GetBackupFolderName("X", "vm1", 7));
            Assert.Equal("X\\FULL", Utilities.GetBackupFolderName("X", 0));
            Assert.Equal("X\\012", Utilities.GetBackupFolderName("X", 12));
            Assert.Equal(Path.Combine("X", "SET_001"), Utilities.GetBackupSetFolderName("X", 1));
            Assert.Equal(Path.Combine("X", "SET_023"), Utilities.GetBackupSetFolderName("X", 23));
        }

        // string hashes are upper-case hex (HashMD5 of the ASCII bytes, so non-ASCII reads as '?'); a file's MD5 is lower-case
        [Fact]
        public void Hashes()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Utilities.HashMD5("abc"));
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Utilities.HashSHA256("abc"));
            Assert.Equal(Utilities.HashMD5("?"), Utilities.HashMD5("é"));
            Assert.NotEqual(Utilities.HashMD5("?"), Utilities.HashMD5_UTF8("é"));
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "abc");
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utilities.CalculateMD5(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        // the log is written only when Logging is YES (any case), to Logfilename or else to the default log file
        [Fact]
        public void Log_WrittenOnlyWhenLoggingIsYes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p2vcore-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string savedDefault = varglobal.default_log_filename;
            try
            {
                varglobal.default_log_filename = Path.Combine(dir, "default.log");
                CommandLine.Parameters.Logfilename = Path.Combine(dir, "named.log");
                CommandLine.Parameters.Logging = "NO";
                Utilities.log("uno");
                CommandLine.Parameters.Logging = "yes";
                Utilities.log("due");
                CommandLine.Parameters.Logfilename = "";
                Utilities.log("tre");

                Assert.EndsWith(" due", File.ReadAllText(Path.Combine(dir, "named.log")).Trim());
                Assert.EndsWith(" tre", File.ReadAllText(Path.Combine(dir, "default.log")).Trim());
                Assert.Equal(2, Directory.GetFiles(dir).Length);
            }
            finally
            {
                CommandLine.Parameters.Logging = "NO";
                varglobal.default_log_filename = savedDefault;
                Directory.Delete(dir, true);
            }
        }
    }
}
