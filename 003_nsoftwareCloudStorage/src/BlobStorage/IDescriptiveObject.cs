namespace BlobStorage
{
	/// <summary>
	/// An object that tells the designer which of its properties describe it and whether it is worth serializing.
	/// </summary>
	internal interface IDescriptiveObject
	{
		string[] GetDescriptiveProps();
		bool GetShouldSerialize();
	}
}
