namespace BlobStorage
{
	/// <summary>
	/// Turns a native list item into its public wrapper (used by the public list types and their enumerators).
	/// </summary>
	internal delegate object ObjectWrapper(object native);
}
