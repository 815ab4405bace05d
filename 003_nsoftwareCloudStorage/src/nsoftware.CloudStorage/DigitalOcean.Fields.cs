namespace nsoftware.CloudStorage {
    // The Digitalocean component's engine.
    public partial class Digitalocean {
        private BlobStorage.WasabiFileSystem obj;
    }
}
