using System;

namespace BlobStorage
{
	/// <summary>
	/// One metadata (file info / bucket info) name and value.
	/// </summary>
	class MetadataItem : TextPair
	{
	}
}
