namespace BlobStorage {
	internal interface IStorageComponent3 {
	}
}
