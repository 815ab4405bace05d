using System;
namespace BlobStorage {
	// The Sharepoint engine: Microsoft Graph's drives as a site's document libraries. Items, uploads, links and
	// changes are OneDriveClient's; the sites and document libraries and the events in Sharepoint's form are added here.
	internal class CoreClient : OneDriveClient {
		private ObjectList2 sites = new ObjectList2();
		private ISiteListEventsV2 siteEvents = null;
		public CoreClient(object owner, object context) : base(owner, context) {
			if ((owner is ISiteListEventsV2)) siteEvents = (ISiteListEventsV2) owner;
		}

		public ObjectList2 GetSites() {
			return sites;
		}

		public override void Reset() {
			base.Reset();
			sites.Clear();
		}

		// The query parameters added to every request (AddQueryParam).
		public ObjectList2 GetQueryParams() {
			return CustomHeaders();
		}

		public ObjectList2 GetDocumentLibraries() {
			return Drives();
		}

		// The selected document library (the drive the item requests go to).
		public new string ResetState() {
			return base.ClientId();
		}

		public void SetDocumentLibrary(string z) {
			SetDriveId(z);
		}

		public string GetDocumentLibraryMarker() {
			return GetChildren();
		}

		public void SetDocumentLibraryMarker(string z) {
			PathExists(z);
		}

		public void GetDocumentLibraryInfo() {
			GetDrive();
		}

		// Lists the document libraries of the site selected by SiteId (the root site when empty).
		public new void CreateLinkScope() {
			SetListDrivesScope(2);
			ListDrives();
		}

		// Lists the sites under the site selected by SiteId (all sites when empty).
		public new void ClientId() {
			TextBuffer url = new TextBuffer();
			TextBuffer path = new TextBuffer();
			if (SiteId().Length > 0) {
				url.k("/sites/");
				url.Nw(SiteId());
				url.x("/sites");
			} else {
				url.k("/sites");
				AddExtraHeader("search", "");
			}

			SendRequestText(url.n(), 1, "");
			sites.Clear();
			((JsonNodeBase) this).SetAuthorizationValue("/json/value");
			for (int count = GetTotalBytes(), index = 1; !(index > count); index++) {
				NativeSharePointSite site = new NativeSharePointSite();
				path.Format("/json/value/[%d]", new object[] { index });
				if (HasPathWithSuffix(path.n(), "/id")) site.SetId(GetText());
				if (HasPathWithSuffix(path.n(), "/displayName") || HasPathWithSuffix(path.n(), "/name")) site.SetName(GetText());
				if (HasPathWithSuffix(path.n(), "/webUrl")) site.SetWebUrl(GetText());
				sites.Add(site);
				if (siteEvents != null) siteEvents.FireSiteList(site.GetId(), site.GetName(), site.GetWebUrl());
			}
		}

		protected internal override void RaiseDriveList(string z, string name, string description, int driveType, string ownerId, string ownerName) {
			if (siteEvents != null) {
				siteEvents.FireDocumentLibraryList(z, name, description, ownerId, ownerName);
			}
		}

		public override void FireResourceList(string z, string name, string path, string description, int resourceType, string createdTime, string modifiedTime, long size, string eTag, bool deleted) {
			if (siteEvents != null) {
				siteEvents.FireResourceList(z, name, path, resourceType, createdTime, modifiedTime, size, eTag, deleted);
			}
		}

		public override void FireFragmentComplete(int z, int fragmentCount, bool[] interrupt) {
			if (siteEvents != null) {
				siteEvents.FireFragmentComplete(z, fragmentCount, interrupt);
			}
		}
	}
}
