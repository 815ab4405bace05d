/*
 * Builds a disk image file by presizing an empty target and then copying changed regions into it.
 * writeVMDK reads a change list from an INI file named 2000.cha, where section Change holds the
 * row count and each numbered section holds a Start offset and a Stop length. It then streams
 * bytes in order from 2000.ibd and writes each row's bytes at that row's Start in the destination.
 * Both source names are appended directly to sourcePath, so it must end with a path separator.
 * Errors are logged through GlobalVar.LogController and returned as false.
 */
using System;
using System.IO;

namespace ZenneTo
{
    class VMDKAccess
    {
        /// <summary>
        /// Creates or truncates fileName and sets its length without writing any data. If any step
        /// throws, the message is logged and false is returned.
        /// </summary>
        public static bool createVMDK(string fileName, long length)
        {
            bool result = true;
            try
            {
                System.IO.FileStream fs = new FileStream(fileName, System.IO.FileMode.Create, FileAccess.Write, FileShare.None);
                fs.SetLength(length);
                fs.Close();
            }
            catch (Exception er)
            {
                GlobalVar.LogController.WriteError("ID", er.Message, "");
                result = false;
            }
            return result;
        }

        public static bool writeVMDK(string sourcePath, string destinationFile)
        {
            bool result = true;
            try
            {
                long totalbytes = 0;
                long byteSent = 0;
                int progr = 0;
                IniFile changeFileVirtualDisk = new IniFile(sourcePath + "2000.cha", true);
                int changeTotalRow = 0;
                // A missing or unparsable Total leaves the count at 0, which skips the copy
                // entirely while the method still returns true.
                int.TryParse(changeFileVirtualDisk.IniReadValue("Change", "Total"),out changeTotalRow);
                string originalFileName = sourcePath + "2000.ibd";
                if (changeTotalRow > 0)
                {
                    // Stop is summed as a byte count, not an end offset, and this total is the
                    // base for the percent progress below.
                    for (int i = 1; i <= changeTotalRow;i++)
                    {
                        long tb = 0;
                        long.TryParse(changeFileVirtualDisk.IniReadValue(i.ToString(), "Stop"),out tb);
                        totalbytes += tb;
                    }
                    GlobalVar.LogController.WriteInfo("Status", "TotalByteToTransfer", totalbytes.ToString("0"));
                    GlobalVar.LogController.WriteInfo("Status", "ByteTransfered", byteSent.ToString("0"));
                    GlobalVar.LogController.SetProgress(progr, "");
                    GlobalVar.LogController.WriteLog("Rows found " + changeTotalRow.ToString());

                    int writeSize = 20971520; //20MB
                    long originalFileLength = new System.IO.FileInfo(originalFileName).Length;
                    BinaryWriter binWriter = new BinaryWriter(System.IO.File.Open(destinationFile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite));
                    BinaryReader binReader = new BinaryReader(System.IO.File.Open(originalFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite));

                    // dw is the destination write position and is reset to each row's Start. br is
                    // the source read position and is never reset, so rows are taken back to back
                    // from 2000.ibd.
                    long dw = 0;
                    long br = 0;

                    for (int i = 1; i <= changeTotalRow; i++)
                    {
                        GlobalVar.LogController.WriteLog("Reading/Writing rows " + i.ToString());
                        int size = 0;
                        int numWrite = 0;
                        long readStart = 0;
                        long readStop = 0;
                       

                        long.TryParse(changeFileVirtualDisk.IniReadValue(i.ToString(), "Start"), out readStart);
                        long.TryParse(changeFileVirtualDisk.IniReadValue(i.ToString(), "Stop"), out readStop);
                        

                        // Example: a Stop of 30 MiB gives numWrite 2, with chunks of 20 MiB and 10
                        // MiB. A Stop below 20 MiB gives a single chunk of exactly Stop bytes, and
                        // a Stop of exactly 20 MiB also gives one chunk.
                        if (writeSize > readStop)
                        {
                            size = Convert.ToInt32(readStop);
                            numWrite = 1; 
                        }
                        else
                        {
                            size = writeSize;
                            numWrite = Convert.ToInt32(readStop / (writeSize));
                            if (readStop % (writeSize) > 0)
                            {
                                numWrite++;
                            }
                        }

                        byte[] block = new byte[size];
                        dw = readStart;
                        long written = 0;

                        for (int m = 0; m < numWrite; m++)
                        {
                            // On the final row 116 bytes are held back. The first chunk shrinks by
                            // 116, and because size carries over, so do the middle chunks. The
                            // last chunk takes Stop minus written minus 116, so that row copies
                            // Stop − 116 bytes in all. On every other row the last chunk takes
                            // whatever remains of Stop.
                            if (m > 0 && (m + 1) == numWrite)
                            {
                                if (i == changeTotalRow)
                                {
                                    size = Convert.ToInt32(readStop - written) - 116;
                                }
                                else
                                {
                                    size = Convert.ToInt32(readStop - written);
                                }
                            }
                            else if (m == 0 && (i == changeTotalRow))
                            {
                                size = size - 116;
                            }

                            // Both streams are repositioned before each chunk because the reader
                            // and writer advance independently.
                            binReader.BaseStream.Seek(br, SeekOrigin.Begin);
                            block = binReader.ReadBytes(size);
                            binWriter.BaseStream.Seek(dw, SeekOrigin.Begin);
                            binWriter.Write(block);
                            written += size;
                            br += size;
                            dw += size;
                            byteSent += size;
                            // Progress is an integer percent of totalbytes and is reported only
                            // when it changes. For example, 5 MB sent of 200 MB gives 2.
                            if (Convert.ToInt32((byteSent * 100) / totalbytes) != progr)
                            {
                                progr = Convert.ToInt32((byteSent * 100) / totalbytes);
                                GlobalVar.LogController.WriteInfo("Status", "ByteTransfered", byteSent.ToString("0"));
                                GlobalVar.LogController.SetProgress(progr, "");
                            }
                        }
                    }
                    binReader.Close();
                    binWriter.Close();
                }
            }
            catch (Exception er)
            {
                GlobalVar.LogController.WriteError("ID", er.Message, "");
                result = false;
            }
            return result;
        }
    }

    /// <summary>
    /// Holds three string properties and has no logic of its own here.
    /// </summary>
    class DatastoreAndFolderListing
    {
        internal string Datastore { get; set; }
        internal string Folder { get; set; }
        internal string FileListing { get; set; }
    }
}
