/*
 * Exposes share and file operations through single remote-path methods. Each public method splits
 * the path with Xzq.U, selects the share, then calls one base method, or a share-level call when
 * the path part is empty. B is raised only during FileExists, so that YXz, which skips list events
 * while B is set, ignores whatever that probe raises.
 */
namespace cs220J
{
  internal sealed class YYs
    : YXE
  {
    public bool B;
    public YYs(object owner, object exceptionStore) : base(owner, exceptionStore) { this.B = false; }
    private bool FileExists(string name)
    {
      bool exists = false;
      try
      {
        this.B = true;
        JE(name);
        exists = true;
      }
      catch (XOr)
      {
      }
      this.B = false;
      return exists;
    }
    private void SelectShare(XOs share)
    {
      if (share.V() == 0)
        throw new XOr(604, "RemotePath must be specified.");

      G(share.f());
    }
    public void V(string remotePath)
    {
      XOs share = new XOs(), path = new XOs();
      Xzq.U(remotePath, share, path, true);
      SelectShare(share);

      if (path.V() == 0)
        throw new XOr(604, "Invalid file name.");

      M(path.f());
    }

    public void H(string remotePath)
    {
      XOs share = new XOs(), path = new XOs();
      Xzq.U(remotePath, share, path, true);
      SelectShare(share);
      if (path.V() == 0)
        throw new XOr(604, "Invalid file name.");

      JJ(path.f());
    }
    /// <summary>
    /// Lists shares when the share part is empty. Otherwise it selects the share with G directly,
    /// without SelectShare, and pages JF over the path part, which may be empty here.
    /// </summary>
    public void p(string remotePath)
    {
      XOs share = new XOs(), path = new XOs();
      Xzq.U(remotePath, share, path, true);
      if (share.V() == 0)
      {
        do
        {
          iN();
        }
        while (((XOh) this).X(this.it()) > 0);
        return;
      }

      G(share.f());
      do
      {
        JF(path.f());
      }
      while (((XOh) this).X(H()) > 0);
    }

    public void Q(string remotePath)
    {
      XOs share = new XOs(), path = new XOs();
      Xzq.U(remotePath, share, path, true);
      SelectShare(share);
      if (path.V() == 0)
        iW();
      else
        this.a(path.f());
    }

    public void O(string remotePath)
    {
      XOs share = new XOs(), path = new XOs();
      Xzq.U(remotePath, share, path, true);
      SelectShare(share);

      if (path.V() == 0)
      {
        iP();
      }
      else
      {
        JU(path.f());
      }
    }

    public void i(string remotePath)
    {
      XOs share = new XOs(), path = new XOs();
      Xzq.U(remotePath, share, path, true);
      SelectShare(share);

      if (path.V() == 0)
        throw new XOr(604, "Cannot upload files to the root of an " + "AzureFile account.");

      // Unlike YYC.S, FileExists runs whatever qbn holds. With qbn true, an existing file first
      // goes through M, the same call V makes, before Js.
      if (FileExists(path.f()))
      {
        // If we can overwrite items, go on, otherwise throw the exception.
        if (qbn)
          M(path.f());
        else
          throw new XOr(608, "Item with the same name already exists.");
      }
      Js(path.f());
    }
  }
}
