namespace BlobStorage {
  // The S3-style provider engines CloudFileClient creates on first use (one field a provider).
  internal sealed partial class CloudFileClient
  {
    private ForwardingClient rpn;
    private WasabiFileSystem rpr;
    private GoogleStorageFileSystem rpu;
    private IbmStorageFileSystem rpw;
    private LinodeFileSystem rpx;
    private S3ComplianceBase rpz;
  }
}
