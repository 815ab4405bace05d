namespace nsoftware.CloudStorage {
  /// <summary>
  /// The compliance settings of a Wasabi bucket (the Wasabi component's BucketCompliance property).
  /// </summary>
  public class WasabiBucketCompliance {
    private BlobStorage.BucketComplianceData obj;

    public WasabiBucketCompliance() {
      obj = new BlobStorage.BucketComplianceData();
    }

    internal WasabiBucketCompliance(BlobStorage.BucketComplianceData obj) {
      this.obj = obj;
    }

    internal BlobStorage.BucketComplianceData Unwrap() {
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

    public string DeleteAfterRetention {
      get {
        try {
          return obj.GetDeleteAfterRetention();
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
      set {
        try {
          obj.SetDeleteAfterRetention(value);
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
    }

    public string IsLocked {
      get {
        try {
          return obj.GetIsLocked();
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
    }

    public string LockTime {
      get {
        try {
          return obj.GetLockTime();
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
      set {
        try {
          obj.SetLockTime(value);
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
    }

    public int RetentionDays {
      get {
        try {
          return obj.GetRetentionDays();
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
      set {
        try {
          obj.SetRetentionDays(value);
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
    }

    public string Status {
      get {
        try {
          return obj.GetStatus();
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
      set {
        try {
          obj.SetStatus(value);
        }
        catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
      }
    }
  }
}
