namespace nsoftware.CloudStorage {
	/// <summary>
	/// ptNone is 6 rather than 0, so the zero value and default(Amazons3AccessPolicies) is
	/// ptPrivate, not ptNone. Code testing for no policy must compare with ptNone.
	/// </summary>
	public enum Amazons3AccessPolicies : int {
		/// <summary>
		/// A Private policy allows only the bucket owner to create, delete, overwrite, list, and otherwise manipulate the objects in the bucket.
		/// </summary>
		ptPrivate = 0, // 0x00000000
		/// <summary>
		/// A PublicRead policy allows the general public to read the list of objects in the bucket or the contents of individual objects.
		/// </summary>
		ptPublicRead = 1, // 0x00000001
		/// <summary>
		/// A PublicReadWrite policy allows the general public to perform these actions on the bucket and its objects.
		/// </summary>
		ptPublicReadWrite = 2, // 0x00000002
		/// <summary>
		/// An AuthenticatedRead policy allows the bucket owner and any Amazon-authenticated users to list, get, put, or delete objects in the bucket.
		/// </summary>
		ptAuthenticatedRead = 3, // 0x00000003
		/// <summary>
		/// A BucketOwnerRead allows the bucket owner able to list objects or get the content of individual objects. The owner has READ, and READ_ACP permissions.
		/// </summary>
		ptBucketOwnerRead = 4, // 0x00000004
		/// <summary>
		/// The owner gets FULL_CONTROL. The bucket owner is able to take any action on the bucket or its objects.
		/// </summary>
		ptBucketOwnerFullControl = 5, // 0x00000005
		/// <summary>
		/// None
		/// </summary>
		ptNone = 6, // 0x00000006
	}
}
