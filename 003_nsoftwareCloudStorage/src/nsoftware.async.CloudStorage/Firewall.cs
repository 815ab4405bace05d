using System;
using nsoftware.CloudStorage;

namespace nsoftware.@async.CloudStorage {
/// <summary>
/// The firewall settings of an async component (its Firewall property).
/// </summary>
public class Firewall {
  private BlobStorage.FirewallSettings obj = null;

  public Firewall()
  {
    obj = new BlobStorage.FirewallSettings();
  }

  internal Firewall(BlobStorage.FirewallSettings obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.FirewallSettings Unwrap()
  {
    return obj;
  }

  public bool AutoDetect
  {
    get {
      try {
        return obj.GetAutoDetect();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetAutoDetect(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string Host
  {
    get {
      try {
        return obj.GetHost();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetHost(value);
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

  public FirewallTypes Type
  {
    get {
      try {
        return (FirewallTypes)obj.GetFirewallType();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetFirewallType((int)value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string User
  {
    get {
      try {
        return obj.GetUser();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetUser(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }
}
}
