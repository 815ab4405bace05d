using System;

namespace nsoftware.async.CloudStorage {
/// <summary>
/// A SharePoint site, an item of SharePointSiteList.
/// </summary>
public class SharePointSite : System.ICloneable {
  private BlobStorage.NativeSharePointSite obj = null;

  internal SharePointSite(BlobStorage.NativeSharePointSite obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.NativeSharePointSite Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new SharePointSite((BlobStorage.NativeSharePointSite)(this.obj.Clone()));
  }
}
}
