using System;

namespace BlobStorage
{
	/// <summary>
	/// The async components' licence object: the same as ProviderLicense.
	/// </summary>
	internal sealed class ComponentLicense : ProviderLicense
	{
		public ComponentLicense(byte[] keyBytes) : base(keyBytes)
		{
		}
	}
}
