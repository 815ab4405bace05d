using System;
using nsoftware.CloudStorage;

namespace nsoftware.@async.CloudStorage {
/// <summary>
/// The HTTP proxy settings of an async component (its Proxy property).
/// </summary>
public class Proxy {
  private BlobStorage.ProxyCredential obj = null;

  public Proxy()
  {
    obj = new BlobStorage.ProxyCredential();
  }

  internal Proxy(BlobStorage.ProxyCredential obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ProxyCredential Unwrap()
  {
    return obj;
  }

  public ProxyAuthSchemes AuthScheme
  {
    get {
      try {
        return (ProxyAuthSchemes)obj.GetAuthType();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetAuthType((int)value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  public bool AutoDetect
  {
    get {
      try {
        return obj.IsProxyCredential();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetIsProxy(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string Password
  {
    get {
      try {
        return obj.GetPassword();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetPassword(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  public int Port
  {
    get {
      try {
        return obj.GetPort();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetPort(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string Server
  {
    get {
      try {
        return obj.GetDomain();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetDomain(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  public ProxySSLTypes SSL
  {
    get {
      try {
        return (ProxySSLTypes)obj.GetMode();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetMode((int)value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string User
  {
    get {
      try {
        return obj.GetUserName();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetUserName(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }
}
}
