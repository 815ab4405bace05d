namespace BlobStorage
{
	/// <summary>
	/// Marks the objects a JsonDocument reports to (JsonTextWriter).
	/// </summary>
	internal interface IWriterSink
	{
	}
}
