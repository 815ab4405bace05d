using BlobStorage;

namespace BlobStorage
{
	/// <summary>
	/// Each instance gets its own empty names list, so it is never null.
	/// </summary>
	internal sealed class ColumnList
	{
		public ObjectList2 names = new ObjectList2(); // list of EncodedBlock
	}
}
