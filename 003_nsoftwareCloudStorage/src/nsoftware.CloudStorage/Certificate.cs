using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A certificate (the SSL certificate properties of a component).
/// </summary>
public class Certificate {
  private BlobStorage.CertificateHandle obj = null;

  public Certificate(byte[] encoded)
  {
    try {
      obj = new BlobStorage.CertificateHandle(encoded);
    }
    catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
  }

  public Certificate(CertStoreTypes storeType, string store, string storePassword, string subject)
  {
    try {
      obj = new BlobStorage.CertificateHandle((int)storeType, store, storePassword, subject);
    }
    catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
  }

  public Certificate(CertStoreTypes storeType, byte[] store, string storePassword, string subject)
  {
    try {
      obj = new BlobStorage.CertificateHandle((int)storeType, store, storePassword, subject);
    }
    catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
  }

  internal Certificate(BlobStorage.CertificateHandle obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.CertificateHandle Unwrap()
  {
    return obj;
  }

  public string Encoded
  {
    get {
      try {
        return BlobStorage.TextEncoding.T(obj.GetEncoded(), null);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public byte[] EncodedB
  {
    get {
      try {
        return obj.GetEncoded();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string Issuer
  {
    get {
      try {
        return obj.GetIssuer();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string SerialNumber
  {
    get {
      try {
        return obj.GetSerialNumber();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string StorePassword
  {
    get {
      try {
        return obj.J();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public CertStoreTypes StoreType
  {
    get {
      try {
        return (CertStoreTypes)obj.m();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string Subject
  {
    get {
      try {
        return obj.GetSubject();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string Thumbprint
  {
    get {
      try {
        return obj.GetThumbprint();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }
}
}
