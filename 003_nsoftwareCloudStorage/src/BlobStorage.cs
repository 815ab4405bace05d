/*
 * Maps slash-separated paths of the form "bucket/rest" onto calls of the B2Client base: creating,
 * listing, deleting and copying buckets, folders and files. Every public operation first trims the
 * path with GetFileId, splits it into a bucket and a remainder with
 * TransferEngine.SplitPathAndName, and usually resolves the bucket name to its id through
 * MakeBucketPath. Resolved names and ids are kept in two parallel lists that act as a cache for
 * the lifetime of the client. Listing operations page through results and change the delimiter,
 * prefix and start-file-name state on the base client, which PublishAsync resets afterwards.
 */
using System;

namespace BlobStorage {
  internal sealed class RemoteFileClient : B2Client {
    /// <summary>
    /// Set only while PublishAsync resolves its bucket, and cleared in a finally block even when
    /// resolution throws.
    /// </summary>
    public bool isPublishing;

    /// <summary>
    /// Scratch buffer shared by every GetFileId call.
    /// </summary>
    private TextBuffer3 dTxtBuf =new TextBuffer3();
    private DateFormatter dDT=new DateFormatter();
    /// <summary>
    /// Scratch buffer used only by SetStartByte.
    /// </summary>
    private TextBuffer3 dTxtBuf2 =new TextBuffer3();
    /// <summary>
    /// Bucket ids, index-aligned with mapDID2DPath: the entry at index i here is the id of the
    /// trimmed path at index i there.
    /// </summary>
    private StringList arlDIDCache =new StringList();
    private StringList mapDID2DPath =new StringList();

    public RemoteFileClient(object sender, object parent) : base(sender, parent) {
      isPublishing = false;
    }

    /*
     * Utility functions
     */

