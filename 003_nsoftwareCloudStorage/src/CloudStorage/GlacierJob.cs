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
      return obj.Ms();
    }
  }

  public string ArchiveId {
    get {
      return obj.Mh();
    }
  }

  public long ArchiveSize {
    get {
      return obj.Mz();
    }
  }

  public string ArchiveSHA256TreeHash {
    get {
      return obj.MM();
    }
  }

  public bool Completed {
    get {
      return obj.Mj();
    }
  }

  public string CompletionDate {
    get {
      return obj.Ml();
    }
  }

  public string CreationDate {
    get {
      return obj.Mu();
    }
  }

  public string Description {
    get {
      return obj.MY();
    }
  }

  public string JobId {
    get {
      return obj.MX();
    }
  }

  public string SNSTopic {
    get {
      return obj.Mw();
    }
  }

  public string SHA256TreeHash {
    get {
      return obj.ME();
    }
  }

  public int StatusCode {
    get {
      return obj.MA();
    }
  }

  public string StatusMessage {
    get {
      return obj.Mi();
    }
  }

  public string VaultArn {
    get {
      return obj.MR();
    }
  }

  public long InventorySize {
    get {
      return obj.Md();
    }
  }

  public object Clone()
  {
    return new GlacierJob((BlobStorage.GlacierJobInfo)(this.obj.Clone()));
  }
}
}
