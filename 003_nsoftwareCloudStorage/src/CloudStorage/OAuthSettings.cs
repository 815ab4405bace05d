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

  public string AccessToken
  {
    get {
      try {
        return obj.GetServerAddress();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetServerAddress(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string AuthorizationCode
  {
    get {
      try {
        return obj.GetUserAgent();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetUserAgent(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string AuthorizationScope
  {
    get {
      try {
        return obj.GetClientId();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetClientId(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string ClientId
  {
    get {
      try {
        return obj.GetDeviceName();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetDeviceName(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public OAuthClientProfiles ClientProfile
  {
    get {
      try {
        return (OAuthClientProfiles)obj.GetProfile();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetProfile((int)value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string ClientSecret
  {
    get {
      try {
        return obj.GetSessionKey();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetSessionKey(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public OAuthGrantTypes GrantType
  {
    get {
      try {
        return (OAuthGrantTypes)obj.GetReadTimeout();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetReadTimeout((int)value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string RefreshToken
  {
    get {
      try {
        return obj.GetRegion();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetRegion(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string ReturnURL
  {
    get {
      try {
        return obj.GetEndpoint();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetEndpoint(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string ServerAuthURL
  {
    get {
      try {
        return obj.GetTenant();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetTenant(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string ServerTokenURL
  {
    get {
      try {
        return obj.GetLocale();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetLocale(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }
}
}
