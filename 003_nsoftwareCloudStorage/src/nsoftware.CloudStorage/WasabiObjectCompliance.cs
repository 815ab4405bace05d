namespace nsoftware.CloudStorage {
  /// <summary>
  /// The compliance settings of a Wasabi object (the Wasabi component's ObjectCompliance property).
  /// </summary>
  public class WasabiObjectCompliance {
    private BlobStorage.ObjectComplianceData obj;

    public WasabiObjectCompliance() {
      obj = new BlobStorage.ObjectComplianceData();
    }

    internal WasabiObjectCompliance(BlobStorage.ObjectComplianceData obj) {
      this.obj = obj;
    }

    internal BlobStorage.ObjectComplianceData Unwrap() {
      return obj;
    }

    public string ConditionalHold {
      get {
        try {
          return obj.GetConditionalHold();
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
      set {
        try {
          obj.SetConditionalHold(value);
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
    }

    public string Hash {
      get {
        try {
          return obj.GetSha256();
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
    }

    public string LegalHold {
      get {
        try {
          return obj.GetLegalHold();
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
      set {
        try {
          obj.SetLegalHold(value);
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
    }

    public string RetentionTime {
      get {
        try {
          return obj.GetRetentionTime();
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
      set {
        try {
          obj.SetRetentionTime(value);
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
    }
  }
}
