using System;

namespace BlobStorage
{
	/// <summary>
	/// A SharePoint site as the engine lists it (the native behind SharePointSite).
	/// </summary>
	internal sealed class NativeSharePointSite : ICloneable
	{
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
