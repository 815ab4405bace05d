using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The OAuth settings of a component (its OAuth property), over the engine's client configuration.
/// </summary>
public class OAuthSettings {
  private BlobStorage.ClientConfig obj = null;

  internal OAuthSettings(BlobStorage.ClientConfig obj)
  {
    this.obj = obj;
  }

  private BlobStorage.ProfileRequest request = null;

  // the async components' OAuth property, over OAuthConnection's settings
  internal OAuthSettings(BlobStorage.ProfileRequest request)
  {
    this.request = request;
  }
}
}
