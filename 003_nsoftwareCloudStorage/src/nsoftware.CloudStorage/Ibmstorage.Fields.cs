namespace nsoftware.CloudStorage {
  // The Ibmstorage component's engine.
  public partial class Ibmstorage {
    private BlobStorage.IbmStorageBase obj;
  }
}
