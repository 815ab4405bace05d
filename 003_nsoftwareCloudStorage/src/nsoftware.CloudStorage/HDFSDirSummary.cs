using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The content summary of an HDFS directory (the DirSummary property of Hadoopdfs).
/// </summary>
public class HDFSDirSummary {
  private BlobStorage.ContentSummary obj = null;

  internal HDFSDirSummary(BlobStorage.ContentSummary obj)
  {
    this.obj = obj;
  }
}
}
