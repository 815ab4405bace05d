/*
 * Maps file-store style operations onto an HDFS client: timestamps become text, and path deletes,
 * status lookups, existence checks, directory creation and renames are passed on to inherited
 * client calls. SetTargetPath goes through OpenPathAsync to DeleteAsync. SetOpenLength reuses the
 * formatter and text buffer held by the instance instead of allocating new ones.
 */
using System;
using System.Security;
using System.Threading.Tasks;
namespace BlobStorage
{
    internal sealed class HadoopDfsFileSystem : HdfsClient
    {
        PipelineRunner runner;
        DateFormatter dateFormatter = new DateFormatter();

        TextBuffer3 textBuffer = new TextBuffer3();
        /// <summary>
        /// The two objects go straight to the base constructor, and the pipeline runner is kept in
        /// a field.
        /// </summary>
        public HadoopDfsFileSystem(object first, object second, PipelineRunner pipelineRunner) : base(first, second)
        {
            this.runner = pipelineRunner;
        }

        public string SetOpenLength(long timestamp)
        {
            this.textBuffer.L();
            try
            {
                this.dateFormatter.SetFromUnixMilliseconds(timestamp);
                this.dateFormatter.Format(this.textBuffer, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
            }
            catch (Exception)
            {
                // If setting or formatting the timestamp throws, the raw millisecond value is
                // handed to the buffer instead, so text is still returned.
                this.textBuffer.k(timestamp);
            }
            return this.textBuffer.T();
        }

        public async Task OpenPathAsync(string path)
        {
            await this.DeleteAsync(path);
        }

        public async Task SetSupportedGroups(string path)
        {
            TrackRecord status = new TrackRecord();
            await this.FetchFileStatusAsync(path, status);
            // The collection from FinishAsync is cleared before the new status is added, so the
            // fetched status is its only entry.
            FinishAsync().Clear();
            FinishAsync().Add(status);
            status = null;
            await OpenReadAsync(path);
        }

        /// <summary>
        /// Checks whether an entry with the given name exists and returns true/false.
        /// </summary>
        /// <param name="path">The name to check</param>
        /// <returns>True/False</returns>
        public async Task<bool> SetTlsExtensions(string path)
        {
            TrackRecord status = new TrackRecord();
            // Only a MailException from the lookup counts as not found and gives false; any other
            // exception propagates.
            try
            {
                await this.FetchFileStatusAsync(path, status);
                return true;
            }
            catch (MailException)
            {
            }
            finally
            {
                status = null;
            }
            return false;
        }
        public void CopyFile(string source, string destination)
        {
            // Always throws, with code 601.
            throw new MailException(601, "CopyFile is not supported for HadoopDFS.");
        }
        public async Task ExtractHeader(string path)
        {
            // Calls the base SetTargetPath, not this class's version, which would delete the path.
            await base.SetTargetPath(path);
        }

        public async Task SetLocalFilePath(string path)
        {
            await CreateDirectoryAsync(path);
        }

        public async Task SetTargetPath(string path)
        {
            await OpenPathAsync(path);
        }
        public async Task WriteToDirectory(string path, string newName)
        {
            TextBuffer3 v;
            v = new TextBuffer3();
            v.m(path);
            // The buffer is cut at one past the index of the last '/', so the rename target keeps
            // the source's folder and newName is added after it.
            v.L(0, v.Ty('/') + 1);
            v.a(newName);
            await this.RenameAsync(path, v.T());
            v = null;
        }

        public async Task SetEncryptionIv(string path)
        {
            await base.SetEncryptionIv(path);
        }

        
    }
}
