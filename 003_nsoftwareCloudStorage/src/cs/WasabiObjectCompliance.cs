namespace nsoftware.CloudStorage {
  /// <summary>
  /// The compliance settings of a Wasabi object (the Wasabi component's ObjectCompliance property).
  /// </summary>
  public class WasabiObjectCompliance {
    private BlobStorage.ObjectComplianceData obj;

    internal WasabiObjectCompliance(BlobStorage.ObjectComplianceData obj) {
      this.obj = obj;
    }

    internal BlobStorage.ObjectComplianceData Unwrap() {
      return obj;
    }
  }
}
