using System;

namespace BlobStorage
{
	// A shared link the Dropbox engine (FileSystemCore) lists (sharing/list_shared_links).
	internal class SharedLinkInfo
	{
		private string id = "";
		private string url = "";
		private string name = "";
		private string path = "";
		private int entryType;
		private int visibility;
		private string expires = "";
		private bool canRevoke;

		public string GetId()
		{
			return id;
		}

		public void SetId(string value)
		{
			id = value ?? "";
		}

		public string GetUrl()
		{
			return url;
		}

		public void SetUrl(string value)
		{
			url = value ?? "";
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			name = value ?? "";
		}

		public string GetPath()
		{
			return path;
		}

		public void SetPath(string value)
		{
			path = value ?? "";
		}

		public int GetEntryType()
		{
			return entryType;
		}

		public void SetEntryType(int value)
		{
			entryType = value;
		}

		public int GetVisibility()
		{
			return visibility;
		}

		public void SetVisibility(int value)
		{
			visibility = value;
		}

		public string GetExpires()
		{
			return expires;
		}

		public void SetExpires(string value)
		{
			expires = value ?? "";
		}

		public void SetCanRevoke(bool value)
		{
			canRevoke = value;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
