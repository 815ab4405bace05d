using System;

namespace nsoftware.CloudStorage {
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

  public string Id {
    get {
      return obj.GetId();
    }
  }

  public string Name {
    get {
      return obj.GetName();
    }
  }

  public string URL {
    get {
      return obj.GetWebUrl();
    }
  }

  public object Clone()
  {
    return new SharePointSite((BlobStorage.NativeSharePointSite)this.obj.Clone());
  }
}
}
