namespace BlobStorage
{
	// DriveFileService's list events and FragmentComplete, handed on to the component that owns it (host).
	internal partial class DriveFileService
	{
		public void FireChangeList(string changeId, string resourceId, bool removed, string time, int changeType)
		{
			if (host != null) host.FireChangeList(changeId, resourceId, removed, time, changeType);
		}

		public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
		{
			if (host != null) host.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
		}

		public void FirePermissionList(string id, int role, int permissionType, string email, string domain, bool allowDiscovery)
		{
			if (host != null) host.FirePermissionList(id, role, permissionType, email, domain, allowDiscovery);
		}

		public void FireResourceList(string id, string name, string parentIds, string mimeType, int resourceType, string createdTime, string modifiedTime, string checksum, long size, bool starred)
		{
			if (host != null) host.FireResourceList(id, name, parentIds, mimeType, resourceType, createdTime, modifiedTime, checksum, size, starred);
		}

		public void FireSharedDriveList(string id, string name, string createdTime, bool hidden, int restrictions, int capabilities)
		{
			if (host != null) host.FireSharedDriveList(id, name, createdTime, hidden, restrictions, capabilities);
		}
	}
}
