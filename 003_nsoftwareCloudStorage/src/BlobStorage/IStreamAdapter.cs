using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// Base of the transport's stream adapters (a class, despite its name): a Stream the readers wrap.
	/// </summary>
	internal abstract class IStreamAdapter : Stream
	{
	}
}
