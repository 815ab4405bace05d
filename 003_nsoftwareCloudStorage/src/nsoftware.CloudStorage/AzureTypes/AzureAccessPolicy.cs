using System;

namespace nsoftware.CloudStorage {
// A signed identifier (access policy) of a container of the Azureblob component, over the engine's item.
public sealed class AzureAccessPolicy : System.ICloneable {
  private BlobStorage.DocumentMetadata obj = null;

  public AzureAccessPolicy() {
    obj = new BlobStorage.DocumentMetadata();
  }

  public AzureAccessPolicy(string id, string start, string expiry, string permission) {
    obj = new BlobStorage.DocumentMetadata(id, permission, start, expiry);
  }

  internal AzureAccessPolicy(BlobStorage.DocumentMetadata native) {
    obj = native;
  }

  internal BlobStorage.DocumentMetadata Unwrap() {
    return obj;
  }

  public string Id {
    get {
      return obj.GetAuthor();
    }
    set {
      obj.SetAuthor(value);
    }
  }

  public string Start {
    get {
      return obj.GetSummary();
    }
    set {
      obj.SetSummary(value);
    }
  }

  public string Expiry {
    get {
      return obj.GetTitle();
    }
    set {
      obj.SetTitle(value);
    }
  }

  public string Permission {
    get {
      return obj.GetCategory();
    }
    set {
      obj.SetCategory(value);
    }
  }

  public object Clone() {
    return new AzureAccessPolicy((BlobStorage.DocumentMetadata)obj.Clone());
  }
}
}
