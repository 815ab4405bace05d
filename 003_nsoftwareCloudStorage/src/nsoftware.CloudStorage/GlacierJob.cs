using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Glacier job, an item of GlacierJobList.
/// </summary>
public class GlacierJob : System.ICloneable {
  private BlobStorage.GlacierJobInfo obj = null;

  internal GlacierJob(BlobStorage.GlacierJobInfo obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.GlacierJobInfo Unwrap()
  {
    return obj;
  }

  public int JobType {
    get {
      return obj.GetJobType();
    }
  }

  public string ArchiveId {
    get {
      return obj.GetArchiveId();
    }
  }

  public long ArchiveSize {
    get {
      return obj.GetArchiveSize();
    }
  }

  public string ArchiveSHA256TreeHash {
    get {
      return obj.GetArchiveTreeHash();
    }
  }

  public bool Completed {
    get {
      return obj.IsCompleted();
    }
  }

  public string CompletionDate {
    get {
      return obj.GetCompletionDate();
    }
  }

  public string CreationDate {
    get {
      return obj.GetCreationDate();
    }
  }

  public string Description {
    get {
      return obj.GetDescription();
    }
  }

  public string JobId {
    get {
      return obj.GetJobId();
    }
  }

  public string SNSTopic {
    get {
      return obj.GetSnsTopic();
    }
  }

  public string SHA256TreeHash {
    get {
      return obj.GetTreeHash();
    }
  }

  public int StatusCode {
    get {
      return obj.GetStatusCode();
    }
  }

  public string StatusMessage {
    get {
      return obj.GetStatusMessage();
    }
  }

  public string VaultArn {
    get {
      return obj.GetVaultArn();
    }
  }

  public long InventorySize {
    get {
      return obj.GetInventorySize();
    }
  }

  public object Clone()
  {
    return new GlacierJob((BlobStorage.GlacierJobInfo)(this.obj.Clone()));
  }
}
}
