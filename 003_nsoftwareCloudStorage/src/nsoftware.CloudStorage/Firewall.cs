using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The firewall settings of a component (its Firewall property).
/// </summary>
public class Firewall {
  private BlobStorage.FirewallSettings2 obj = null;

  public Firewall()
  {
    obj = new BlobStorage.FirewallSettings2();
  }

  internal Firewall(BlobStorage.FirewallSettings2 obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.FirewallSettings2 Unwrap()
  {
    return obj;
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

  public string Host
  {
    get {
      try {
        return obj.GetHost();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetHost(value);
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

  public FirewallTypes Type
  {
    get {
      try {
        return (FirewallTypes)obj.GetFirewallType();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetFirewallType((int)value);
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
