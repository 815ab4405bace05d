namespace nsoftware.CloudStorage {
  // The Linode component's engine.
  public partial class Linode {
    private BlobStorage.LinodeStorageBase obj;
  }
}
