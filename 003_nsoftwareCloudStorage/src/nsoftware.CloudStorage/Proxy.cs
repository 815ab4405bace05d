using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The proxy settings of a component (its Proxy property).
/// </summary>
public class Proxy {
  private BlobStorage.ProxySettings obj = null;

  public Proxy()
  {
    obj = new BlobStorage.ProxySettings();
  }

  internal Proxy(BlobStorage.ProxySettings obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ProxySettings Unwrap()
  {
    return obj;
  }

  public ProxyAuthSchemes AuthScheme
  {
    get {
      try {
        return (ProxyAuthSchemes)obj.GetAuthScheme();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetAuthScheme((int)value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public bool AutoDetect
  {
    get {
      try {
        return obj.GetAutoDetect();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetAutoDetect(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string Password
  {
    get {
      try {
        return obj.GetPassword();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetPassword(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public int Port
  {
    get {
      try {
        return obj.GetPort();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetPort(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string Server
  {
    get {
      try {
        return obj.GetServer();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetServer(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public ProxySSLTypes SSL
  {
    get {
      try {
        return (ProxySSLTypes)obj.GetSSL();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetSSL((int)value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string User
  {
    get {
      try {
        return obj.GetUser();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetUser(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }
}
}
