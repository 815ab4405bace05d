namespace nsoftware.CloudStorage {
  /// <summary>
  /// The compliance settings of a Wasabi bucket (the Wasabi component's BucketCompliance property).
  /// </summary>
  public class WasabiBucketCompliance {
    private BlobStorage.BucketComplianceData obj;

    internal WasabiBucketCompliance(BlobStorage.BucketComplianceData obj) {
      this.obj = obj;
    }

    internal BlobStorage.BucketComplianceData Unwrap() {
      return obj;
    }
  }
}
