/*
 * Provides shared helpers: text and file hashing, appending timestamped lines to a log file,
 * formatting byte counts, building backup folder names and checking for administrator rights. It
 * also holds Win32Share, which creates network shares through the WMI Win32_Share class. The log
 * target comes from the shared CommandLine.Parameters and varglobal settings, so those must be
 * filled before logging is useful. Win32Share.Create reports a failure in three ways at once: it
 * writes a log line, sets varglobal.result to "E" and throws.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;
    using System.IO;
    using System.Security.Principal;
    using ValviTia.Utility;

    namespace ValviTia
    {
        public class Utilities
        {
            /// <summary>
            /// Binary units used by the size converters: each is 1024 times the next, so GigaByte
            /// is 1,073,741,824 and TeraByte 1,099,511,627,776. The long suffix keeps the products
            /// out of int overflow.
            /// </summary>
            public const long TeraByte = 1024L * GigaByte; // Divisible by 16
            public const long GigaByte = 1024L * MegaByte; // Divisible by 16
            public const long MegaByte = 1024 * KiloByte; // Divisible by 512
            public const int KiloByte = 1024; // Divisible by 512

            /// <summary>
            /// Encodes the string as ASCII, which turns each non-ASCII character into '?', and
            /// hashes those bytes. The result is 32 uppercase hex characters, two per byte of the
            /// 16-byte MD5 digest.
            /// </summary>
            internal static string HashMD5(string input)
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                    byte[] hash = md5.ComputeHash(inputBytes);

                    // Convert the byte array to hexadecimal string
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        sb.Append(hash[i].ToString("X2"));
                    }
                    return sb.ToString();
                }
            }

        /// <summary>
        /// Same digest format as HashMD5, but over UTF-8 bytes. Both give the same result for pure
        /// ASCII input and differ as soon as a non-ASCII character is present.
        /// </summary>
        internal static string HashMD5_UTF8(string input)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns 64 uppercase hex characters built from the 32-byte SHA-256 digest of the UTF-8
        /// bytes.
        /// </summary>
        internal static string HashSHA256(string input)
        {
            using (System.Security.Cryptography.SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hash = sha256.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }



        /// <summary>
        /// Prefixes the message with the local time, day first and hour without a leading zero, and
        /// appends it as one line. The file is opened and closed on every call, so no handle stays
        /// open between calls.
        /// </summary>
        internal static void log(string msg)
            {
                string logfilename = "";
                // The comparison ignores case, so "yes" also turns logging on. Any other value
                // leaves the name empty; the StreamWriter constructor then throws and the catch
                // below drops the message.
                if (CommandLine.Parameters.Logging.ToUpper() == "YES")
                {
                if (CommandLine.Parameters.Logfilename != "")
                    logfilename = CommandLine.Parameters.Logfilename;
                else
                    logfilename = varglobal.default_log_filename;
                }
                string message = DateTime.Now.ToString("dd-MM-yyyy H:mm:ss") + " " + msg;
                try
                {
                    // Append mode keeps earlier lines. Any failure to open or write, including an
                    // empty name, is swallowed, so logging can never stop the caller.
                    StreamWriter sw = new StreamWriter(logfilename, true); // Open the log file in append mode
                    sw.WriteLine(message);
                    sw.Flush();
                    sw.Close();
                }
                catch
                {
                    // Do nothing if the file cannot be written to
                }
            }

            // Function returns the wmi scope
            private static string GetWMIScopeCIM(string host = ".")
            {
                log("Selezione dello scope per l'host " + host);
                // With the default host "." this produces \\.\root\CIMV2, the CIMV2 namespace on
                // the local machine.
                string scopeMask = "\\\\{0}\\root\\CIMV2";
                log("Scope : " + string.Format(scopeMask, host));
                return string.Format(scopeMask, host);
            }

            /// <summary>
            /// The thresholds are strict, so exactly 1024 bytes is returned as 1024 and not
            /// converted to 1. For example, 1536 bytes gives 1536/1024 = 1.5. The unit is not
            /// returned, so callers that need it should use ConvertSizeToLabel.
            /// </summary>
            public static double ConvertFromBytes(ulong bytes)
            {
                // Terabytes
                if (bytes > TeraByte)
                {
                    double ret = bytes;
                    ret = ret / TeraByte;
                    ret = Math.Round(ret, 2);
                    return ret;
                }
                // Gigabytes
                else if (bytes > GigaByte)
                {
                    double ret = bytes;
                    ret = ret / GigaByte;
                    ret = Math.Round(ret, 2);
                    return ret;
                }
                // Megabytes
                else if (bytes > MegaByte)
                {
                    double ret = bytes;
                    ret = ret / MegaByte;
                    ret = Math.Round(ret, 2);
                    return ret;
                }
                else if (bytes > KiloByte)
                {
                    double ret = bytes;
                    ret = ret / KiloByte;
                    ret = Math.Round(ret, 2);
                    return ret;
                }
                else
                {
                    // Counts up to 1024 are returned unchanged, as bytes.
                    double ret = bytes;
                    return ret;
                }
            }

            /// <summary>
            /// Picks the largest unit the value strictly exceeds and rounds to two decimals. For
            /// example, 3,221,225,472 gives "3 GB", while exactly 1,073,741,824 is not above
            /// GigaByte and gives "1024 MB". The double is formatted with the current culture, so
            /// the decimal separator can be a comma.
            /// </summary>
            public static string ConvertSizeToLabel(ulong bytes)
            {
                // TERABYTES
                if (bytes > TeraByte)
                {
                    double ret = bytes;
                    ret = ret / TeraByte;
                    ret = Math.Round(ret, 2);
                    return ret.ToString() + " TB";
                }
                //GIGABYTE
                if (bytes > GigaByte)
                {
                    double ret = bytes;
                    ret = ret / GigaByte;
                    ret = Math.Round(ret, 2);
                    return ret.ToString() + " GB";
                }
                // MEGABYTES
                else if (bytes > MegaByte)
                {
                    double ret = bytes;
                    ret = ret / MegaByte;
                    ret = Math.Round(ret, 2);
                    return ret.ToString() + " MB";
                }
                // KILOBYTES
                else if (bytes > KiloByte)
                {
                    double ret = bytes;
                    ret = ret / KiloByte;
                    ret = Math.Round(ret, 2);
                    return ret.ToString() + " KB";
                }
                else
                {
                    return bytes.ToString() + " Bytes";
                }
            }

            /// <summary>
            /// Copy 0 is the full copy and maps to path\FULL_vmId; other numbers are zero-padded to
            /// three digits, so 7 gives path\007_vmId. PadLeft never truncates, so 1234 stays 1234.
            /// </summary>
            internal static string GetBackupFolderName(string path, string vmId, int copyNumber)
            {
                if (copyNumber == 0)
                {
                    return path + "\\FULL_" + vmId;
                }
                else
                {
                    return path + "\\" + copyNumber.ToString().PadLeft(3, '0') + "_" + vmId;
                }
            }

            internal static string GetBackupFolderName(string path, int copyNumber)
            {
                if (copyNumber == 0)
                {
                    return path + "\\FULL";
                }
                else
                {
                    return path + "\\" + copyNumber.ToString().PadLeft(3, '0');
                }
            }

            /// <summary>
            /// Set numbers are zero-padded to three digits, so 1 gives SET_001 and 12 gives
            /// SET_012.
            /// </summary>
            internal static string GetBackupSetFolderName(string path, int setNumber)
            {
                if (setNumber == 1)
                    return Path.Combine(path, "SET_001");
                else
                    return Path.Combine(path, "SET_" + setNumber.ToString().PadLeft(3, '0'));
            }

            /// <summary>
            /// Builds the same names as GetBackupFolderName with an "_old_" prefix, for example
            /// _old_FULL_vmId for copy 0 and _old_007_vmId for copy 7.
            /// </summary>
            internal static string GetTempBackupFolderName(string path, string vmId, int copyNumber)
            {
                if (copyNumber == 0)
                {
                    return path + "\\\\_old_FULL_" + vmId;
                }
                else
                {
                    return path + "\\\\_old_" + copyNumber.ToString().PadLeft(3, '0') + "_" + vmId;
                }
            }
            internal static string GetTempBackupFolderName(string path, int copyNumber)
            {
                if (copyNumber == 0)
                {
                    return path + "\\\\_old_FULL";
                }
                else
                {
                    return path + "\\\\_old_" + copyNumber.ToString().PadLeft(3, '0');
                }
            }

            /// <summary>
            /// Streams the file through MD5 instead of loading it whole. The hash is lowercase hex
            /// with no dashes and is logged before returning; HashMD5 returns uppercase, so
            /// comparisons between the two need to ignore case. If the file cannot be opened, the
            /// exception reaches the caller.
            /// </summary>
            internal static string CalculateMD5(string filename)
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    using (var stream = File.OpenRead(filename))
                    {
                        var hash = md5.ComputeHash(stream);
                        var ret = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                        log(ret);
                        return ret;
                    }
                }
            }

            /// <summary>
            /// Tests whether the current process token is in the built-in Administrators role.
            /// Under UAC, an unelevated process returns false even for an administrator account.
            /// </summary>
            internal static bool IsAdministrator()
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }

        }

    /// <summary>
    /// Wraps the WMI Win32_Share class bound to the given scope, so that shares can be created on
    /// the scope's machine.
    /// </summary>
    internal class Win32Share
    {
        internal ManagementClass shareClass;

        public Win32Share(ManagementScope scope)
        {
            
            // Appends the class name to the namespace path, for example
            // \\host\root\CIMV2:Win32_Share.
            var shareclassPath = new ManagementPath(scope.Path?.ToString() + ":Win32_Share");
            shareClass = new ManagementClass(scope, shareclassPath, new ObjectGetOptions());
        }

        /// <summary>
        /// Fills the Create method parameters and invokes it. It returns true only when the return
        /// value is 0; every other code is logged and thrown, so the method never returns false.
        /// </summary>
        internal bool Create(string path, string name, Type type, uint maximumAllowed, string description, string password)
        {
            ManagementBaseObject inParams = shareClass.GetMethodParameters("Create");
            inParams["Path"] = path;
            inParams["Name"] = name;
            inParams["Type"] = type;
            ManagementBaseObject outParams = shareClass.InvokeMethod("Create", inParams, null);
            uint ret = (uint)outParams["ReturnValue"];
            if (ret == (uint)ReturnValue.Success)
            {
                return true;
            }
            else
            {
                // If the code is not one of the named enum values, ToString yields the bare
                // number.
                Utilities.log("Error while creating share: " + ((ReturnValue)ret).ToString());
                varglobal.result = "E";
                throw new Exception(((ReturnValue)ret).ToString());
            }
        }

        /// <summary>
        /// Return codes of the Win32_Share Create method, checked against outParams["ReturnValue"].
        /// </summary>
        internal enum ReturnValue : uint
        {
            Success = 0,
            AccessDenied = 2,
            UnknownFailure = 8,
            InvalidName = 9,
            InvalidLevel = 10,
            InvalidParameter = 21,
            DuplicateShare = 22,
            RedirectedPath = 23,
            UnknownDeviceOrDirectory = 24,
            NetNameNotFound = 25,
            Other = 26,
            OtherX = 0xFFFFFFFF,
        }

        /// <summary>
        /// Share types. The variants with the high bit (0x80000000) set are the administrative
        /// forms of the four basic types.
        /// </summary>
        internal enum Type : uint
        {
            DiskDrive = 0x0,
            PrintQueue = 0x1,
            Device = 0x2,
            IPC = 0x3,
            DiskDriveAdmin = 0x80000000,
            PrintQueueAdmin = 0x80000001,
            DeviceAdmin = 0x80000002,
            IPCAdmin = 0x80000003
        }
    }
    }
