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

		// Sharepoint (CoreClient.ClientId, the site listing): the site's id, name and URL
		private string id = "";
		private string name = "";
		private string webUrl = "";

		public string GetId()
		{
			return id;
		}

		public void SetId(string value)
		{
			id = value;
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			name = value;
		}

		public string GetWebUrl()
		{
			return webUrl;
		}

		public void SetWebUrl(string value)
		{
			webUrl = value;
		}
	}
}