    // Convert Unix timestamp (milliseconds) to string and return result
    public string SetStartByte(long v) {
      // Zero yields an empty string; a value the formatter rejects yields its plain digits instead
      // of a date.
      dTxtBuf2.Clear();
      if (v == 0)
        return dTxtBuf2.ToString();
      try {
        dDT.SetFromUnixMilliseconds(v);
    
        dDT.Format(dTxtBuf2, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
      } catch (Exception) {
        // use the raw value on any error
        dTxtBuf2.Append(v);
      }
      return dTxtBuf2.ToString();
    }

    private string GetFileId(string path) {
      // Only one leading and one trailing slash are removed, so "/b/dir/" becomes "b/dir" but
      // "//b" becomes "/b". Substring changes the buffer itself, since the result is read back
      // from dTxtBuf.
      dTxtBuf.Set(path);

      // Trim off any leading and trailing slashes
      if (dTxtBuf.StartsWith("/"))
        dTxtBuf.Substring(1);
      if (dTxtBuf.EndsWith("/"))
        dTxtBuf.Substring(0,dTxtBuf.GetLength() -1);

      return dTxtBuf.ToString();
    }

    // Save a file ID & name to the cache
    private void SaveIdToNameCache(string path, string fid) {
      // Don't cache the root path
      if (((Defaults) this).GetStringLength(path) == 0 || ((Defaults) this).CompareStrings("/", path) == 0)
        return;

      // Stored trimmed so lookups through GetIdFromNameCache, which trims the same way, find it;
      // an already cached path keeps its first id.
      path = GetFileId(path);

      if (mapDID2DPath.IndexOf(path) < 0) {
        mapDID2DPath.AddText(path);
        arlDIDCache.AddText(fid);
      }
    }

    // Delete an item in the cache by ID
    private void DeleteFromNameCache(string path) {
      // Searches the id list, not the path list, so callers pass a bucket id.
      int idx=arlDIDCache.IndexOf(path);
      if (idx>-1) {
        mapDID2DPath.RemoveAt(idx);
        arlDIDCache.RemoveAt(idx);
      }
    }

    // Get an item id by name from cache if available
    private bool GetIdFromNameCache(string path, TextBuffer3 fid) {
      if (((Defaults) this).GetStringLength(path) == 0 || ((Defaults) this).CompareStrings("/", path) == 0)
        return false;

      path = GetFileId(path);
      int idx=mapDID2DPath.IndexOf(path);
      if (idx>-1) {
        fid.Set(arlDIDCache.GetString(idx));
        return true;
      }
      else
        return false;
    }

    /*
     * Exposed functions
     */

    private async System.Threading.Tasks.Task MakeBucketPath(string path, TextBuffer3 bpath) {
      // The path is copied out first because callers pass the same buffer as both path and bpath,
      // and bpath is overwritten below.
      TextBuffer3 trimmed =new TextBuffer3();
      trimmed.Set(GetFileId(path));

      if (GetIdFromNameCache(trimmed.ToString(), bpath))
        return;

      TextBuffer3 bucket =new TextBuffer3();
      TextBuffer3 rest =new TextBuffer3();
      TransferEngine.SplitPathAndName(trimmed.ToString(),bucket,rest,true);

      await ListBuckets();

      bool found=false;
      // Every bucket before the match is cached too; buckets after it are not, because the loop
      // stops at the first name match.
      for (int idx = 0; idx < GetBucketEntries().Count; idx++) {
        BucketEntry entry = (BucketEntry) GetBucketEntries()[idx];
        SaveIdToNameCache(entry.GetName(),entry.GetId());
        if (bucket.Matches(entry.GetName())) {
          bpath.Set(entry.GetId());
          found=true;
          break;
        }
      }
      // bpath is cleared before MailException 604 is thrown, so the caller's buffer no longer
      // holds the bucket name.
      if (found == false) {
        bpath.Clear();
        TextBuffer3 msg =new TextBuffer3();
        msg.Set("Bucket not found: ");
        msg.Append(bucket.ToString());
        throw new MailException(604,msg.ToString());
      }
    }

    public async System.Threading.Tasks.Task ExtractHeader(string dir) {
      TextBuffer3 bucket =new TextBuffer3();
      TextBuffer3 name =new TextBuffer3();

      dir=GetFileId(dir);
      TransferEngine.SplitPathAndName(dir,bucket,name,true);
      // DeleteFolder receives the bucket id, not its name.
      await MakeBucketPath(bucket.ToString(), bucket);
      await DeleteFolder(bucket.ToString(),name.ToString());
    }

    public async System.Threading.Tasks.Task RemoveAsync(string file) {
      TextBuffer3 dir =new TextBuffer3();
      TextBuffer3 name =new TextBuffer3();

      file = GetFileId(file);

      TransferEngine.SplitPathAndName(file,dir,name,true);
      // Unlike the other operations, the bucket part goes to DeleteItem as a name, without
      // MakeBucketPath.
      await DeleteItem(dir.ToString(),name.ToString());
    }

    // List the contents of a path, optionally including all subdirs
    public async System.Threading.Tasks.Task PublishAsync(string dir, bool recursive) {
      TextBuffer3 bucket =new TextBuffer3();
      TextBuffer3 subdirs =new TextBuffer3();

      dir=GetFileId(dir);

      TransferEngine.SplitPathAndName(dir,bucket,subdirs,true);

      // A path with no bucket part, such as "" or "/", lists the buckets instead of files.
      if (bucket.GetLength() == 0) {
        await ListBuckets();
        return;
      }

      try {
        isPublishing = true;
        await MakeBucketPath(bucket.ToString(), bucket);
      }
      finally {
        isPublishing = false;
      }

      // A "/" delimiter limits the listing to one folder level; without it every file below the
      // prefix is listed.
      if (recursive == false)
        SetDelimiter("/");

      // Check for subdirs remaining in path
      if (subdirs.GetLength() > 0) {
        // The prefix gets a trailing slash, so "docs" matches "docs/a.txt" but not "docs2/a.txt".
        if (subdirs.EndsWith("/") == false)
          subdirs.Append("/");
        SetPrefix(subdirs.ToString());
      }

      try {
        // Pages repeat until the base client reports no next file name.
        do {
          await ListFileNames(bucket.ToString());
        } while(((Defaults) this).GetStringLength(GetNextFileName()) > 0);
      }
      finally {
        // Resets the listing filters so later listings on this client are not narrowed by this
        // call's settings.
        SetDelimiter("");
        SetPrefix("");
        SetStartFileName("");
      }
    }

    public async System.Threading.Tasks.Task SetDebugName(string dir) {
      TextBuffer3 bucket =new TextBuffer3();
      TextBuffer3 name =new TextBuffer3();

      dir = GetFileId(dir);
      TransferEngine.SplitPathAndName(dir,bucket,name,true);

      // A path with only a bucket part creates the bucket and caches its returned id under the
      // bucket name.
      if (name.GetLength() == 0) {
        string fid = await CreateBucket(bucket.ToString(), "");
        SaveIdToNameCache(bucket.ToString(), fid);
      }
      else {
        if (!name.EndsWith("/"))
          name.Append("/");
        await MakeBucketPath(bucket.ToString(), bucket);
        await CreateFolder(bucket.ToString(), name.ToString());
      }
    }

    // Delete a bucket with all its files, or a folder in a bucket
    public async System.Threading.Tasks.Task SetLocalFilePath(string dir) {
      TextBuffer3 bucket =new TextBuffer3();
      TextBuffer3 name =new TextBuffer3();

      dir = GetFileId(dir);
      TransferEngine.SplitPathAndName(dir,bucket,name,true);
      await MakeBucketPath(bucket.ToString(), bucket);

      // With no folder part the whole bucket is emptied: all version pages are loaded before any
      // deletion.
      if (name.GetLength() == 0) {
        do {
          await ListFileVersions(bucket.ToString());
        } while(((Defaults) this).GetStringLength(GetNextMarker()) > 0);

        // Entries whose action is "start" are unfinished large uploads and are cancelled; every
        // other version is deleted by id, after which the bucket can be removed.
        for(int idx = GetFileEntries().Count - 1; idx >= 0; idx--) {
          JsonRequest entry = (JsonRequest) GetFileEntries()[idx];

          if (((Defaults) this).CompareStrings("start", entry.GetAction()) == 0)
            await CancelLargeFile(entry.GetFileId());
          else
            await DeleteFileVersion(entry.GetFileId());
        }

        await DeleteBucket(bucket.ToString());
        DeleteFromNameCache(bucket.ToString());
      }
      else {
        if (!name.EndsWith("/"))
          name.Append("/");
        await DeleteFolder(bucket.ToString(), name.ToString());
      }
    }

    public async System.Threading.Tasks.Task CreateItemAsync(string file, bool overwrite) {
      TextBuffer3 bucket =new TextBuffer3();
      TextBuffer3 name =new TextBuffer3();

      file = GetFileId(file);
      TransferEngine.SplitPathAndName(file,bucket,name,true);

      // Existence is checked only when overwrite is false, using the bucket name before it is
      // resolved to an id.
      bool exists = !overwrite;
      if (exists)
        exists = await ItemExists(bucket.ToString(), name.ToString());
      if (exists)
        throw new MailException(608, "Item with the same name already exists.");

      await MakeBucketPath(bucket.ToString(), bucket);
      await CreateFolder(bucket.ToString(), name.ToString());
    }

    public async System.Threading.Tasks.Task MoveItemAsync(string from, string to) {
      TextBuffer3 srcDir =new TextBuffer3();
      TextBuffer3 srcName =new TextBuffer3();
      TextBuffer3 dstDir =new TextBuffer3();
      TextBuffer3 dstName =new TextBuffer3();

      // Only the source path is trimmed; the destination is split as given.
      from=GetFileId(from);
      TransferEngine.SplitPathAndName(from,srcDir,srcName,true);
      TransferEngine.SplitPathAndName(to,dstDir,dstName,true);

      await MakeBucketPath(dstDir.ToString(), dstDir);
      await MakeBucketPath(srcDir.ToString(), srcDir);

      do {
        await ListFileNames(srcDir.ToString());
      } while(((Defaults) this).GetStringLength(GetNextFileName()) > 0);

      // Scans from the last listed entry backward, so the last exact name match supplies the file
      // id; if none matches, srcName still holds the name when CopyFile is called.
      for(int idx = GetFileEntries().Count - 1; idx >= 0; idx--) {
        JsonRequest entry = (JsonRequest) GetFileEntries()[idx];
        if (((Defaults) this).CompareStrings(srcName.ToString(), entry.GetFileName()) == 0) {
          srcName.Set(entry.GetFileId());
          break;
        }
      }

      await CopyFile(srcName.ToString(), dstDir.ToString(), dstName.ToString());
    }
  }

}
