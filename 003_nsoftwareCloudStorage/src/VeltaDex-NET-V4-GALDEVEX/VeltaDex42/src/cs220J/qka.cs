/*
 * Lets callers pass one remote path for bucket and file operations, and keeps a name-to-id cache
 * for buckets in two parallel lists. Paths lose one outer slash at each end and are split by
 * Xzq.U. Most operations then turn the bucket name into an id through GetBucketId, which tries the
 * cache and otherwise lists all buckets with FX. qkp is raised only around that lookup in i, so
 * YYE drops the bucket events it produces.
 */
namespace cs220J
{
  using System;

  internal sealed class YYK
    : YXs
  {
    public bool qkp;
    XOs trimBuffer = new XOs();
    Xzp dateFormatter = new Xzp();
    XOs dateText = new XOs();
    /// <summary>
    /// bucketIds and bucketNames stay index-aligned: an entry is always appended to both, and
    /// removed from both at the same index.
    /// </summary>
    XOK bucketIds = new XOK();
    XOK bucketNames = new XOK();
    public YYK(object owner, object exceptionStore) : base(owner, exceptionStore) { qkp = false; }
    /// <summary>
    /// Returns an empty result for 0. Otherwise it formats through dateFormatter with the pattern
    /// below, and falls back to dateText.j(timestamp) if formatting throws; YYE uses this for file
    /// upload times.
    /// </summary>
    public string U(long timestamp)
    {
      dateText.d();
      if (timestamp == 0)
        return dateText.f();

      try
      {
        dateFormatter.n(timestamp);
        dateFormatter.X(dateText, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
      }
      catch (System.Exception)
      {
        dateText.j(timestamp);
      }
      return dateText.f();
    }
    // Remove the slash from the beginning and end of a bucket name.
    private string TrimSlashes(string name)
    {
      // Each end is checked once, so at most one slash is removed per end; trimBuffer is reused by
      // every call.
      trimBuffer.p(name);
      if (trimBuffer.bW("/"))
        trimBuffer.bu(1);
      if (trimBuffer.bh("/"))
        trimBuffer.e(0, trimBuffer.V() - 1);
      return trimBuffer.f();
    }
    private void CacheBucketId(string name, string id)
    {
      if (((XOh) this).X(name) == 0 || e("/", name) == 0)
        return; // Invalid container name.

      name = TrimSlashes(name);
      // A name already cached keeps its first id, and the new id is ignored.
      if (bucketNames.M(name) < 0)
      {
        bucketNames.i(name);
        bucketIds.i(id);
      }
    }
    private void ForgetBucketId(string id)
    {
      // Looks up by id, not by name, so callers must pass the id. O does this, because GetBucketId
      // has replaced the bucket text with the id by then.
      int index = bucketIds.M(id);
      if (index > -1)
      {
        bucketNames.n(index);
        bucketIds.n(index);
      }
    }
    private bool TryGetCachedBucketId(string name, XOs id)
    {
      if (((XOh) this).X(name) == 0 || e("/", name) == 0)
        return false; // Invalid file path.

      name = TrimSlashes(name);
      int index = bucketNames.M(name);
      if (index > -1)
      {
        id.p(bucketIds.p(index));
        return true;
      }

      return false;
    }
    /*
    * Get the bucket ID for the given bucket name.  The name to ID conversion 
    * is cached for performance improvements in future calls.
    */
    private void GetBucketId(string name, XOs id)
    {
      XOs trimmed = new XOs();
      trimmed.p(TrimSlashes(name));

      // The cache is keyed on the whole trimmed text, while the bucket list is matched only
      // against the bucket part that Xzq.U produces.
      if (!TryGetCachedBucketId(trimmed.f(), id))
      {
        XOs bucket = new XOs(), rest = new XOs();
        Xzq.U(trimmed.f(), bucket, rest, true);

        // lookup bucket list and populate client.
        FX();
        bool found = false;
        // Every bucket visited up to the match is cached, and the loop stops at the match, so
        // buckets later in the list are not cached by this call.
        for (int index = 0; index < d().Count; index++)
        {
          YXB info = (YXB) d()[index];
          CacheBucketId(info.V(), info.X());

          if (bucket.bb(info.V()))
          {
            id.p(info.X());
            found = true;
            break;
          }
        }
        if (!found)
        {
          id.d(); // Undefined.
          XOs message = new XOs();
          message.p("Bucket not found: ");
          message.b(bucket.f());
          throw new XOr(604, message.f());
        }
      }
    }
    public void H(string remotePath)
    {
      XOs bucket = new XOs(), path = new XOs();
      remotePath = TrimSlashes(remotePath); // Remove slashes.
      Xzq.U(remotePath, bucket, path, true);
      // bucket is both input and output: its text is passed as a string, then overwritten with the
      // id, so later uses of bucket.f() get the id.
      GetBucketId(bucket.f(), bucket); // Get the bucket ID.
      V(bucket.f(), path.f());
    }
    public void p(string remotePath)
    {
      XOs bucket = new XOs(), path = new XOs();
      remotePath = TrimSlashes(remotePath); // Remove slashes.
      Xzq.U(remotePath, bucket, path, true);
      // Passes the bucket name, not an id, to the base p.
      p(bucket.f(), path.f());
    }
    public void i(string remotePath, bool recursive)
    {
      XOs bucket = new XOs(), path = new XOs();
      remotePath = TrimSlashes(remotePath); // Remove slashes.
      Xzq.U(remotePath, bucket, path, true);
      if (bucket.V() == 0)
      {
        FX();
        return;
      }

      try
      {
        // The finally clears qkp even when the bucket is not found.
        qkp = true;
        GetBucketId(bucket.f(), bucket);
      }
      finally
      {
        qkp = false;
      }

      if (!recursive)
      {
        k("/");
      }

      if (path.V() > 0)
      {
        // Make sure filter path ends in a slash.
        if (!path.bh("/"))
        {
          path.b("/");
        }

        z(path.f());
      }
      try
      {
        do
        {
          ik(bucket.f());
        }
        while (((XOh) this).X(O()) > 0);
      }
      finally
      {
        // Clears k, z and X even when listing fails.
        k("");
        z("");
        this.X("");
      }
    }
    public void Q(string remotePath)
    {
      XOs bucket = new XOs(), path = new XOs();
      remotePath = TrimSlashes(remotePath); // Remove slashes.
      Xzq.U(remotePath, bucket, path, true);
      if (path.V() == 0)
      {
        // With no path part, the id returned by d is cached right away under the bucket name.
        string id = d(bucket.f(), "");
        CacheBucketId(bucket.f(), id);
        return;
      }

      if (!path.bh("/"))
      {
        path.b("/");
      }

      GetBucketId(bucket.f(), bucket); // Get the bucket ID.
      H(bucket.f(), path.f());
    }
    public void O(string remotePath)
    {
      XOs bucket = new XOs(), path = new XOs();
      remotePath = TrimSlashes(remotePath); // Remove slashes.
      Xzq.U(remotePath, bucket, path, true);
      GetBucketId(bucket.f(), bucket); // Get the bucket ID.

      if (path.V() == 0)
      {
        do
        {
          io(bucket.f());
        }
        while (((XOh) this).X(FO()) > 0);

        YXl item = null;
        // Items are visited from last to first. Those for which e("start", item.Q()) returns 0 go
        // to iR and all others to iN, and only then is iQ called on the bucket.
        for (int index = i().Count - 1; index >= 0; index--)
        {
          item = (YXl) i()[index];
          if (e("start", item.Q()) == 0)
            iR(item.p());
          else
            iN(item.p());
        }

        iQ(bucket.f());
        ForgetBucketId(bucket.f()); // Remove the cached bucket name.
        return;
      }

      if (!path.bh("/"))
      {
        path.b("/");
      }
      V(bucket.f(), path.f());
    }
    public void Q(string remotePath, bool overwrite)
    {
      XOs bucket = new XOs(), path = new XOs();
      remotePath = TrimSlashes(remotePath); // Remove slashes.
      Xzq.U(remotePath, bucket, path, true);

      // The existence check uses the bucket name before the id lookup, and it is skipped when
      // overwrite is true.
      if (!overwrite && XB(bucket.f(), path.f()))
        throw new XOr(608, "Item with the same name already exists.");

      GetBucketId(bucket.f(), bucket); // Get the bucket ID.
      H(bucket.f(), path.f());
    }
  }
}
