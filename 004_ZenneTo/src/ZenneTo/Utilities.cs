/*
 * Static helpers that parse "[datastore] path" strings and HTML directory listings into DsFolder
 * trees and file lists, choose a native library path from a version triple, and rewrite a *.vmx
 * configuration file to drop excluded disks or repoint disk paths. Backup folders go through a
 * three-step cycle: RenamePathOldBackup moves a folder aside under a "-bkp" suffix,
 * RestorePathOldBackup moves it back, and DeleteOldPathBackup removes it. Most helpers log through
 * GlobalVar.LogController. PrintDatastoreTreeFolder and writeDownloadCopyFileStat also write
 * numbered keys into its info store, and PrintDatastoreTreeFolder reads its counters back from
 * there, so its output depends on earlier calls. The remaining members are stateless conversions
 * of strings, hashes, dates and OS versions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ZenneTo
{
    internal class Utilities
    {
        /// <summary>
        /// Reads the OS version straight from ntdll. It returns 0 on success, and GetOsVer checks
        /// for that value before it trusts the struct.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        /// <summary>
        /// Managed mirror of the native version struct. Field order, field sizes and the Unicode
        /// char set must match the native layout, because RtlGetVersion fills it by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must be set to the marshalled size of the struct before the call; GetOsVer does this
            /// with Marshal.SizeOf.
            /// </summary>
            public uint dwOSVersionInfoSize;
            public uint dwMajorVersion;
            public uint dwMinorVersion;
            public uint dwBuildNumber;
            public uint dwPlatformID;

            /// <summary>
            /// Fixed inline buffer of 128 UTF-16 characters, which keeps the struct size equal to
            /// the native one.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            /// <summary>
            /// GetOsVer treats the value 1 as a workstation edition and any other value as a server
            /// edition.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Clamps the version triple in place. Any major above 8 becomes 8.0.0, and any minor above
        /// 0 becomes 0 with release 0. For example, 9.1.2 becomes 8.0.0, 6.7.3 becomes 6.0.0, and
        /// 5.0.1 is left unchanged.
        /// </summary>
        internal static void CheckVDDKDllVersion(ref int MajVer, ref int MinVer, ref int ReleaseVer)
        {
            if (MajVer > 8)
            {
                MajVer = 8;
                MinVer = 0;
                ReleaseVer = 0;
            }
            if (MinVer > 0)
            {
                MinVer = 0;
                ReleaseVer = 0;
            }
        }

        /// <summary>
        /// Maps a version triple to a DLL path under Constants.directoryExe. Major 5 selects the 50
        /// folder, 7 and 8 share the 80 folder, and every unlisted major falls back to the 67
        /// library. For example, 6.5.2 gives IxlebexVDDK67, 6.5.0 gives IxlebexVDDK70, and 6.0.0
        /// gives IxlebexVDDK67.
        /// </summary>
        internal static string GetVDDKDllName(int MajVer, int MinVer, int ReleaseVer)
        {
            switch (MajVer)
            {
                case 5: return Constants.directoryExe + "\\" + "IxlebexVDDK50\\IxlebexVDDK5.dll";
                case 6:
                    // Within major 6, only minor 5 looks at the release number. Every other minor
                    // uses the 67 library.
                    if (MinVer == 5)
                    {
                        if (ReleaseVer == 2)
                            return Constants.directoryExe + "\\" + "IxlebexVDDK67\\IxlebexVDDK67.dll";
                        else return Constants.directoryExe + "\\" + "IxlebexVDDK70\\IxlebexVDDK70.dll";
                    }
                    else return Constants.directoryExe + "\\" + "IxlebexVDDK67\\IxlebexVDDK67.dll";
                case 7:
                case 8:
                    return Constants.directoryExe + "\\" + "IxlebexVDDK80\\IxlebexVDDK80.dll";
                default:
                    return Constants.directoryExe + "\\" + "IxlebexVDDK67\\IxlebexVDDK67.dll";
            }
        }

        /// <summary>
        /// Splits a "[datastore] folder/file" string into three parts. Take "[ds1] vm/vm.vmx": "["
        /// is at 0 and "]" is at 4, so Substring(1, 3) gives "ds1". Reading from index 6 gives
        /// "vm/vm.vmx", and the file name becomes "vm.vmx".
        /// </summary>
        internal static void GetInfoUrlDatastoreFile(string urlFile, out string datastore, out string completeFilename, out string fileName)
        {
            // The length argument IndexOf("]") - 1 equals the datastore name's length only when
            // "[" is the first character. Input without both brackets makes Substring throw.
            datastore = urlFile.Substring(urlFile.IndexOf("[") + 1, urlFile.IndexOf("]") - 1).Trim();
            // Skips the closing bracket and the single space after it. Trim then removes any extra
            // whitespace.
            completeFilename = urlFile.Substring(urlFile.IndexOf("]") + 2).Trim();
            fileName = completeFilename;
            // The check is "> 0", so a slash at index 0 leaves the name unchanged.
            if (fileName.LastIndexOf("/") > 0)
                fileName = fileName.Substring(fileName.LastIndexOf("/") + 1);
        }

        /// <summary>
        /// Same parsing as the four-out overload, but it also returns the folder part. For "[ds1]
        /// vm/sub/a.vmdk", folder is "vm/sub" and fileName is "a.vmdk". With no slash, folder is an
        /// empty string.
        /// </summary>
        internal static void GetInfoUrlDatastoreFile(string urlFile, out string datastore, out string completeFilename, out string fileName, out string folder)
        {
            datastore = urlFile.Substring(urlFile.IndexOf("[") + 1, urlFile.IndexOf("]") - 1).Trim();
            completeFilename = urlFile.Substring(urlFile.IndexOf("]") + 2).Trim();
            fileName = completeFilename;
            if (fileName.LastIndexOf("/") > 0)
            {
                folder = fileName.Substring(0, fileName.LastIndexOf("/"));
                fileName = fileName.Substring(fileName.LastIndexOf("/") + 1);
            }
            else folder = "";
        }

        /// <summary>
        /// Null or empty input gives "". A single element is returned as is, without numbering. Two
        /// or more elements are numbered from 1 and separated by spaces, so {"a","b"} gives "1=a
        /// 2=b".
        /// </summary>
        internal static string StringArrayToSingleString(string[] array)
        {
            if (array == null || array.Length == 0)
                return "";
            if (array.Length == 1)
                return array[0];

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
            {
                if (sb.Length > 0)
                    sb.Append(" ");
                sb.Append((i + 1).ToString() + "=" + array[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Joins the message with only the first inner exception's message, separated by a space.
        /// Deeper inner exceptions are not included. A null exception gives "".
        /// </summary>
        internal static string GetExceptionMessage(Exception ex)
        {
            if (ex == null)
                return "";
            string message = ex.Message;
            if (ex.InnerException != null)
                message += " " + ex.InnerException.Message;
            return message;
        }

        /// <summary>
        /// Returns true only when this call created the directory; an existing directory gives
        /// false. For "C:\\x\\f.txt" the directory checked is "C:\\x". A name with no directory
        /// part yields an empty path, which CreateDirectory rejects with an exception.
        /// </summary>
        internal static bool MakeSurePathExists(string fullFilename)
        {
            string path = Path.GetDirectoryName(fullFilename);
            bool created = false;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                created = true;
            }
            return created;
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input and returns 32 uppercase hex characters. ASCII
        /// encoding turns every non-ASCII character into '?', so inputs that differ only in such
        /// characters produce the same hash.
        /// </summary>
        internal static string HashMD5(string input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true on the first needle found as an ordinal substring. An empty needle always
        /// matches, no needles gives false, and a null haystack throws.
        /// </summary>
        public static bool ContainsAny(string haystack, params string[] needles)
        {
            foreach (string needle in needles)
            {
                if (haystack.Contains(needle))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A name is invalid if it holds any of these sixteen characters. Forward slash is not
        /// among them, so names containing "/" pass.
        /// </summary>
        internal static bool NameIsValid(string sName)
        {
            string[] sBanned = { "+", "%", "&", "*", "$", "#", "@", "!", "\\", ":", "?", "\"", "<", ">", "|", ";" };
            return !ContainsAny(sName, sBanned);
        }

        /// <summary>
        /// Replaces each of nine path-unsafe characters with "-". For example, "a/b:c?" becomes
        /// "a-b-c-". Other characters pass through unchanged.
        /// </summary>
        internal static string ReplaceFileSystemInvalidChars(string sStr)
        {
            sStr = sStr.Replace("\\", "-");
            sStr = sStr.Replace("/", "-");
            sStr = sStr.Replace(":", "-");
            sStr = sStr.Replace("*", "-");
            sStr = sStr.Replace("?", "-");
            sStr = sStr.Replace("\"", "-");
            sStr = sStr.Replace("<", "-");
            sStr = sStr.Replace(">", "-");
            sStr = sStr.Replace("|", "-");
            return sStr;
        }

        /// <summary>
        /// Recursive delete that first resets each file's attributes to Normal, so read-only files
        /// can be removed. Files go first, then subfolders depth-first. The final non-recursive
        /// Directory.Delete succeeds only because both steps have emptied the folder by then.
        /// </summary>
        internal static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target_dir, false);
        }

        /// <summary>
        /// Moves pathDir aside to pathDir + "-bkp", deleting any earlier "-bkp" folder first so the
        /// move has a free target. It returns the new path, or "" when pathDir does not exist or a
        /// step fails. On failure it also sets error and reports the message with the CROLDFD code
        /// for VMName.
        /// </summary>
        internal static string RenamePathOldBackup(string pathDir, out string error, string VMName)
        {
            string retPath = "";
            error = "";
            try
            {
                if (Directory.Exists(pathDir))
                {
                    GlobalVar.LogController.WriteLog("Try to rename old backup folder ");
                    retPath = pathDir;
                    // A trailing separator is dropped so the suffix attaches to the folder name.
                    // For example, "D:\\b\\vm\\" becomes "D:\\b\\vm-bkp", not "D:\\b\\vm\\-bkp".
                    if (retPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        retPath = pathDir.Substring(0, retPath.Length - 1);
                    retPath += "-bkp";

                    if (Directory.Exists(retPath))
                    {
                        GlobalVar.LogController.WriteLog(retPath + " exist: try to remove");
                        DeleteDirectory(retPath);
                        GlobalVar.LogController.WriteLog(retPath + " removed succesfully");
                    }

                    GlobalVar.LogController.WriteLog("Try to rename " + pathDir + " in " + retPath);
                    Directory.Move(pathDir, retPath);
                    GlobalVar.LogController.WriteLog("Old Backup folder renamed succesfully");
                }
            }
            catch (Exception ex)
            {
                GlobalVar.LogController.WriteLog("Error: " + ex.Message);
                GlobalVar.LogController.WriteError("CROLDFD", ex.Message, VMName);

                error = ex.Message;
                retPath = "";
            }
            return retPath;
        }

        /// <summary>
        /// Reverses RenamePathOldBackup. It takes the "-bkp" path and moves it back to the name
        /// without the suffix. Failures, such as a target that already exists, are logged and not
        /// rethrown.
        /// </summary>
        internal static void RestorePathOldBackup(string pathDir)
        {
            try
            {
                if (Directory.Exists(pathDir))
                {
                    GlobalVar.LogController.WriteLog("Try to restore old backup");
                    string newPathDir = pathDir;
                    if (newPathDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        newPathDir = pathDir.Substring(0, newPathDir.Length - 1);
                    // The cut is taken from pathDir, but its length comes from the trimmed path.
                    // For "D:\\b\\vm-bkp\\" the trimmed length loses one character and the suffix
                    // another four, which leaves "D:\\b\\vm".
                    if (newPathDir.EndsWith("-bkp"))
                        newPathDir = pathDir.Substring(0, newPathDir.Length - 4);

                    GlobalVar.LogController.WriteLog("Try to rename " + pathDir + " in " + newPathDir);
                    Directory.Move(pathDir, newPathDir);
                    GlobalVar.LogController.WriteLog("Old Backup restored succesfully");
                }
            }
            catch (Exception ex)
            {
                GlobalVar.LogController.WriteLog("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the whole tree in one recursive call. Errors are only logged. Unlike
        /// DeleteDirectory, it does not reset file attributes first.
        /// </summary>
        internal static void DeleteOldPathBackup(string pathDir)
        {
            if (Directory.Exists(pathDir))
            {
                GlobalVar.LogController.WriteLog("Try delete path recursive <" + pathDir + ">");
                try
                {
                    Directory.Delete(pathDir, true);
                    GlobalVar.LogController.WriteLog("Path <" + pathDir + "> succesfully deleted");
                }
                catch (Exception ex)
                {
                    GlobalVar.LogController.WriteLog("Error deleting path <" + pathDir + "> : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Drops the dots and parses the digits as one number, so "6.7.0" gives 670 and "5.5" gives
        /// 55. Any non-digit part makes Convert.ToInt32 throw.
        /// </summary>
        internal static int getESXIVersion(string sVersion)
        {
            string[] split_version = sVersion.Split(new Char[] { '.' });
            string tmp_version = "";
            foreach (string tmp_s in split_version)
            {
                tmp_version += tmp_s;
            }
            return Convert.ToInt32(tmp_version);
        }

        /// <summary>
        /// Builds a DsFolder tree from a flat array of search results. It finds the result whose
        /// folderPath equals Path, adds each plain entry as a DsFile, and recurses for each folder
        /// entry using that folder's own path. The folder name is the first segment after "]", so
        /// both "[ds1] vm/" and "[ds1] vm/sub/" are named "vm".
        /// </summary>
        internal static void getDatastoreTreeFolder(HostDatastoreBrowserSearchResults[] BrowserSearchResults, string Path, ref GlobalVar.DsFolder DsFolder, bool FirstCall = true)
        {
            string tmpPath = Path.Substring(Path.IndexOf("]") + 1).Trim();
            if (tmpPath.IndexOf('/') > -1)
                tmpPath = tmpPath.Substring(0, tmpPath.IndexOf('/'));

            GlobalVar.LogController.WriteLog("Path " + Path);
            try
            {
                foreach (HostDatastoreBrowserSearchResults Browser in BrowserSearchResults)
                {
                    // Only the first result with an exactly equal folderPath is used, because of
                    // the break below. The comparison is ordinal, so a missing trailing "/" or a
                    // different spacing after "]" prevents a match.
                    if (Browser.folderPath == Path)
                    {
                        DsFolder = new GlobalVar.DsFolder(tmpPath, Browser.folderPath);
                        foreach (FileInfo finfo in Browser.file)
                        {

                            if (finfo is FolderFileInfo)
                            {
                                string newFolder;
                                // A datastore root path such as "[ds1]" gets a space before the
                                // child name, giving "[ds1] vm/". A deeper path such as "[ds1]
                                // vm/" is simply extended to "[ds1] vm/sub/".
                                if (Browser.folderPath.Trim().EndsWith("]"))
                                    newFolder = Browser.folderPath + " " + finfo.path + "/";
                                else
                                    newFolder = Browser.folderPath + finfo.path + "/";

                                GlobalVar.DsFolder lowFolder = null;
                                getDatastoreTreeFolder(BrowserSearchResults, newFolder, ref lowFolder, false);
                                if (lowFolder != null)
                                    DsFolder.addFolder(lowFolder);
                            }
                            else
                            {
                                GlobalVar.DsFile df = new GlobalVar.DsFile(finfo.path, finfo.ToString(), finfo.fileSize);
                                DsFolder.addFile(df);
                            }
                        }
                        break;
                    }
                }
                // In recursive calls, a subfolder with no matching result still becomes an empty
                // DsFolder, so it stays in its parent's list. On the first call, DsFolder keeps
                // whatever the caller passed in.
                if (!FirstCall)
                {
                    if (DsFolder == null)
                        DsFolder = new GlobalVar.DsFolder(tmpPath, Path);
                }
            }
            catch (Exception ex)
            {
                GlobalVar.LogController.WriteLog("Exception getDatastoreTreeFolder " + ex.Message);
            }


        }

        /// <summary>
        /// Writes folders in pre-order as "Folder1", "Folder2" and so on under section key.
        /// "FoldersCount" is read back and incremented on each write, so numbering continues across
        /// calls that share the key. A null folder rewrites the current count unchanged, which
        /// makes sure the counter key exists.
        /// </summary>
        internal static void PrintDatastoreTreeFolder(String key, GlobalVar.DsFolder DsFolder)
        {
            int count = 0;
            if (DsFolder != null && DsFolder.getFolders != null)
            {
                count = GlobalVar.LogController.ReadInfo(key, "FoldersCount", 0);
                count++;
                GlobalVar.LogController.WriteInfo(key, "FoldersCount", count.ToString());
                GlobalVar.LogController.WriteInfo(key, "Folder" + count.ToString(), DsFolder.getPath);
                foreach (GlobalVar.DsFolder df in DsFolder.getFolders)
                {
                    PrintDatastoreTreeFolder(key, df);
                }
            }
            else if (DsFolder != null)
            {
                count = GlobalVar.LogController.ReadInfo(key, "FoldersCount", 0);
                count++;
                GlobalVar.LogController.WriteInfo(key, "FoldersCount", count.ToString());
                GlobalVar.LogController.WriteInfo(key, "Folder" + count.ToString(), DsFolder.getPath);
            }
            else
            {
                count = GlobalVar.LogController.ReadInfo(key, "FoldersCount", 0);
                GlobalVar.LogController.WriteInfo(key, "FoldersCount", count.ToString());
            }
        }

        /// <summary>
        /// Same pre-order numbering as the keyed overload, but into section "Folders", with "Count"
        /// as the counter and the number alone as each key. DsFolder must not be null, because
        /// getFolders is read without a check.
        /// </summary>
        internal static void PrintDatastoreTreeFolder(GlobalVar.DsFolder DsFolder)
        {
            int count = 0;
            if (DsFolder.getFolders != null)
            {
                count = GlobalVar.LogController.ReadInfo("Folders", "Count", 0);
                count++;
                GlobalVar.LogController.WriteInfo("Folders", "Count", count.ToString());
                GlobalVar.LogController.WriteInfo("Folders", count.ToString(), DsFolder.getPath);
                foreach (GlobalVar.DsFolder df in DsFolder.getFolders)
                {
                    PrintDatastoreTreeFolder(df);
                }
            }
            else
            {
                count = GlobalVar.LogController.ReadInfo("Folders", "Count", 0);
                count++;
                GlobalVar.LogController.WriteInfo("Folders", "Count", count.ToString());
                GlobalVar.LogController.WriteInfo("Folders", count.ToString(), DsFolder.getPath);
            }
        }

        /// <summary>
        /// Strips the "[datastore]" prefix and surrounding whitespace, so "[ds1] vm/sub" gives
        /// "vm/sub". A path without "]" is returned unchanged.
        /// </summary>
        internal static string RemoveDsFromPath(string path)
        {
            string pathNoDs = path;
            if (pathNoDs.Contains(']'))
                pathNoDs = pathNoDs.Substring(pathNoDs.IndexOf(']') + 1).Trim();
            return pathNoDs;
        }

        /// <summary>
        /// Depth-first search that compares each folder's path, without its datastore prefix, to
        /// the given path, and stops at the first match. Only folders whose getFolders is not null
        /// are compared, so one with a null list never matches and is not searched below.
        /// </summary>
        internal static bool ControlIfFolderExistsInTreeFolder(GlobalVar.DsFolder DsFolder, string path)
        {
            bool exist = false;
            string pnds = "";
            if (DsFolder.getFolders != null)
            {
                pnds = RemoveDsFromPath(DsFolder.getPath.Trim());
                GlobalVar.LogController.WriteLog(pnds + "<>" + path);

                exist = (pnds == path);
                if (!exist)
                {
                    GlobalVar.LogController.WriteLog(pnds + "<>" + path);

                    foreach (GlobalVar.DsFolder df in DsFolder.getFolders)
                    {
                        exist = ControlIfFolderExistsInTreeFolder(df, path);
                        if (exist)
                            break;
                    }
                }
                else
                {
                    GlobalVar.LogController.WriteLog(pnds + "==" + path);
                }
            }

            return exist;
        }

        /// <summary>
        /// Adds a DsFolder for each folder row of an HTML listing. Because the regexes do not use
        /// Singleline mode, "." does not match newlines, so a body or row that spans lines is not
        /// matched. Only rows with exactly three td cells are read, and only the first cell is
        /// used.
        /// </summary>
        internal static void getFoldersFromLinks(string xmlString, ref GlobalVar.DsFolder DsFolder)
        {
            Regex rBody = new Regex("<body>.*?</body>");
            Regex rTr = new Regex("<tr>.*?</tr>");
            Regex rTd = new Regex("<td.*?</td>");

            MatchCollection mcBodys = rBody.Matches(xmlString);
            if (mcBodys.Count > 0)
            {
                foreach (Match mcm in mcBodys)
                {
                    string strBody = mcm.Value;

                    MatchCollection mcTrs = rTr.Matches(strBody);
                    if (mcTrs.Count > 0)
                    {
                        foreach (Match mc in mcTrs)
                        {
                            string strTr = mc.Value;
                            MatchCollection mcTds = rTd.Matches(strTr);
                            int tableIndex = 0;
                            if (mcTds.Count == 3)
                            {
                                string folderName = "";
                                string folderpath = "";
                                foreach (Match mcTd in mcTds)
                                {
                                    string strTd = mcTd.Value;
                                    switch (tableIndex)
                                    {
                                        case 0:
                                            // Takes the text between the cell's first '>' and last
                                            // '<', then repeats the cut on the inner tag. For
                                            // example, "<td><a href=\"x\">sub/</a></td>" first
                                            // gives "<a href=\"x\">sub/</a>" and then "sub/".
                                            folderName = strTd.Substring(strTd.IndexOf('>') + 1, strTd.LastIndexOf('<') - strTd.IndexOf('>') - 1);

                                            int Endcp = folderName.IndexOf('>') + 1;
                                            int Countcp = folderName.LastIndexOf('<') - Endcp;
                                            folderName = folderName.Substring(Endcp, Countcp);

                                            // The child path is the parent path plus the raw name,
                                            // including its trailing slash. With parent "[ds1]
                                            // vm/" and name "sub/", the result is "[ds1] vm/sub/".
                                            folderpath = DsFolder.getPath + folderName;

                                            // A trailing "/" marks a folder; any other name is
                                            // blanked so the row is skipped, and "sub/" becomes
                                            // "sub". An empty name makes Last throw, and nothing
                                            // in this method catches it.
                                            if (folderName.Last<char>() != '/')
                                                folderName = "";
                                            else
                                                folderName = folderName.Substring(0, folderName.Length - 1);
                                            break;
                                        case 1:
                                            break;
                                        case 2:
                                            break;
                                    }
                                    tableIndex++;
                                }
                                if (folderName != "")
                                {
                                    GlobalVar.DsFolder folder = new GlobalVar.DsFolder(folderName, folderpath);
                                    DsFolder.addFolder(folder);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads file rows from the same kind of HTML listing, using the name from the first cell
        /// and the size from the third. Unlike getFoldersFromLinks, it keeps names that end in "/"
        /// as well.
        /// </summary>
        internal static List<dsFileInfo> getFileLinks(string xmlString)
        {
            List<dsFileInfo> FileLinks = new List<dsFileInfo>();
            Regex rBody = new Regex("<body>.*?</body>");
            Regex rTr = new Regex("<tr>.*?</tr>");
            Regex rTd = new Regex("<td.*?</td>");

            MatchCollection mcBodys = rBody.Matches(xmlString);
            if (mcBodys.Count > 0)
            {
                foreach (Match mcm in mcBodys)
                {
                    string strBody = mcm.Value;

                    MatchCollection mcTrs = rTr.Matches(strBody);
                    if (mcTrs != null)
                        if (mcTrs.Count > 0)
                        {
                            foreach (Match mc in mcTrs)
                            {
                                string strTr = mc.Value;
                                MatchCollection mcTds = rTd.Matches(strTr);
                                int tableIndex = 0;
                                if (mcTds != null)
                                    if (mcTds.Count == 3)
                                    {
                                        string fileName = "";
                                        long fileSize = 0;

                                        foreach (Match mcTd in mcTds)
                                        {
                                            string strTd = mcTd.Value;
                                            switch (tableIndex)
                                            {
                                                case 0:
                                                    fileName = strTd.Substring(strTd.IndexOf('>') + 1, strTd.LastIndexOf('<') - strTd.IndexOf('>') - 1);

                                                    int Endcp = fileName.IndexOf('>') + 1;
                                                    int Countcp = fileName.LastIndexOf('<') - Endcp;
                                                    fileName = fileName.Substring(Endcp, Countcp);
                                                    break;
                                                case 2:
                                                    // The size is the cell text between its tags. If
                                                    // Convert.ToInt64 cannot parse it, the name is
                                                    // cleared, so rows whose third cell is not a number,
                                                    // such as a header row, are left out.
                                                    string fSize = strTd.Substring(strTd.IndexOf('>') + 1, strTd.LastIndexOf('<') - strTd.IndexOf('>') - 1);
                                                    try
                                                    {
                                                        fileSize = Convert.ToInt64(fSize);
                                                    }
                                                    catch
                                                    {
                                                        fileName = "";
                                                    }

                                                    break;
                                            }
                                            tableIndex++;
                                        }
                                        if (fileName != "")
                                        {
                                            dsFileInfo folder = new dsFileInfo(fileName, fileSize);
                                            FileLinks.Add(folder);
                                        }
                                    }
                            }
                        }

                }
            }

            return FileLinks;
        }

        /// <summary>
        /// Writes File, Size, Speed and Time entries numbered by nFile into the "Statistics"
        /// section. The duration is rounded to whole seconds, so anything under 0.5 s writes
        /// nothing. Any exception is swallowed. The size and speed divisions are integer divisions,
        /// so fractions are lost before the values become doubles.
        /// </summary>
        internal static void writeDownloadCopyFileStat(double totalMilliseconds, string sFileName, long fileSize, int nFile)
        {
            int totSec = Convert.ToInt32(totalMilliseconds / 1000);
            if (totSec > 0)
                try
                {
                    long totKB = fileSize;
                    long totMB = 0;
                    // The three steps divide by 1024 only when the previous value is above 1024.
                    // For fileSize 500000 over 10 s, totMB is 488 and totGB is 0. The last branch
                    // then writes "488.00 KB" with speed 488 / 10 = 48, written as "48.00 KB/s)".
                    if (totKB > 1024)
                        totMB = totKB / 1024;

                    long totGB = 0;
                    if (totMB > 1024)
                        totGB = totMB / 1024;

                    long totRB = totKB / totSec;
                    double totKBms = 0;
                    double totMBms = 0;

                    if (totMB > 0)
                        totKBms = totMB / totSec;

                    if (totGB > 0)
                        totMBms = totGB / totSec;

                    // Splits the whole seconds into hours, minutes and seconds. For example, 3725
                    // s gives "1 h,2 m, 5 s".
                    int s = totSec % 60;
                    int m = (totSec / 60) % 60;
                    int h = ((totSec / 60) / 60);

                    string sTime = h.ToString() + " h," + m.ToString() + " m, " + s.ToString() + " s";

                    long totTB = 0;
                    if (totGB > 1024)
                        totTB = totGB / 1024;

                    GlobalVar.LogController.WriteInfo("Statistics", "File" + nFile.ToString(), sFileName);
                    if (totTB > 0)
                    {
                        GlobalVar.LogController.WriteInfo("Statistics", "Size" + nFile.ToString(), totTB.ToString("0.00") + " GB");
                        GlobalVar.LogController.WriteInfo("Statistics", "Speed" + nFile.ToString(), totMBms.ToString("0.00") + " MB/s)");
                    }
                    else if (totGB > 0)
                    {
                        GlobalVar.LogController.WriteInfo("Statistics", "Size" + nFile.ToString(), totGB.ToString("0.00") + " MB");
                        GlobalVar.LogController.WriteInfo("Statistics", "Speed" + nFile.ToString(), totMBms.ToString("0.00") + " MB/s)");
                    }
                    else
                    {
                        if (totMB > 0)
                            GlobalVar.LogController.WriteInfo("Statistics", "Size" + nFile.ToString(), totMB.ToString("0.00") + " KB");
                        else
                            GlobalVar.LogController.WriteInfo("Statistics", "Size" + nFile.ToString(), totKB.ToString("0") + " Byte");
                        GlobalVar.LogController.WriteInfo("Statistics", "Speed" + nFile.ToString(), totKBms.ToString("0.00") + " KB/s)");
                    }
                    GlobalVar.LogController.WriteInfo("Statistics", "Time" + nFile.ToString(), sTime);
                }
                catch
                {
                }
        }

        /// <summary>
        /// Edits the first configuration file found in confFilePath (*.vmx, or nameFile when it is
        /// given). Lines for excluded disks are dropped, the original is kept as ".bki", and then
        /// any changed disk paths are rewritten. It returns true when a file was processed. If no
        /// file is found, or anything throws, it returns false and refErr holds the reason.
        /// </summary>
        internal static bool removeExcludedDiskFromConfiguration(string confFilePath, List<MyDiskInfo> DisksInfo, out string refErr, string nameFile = "", List<GlobalVar.VmDiskFile> changedDiks = null)
        {
            refErr = "";
            bool retObj = false;
            try
            {
                string[] confFiles;
                if (nameFile == "")
                    confFiles = Directory.GetFiles(confFilePath, "*.vmx");
                else
                    confFiles = Directory.GetFiles(confFilePath, nameFile);

                if (confFiles.Length > 0)
                {
                    List<string> foundConfigLine = new List<string>();

                    StreamReader sr = new StreamReader(confFiles[0]);
                    string folderName = null;

                    while ((folderName = sr.ReadLine()) != null)
                    {
                        foreach (MyDiskInfo mdi in DisksInfo)
                        {
                            if (mdi._exclude)
                                foreach (string s in mdi._paths)
                                {
                                    //Cerchiamo il nome del disco nel path
                                    string diskName = s.Substring(s.LastIndexOf('/') + 1);
                                    // A line mentions an excluded disk when it contains the disk's
                                    // file name, ignoring case. The key is the part between ':'
                                    // and the first '.'. For "scsi0:1.fileName = \"a.vmdk\"", disk
                                    // is "scsi0:1" and DiskKey is "1".
                                    if (folderName.IndexOf(diskName, System.StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        string disk = folderName.Substring(0, folderName.IndexOf('.'));
                                        string DiskKey = disk.Substring(folderName.IndexOf(':') + 1);

                                        //La key deve essere corretta
                                        int mdiID = Convert.ToInt32(mdi._key);
                                        // The disk's _key minus 2000 must equal DiskKey. For
                                        // example, _key 2001 matches "scsi0:1". On a match, the
                                        // prefix "scsi0:1" is recorded for removal.
                                        mdiID -= 2000;
                                        if (DiskKey == mdiID.ToString())
                                        {
                                            foundConfigLine.Add(disk);
                                            GlobalVar.LogController.WriteLog("Removing esckuded disk (" + DiskKey + "==" + mdiID.ToString() + " ) from config file " + disk + "=" + diskName);

                                            // Leaves only the loop over this disk's paths; the
                                            // remaining disks are still checked against the same
                                            // line.
                                            break;
                                        }
                                        else
                                            GlobalVar.LogController.WriteLog("Not Removing disk (" + DiskKey + "<>" + mdiID.ToString() + " ) from config file " + disk + "=" + diskName);

                                    }
                                }
                        }
                    }

                    // Second pass from the start of the same reader. Every line that contains a
                    // recorded prefix (ignoring case) is left out of the "_cpy" copy. The original
                    // is then renamed to ".bki" and the copy takes its name.
                    if (foundConfigLine.Count > 0)
                    {
                        // The buffered data must be discarded along with the seek; otherwise
                        // ReadLine would keep returning leftover buffered text, or nothing at all.
                        sr.DiscardBufferedData();
                        sr.BaseStream.Seek(0, SeekOrigin.Begin);

                        StreamWriter sw = new StreamWriter(confFiles[0] + "_cpy");
                        bool found = true;
                        while ((folderName = sr.ReadLine()) != null)
                        {
                            found = true;
                            for (int c = 0; c < foundConfigLine.Count; c++)
                            {
                                if (folderName.IndexOf(foundConfigLine[c], StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    found = false;
                                    break;
                                }
                            }

                            if (found)
                                sw.WriteLine(folderName);
                        }
                        sw.Flush();
                        sw.Close();

                        sr.Close();

                        File.Move(confFiles[0], confFiles[0] + ".bki");
                        File.Move(confFiles[0] + "_cpy", confFiles[0]);
                    }
                    else
                        sr.Close();

                    // Makes sure a ".bki" copy exists even when nothing was removed, then loads
                    // all lines again to repoint disks.
                    if (changedDiks != null)
                    {
                        if (!File.Exists(confFiles[0] + ".bki"))
                            File.Copy(confFiles[0], confFiles[0] + ".bki");
                        string[] fileLines = File.ReadAllLines(confFiles[0]);
                        foreach (GlobalVar.VmDiskFile disk in changedDiks)
                        {
                            for (int c = 0; c < fileLines.Count(); c++)
                            {
                                // Only lines with "=" and at least two quotes in the value are
                                // considered. The quoted value must end in ".vmdk" (any case) and
                                // its file name must equal disk.getName. The line is then rebuilt
                                // as key = "getPath", and only the first such line for each disk
                                // is changed.
                                if (fileLines[c].IndexOf('=') < 0 || fileLines[c].Substring(fileLines[c].IndexOf('=') + 1).Split('"').Length < 3)
                                    continue;
                                string refscsi = fileLines[c].Substring(0, fileLines[c].IndexOf('=')).Trim();
                                string path = fileLines[c].Substring(fileLines[c].IndexOf('=') + 1).Trim();
                                path = path.Substring(path.IndexOf('"') + 1);
                                path = path.Substring(0, path.LastIndexOf('"'));

                                if (path.LastIndexOf('.') > 0 &&
                                    path.LastIndexOf('/') > 0 &&
                                    path.Substring(path.LastIndexOf('.')).ToUpper() == ".VMDK" &&
                                    path.Substring(path.LastIndexOf('/') + 1) == disk.getName)
                                {
                                    fileLines[c] = refscsi + " = \"" + disk.getPath + "\"";
                                    break;
                                }
                            }
                        }
                        File.WriteAllLines(confFiles[0], fileLines);
                    }
                    retObj = true;
                }
                else
                    refErr = "Configuration file not found";
            }
            catch (Exception ex)
            {
                refErr = ex.Message;
                retObj = false;
            }
            return retObj;
        }

        /// <summary>
        /// Builds six random hex octets joined by ":". Each octet comes from Next(1, 256), so it
        /// lies in 1..255. The first octet's lowest bit is cleared to mark a unicast address, so
        /// 0x37 becomes 0x36 and 1 becomes "00".
        /// </summary>
        public static string GetRandomMac()
        {
            Random r = new Random();
            var buffer = new[]
            {
                (r.Next(1, 256) & 0xFE).ToString("X2"),
                r.Next(1, 256).ToString("X2"),
                r.Next(1, 256).ToString("X2"),
                r.Next(1, 256).ToString("X2"),
                r.Next(1, 256).ToString("X2"),
                r.Next(1, 256).ToString("X2"),
            };

            return string.Join(":", buffer);
        }

        /// <summary>
        /// Characters that UrlEncode turns into percent escapes; everything else, including spaces,
        /// passes through unchanged.
        /// </summary>
        private static readonly string reservedCharacters = "!*'();:@&=+$,?%#[]";

        /// <summary>
        /// Each reserved character becomes "%" plus two hex digits of its code, so "[ds1]" gives
        /// "%5Bds1%5D". Null or empty input gives "". Both values of isDatastoreName produce the
        /// same output.
        /// </summary>
        public static string UrlEncode(string value, bool isDatastoreName = false)
        {
            if (String.IsNullOrEmpty(value))
                return String.Empty;
            var sb = new StringBuilder();
            foreach (char c in value)
            {
                if (reservedCharacters.IndexOf(c) == -1)
                    sb.Append(c);
                else if (!isDatastoreName)
                    sb.AppendFormat("%{0:X2}", (int)c);
                else
                {
                    sb.AppendFormat("%{0:X2}", (int)c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Checks write access by creating and deleting a file named after the process id, padded
        /// to at least four digits. With id 42 and path "D:\\bk\\", the file is "D:\\bk\\0042.txt".
        /// The path is joined without a separator, so it must end in one. Returns "" on success, or
        /// the exception message.
        /// </summary>
        public static string TryToWritePath(string path)
        {
            string error = "";
            int i = System.Diagnostics.Process.GetCurrentProcess().Id;
            string testFile = path + i.ToString("0000") + ".txt";

            try
            {
                GlobalVar.LogController.WriteLog("Try to write test file into destionation direcoty :" + testFile);
                File.Create(testFile).Close();
                GlobalVar.LogController.WriteLog("Delete test file ");
                File.Delete(testFile);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                GlobalVar.LogController.WriteLog("Error writing test file " + testFile + " :" + ex.Message);
            }
            return error;
        }

        /// <summary>
        /// Parses fixed positions: four digits for the year, then two each for month, day, hour,
        /// minute and second. Characters after the fourteenth are ignored, milliseconds are always
        /// 0, and a shorter string makes Substring throw.
        /// </summary>
        public static DateTime AnsiToDateTime(string datetime)
        {
            int year = Convert.ToInt32(datetime.Substring(0, 4));
            int month = Convert.ToInt32(datetime.Substring(4, 2));
            int day = Convert.ToInt32(datetime.Substring(6, 2));

            int hour = Convert.ToInt32(datetime.Substring(8, 2));
            int minute = Convert.ToInt32(datetime.Substring(10, 2));
            int second = Convert.ToInt32(datetime.Substring(12, 2));
            int millisecond = 0;

            return new DateTime(year, month, day, hour, minute, second, millisecond);
        }

        /// <summary>
        /// Turns space-separated hex code points into text, so "48 69" gives "Hi". An empty input
        /// gives "". A double space produces an empty token, which makes Convert.ToInt32 throw.
        /// </summary>
        public static string HextoString(string hexValues)
        {
            string strValue = "";
            if (hexValues != "")
            {
                string[] hexValuesSplit = hexValues.Split(' ');
                foreach (String hex in hexValuesSplit)
                {
                    string s = Char.ConvertFromUtf32(Convert.ToInt32(hex, 16));
                    strValue += s;
                }
            }
            return strValue;
        }

        /// <summary>
        /// Drops a four-character prefix from VMVersion, parses the rest as an integer and compares
        /// it with the limit for the host's version range. The ranges use numbers like those from
        /// getESXIVersion. For example, HostVersion 670 with a remainder of 15 gives true, and 16
        /// gives false. A HostVersion below 400 always gives false.
        /// </summary>
        public static bool CheckVMHostCompatibility(int HostVersion, string VMVersion)
        {
            bool ret = false;
            VMVersion = VMVersion.Remove(0, 4);
            int cpVM = Convert.ToInt32(VMVersion);
            if (HostVersion >= 400 && HostVersion < 500)
                ret = cpVM <= 7;

            if (HostVersion >= 500 && HostVersion < 510)
                ret = cpVM <= 8;

            if (HostVersion >= 510 && HostVersion < 550)
                ret = cpVM <= 9;

            if (HostVersion >= 550 && HostVersion < 600)
                ret = cpVM <= 10;

            if (HostVersion >= 600 && HostVersion < 650)
                ret = cpVM <= 11;

            if (HostVersion >= 650 && HostVersion < 670)
                ret = cpVM <= 13;

            if (HostVersion >= 670)
                ret = cpVM <= 15;

            return ret;
        }

        /// <summary>
        /// "1" and "F" both return true; every other value, including "0" and null, returns false.
        /// </summary>
        public static bool QuiescingRequire(string QuiescingInfo)
        {
            bool b = false;
            switch (QuiescingInfo)
            {
                case "0": b = false; break; //false
                case "1": b = true; break; //true    
                case "F": b = true; break;
                default: b = false; break;
            }
            return b;
        }

        // QUIESCING Tipyes
        public static int QuiescingType(string QuiescingInfo)
        {
            // "F" selects type 1. "1" and every other value select type 5, so this method never
            // returns anything else.
            int type = 5;
            switch (QuiescingInfo)
            {
                case "1": type = 5; break;
                case "F": type = 1; break;
                default: type = 5; break;
            }
            return type;
        }

        /// <summary>
        /// Returns a Windows product name from the major and minor version. The product type
        /// selects between the client and server name, and for major 10 the build number selects
        /// the edition. Versions not listed here, or a failed call, return an empty string.
        /// </summary>
        internal static string GetOsVer()
        {
            var productName = string.Empty;
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            // RtlGetVersion reads this size field, so it must be set before the call.
            osVersionInfo.dwOSVersionInfoSize = (uint)Marshal.SizeOf(osVersionInfo);

            if (RtlGetVersion(ref osVersionInfo) == 0)
            {
                var productType = osVersionInfo.wProductType == 1;
                var versionMinor = osVersionInfo.dwMinorVersion;
                var versionMajor = osVersionInfo.dwMajorVersion;
                switch (versionMajor)
                {
                    case 6:
                        switch (versionMinor)
                        {
                            case 0:
                                if (productType)
                                    productName = "Windows Vista";
                                else
                                    productName = "Windows Server 2008";
                                break;
                            case 1:
                                if (productType)
                                    productName = "Windows 7";
                                else
                                    productName = "Windows Server 2008 R2";
                                break;
                            case 2:
                                if (productType)
                                    productName = "Windows 8";
                                else
                                    productName = "Windows Server 2012";
                                break;
                            case 3:
                                if (productType)
                                    productName = "Windows 8.1";
                                else
                                    productName = "Windows Server 2012 R2";
                                break;
                        }
                        break;
                    case 10:
                        if (productType)
                        {
                            // Major version 10 covers several releases, so the build number
                            // thresholds decide the name: 22000 on the client side and 17134 on
                            // the server side.
                            if (osVersionInfo.dwBuildNumber < 22000)
                                productName = "Windows 10";
                            else
                                productName = "Windows 11";
                        }
                        else
                        {
                            if (osVersionInfo.dwBuildNumber < 17134)
                                productName = "Windows Server 2016";
                            else
                                productName = "Windows Server 2019";
                        }
                        break;
                }
            }
            return productName;
        }
    }
}
