using System;

namespace BlobStorage
{
	/// <summary>
	/// Base of the engines' copyable settings and state objects.
	/// </summary>
	internal abstract class ConfigBase : ICloneable
	{
		public virtual object Clone()
		{
			return MemberwiseClone();
		}

		public virtual string GetStringContent()
		{
			return ToString();
		}
	}
}
