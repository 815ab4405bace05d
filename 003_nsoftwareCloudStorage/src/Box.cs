/*
 * Implements a client for the Box cloud storage REST service on top of a base class. It builds
 * request URLs, JSON bodies and headers for file and folder operations, and parses responses into
 * the account, resource and metadata collections. Resource Ids carry an "f:" or "d:" type prefix:
 * BuildResourceUrl turns the prefix into a files or folders path, and AddIdPrefix adds it back
 * when parsing; an empty Id usually falls back to "d:0". Listing methods go through ListResources,
 * which keeps page markers and lastListType so later calls can continue a listing, and uploads go
 * through UploadFile, which picks a multipart upload or a chunked session whose parts og sends.
 * The per-request flags noContentType and skipSearchParams are set before a request and cleared by
 * Nh unless keepRequestState is set. NP turns error responses into exceptions whose codes l tests
 * in order to retry against the Trash.
 */
using System;
using System.IO;

namespace cs220J
{
	/// <summary>
	/// CSCloudStorageBox Class.
	/// </summary>
	internal class YXK: YYq , Ydn, YEK, XUY {
		/// <summary>
		/// Filled by XE through ParseAccount and returned by X; Fh also reads the
		/// AccountMaxFileSize value from it.
		/// </summary>
		private YXU accountInfo = new YXU();
		/// <summary>
		/// Range 0 to 2, enforced by c. FormatLinkAccess writes 1 as "company", 2 as
		/// "collaborators" and anything else as "open"; with 2, SetSharedLink leaves out the
		/// permissions block.
		/// </summary>
		private int createLinkAccess;
		/// <summary>
		/// Reset sets this to true; SetSharedLink writes it as can_download, but only when the
		/// access level is not 2.
		/// </summary>
		private bool createLinkAllowDownloads;
		/// <summary>
		/// Filled by ParseMetadataInstance and read by SendMetadata, which indexes it by position,
		/// so the order of entries matters to metadataUpdateOrder.
		/// </summary>
		private YtB metadataItems = new YtB();
		/// <summary>
		/// Added to by f; BuildRequestUrl puts every entry into the query of each request unless
		/// skipSearchParams is set.
		/// </summary>
		private YtB searchParams = new YtB();
		/// <summary>
		/// 0 makes cW fetch file content; 1 makes it fetch a thumbnail. W rejects any other value.
		/// </summary>
		private int downloadType;
		/// <summary>
		/// When true, UploadSimple hashes the upload through ComputeSha1 and sends the result in an
		/// extra header.
		/// </summary>
		private bool hashSimpleUploads;
		/// <summary>
		/// -1 means no limit parameter is sent. ListResources only adds "limit" when the value is
		/// above 0.
		/// </summary>
		private int maxResults;
		private int maxSearchResults;
		/// <summary>
		/// Filled by ListResources and ce and searched by FindResource; ct only updates a resource
		/// whose Id is present here.
		/// </summary>
		private YtB resources = new YtB();
		/// <summary>
		/// Mirrors the value given to Aw. sm only applies an OAuth token while this is empty, so an
		/// explicit value takes precedence.
		/// </summary>
		private XOs authorization = new XOs();
		/// <summary>
		/// Sent as unshared_at when a shared link is created.
		/// </summary>
		private XOs createLinkExpiration = new XOs();
		/// <summary>
		/// The literal "null" makes SetSharedLink write the password through W with no value, any
		/// other non-empty text is sent as the password, and an empty value leaves the password
		/// out.
		/// </summary>
		private XOs createLinkPassword = new XOs();
		/// <summary>
		/// Comma-separated list sent as the "fields" query by XE.
		/// </summary>
		private XOs defaultAccountFields = new XOs();
		private XOs defaultResourceFields = new XOs();
		/// <summary>
		/// Comma-separated indexes into metadataItems; when set, a patch sends only those items, in
		/// that order.
		/// </summary>
		private XOs metadataUpdateOrder = new XOs();
		private int thumbnailFormat;
		private int thumbnailSize;
		/// <summary>
		/// Holds the bytes produced by downloads and by i, and is one possible source of upload
		/// data in UploadFile and UploadSimple.
		/// </summary>
		private Xqq localFile = new Xqq();
		/// <summary>
		/// For folder listings this holds the next_marker value, and for trash listings the next
		/// offset, both written by ListResources.
		/// </summary>
		private XOs resourceMarker = new XOs();
		/// <summary>
		/// Upload session status endpoint taken from ParseUploadSession; "/parts" and "/commit" are
		/// appended to it, and og sends chunks to it.
		/// </summary>
		private XOs resumeUrl = new XOs();
		
		/// <summary>
		/// Cleared before a thumbnail download and then set from the Retry-After response header.
		/// </summary>
		private XOs retryAfter = new XOs();
		private XOs searchMarker = new XOs();
		private XOs clientCreatedTime = new XOs();
		/// <summary>
		/// Rebuilt on every UploadSimple call through j.
		/// </summary>
		private Xzl multipart;
		/// <summary>
		/// Created in the constructor with this instance as its third argument; Reset sets its
		/// endpoints again.
		/// </summary>
		private YYz oauth;
		/// <summary>
		/// When set, UploadSimple writes the multipart body to this path, sends it from there and
		/// then deletes the file.
		/// </summary>
		private XOs uploadTempFile = new XOs();
		private XOs clientModifiedTime = new XOs();
		/// <summary>
		/// Read-only through Fh; ParseUploadSession sets it from session_expires_at, and Xd clears
		/// it.
		/// </summary>
		private XOs uploadExpDate = new XOs();
		/// <summary>
		/// Sent as the version to download and as the version of a copied file.
		/// </summary>
		private XOs versionId = new XOs();
		private XOs versionMarker = new XOs();
		/// <summary>
		/// When true, sm sends the next request with an empty content type and then restores the
		/// previous one; Nh clears the flag.
		/// </summary>
		private bool noContentType;
		/// <summary>
		/// Set only when the owner implements Ydn. The Fire methods forward through it and drop
		/// events while it is null.
		/// </summary>
		Ydn events = null;
		
		/// <summary>
		/// When true, BuildRequestUrl leaves searchParams out of the query. Nh resets it after each
		/// request.
		/// </summary>
		bool skipSearchParams;
		/// <summary>
		/// -1 after Reset, so the first listing never counts as a continuation of an earlier one.
		/// </summary>
		int lastListType;
		
		/// <summary>
		/// multipart and oauth are created before Reset runs, because Reset calls j on multipart
		/// and f on oauth.
		/// </summary>
		public YXK(object owner, object runtime) : base(owner, runtime) {
			// An owner that implements Ydn receives the fragment, metadata and resource events.
			if (owner is Ydn) events = (Ydn) owner;
			multipart = new Xzl(owner, runtime);
			oauth = new YYz(null, runtime, this);
			oauth.f("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
			Reset();
			
		}
	
		/// <summary>
		/// Puts every setting and collection back to its default. Both the constructor and to call
		/// it; multipart and oauth must already exist. The default content type is
		/// application/json.
		/// </summary>
		private void Reset() {
			createLinkAccess = 0;
			createLinkAllowDownloads = true;
			downloadType = 0;
			// Fh returns y for UploadFragmentSize, and ParseUploadSession sets it from part_size;
			// -1 here marks that no session is active.
			y = -1;
			hashSimpleUploads = false;
			noContentType = false;
			skipSearchParams = false;
			lastListType = -1;
			maxResults = -1;
			maxSearchResults = -1;
			keepRequestState = false;
			thumbnailFormat = 0;
			thumbnailSize = 0;
			pk("application/json");
			this.iF(1);
			accountInfo.M();
			createLinkExpiration.d();
			createLinkPassword.d();
			defaultAccountFields.p("address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type");
			defaultResourceFields.p("content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type");
			metadataItems.Clear();
			metadataUpdateOrder.d();
			multipart.j();
			searchParams.Clear();
			resources.Clear();
			localFile.O();
			resourceMarker.d();
			resumeUrl.d();
			retryAfter.d();
			searchMarker.d();
			uploadTempFile.d();
			clientCreatedTime.d();
			clientModifiedTime.d();
			uploadExpDate.d();
			versionId.d();
			versionMarker.d();
			authorization.d();
			oauth.f("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
		}
		
		/// <summary>
		/// Account details (read-only).
		/// </summary>
		/// <returns></returns>
		public YXU X() {
			return accountInfo;
		}
		
		/// <summary>
		/// Authorization value.
		/// </summary>
		public override void Aw(string value) {
			// The value is kept locally so that Ax can return it and sm can tell that an explicit
			// authorization exists.
			authorization.p(value);
			base.Aw(value);
		}
		
		/// <summary>
		/// Authorization value.
		/// </summary>
		public override string Ax() {
			return authorization.f();
		}
		
		/// <summary>
		/// Shared link access level.
		/// </summary>
		public int d() {
			return createLinkAccess;
		}
		
		/// <summary>
		/// Shared link access level.
		/// </summary>
		public void c(int value) {
			// For example, 3 or -1 throws code 202 and leaves the current level unchanged.
			if (value < 0 || value > 2) throw new XOr(202, "CreateLinkAccess must be set to 0, 1, or 2.");
			createLinkAccess = value;
		}
		
		/// <summary>
		/// Download type.
		/// </summary>
		public int V() {
			return downloadType;
		}
		
		/// <summary>
		/// Download type.
		/// </summary>
		public void W(int value) {
			if (value < 0 || value > 1) throw new XOr(202, "DownloadType must be set to 0 or 1.");
			downloadType = value;
		}
		
		/// <summary>
		/// The maximum number of results returned when listing resources or versions.
		/// </summary>
		public int p() {
			return maxResults;
		}
		
		/// <summary>
		/// The maximum number of results returned when listing resources or versions.
		/// </summary>
		public void e(int value) {
			// Accepts -1 or a value from 1 to 1000; 0 and 1001 both throw.
			if (!(value == -1 || value >= 1) || value > 1000) throw new XOr(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
			maxResults = value;
		}
		
		/// <summary>
		/// The maximum number of results returned by a search.
		/// </summary>
		public int i() {
			return maxSearchResults;
		}
		
		/// <summary>
		/// The maximum number of results returned by a search.
		/// </summary>
		public void b(int value) {
			// Same rule as MaxResults, but capped at 200.
			if (!(value == -1 || value >= 1) || value > 200) throw new XOr(202, "Valid values for MaxSearchResults are -1 or 1-200 (inclusive).");
			maxSearchResults = value;
		}
		
		/// <summary>
		/// Metadata items.
		/// </summary>
		public YtB k() {
			return metadataItems;
		}
		
		/// <summary>
		/// Search query parameters.
		/// </summary>
		public YtB H() {
			return searchParams;
		}
		
		/// <summary>
		/// Local file data.
		/// </summary>
		public byte[] O() {
			return this.localFile.M();
		}
		
		/// <summary>
		/// Local file data.
		/// </summary>
		public void H(byte[] value) {
			this.localFile.U(value);
		}
		
		/// <summary>
		/// Marker for the next page of resources.
		/// </summary>
		public string l() {
			return resourceMarker.f();
		}
		
		/// <summary>
		/// Marker for the next page of resources.
		/// </summary>
		public void Q(string value) {
			resourceMarker.p(value);
		}
		
		/// <summary>
		/// Resources.
		/// </summary>
		public YtB Xf() {
			return this.resources;
		}
		
		/// <summary>
		/// Resume URL of the upload session.
		/// </summary>
		public string XX() {
			return resumeUrl.f();
		}
		
		/// <summary>
		/// Resume URL of the upload session.
		/// </summary>
		public void r(string value) {
			resumeUrl.p(value);
		}
		
		/// <summary>
		/// Marker for the next page of search results.
		/// </summary>
		public string XB() {
			return searchMarker.f();
		}
		
		/// <summary>
		/// Marker for the next page of search results.
		/// </summary>
		public void j(string value) {
			searchMarker.p(value);
		}
		
		/// <summary>
		/// File format of downloaded thumbnail.
		/// </summary>
		public int XJ() {
			return thumbnailFormat;
		}
		
		/// <summary>
		/// File format of downloaded thumbnail.
		/// </summary>
		public void Y(int value) {
			if (value < 0 || value > 1) throw new XOr(202, "ThumbnailFormat must be set to 0 or 1");
			thumbnailFormat = value;
		}
		
		/// <summary>
		/// Thumbnail size when downloading.
		/// </summary>
		public int Xg() {
			return thumbnailSize;
		}
		
		/// <summary>
		/// Thumbnail size when downloading.
		/// </summary>
		public void V(int value) {
			// 0 to 6 are the indexes that FormatThumbnailSize maps to pixel values; for example, 3
			// becomes "128".
			if (value < 0 || value > 6) throw new XOr(202, "ThumbnailSize must be set to a value in the range 0-6 (inclusive).");
			thumbnailSize = value;
		}
		
		/// <summary>
		/// Marker for the next page of versions.
		/// </summary>
		public string Xw() {
			return versionMarker.f();
		}
		
		/// <summary>
		/// Marker for the next page of versions.
		/// </summary>
		public void U(string value) {
			versionMarker.p(value);
		}
		
		/// <summary>
		/// OAuth settings.
		/// </summary>
		public Ypm Xu() {
			return oauth.V();
		}
		
		/// <summary>
		/// Resets all properties to their defaults.
		/// </summary>
		public override void to() {
			// The base reset runs first, then the fields specific to this class.
			base.to();
			Reset();
		}
		/// <summary>
		/// Gets or sets a configuration setting.
		/// </summary>
		protected internal override string Fh(XOi eventParam) {
			// Dispatches a configuration name. When eventParam.U() is true the current value is
			// returned; otherwise the value carried by eventParam is stored, and the method ends
			// by returning an empty string. Setters that have range checks go through c, e, b, Y
			// and V, so a bad value throws the same way it would through the public setter.
			if (eventParam.d("AccountMaxFileSize") && eventParam.U()) {
				// This branch matches only on a read; a write to this name falls through to later
				// branches and finally to base.Fh.
				return accountInfo.d().ToString() ?? "";
			} else if (eventParam.d("ClientCreatedTime")) {
				if (eventParam.U()) return clientCreatedTime.f();
				clientCreatedTime.p(eventParam.f());
			}
			else if (eventParam.d("ClientModifiedTime")) {
				if (eventParam.U()) return clientModifiedTime.f();
				clientModifiedTime.p(eventParam.f());
			}
			else if (eventParam.d("CreateLinkAccess")) {
				if (eventParam.U()) return d().ToString() ?? "";
				c(eventParam.n());
			}
			else if (eventParam.d("CreateLinkAllowDownloads")) {
				if (eventParam.U()) return createLinkAllowDownloads ? "True" : "False";
				createLinkAllowDownloads = eventParam.e();
			}
			else if (eventParam.d("CreateLinkExpiration")) {
				if (eventParam.U()) return createLinkExpiration.f();
				createLinkExpiration.p(eventParam.f());
			}
			else if (eventParam.d("CreateLinkPassword")) {
				if (eventParam.U()) return createLinkPassword.f();
				createLinkPassword.p(eventParam.f());
			}
			else if (eventParam.d("DefaultAccountFields")) {
				if (eventParam.U()) return defaultAccountFields.f();
				defaultAccountFields.p(eventParam.f());
			}
			else if (eventParam.d("DefaultResourceFields")) {
				if (eventParam.U()) return defaultResourceFields.f();
				defaultResourceFields.p(eventParam.f());
			}
			else if (eventParam.d("HashSimpleUploads")) {
				if (eventParam.U()) return hashSimpleUploads ? "True" : "False";
				hashSimpleUploads = eventParam.e();
			}
			else if (eventParam.d("MaxResults")) {
				if (eventParam.U()) return p().ToString() ?? "";
				e(eventParam.n());
			}
			else if (eventParam.d("MaxSearchResults")) {
				if (eventParam.U()) return i().ToString() ?? "";
				b(eventParam.n());
			}
			else if (eventParam.d("MetadataUpdateOrder")) {
				if (eventParam.U()) return metadataUpdateOrder.f();
				metadataUpdateOrder.p(eventParam.f());
			}
			else if (eventParam.d("ResourceClientCreatedTime") && eventParam.U()) {
				// The Resource* entries are read-only and indexed by eventParam.Q(), which must
				// lie from 0 to Count-1 of resources; otherwise code 605 is thrown.
				int index = eventParam.Q();
				if (index < 0 || !(index < resources.Count)) throw new XOr(605, "Invalid index.");
				return ((YXi) resources[index]).W();
			}
			else if (eventParam.d("ResourceClientModifiedTime") && eventParam.U()) {
				int index = eventParam.Q();
				if (index < 0 || !(index < resources.Count)) throw new XOr(605, "Invalid index.");
				return ((YXi) resources[index]).k();
			}
			else if (eventParam.d("ResourceExpirationTime") && eventParam.U()) {
				int index = eventParam.Q();
				if (index < 0 || !(index < resources.Count)) throw new XOr(605, "Invalid index.");
				return ((YXi) resources[index]).p();
			}
			else if (eventParam.d("ResourcePurgeTime") && eventParam.U()) {
				int index = eventParam.Q();
				if (index < 0 || !(index < resources.Count)) throw new XOr(605, "Invalid index.");
				return ((YXi) resources[index]).bh();
			}
			else if (eventParam.d("ResourceSharedLinkCanDownload") && eventParam.U()) {
				int index = eventParam.Q();
				if (index < 0 || !(index < resources.Count)) throw new XOr(605, "Invalid index.");
				return ((YXi) resources[index]).bi() ? "True" : "False";
			}
			else if (eventParam.d("ResourceSharedLinkDownloadURL") && eventParam.U()) {
				int index = eventParam.Q();
				if (index < 0 || !(index < resources.Count)) throw new XOr(605, "Invalid index.");
				return ((YXi) resources[index]).bo();
			}
			else if (eventParam.d("ResourceSharedLinkExpiration") && eventParam.U()) {
				int index = eventParam.Q();
				if (index < 0 || !(index < resources.Count)) throw new XOr(605, "Invalid index.");
				return ((YXi) resources[index]).bv();
			}
			else if (eventParam.d("RetryAfter")) {
				if (eventParam.U()) return retryAfter.f();
				retryAfter.p(eventParam.f());
			}
			else if (eventParam.d("ThumbnailFormat")) {
				if (eventParam.U()) return XJ().ToString() ?? "";
				this.Y(eventParam.n());
			}
			else if (eventParam.d("ThumbnailSize")) {
				if (eventParam.U()) return this.Xg().ToString() ?? "";
				V(eventParam.n());
			}
			else if (eventParam.d("UploadExpDate") && eventParam.U()) {
				// Read-only; a write to this name falls through to the later branches.
				return uploadExpDate.f();
			}
			else if (eventParam.d("UploadFragmentSize") || eventParam.d("FragmentSize")) {
				// Both names match on a write too, but a write is ignored and returns an empty
				// string.
				if (eventParam.U()) return y.ToString() ?? "";
			}
			else if (eventParam.d("UploadTempFile")) {
				if (eventParam.U()) return uploadTempFile.f();
				uploadTempFile.p(eventParam.f());
			}
			else if (eventParam.d("VersionId")) {
				if (eventParam.U()) return versionId.f();
				versionId.p(eventParam.f());
			}
			else if (oauth != null && oauth.X(eventParam)) {
				return oauth.d(eventParam);
			}
			else if (eventParam.d("LogLevel")) {
				if (eventParam.U()) return base.Fh(eventParam);
				// A LogLevel write goes to oauth as well as to the base class, so both use the
				// same level.
				oauth.d(eventParam);
				return base.Fh(eventParam);
			}
			else {
				return base.Fh(eventParam);
			}
			return "";
		}

		/// <summary>
		/// Aborts the current resumable upload session.
		/// </summary>
		public void Xd() {
			// WW throws unless a session URL is present. The session endpoint then receives method
			// code 6 with no search parameters added.
			WW(resumeUrl.f(), "ResumeURL must be set before calling this method.");
			skipSearchParams = true;
			W(resumeUrl.f(), 6, "", false);
			resumeUrl.d();
			uploadExpDate.d();
			// Clearing the session URL, the expiry, qbq and y means the next upload starts a new
			// session instead of resuming.
			qbq = 0L;
			y = -1;
		}
		
		/// <summary>
		/// Adds a search query parameter.
		/// </summary>
		/// <param name="name">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public void f(string name, string value) {
			// Entries added here reach the query of every later request whose skipSearchParams
			// flag is false.
			Q(searchParams, name, value, false);
		}
		
		/// <summary>
		/// Performs OAuth authorization and applies the resulting token.
		/// </summary>
		public void XC() {
			// The token is applied only to the base class and not to authorization, so sm still
			// treats authorization as empty and keeps managing the token on later requests.
			oauth.f(true);
			base.Aw(oauth.X());
		}
		
		/// <summary>
		/// Copies a resource to a new location.
		/// </summary>
		/// <param name="resourceId">Id of resource to copy.</param>
		/// <param name="parentId">Folder Id of destination folder.</param>
		/// <param name="name">Name for the copy.</param>
		/// <returns>Id of the created copy.</returns>
		public string X(string resourceId, string parentId, string name) {
			// The source may be a file or a folder but may not be empty; the destination may be
			// empty and then becomes "d:0".
			ValidateResourceId("ResourceId", resourceId, true, true, false);
			ValidateResourceId("ParentId", parentId, false, true, true);
			XOs url = new XOs();
			bool isFile = IsFileId(resourceId);
			BuildResourceUrl("/copy", resourceId, url);
			JJ();
			q.eo();
			this.a("name", name, 2);
			q.j("parent");
			q.eo();
			// The body carries the bare Id; for example, "d:123" is sent as "123".
			U("id", StripIdPrefix(((XOh) this).X(parentId) > 0 ? parentId : "d:0"));
			q.ee();
			// Folders pass an empty string here; files pass versionId.
			this.a("version", isFile ? versionId.f() : "", 2);
			q.ee();
			k(url.f(), 2, q.r());
			// The created Id gets the same "f:" or "d:" prefix as the source.
			return ParseCreatedId(isFile);
		}
		
		/// <summary>
		/// Creates a folder.
		/// </summary>
		/// <param name="folderName">Name for new folder.</param>
		/// <param name="parentId">Destination folder Id.</param>
		/// <returns>Id of the created folder.</returns>
		public string X(string folderName, string parentId) {
			// The body is an object holding name and parent.id, posted to the folders endpoint;
			// the new Id is returned with a "d:" prefix.
			WW(folderName, "FolderName must be specified when calling this method.");
			ValidateResourceId("ParentId", parentId, false, true, true);
			JJ();
			q.eo();
			U("name", folderName);
			q.j("parent");
			q.eo();
			U("id", StripIdPrefix(((XOh) this).X(parentId) > 0 ? parentId : "d:0"));
			q.ee();
			q.ee();
			k("https://api.box.com/2.0/folders", 2, q.r());
			return ParseCreatedId(false);
		}
		
		/// <summary>
		/// Creates a shared link for a resource.
		/// </summary>
		/// <param name="resourceId">Id of resource to share.</param>
		/// <returns>Shared link URL.</returns>
		public string i(string resourceId) {
			ValidateResourceId("ResourceId", resourceId, true, true, true);
			// An empty Id is treated as "d:0". The shared link URL is then read from the response.
			SetSharedLink(((XOh) this).X(resourceId) > 0 ? resourceId : "d:0", false);
			base.U("/json/shared_link/url");
			return JA();
		}
		
		/// <summary>
		/// Creates a metadata instance on a resource from the metadata items.
		/// </summary>
		/// <param name="resourceId">File or Folder Id of target resource.</param>
		/// <param name="scope">Scope of metadata.</param>
		/// <param name="schema">Schema or template name of metadata.</param>
		public void Y(string resourceId, string scope, string schema) {
			ValidateResourceId("ResourceId", resourceId, true, true, false);
			// An empty scope becomes "global" and an empty schema becomes "properties"; with both
			// defaults, SendMetadata writes every value as a string.
			SendMetadata(resourceId, ((XOh) this).X(scope) > 0 ? scope : "global", ((XOh) this).X(schema) > 0 ? schema : "properties", false);
		}
		
		/// <summary>
		/// Gets temporary, embeddable URL for a file.
		/// </summary>
		/// <param name="fileId">File Id.</param>
		/// <returns>Embedding URL.</returns>
		public string cg(string fileId) {
			// Only file Ids are accepted. The request asks only for the expiring_embed_link field
			// and leaves searchParams out of the query.
			ValidateResourceId("FileId", fileId, true, false, false);
			XOs url = new XOs();
			BuildResourceUrl("", fileId, url);
			M("fields", "expiring_embed_link");
			skipSearchParams = true;
			k(url.f(), 1, "");
			base.U("/json/expiring_embed_link/url");
			return JL();
		}
		
		/// <summary>
		/// Deletes a metadata instance.
		/// </summary>
		/// <param name="resourceId">File or Folder Id of target resource.</param>
		/// <param name="scope">Scope of metadata.</param>
		/// <param name="schema">Schema or template name of metadata.</param>
		public void p(string resourceId, string scope, string schema) {
			ValidateResourceId("ResourceId", resourceId, true, true, false);
			XOs url = new XOs();
			BuildResourceUrl("/metadata", resourceId, url);
			// The default scope and schema are the same as in Y and n, so an instance created with
			// empty arguments can be deleted with empty arguments.
			url.k("/%s/%s", new object[] {((XOh) this).X(scope) > 0 ? scope : "global", ((XOh) this).X(schema) > 0 ? schema : "properties"});
			k(url.f(), 6, "");
		}
		
		/// <summary>
		/// Deletes a resource; a resource already in the Trash is deleted permanently.
		/// </summary>
		/// <param name="resourceId">File or Folder Id of resource to delete.</param>
		public void cc(string resourceId) {
			ValidateResourceId("ResourceId", resourceId, true, true, false);
			YXi resource = new YXi();
			XOs url = new XOs();
			XOs headers = new XOs();
			XOs savedHeaders = new XOs();
			// GetResource uses the cached entry in resources when there is one, and otherwise
			// fetches the resource; its trashed flag and etag decide the request below.
			GetResource(resourceId, resource);
			BuildResourceUrl("", resourceId, url);
			// The current headers are saved so the finally block can restore them after the
			// If-Match header replaces them.
			savedHeaders.p(MX());
			try {
				// A resource that is already trashed is deleted under "/trash", which removes it
				// permanently.
				if (resource.bS()) {
					url.b("/trash");
				}
				// A known etag is sent as If-Match, so the delete is conditional on that etag.
				if (((XOh) this).X(resource.S()) > 0) {
					headers.j("If-Match: %s\r\n", new object[] {resource.S()});
				}
				// Folders are deleted with recursive=true so that non-empty folders are removed as
				// well.
				if (IsFolderId(resourceId)) {
					M("recursive", "true");
				}
				iM(headers.f());
				k(url.f(), 6, "");
			} finally {
				// The finally block runs on success and on error alike, so the If-Match header
				// never carries over to a later request.
				iM(savedHeaders.f());
				Nh();
			}
		}
		
		/// <summary>
		/// Downloads a file or its thumbnail.
		/// </summary>
		/// <param name="fileId">Id of the file to download.</param>
		public void cW(string fileId) {
			// The check is made by hand so that an empty Id gets its own message before the folder
			// check runs.
			if (((XOh) this).X(fileId) == 0) throw new XOr(604, "FileId must be specified when calling this method.");
			if (!IsFileId(fileId)) throw new XOr(607, "The specified resource is a folder and cannot be downloaded.");
			XOs path = new XOs();
			bool isContent;
			long size = -1L;
			XOs url;
			if (downloadType == 0) {
				// The size is fetched first and handed to DownloadContent; GetFileSize returns -1
				// when it cannot find the size.
				size = GetFileSize(fileId, versionId.f());
				path.p("/content");
				((Xzq) this).p("version", versionId.f());
				isContent = true;
			} else {
				XOs value = new XOs();
				// The extension is "png" when thumbnailFormat is 1 and "jpg" otherwise, giving for
				// example "/thumbnail.png".
				FormatThumbnailExtension(thumbnailFormat, value);
				path.j("/thumbnail.%s", new object[] {value.f()});
				FormatThumbnailSize(thumbnailSize, value);
				// min_height and min_width get the same value; for example, ThumbnailSize 5 sends
				// 256 for both.
				M("min_height", value.f());
				M("min_width", value.f());
				// Cleared so that a value left over from an earlier thumbnail request cannot
				// trigger the check below.
				retryAfter.d();
				isContent = false;
			}
			url = new XOs();
			BuildResourceUrl(path.f(), fileId, url);
			DownloadContent(url.f(), isContent, size);
			if (downloadType == 1) {
				retryAfter.p(JL("Retry-After"));
				// A non-empty Retry-After header means the thumbnail is not ready yet, and code
				// 700 is thrown.
				if (retryAfter.V() > 0) throw new XOr(700, "The thumbnail is not ready yet; retry the request later.");
			}
		}
		
		/// <summary>
		/// Gets authenticated user's account information.
		/// </summary>
		public void XE() {
			// The fields list comes from defaultAccountFields, which Fh can change.
			noContentType = true;
			M("fields", defaultAccountFields.f());
			k("https://api.box.com/2.0/users/me", 1, "");
			// The account is cleared before parsing, so fields missing from the response stay at
			// their defaults instead of keeping old values.
			accountInfo.M();
			ParseAccount(accountInfo);
		}
		
		/// <summary>
		/// Retrieves information about a resource.
		/// </summary>
		/// <param name="resourceId">Id of resource.</param>
		public void ce(string resourceId) {
			ValidateResourceId("ResourceId", resourceId, true, true, true);
			YXi resource = new YXi();
			// An empty Id is treated as "d:0".
			this.l(((XOh) this).X(resourceId) > 0 ? resourceId : "d:0", resource);
			// The list is replaced by the single fetched resource, so the Resource* indexes in Fh
			// refer to it at index 0.
			resources.Clear();
			resources.Add(resource);
			FireResourceList(resource.M(), resource.bu(), resource.j(), resource.bp(), resource.Q(), resource.z(), resource.bN(), resource.be(), resource.S(), resource.e(), resource.bS(), resource.bW());
		}
		
		/// <summary>
		/// Retrieves list of instances of metadata on resource.
		/// </summary>
		/// <param name="resourceId">Id of resource.</param>
		/// <param name="scope">Return metadata instances attached to resource with matching scope name.</param>
		/// <param name="schema">Return metadata instances attached to resource with matching metadata template key.</param>
		public void d(string resourceId, string scope, string schema) {
			ValidateResourceId("ResourceId", resourceId, true, true, false);
			// Throws when exactly one of scope and schema is given; for example, scope
			// "enterprise" with an empty schema throws code 202.
			if (!(((XOh) this).X(scope) <= 0 || ((XOh) this).X(schema) != 0) || ((XOh) this).X(scope) == 0 && ((XOh) this).X(schema) > 0) throw new XOr(202, "Scope and Schema must be specified together or not at all when calling this method.");
			// With no scope, every instance on the resource is read from the entries array;
			// otherwise a single instance is read from the top-level object.
			bool all = ((XOh) this).X(scope) == 0;
			XOs url = new XOs();
			BuildResourceUrl("/metadata", resourceId, url);
			if (!all) {
			   url.k("/%s/%s", new object[] {scope, schema});
			}
			k(url.f(), 1, "");
			metadataItems.Clear();
			if (all) {
				ParseMetadataInstances();
			} else {
				ParseMetadataInstance("/json");
			}
		}
		
		/// <summary>
		/// Lists the items in a folder or in the Trash.
		/// </summary>
		/// <param name="folderId">Id of the folder, or "trash".</param>
		public void cb(string folderId) {
			// When r matches the text "trash", the Trash is listed as type 2 under "d:trash",
			// which BuildResourceUrl turns into a folders path.
			if (r("trash", folderId) == 0) {
				ListResources(2, "d:trash");
			} else {
				ValidateResourceId("ResourceId", folderId, false, true, true);
				// Any other value must be a folder Id or empty; an empty value lists "d:0".
				ListResources(0, ((XOh) this).X(folderId) > 0 ? folderId : "d:0");
			}
		}
		
		/// <summary>
		/// Retrieves list of past versions of a file.
		/// </summary>
		/// <param name="fileId">Id of file for which to retrieve version history.</param>
		public void cs(string fileId) {
			ValidateResourceId("FileId", fileId, true, false, false);
			// Type 3 lists versions. ListResources presets each entry with this file Id, so every
			// version keeps the Id of its file.
			ListResources(3, fileId);
		}
		
		/// <summary>
		/// Locks a file.
		/// </summary>
		/// <param name="fileId">File Id of file to lock.</param>
		/// <param name="expiresAt">ISO 8601 formatted date and time when the lock expires.</param>
		/// <param name="allowDownloads">Specifies whether or not downloads are allowed while locked.</param>
		public void l(string fileId, string expiresAt, bool allowDownloads) {
			ValidateResourceId("FileId", fileId, true, false, false);
			XOs url = new XOs();
			BuildResourceUrl("", fileId, url);
			JJ();
			q.eo();
			q.j("lock");
			q.eo();
			U("type", "lock");
			this.a("expires_at", expiresAt, 2);
			// The flag sent is the inverse of allowDownloads.
			W("is_download_prevented", !allowDownloads);
			q.ee();
			q.ee();
			k(url.f(), 5, q.r());
		}
		
		/// <summary>
		/// Moves a resource to a new location.
		/// </summary>
		/// <param name="resourceId">Id of resource to move.</param>
		/// <param name="parentId">Id of the destination folder.</param>
		/// <param name="newName">New name for moved resource.</param>
		public void O(string resourceId, string parentId, string newName) {
			ValidateResourceId("ResourceId", resourceId, true, true, false);
			ValidateResourceId("ParentId", parentId, false, true, true);
			YXi resource = new YXi();
			// A bare YXi holds only the Id, type, parent and new name; UpdateResource with
			// moveOnly set sends only parent and name.
			resource.U(resourceId);
			resource.pF(IsFileId(resourceId) ? 0 : 1);
			resource.Q(((XOh) this).X(parentId) > 0 ? parentId : "d:0");
			resource.k(newName);
			UpdateResource(resource, true);
		}
		
		/// <summary>
		/// Retrieves the status of the current upload session.
		/// </summary>
		public void XV() {
			WW(resumeUrl.f(), "ResumeURL must be set before calling this method.");
			skipSearchParams = true;
			// A status request goes straight to the session URL without search parameters;
			// ParseUploadSession then updates resumeUrl, the expiry, y and qbq.
			k(resumeUrl.f(), 1, "");
			ParseUploadSession();
		}
		
		/// <summary>
		/// Promotes a specific file version to the "current" (most recent) version.
		/// </summary>
		/// <param name="fileId">File Id of resource.</param>
		/// <param name="version">Version Id of past version to promote.</param>
		public void d(string fileId, string version) {
			ValidateResourceId("FileId", fileId, true, false, false);
			WW(version, "VersionId must be specified when calling this method.");
			XOs url = new XOs();
			XOs body = new XOs();
			BuildResourceUrl("/versions/current", fileId, url);
			// The body is a fixed template in which only the version Id varies.
			body.j("{\"type\":\"file_version\",\"id\":\"%s\"}", new object[] {version});
			k(url.f(), 2, body.f());
		}
		
		/// <summary>
		/// Restores a resource from the Trash.
		/// </summary>
		/// <param name="resourceId">Id of resource to restore.</param>
		/// <param name="parentId">Id of folder to restore into.</param>
		/// <param name="newName">New name for the restored resource.</param>
		public void U(string resourceId, string parentId, string newName) {
			ValidateResourceId("ResourceId", resourceId, true, true, false);
			ValidateResourceId("ParentId", parentId, false, true, true);
			XOs url = new XOs();
			BuildResourceUrl("", resourceId, url);
			JJ();
			q.eo();
			this.a("name", newName, 2);
			// parent is written only when a parent Id is given, so the resource can be restored to
			// its original location.
			if (((XOh) this).X(parentId) > 0) {
				q.j("parent");
				q.eo();
				U("id", StripIdPrefix(parentId));
				q.ee();
			}
			q.ee();
			// When neither a name nor a parent was written, the body is just "{}". JJ is then
			// called again and the request is flagged to go out with no content type.
			if (e("{}", q.r()) == 0) {
				JJ();
				noContentType = true;
			}
			k(url.f(), 2, q.r());
		}
		
		/// <summary>
		/// Removes the shared link of a resource.
		/// </summary>
		/// <param name="resourceId">Id of shared resource</param>
		public void cH(string resourceId) {
			ValidateResourceId("ResourceId", resourceId, true, true, true);
			SetSharedLink(((XOh) this).X(resourceId) > 0 ? resourceId : "d:0", true);
		}
		
		/// <summary>
		/// Searches for resources.
		/// </summary>
		/// <param name="query">Search query.</param>
		public void cQ(string query) {
			// Paging for search uses searchMarker and maxSearchResults, separately from folder
			// listings.
			ListResources(1, query);
		}
		
		/// <summary>
		/// Generates and sends an HTTP request for the service, and then returns the results.
		/// </summary>
		/// <param name="httpMethod">Name of HTTP method to use.</param>
		/// <param name="requestPath">Request path and query.</param>
		/// <param name="requestBody">JSON to send as part of request.</param>
		public void i(string httpMethod, string requestPath, string requestBody) {
			// a turns the method name into a code, and only the five codes listed are allowed.
			int method = this.a(httpMethod, 1);
			if (!(method == 1 || method == 3 || method == 2 || method == 5 || method == 6)) throw new XOr(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
			if (((XOh) this).X(requestPath) == 0) throw new XOr(202, "RequestPath must not be empty.");
			XOs url = new XOs();
			url.p("https://api.box.com/2.0");
			// The path is appended to the 2.0 base URL, with a slash added when missing; for
			// example, "folders/0" becomes "/2.0/folders/0".
			if (!(requestPath[0] == '/')) {
				url.d('/');
			}
			url.b(requestPath);
			// With no body, the request is sent without a content type.
			if (((XOh) this).X(requestBody) == 0) noContentType = true;
			// Unlike the typed operations, this passes the method code straight to W and then
			// hands localFile to c.
			b(false, -1L, false);
			W(url.f(), method, requestBody, false);
			c(this.localFile, false);
			if (JN()) {
				XOs response = new XOs();
				Ji(response);
				NF(response);
			}
		}
		
		/// <summary>
		/// Unlocks a file.
		/// </summary>
		/// <param name="fileId">File Id of file to unlock.</param>
		public void cx(string fileId) {
			ValidateResourceId("FileId", fileId, true, false, false);
			XOs url = new XOs();
			BuildResourceUrl("", fileId, url);
			// Setting lock to null in the body removes the lock.
			k(url.f(), 5, "{\"lock\":null}");
		}
		
		/// <summary>
		/// Updates a metadata instance attached to a resource.
		/// </summary>
		/// <param name="resourceId">Id of resource.</param>
		/// <param name="scope">Scope name of metadata model.</param>
		/// <param name="schema">Schema or template name of metadata model.</param>
		public void n(string resourceId, string scope, string schema) {
			ValidateResourceId("ResourceId", resourceId, true, true, false);
			// Same defaults as Y, but sent as a patch built from the operations held on each
			// metadata item.
			SendMetadata(resourceId, ((XOh) this).X(scope) > 0 ? scope : "global", ((XOh) this).X(schema) > 0 ? schema : "properties", true);
		}
		
		/// <summary>
		/// Updates a resource's information and, for files, uploads new content.
		/// </summary>
		/// <param name="resourceId">Id of resource to update.</param>
		public void ct(string resourceId) {
			ValidateResourceId("ResourceId", resourceId, true, true, true);
			// The resource must already be in resources, because its cached name, description,
			// tags, parent and etag form the update body.
			YXi resource = FindResource(((XOh) this).X(resourceId) > 0 ? resourceId : "d:0");
			if (resource == null) {
				XOs message = new XOs();
				message.p("Could not find an item in the Resource");
				message.b("s collection property");
				message.b(" with the specified resource Id.");
				throw new XOr(604, message.f());
			}
			UpdateResource(resource, false);
			// Only files (type 0) continue on to a content upload.
			if (resource.bp() != 0) return;
			YXi updated = new YXi();
			// The response to the update is parsed into a new YXi, so the upload uses the etag
			// returned by the update rather than the cached one.
			ParseResource("/json", updated);
			// UploadFile returns early when the local data size is 0 on an update, so an update
			// with no new content changes only the attributes.
			UploadFile(updated, true);
		}
		
		/// <summary>
		/// Uploads a file with specified name to a parent folder.
		/// </summary>
		/// <param name="fileName">Name for new file.</param>
		/// <param name="parentId">Id of parent folder.</param>
		/// <returns>File Id of created file.</returns>
		public string V(string fileName, string parentId) {
			WW(fileName, "FileName must be specified when calling this method.");
			ValidateResourceId("ParentId", parentId, false, true, true);
			YXi resource = new YXi();
			resource.k(fileName);
			resource.Q(((XOh) this).X(parentId) > 0 ? parentId : "d:0");
			// A resource without an Id makes UploadFile create a new file under the given parent.
			UploadFile(resource, false);
			// The new Id is taken from the response and given an "f:" prefix.
			return ParseCreatedId(true);
		}

		// Support methods.
		private void WritePatchOperation(YXh item, bool asString) {
			// Writes one JSON Patch operation object with op and a path built from the escaped
			// item name. Codes 1, 2 and 6 (add, replace, test) carry a value, 3 and 4 (copy, move)
			// carry a from path, and 5 (remove) carries neither. For example, a replace of item
			// "a/b" writes path "/a~1b".
			XOs value = new XOs();
			q.eo();
			FormatOperation(item.i(), value);
			U("op", value.f());
			value.p("/");
			value.b(EscapePointer(item.Q()));
			U("path", value.f());
			switch (item.i()) {
				case 1:
				case 2:
				case 6:
					q.j("value");
					WriteMetadataValue(item, asString);
				break;
				case 3:
				case 4:
					value.p("/");
					value.b(EscapePointer(item.S()));
					U("from", value.f());
				break;
			}
			q.ee();
		}
		
		private void WriteMetadataValue(YXh item, bool asString) {
			// A value of type 2 is split on commas and written as an array unless all values must
			// be strings; for example, "x,y" becomes two array elements.
			if (!asString && item.e() == 2) {
				XOK values = new XOK();
				p(item.p(), ",", values);
				W("", values, 2);
			} else {
				// A value of type 1 is written with kind 3 unless asString is set; every other
				// case uses kind 2.
				int valueType = !(asString || item.e() != 1) ? 3 : 2;
				q.p(item.p(), valueType);
			}
		}
		
		/// <summary>
		/// Chooses the files or folders base from the Id prefix, then adds the bare Id and the
		/// suffix; for example, "f:42" with "/content" gives .../files/42/content. An Id without a
		/// prefix throws code 604.
		/// </summary>
		private void BuildResourceUrl(string suffix, string resourceId, XOs url) {
			if (IsFileId(resourceId)) {
				url.p("https://api.box.com/2.0/files");
			} else if (IsFolderId(resourceId)) {
				url.p("https://api.box.com/2.0/folders");
			} else throw new XOr(604, "Invalid resource Id; missing resource type prefix (\"f:\" or \"d:\").");
			url.d('/');
			url.b(StripIdPrefix(resourceId));
			url.b(suffix);
		}

		/// <summary>
		/// Clears the marker, then sets it to offset plus limit only when the response has all
		/// three counters and the sum is between 0 and total_count. For example, offset 100, limit
		/// 100 and total 250 give 200, while offset 200 gives 300, which leaves the marker empty
		/// and ends paging.
		/// </summary>
		private void UpdateOffsetMarker(XOs marker) {
			marker.d();
			// The offset check comes last, so the first JR reads the offset, the second adds the
			// limit and the third reads total_count.
			if (base.H("/json/total_count") && base.H("/json/limit") && p("/json/offset")) {
				int next = JR();
				base.U("/json/limit");
				next += JR();
				base.U("/json/total_count");
				if (next > 0 && next < JR()) marker.k(next);
			}
		}
		
		private void ValidateResourceId(string paramName, string value, bool allowFile, bool allowFolder, bool allowEmpty) {
			// Passes when the value is empty and empty is allowed, or when it has an allowed
			// prefix. For example, FileId "d:5" with only files allowed throws code 604 with the
			// name and value in the message.
			if (!allowEmpty || ((XOh) this).X(value) != 0) if (!allowFile || !IsFileId(value)) if (!allowFolder || !IsFolderId(value)) {
			   XOs message = new XOs();
			   message.j("Invalid value \"%s\" provided for the '%s' parameter.", new object[] {
					value,
					paramName
				});
				throw new XOr(604, message.f());
			}
		}
		
		private void SendMetadata(string resourceId, string scope, string schema, bool patch) {
			XOs url = new XOs();
			// Only the default global/properties pair writes every value as a string; template
			// schemas keep typed values.
			bool asString = e("global", scope) == 0 && e("properties", schema) == 0;
			BuildResourceUrl("/metadata", resourceId, url);
			url.k("/%s/%s", new object[] {scope, schema});
			JJ();
			Xzd sent = new Xzd();
			// A patch is built as an array of operations, and a create as an object of name and
			// value pairs.
			if (patch) {
				q.er();
			} else {
				q.eo();
			}
			// With an update order, only the listed indexes are sent, in the listed order; indexes
			// out of range return null from GetMetadataItem and are skipped.
			if (patch && metadataUpdateOrder.V() > 0) {
				XOK order = new XOK();
				p(metadataUpdateOrder.f(), ",", order);
				YXh item = null;
				for (int pos = 0; pos < order.b(); pos++) {
					int index = order.b(pos);
					// For a patch, any item with an operation above 0 for this resource, scope and
					// schema qualifies.
					item = GetMetadataItem(index, resourceId, scope, schema, true);
					if (item != null) {
						WritePatchOperation(item, asString);
						// Sent indexes are recorded so their operations can be reset only after
						// the request succeeds.
						sent.r(index);
					}
				}
			} else {
				YXh item = null;
				for (int index = 0; index < metadataItems.Count; index++) {
					// For a create, only items whose operation is 1 qualify.
					item = GetMetadataItem(index, resourceId, scope, schema, patch);
					if (item != null) {
						if (patch) {
							WritePatchOperation(item, asString);
						} else {
							q.j(item.Q());
							WriteMetadataValue(item, asString);
						}
						sent.r(index);
					}
				}
			}
			if (patch) {
				q.en();
			} else {
				q.ee();
			}
			// A patch with no qualifying items produces "[]", which throws code 701 instead of
			// sending an empty patch.
			if (e("[]", q.r()) == 0) throw new XOr(701, "No valid metadata item modification operations to send.");
			XOs savedContentType = new XOs();
			savedContentType.p(MJ());
			try {
				if (patch) {
					// A patch needs the json-patch content type. The previous type is restored in
					// the finally block, even when the request fails.
					pk("application/json-patch+json");
				}
				k(url.f(), patch ? 5 : 2, q.r());
				// V(0) is applied to the sent items only after k returns, so a failed request
				// leaves their operations in place for a retry.
				for (int pos = 0; pos < sent.X(); pos++) {
					((YXh) metadataItems[sent.e(pos)]).V(0);
				}
			} finally {
				pk(savedContentType.f());
			}
		}
			
		private void DownloadContent(string url, bool isContent, long size) {
			XOs headers = new XOs();
			XOs savedHeaders = new XOs();
			try {
				savedHeaders.p(MX());
				Jy(isContent);
				// When qbq is above 0, a Range header starting at that byte is added to the
				// existing headers, for example "Range: bytes=1000-".
				if (qbq > 0L) {
					headers.p(MX());
					// A line break is added first when the existing headers don't end with one, so
					// the Range line stays separate.
					if (headers.V() > 0 && !headers.bh("\r\n")) {
						headers.b("\r\n");
					}
					headers.b("Range: bytes=");
					headers.S(qbq);
					headers.b("-\r\n");
					iM(headers.f());
				}
				noContentType = true;
				k(isContent, size);
				W(url, 1, "", false);
			} finally {
				iM(savedHeaders.f());
				bQ();
			}
			// This runs after the finally block has restored the headers, so the localFile
			// handling happens with the original header set.
			c(this.localFile, isContent);
		}
		
		/// <summary>
		/// Returns the first entry whose Id matches according to e, by linear search. An empty Id
		/// returns null without searching.
		/// </summary>
		private YXi FindResource(string resourceId) {
			if (((XOh) this).X(resourceId) == 0) return null; else {
				for (int index = 0; index < resources.Count; index++) {
					YXi resource = (YXi) resources[index];
					if (e(resourceId, resource.M()) == 0) return resource;
				}
				return null;
			}
		}
		
		private void GetResource(string resourceId, YXi resource) {
			YXi cached = FindResource(resourceId);
			if (cached != null) {
				// A cached entry is copied into the caller's object through pJ, avoiding a
				// request.
				resource.pJ(cached);
				return;
			}
			this.l(resourceId, resource);
		}
		
		private int ParseRole(string value) {
			// Any value other than admin or coadmin, including an empty one, maps to 0.
			if (e(value, "admin") == 0) return 2; else if (e(value, "coadmin") == 0) return 1; else return 0;
		}

		private int ParseStatus(string value) {
			// Unknown status values map to 0.
			if (e(value, "cannot_delete_edit_upload") == 0) return 3; else if (e(value, "cannot_delete_edit") == 0) return 2; else if (e(value, "inactive") == 0) return 1; else return 0;
		}
		
		private int ParseLinkAccess(string value) {
			if (e(value, "collaborators") == 0) return 2; else if (e(value, "company") == 0) return 1; else return 0;
		}
		
		/// <summary>
		/// The inverse of ParseLinkAccess; 0 and any out-of-range value both write "open".
		/// </summary>
		private void FormatLinkAccess(int access, XOs value) {
			switch (access) {
			case 1:
				value.p("company");
				break;
			case 2:
				value.p("collaborators");
				break;
			default:
				value.p("open");
				break;
			}
		}
		
		private YXh GetMetadataItem(int index, string resourceId, string scope, string schema, bool anyOperation) {
			if (index < 0 || !(index < metadataItems.Count)) return null; else {
				YXh item = (YXh) metadataItems[index];
				// Returns the item only when its resource, scope and schema match. On top of that,
				// the operation must be 1, or anyOperation must be set and the operation above 0.
				return !((!anyOperation || item.i() <= 0) && item.i() != 1 || !item.X(resourceId, scope, schema)) ? item : null;
			}
		}

		/// <summary>
		/// Turns an operation code into a JSON Patch op name; an unknown code clears value.
		/// </summary>
		private void FormatOperation(int operation, XOs value) {
			switch (operation) {
			case 1:
				value.p("add");
				break;
			case 2:
				value.p("replace");
				break;
			case 3:
				value.p("copy");
				break;
			case 4:
				value.p("move");
				break;
			case 5:
				value.p("remove");
				break;
			case 6:
				value.p("test");
				break;
			default:
				value.d();
				break;
			}
		}
		
		/// <summary>
		/// While true, Nh returns early, so the request flags and the base state survive between
		/// the first attempt in l and its Trash retry.
		/// </summary>
		bool keepRequestState;
		protected internal void l(string resourceId, YXi resource) {
			XOs url = new XOs();
			BuildResourceUrl("", resourceId, url);
			// The default fields are added only when G finds no "fields" entry in qbv, so a
			// caller's own fields list is kept.
			if (!G(qbv, "fields")) {
				M("fields", defaultResourceFields.f());
			}
			try {
				// Set before the request so that Nh, called at the end of sm, does not clear the
				// fields list before a possible retry.
				keepRequestState = true;
				k(url.f(), 1, "");
			} catch (XOr ex) {
				// Code 702 comes from NP when the error code is "trashed"; the item is then
				// fetched again under "/trash".
				if (ex.i() == 702) {
					url.b("/trash");
					k(url.f(), 1, "");
				} else throw;
			} finally {
				// The flag is cleared before Nh, so this Nh call resets the flags and base state.
				keepRequestState = false;
				Nh();
			}
			ParseResource("/json", resource);
		}
		
		private int ParseSyncState(string value) {
			if (e(value, "partially_synced") == 0) return 3; else if (e(value, "not_synced") == 0) return 2; else if (e(value, "synced") == 0) return 1; else return 0;
		}
		
		/// <summary>
		/// Writes only "synced" or "not_synced"; every other state, including 3, writes an empty
		/// value.
		/// </summary>
		private void FormatSyncState(int state, XOs value) {
			switch (state) {
			case 1:
				value.p("synced");
				break;
			case 2:
				value.p("not_synced");
				break;
			default:
				value.d();
				break;
			}
		}

		private void FormatThumbnailExtension(int format, XOs value) {
			if (format == 1) value.p("png"); else value.p("jpg");
		}

		/// <summary>
		/// Index 0 and any unmatched value give "32"; indexes 1 to 6 give the larger sizes.
		/// </summary>
		private void FormatThumbnailSize(int size, XOs value) {
			switch (size) {
			case 1:
				value.p("64");
				break;
			case 2:
				value.p("94");
				break;
			case 3:
				value.p("128");
				break;
			case 4:
				value.p("160");
				break;
			case 5:
				value.p("256");
				break;
			case 6:
				value.p("320");
				break;
			default:
				value.p("32");
				break;
			}
		}
		
		private void ComputeSha1(Xqq data, string fileName, bool keepPosition, bool encode, XOs hash) {
			// Hashes either the given chunk or the named file through M, writing the digest into
			// hash.
			M("sha1", fileName, data, this.localFile, keepPosition, encode, hash);
		}
				
		private bool IsFolderId(string id) {
			// Requires more than two characters, so "d:" alone is not a folder Id but "d:0" is.
			return ((XOh) this).X(id) > 2 && W("d:", id, 2) == 0;
		}
		
		private bool IsFileId(string id) {
			return ((XOh) this).X(id) > 2 && W("f:", id, 2) == 0;
		}
		
		private string EscapePointer(string name) {
			// JSON Pointer escaping: "~" is replaced before "/" so that the "~1" just written is
			// not escaped again; for example, "a~/b" becomes "a~0~1b". N is shared with
			// StripIdPrefix and AddIdPrefix.
			N.p(name);
			N.d("~", "~0");
			N.d("/", "~1");
			return N.f();
		}
		
		/// <summary>
		/// List types: 0 folder items, 1 search, 2 Trash, 3 versions. Each type chooses its URL,
		/// its page size and its paging parameter. After the request, the entries are parsed into
		/// resources and the matching marker is updated for the next call.
		/// </summary>
		private void ListResources(int listType, string id) {
			XOs url = new XOs();
			bool paging = false;
			switch (listType) {
			case 3:
				BuildResourceUrl("/versions", id, url);
				// Versions use the same maxResults limit as folder listings, but they page with
				// their own versionMarker.
				if (maxResults > 0) {
					this.Y("limit", maxResults);
				}
				paging = versionMarker.V() > 0;
				if (paging) {
					M("offset", versionMarker.f());
				}
				break;
			case 1:
				url.p("https://api.box.com/2.0/search");
				M("query", id);
				if (maxSearchResults > 0) {
					this.Y("limit", maxSearchResults);
				}
				// Search paging only checks that searchMarker is non-empty; it does not compare
				// lastListType.
				paging = searchMarker.V() > 0;
				if (paging) {
					M("offset", searchMarker.f());
				}
				{
					// The ancestor_folder_ids search parameter is stored without the "d:" prefix,
					// and the change stays in searchParams; for example, "d:15" becomes "15".
					int index = f(searchParams, "ancestor_folder_ids");
					if (index > -1) {
						YEp param = (YEp) searchParams[index];
						XOs value = new XOs();
						value.p(param.T());
						value.d("d:", "");
						param.M(value.f());
					}
				}
				break;
			case 0:
			case 2:
				BuildResourceUrl("/items", id, url);
				if (maxResults > 0) {
					this.Y("limit", maxResults);
				}
				// Folder listings use marker-based paging, while Trash listings page by offset.
				if (listType == 0) {
					M("usemarker", "true");
				}
				// A marker counts only when the previous listing was of the same type, so a folder
				// marker is never sent to a Trash listing and the other way round.
				paging = lastListType == listType && resourceMarker.V() > 0;
				if (paging) {
					M(listType == 0 ? "marker" : "offset", resourceMarker.f());
				}
				break;
			}
			if (!(listType == 3)) {
				// Versions are requested without the default fields list.
				M("fields", defaultResourceFields.f());
			}
			noContentType = true;
			k(url.f(), 1, "");
			// The earlier results are kept only when qbj is set, the type matches the previous
			// listing and a marker was sent; otherwise resources is cleared before parsing.
			if (!(qbj && lastListType == listType) || !paging) {
				resources.Clear();
			}
			// For versions, the file Id is preset on each entry, because ParseResource stores a
			// version's own id as its version Id.
			ParseResources(listType == 3 ? id : "");
			switch (listType) {
			case 0:
				// The next marker is stored only when next_marker exists and Ju is false;
				// otherwise it is cleared, which ends paging.
				Q(!(!p("/json/next_marker") || Ju()) ? JA() : "");
				break;
			case 1:
				UpdateOffsetMarker(searchMarker);
				break;
			case 2:
				UpdateOffsetMarker(resourceMarker);
				break;
			case 3:
				UpdateOffsetMarker(versionMarker);
				break;
			}
			// Recorded last, so a request that throws leaves the previous type in place.
			lastListType = listType;
		}

		private string StripIdPrefix(string id) {
			N.p(id);
			// The first two characters are removed only when the second one is ':', so "f:42"
			// becomes "42" and "42" stays as it is.
			if (N.by(1) == ':') N.bu(2);
			return N.f();
		}

		/// <summary>
		/// Each field is copied only when its path exists in the response, so missing fields keep
		/// the values set by M in XE.
		/// </summary>
		private void ParseAccount(YXU account) {
			if (p("/json/address")) {
				account.Q(JA());
			}
			if (p("/json/created_at")) {
				account.M(JA());
			}
			if (p("/json/login")) {
				account.U(JA());
			}
			if (p("/json/enterprise/id")) {
				account.O(JA());
			}
			if (p("/json/id")) {
				account.f(JA());
			}
			if (p("/json/max_upload_size")) {
				account.c(JB());
			}
			if (p("/json/modified_at")) {
				account.e(JA());
			}
			if (p("/json/name")) {
				account.n(JA());
			}
			if (p("/json/phone")) {
				account.T(JA());
			}
			if (p("/json/role")) {
				account.W(ParseRole(JA()));
			}
			if (p("/json/status")) {
				account.b(ParseStatus(JA()));
			}
			if (p("/json/my_tags")) {
				XOK tags = new XOK();
				V(tags);
				S(tags, ",", N);
				account.d(N.f());
			}
			if (p("/json/space_amount")) {
				account.X(JB());
			}
			if (p("/json/space_used")) {
				account.p(JB());
			}
		}
		
		private void ParseMetadataInstances() {
			XOs path = new XOs();
			base.U("/json/entries");
			// Entries are addressed from [1] to [count].
			for (int count = JE(), index = 1; !(index > count); index++) {
				path.j("/json/entries/[%d]", new object[] {index});
				ParseMetadataInstance(path.f());
			}
		}
		
		private void ParseMetadataInstance(string path) {
			XOs parent = new XOs();
			XOs scope = new XOs();
			XOs template = new XOs();
			p(path, "/$parent");
			parent.p(JA());
			// Parent types are changed to the Id prefixes used elsewhere, so "file_123" becomes
			// "f:123" and "folder_7" becomes "d:7".
			parent.d("file_", "f:");
			parent.d("folder_", "d:");
			p(path, "/$scope");
			scope.p(JA());
			p(path, "/$template");
			template.p(JA());
			base.U(path);
			for (XVd node = base.E.T().i(); node != null; node = node.n()) {
				// Keys that start with "$" are instance fields such as $parent and are skipped;
				// every other key becomes one YXh item carrying the parent, scope and template.
				if (W("$", node.p(), 1) != 0) {
					YXh item = new YXh();
					item.p(parent.f());
					item.U(scope.f());
					item.W(template.f());
					item.H(node.p());
					ParseMetadataValue(node, item);
					metadataItems.Add(item);
					FireMetadataList(item.Q(), item.p(), item.e(), item.W(), item.k(), item.j());
				}
			}
		}
		
		private void ParseMetadataValue(XVd node, YXh item) {
			// Node type 5 returns without setting a value. Type 1 joins the non-empty child values
			// with commas, and types 2, 3 and 4 take the node's own text. Any other type throws
			// code 600.
			switch (node.Y()) {
			case 5:
				return;
			case 3:
				item.i(1);
				break;
			// Empty child values are skipped, so a value list of "a", "" and "b" becomes "a,b".
			case 1:
				item.i(2);
				XOs values = new XOs();
				for (XVd child = node.i(); child != null; child = child.n()) {
					if (((XOh) this).X(child.j()) > 0) {
						if (values.V() > 0) {
							values.d(',');
						}
						values.b(child.j());
					}
				}
				item.O(values.f());
				return;
			case 2:
			case 4:
				break;
			default:
				throw new XOr(600, "Could not parse metadata item type.");
			}
			item.O(node.j());
		}
		
		private void ParseResources(string fileId) {
			XOs path = new XOs();
			base.U("/json/entries");
			int count = JE();
			int index = 1;
			while (!(index > count)) {
				path.j("/json/entries/[%d]", new object[] {index});
				p(path.f(), "/type");
				// Entries of type web_link are skipped, so they never appear in resources or in
				// events.
				if (e("web_link", JA()) != 0) {
					YXi resource = new YXi();
					// The preset Id is empty except in version listings.
					resource.U(fileId);
					ParseResource(path.f(), resource);
					resources.Add(resource);
					FireResourceList(resource.M(), resource.bu(), resource.j(), resource.bp(), resource.Q(), resource.z(), resource.bN(), resource.be(), resource.S(), resource.e(), resource.bS(), resource.bW());
				}
				index++;
			}
		}

		private void ParseResource(string path, YXi resource) {
			XOs value = new XOs();
			p(path, "/type");
			value.p(JA());
			// A file_version entry is treated as a file; any type other than a file or a folder
			// throws code 600.
			bool isVersion = value.bb("file_version");
			if (isVersion || value.bW("file")) {
				resource.pF(0);
			} else if (value.bb("folder")) {
				resource.pF(1);
			} else throw new XOr(600, "Couldn't parse resource; unsupported type.");
			// Fields guarded by Ju are left unset when Ju reports true for them.
			if (i(path, "/content_created_at") && !Ju()) {
				resource.p(JA());
			}
			if (i(path, "/content_modified_at") && !Ju()) {
				resource.i(JA());
			}
			if (i(path, "/created_by/login")) {
				resource.H(JA());
			}
			if (i(path, "/created_at") && !Ju()) {
				resource.b(JA());
			}
			if (i(path, "/description")) {
				resource.d(JA());
			}
			if (i(path, "/etag") && !Ju()) {
				resource.M(JA());
			}
			if (i(path, "/expires_at") && !Ju()) {
				resource.n(JA());
			}
			if (i(path, "/sha1")) {
				resource.V(JA());
			}
			if (i(path, "/id")) {
				// A version entry's id is stored as its version Id, so the resource keeps the file
				// Id preset by ParseResources.
				if (isVersion) {
					resource.pw(JA());
				} else {
					// The prefix follows the type set above, for example "f:" for type 0.
					resource.U(AddIdPrefix(JA(), resource.bp() == 0));
				}
			}
			if (i(path, "/modified_by/login")) {
				resource.r(JA());
			}
			if (i(path, "/modified_at")) {
				resource.e(JA());
			}
			if (i(path, "/name")) {
				resource.k(JA());
			}
			if (i(path, "/owned_by/login")) {
				resource.T(JA());
			}
			if (i(path, "/parent/id")) {
				// A parent is always a folder, so the parent Id always gets the "d:" prefix.
				resource.Q(AddIdPrefix(JA(), false));
			}
			if (i(path, "/purged_at") && !Ju()) {
				resource.z(JA());
			}
			// The shared link details are read only when shared_link exists and Ju is false for
			// it.
			if (i(path, "/shared_link") && !Ju()) {
				if (i(path, "/shared_link/url")) {
					resource.pg(JA());
				}
				if (i(path, "/shared_link/effective_access")) {
					resource.pp(ParseLinkAccess(JA()));
				}
				if (i(path, "/shared_link/permissions/can_download")) {
					resource.pi(Jw());
				}
				if (i(path, "/shared_link/download_url") && !Ju()) {
					resource.pH(JA());
				}
				if (i(path, "/shared_link/unshared_at") && !Ju()) {
					resource.pA(JA());
				}
				if (i(path, "/shared_link/is_password_enabled")) {
					resource.pb(Jw());
				}
			}
			if (i(path, "/size")) {
				resource.pd(JB());
			}
			if (i(path, "/sync_state")) {
				resource.pM(ParseSyncState(JA()));
			}
			if (i(path, "/tags")) {
				XOK tags = new XOK();
				V(tags);
				S(tags, ",", value);
				resource.pn(value.f());
			}
			if (i(path, "/item_status")) {
				// Any item_status other than "active" sets this flag to true.
				resource.pV(e("active", JA()) != 0);
			}
			if (i(path, "/trashed_at") && !Ju()) {
				resource.pC(JA());
			}
			if (i(path, "/file_version/id")) {
				resource.pw(JA());
			}
		}
				
		private string ParseCreatedId(bool isFile) {
			// A top-level id comes first; the upload responses are read from the first element of
			// their entries array instead.
			if (p("/json/id")) {
				return AddIdPrefix(JA(), isFile);
			} else if (i("/json/entries", "/[1]/id")) {
				return AddIdPrefix(JA(), isFile);
			} else throw new XOr(600, "Cannot parse resource Id from response.");
		}
		
		private void ParseUploadSession() {
			base.U("/json/session_endpoints/status");
			resumeUrl.p(JA());
			base.U("/json/session_expires_at");
			uploadExpDate.p(JA());
			base.U("/json/part_size");
			y = JR();
			base.U("/json/num_parts_processed");
			// The resume offset is the part size times the number of processed parts; for example,
			// 1000 and 3 give 3000, so the upload continues at byte 3000.
			qbq = y * JB();
		}
		
		private string AddIdPrefix(string id, bool isFile) {
			// For example, "123" with isFile set becomes "f:123".
			N.p(isFile ? "f:" : "d:");
			N.b(id);
			return N.f();
		}

		private void CreateUploadSession(string url, string body) {
			skipSearchParams = true;
			// The session request always carries the JSON content type, whatever was set before.
			pk("application/json");
			k(url, 2, body);
			ParseUploadSession();
		}
		
		private void ListUploadedParts(XOs parts) {
			XOs url = new XOs();
			WW(resumeUrl.f(), "ResumeURL must be set before attempting to retrieve list of already uploaded fragments.");
			url.p(resumeUrl.f());
			url.b("/parts");
			// Requests for the parts list go out with an empty content type.
			pk("");
			parts.d();
			XOs page = new XOs();
			do {
				skipSearchParams = true;
				// The first request has no offset. Later ones use the offset that
				// UpdateOffsetMarker left in page.
				if (page.V() > 0) {
					M("offset", page.f());
				}
				k(url.f(), 1, "");
				base.E.Q(true);
				// A response without an entries array aborts the commit with code 600.
				if (!O("/json/entries", page)) throw new XOr(600, "Failed to commit resumable upload.");
				// Only the text between the outer brackets is kept, so parts collects the part
				// objects of every page joined by commas.
				page.e(page.bi('[') + 1, page.bv(']'));
				page.p();
				if (parts.V() > 0) {
					parts.d(',');
				}
				parts.b(page.f());
				// page is replaced by the next offset or cleared, and an empty page ends the loop.
				UpdateOffsetMarker(page);
			} while (page.V() > 0);
		}
		
		private void UploadFile(YXi resource, bool update) {
			// A resume needs q to be set and a non-zero byte offset, along with a session URL.
			bool resuming = ((Xzq) this).q && qbq > 0L;
			if (resuming && resumeUrl.V() == 0) throw new XOr(609, "UploadSessionId must be set before attempting to resume an upload.");
			bo();
			XOs tempFile = new XOs();
			bool usingTempFile = false;
			long size = Jt(this.localFile);
			// Folders are never uploaded, and an update with zero-length data returns without
			// sending content.
			if (resource.bp() != 0 || (size == 0L && update)) return;
			// When bW is true, the data is first written to a temporary file, and the size is
			// measured from that file.
			if ((size > 0L || qbu != null) && bW()) {
				JV(tempFile);
				i(tempFile.f(), true, this.localFile, qbu);
				usingTempFile = true;
				size = Js(tempFile.f());
			}
			// A chunked session is used when resuming, or when q is set and there is data;
			// otherwise the upload is a single multipart request.
			bool chunked = resuming || (((Xzq) this).q && size > 0L);
			long startPosition = -1L;
			if (chunked && !usingTempFile && qbu != null) {
				startPosition = bh();
			}
			bool savedFlag = eB();
			XOs savedContentType = new XOs();
			XOs savedHeaders = new XOs();
			try {
				savedContentType.p(MJ());
				savedHeaders.p(MX());
				bS();
				// While qbw is true, sm skips bS after each request, so the state is kept across
				// the session, part and commit requests.
				qbw = true;
				XOs attributes = new XOs();
				// A resumed upload sends no attributes, because the session already exists.
				if (!resuming) {
					JJ();
					q.eo();
					if (!update) {
						// Chunked sessions name the file with file_name, file_size and folder_id,
						// while multipart uploads use name and parent.id. Updates send neither the
						// name nor the parent.
						U(chunked ? "file_name" : "name", resource.bu());
					}
					if (chunked) {
						H("file_size", size);
						if (!update) {
							U("folder_id", StripIdPrefix(resource.bC()));
						}
					} else {
						this.a("content_modified_at", clientModifiedTime.f(), 2);
						if (!update) {
							this.a("content_created_at", clientCreatedTime.f(), 2);
							q.j("parent");
							q.eo();
							U("id", StripIdPrefix(resource.bC()));
							q.ee();
						}
					}
					q.ee();
					attributes.p(q.r());
					// An attributes object with nothing in it is dropped, and UploadSimple then
					// leaves out the attributes part.
					if (attributes.bb("{}")) {
						attributes.d();
					}
				}
				XOs url = new XOs();
				url.p("https://upload.box.com/api/2.0/files");
				// An update uploads to the file's own Id path, except when resuming, where the
				// session URL already identifies the target.
				if (update && !resuming) {
					url.k("/%s", new object[] {StripIdPrefix(resource.M())});
				}
				if (chunked) {
					// A new session is created only when not resuming; CreateUploadSession sets
					// resumeUrl, y and qbq.
					if (!resuming) {
						url.b("/upload_sessions");
						CreateUploadSession(url.f(), attributes.f());
					}
					if (startPosition > -1L) {
						pH(false);
					}
					// W receives the total size, the data and the temporary file path, and og is
					// this class's handler for each chunk.
					W(size, this.localFile, tempFile.f());
					XOs headers = new XOs();
					XOs digest = new XOs();
					JJ(startPosition);
					// The commit carries a SHA-1 digest of the whole file in its Digest header.
					ComputeSha1(null, tempFile.f(), savedFlag, true, digest);
					headers.j("Digest: sha=%s\r\n", new object[] {digest.f()});
					if (update && ((XOh) this).X(resource.S()) > 0) {
						headers.k("If-Match: %s\r\n", new object[] {resource.S()});
					}
					iM(headers.f());
					pk("application/json");
					// This call overwrites digest with the list of uploaded parts after the header
					// has been built, and that list becomes the parts array of the commit body.
					ListUploadedParts(digest);
					JJ();
					q.eo();
					// attributes is added to the commit only when a client modified time is set.
					if (clientModifiedTime.V() > 0) {
						q.j("attributes");
						q.eo();
						U("content_modified_at", clientModifiedTime.f());
						q.ee();
					}
					q.j("parts");
					q.er();
					q.S(digest.f());
					q.en();
					q.ee();
					// The commit goes to the session URL plus "/commit", with no search
					// parameters.
					url.p(resumeUrl.f());
					url.b("/commit");
					skipSearchParams = true;
					k(url.f(), 2, q.r());
				} else {
					url.b("/content");
					// The etag is passed only for updates, so UploadSimple adds If-Match only when
					// replacing existing content.
					UploadSimple(url.f(), resource.bu(), update ? resource.S() : "", attributes, tempFile.f());
				}
			} finally {
				// The temporary file is removed and the content type, headers, qbw and pH state
				// are restored, whether the upload succeeded or not.
				if (usingTempFile) JF(tempFile.f());
				pk(savedContentType.f());
				iM(savedHeaders.f());
				qbw = false;
				Nh();
				pH(savedFlag);
			}
		}
		
		private long GetFileSize(string fileId, string version) {
			// -1 means the size is unknown; it is returned for Ids that are not files and for any
			// XOr failure, so the download still proceeds.
			long size = -1L;
			if (!IsFileId(fileId)) return size;
			XOs url = new XOs();
			BuildResourceUrl("", fileId, url);
			((Xzq) this).p("version", version);
			M("fields", "size");
			try {
				k(url.f(), 1, "");
				if (p("/json/size")) size = JB();
			} catch (XOr) {
			}
			return size;
		}

		private void UpdateResource(YXi resource, bool moveOnly) {
			XOs value = new XOs();
			JJ();
			q.eo();
			XOs headers = new XOs();
			// parent is written only when the resource has a parent Id.
			value.p(StripIdPrefix(resource.bC()));
			if (value.V() > 0) {
				q.j("parent");
				q.eo();
				U("id", value.f());
				q.ee();
			}
			// A move sends the name only when one is given. A full update always sends name,
			// description and tags, with tags split from the comma-separated string into an array.
			if (moveOnly) {
				this.a("name", resource.bu(), 2);
			} else {
				XOK tags = new XOK();
				U("name", resource.bu());
				U("description", resource.j());
				p(resource.bj(), ",", tags);
				W("tags", tags, 2);
				// sync_state is sent only for folders (type 1).
				if (resource.bp() == 1) {
					FormatSyncState(resource.bF(), value);
					this.a("sync_state", value.f(), 2);
				}
			}
			q.ee();
			XOs url = new XOs();
			BuildResourceUrl("", resource.M(), url);
			XOs savedHeaders = new XOs();
			savedHeaders.p(MX());
			// A known etag makes the update conditional through If-Match.
			if (((XOh) this).X(resource.S()) > 0) {
				headers.j("If-Match: %s\r\n", new object[] {resource.S()});
			}
			try {
				// The response returns the default fields, which ct parses to get the updated
				// etag.
				skipSearchParams = true;
				iM(headers.f());
				M("fields", defaultResourceFields.f());
				k(url.f(), 5, q.r());
			} finally {
				iM(savedHeaders.f());
				Nh();
			}
		}

		private void SetSharedLink(string resourceId, bool remove) {
			JJ();
			q.eo();
			// On removal, shared_link is written through W with no value.
			if (remove) {
				W("shared_link");
			} else {
				XOs access = new XOs();
				FormatLinkAccess(createLinkAccess, access);
				q.j("shared_link");
				q.eo();
				U("access", access.f());
				this.a("unshared_at", createLinkExpiration.f(), 2);
				// See createLinkPassword for the three ways the password can be written.
				if (createLinkPassword.bb("null")) {
					W("password");
				} else if (createLinkPassword.V() > 0) {
					U("password", createLinkPassword.f());
				}
				// Access level 2 sends no permissions block.
				if (!(createLinkAccess == 2)) {
					q.j("permissions");
					q.eo();
					W("can_download", createLinkAllowDownloads);
					q.ee();
				}
				q.ee();
			}
			q.ee();
			XOs url = new XOs();
			BuildResourceUrl("", resourceId, url);
			// Only the shared_link field is requested, which is what i reads back.
			M("fields", "shared_link");
			skipSearchParams = true;
			k(url.f(), 5, q.r());
		}
		
		private void UploadSimple(string url, string fileName, string etag, XOs attributes, string tempFile) {
			XOs headers = new XOs();
			// The hash is computed over the temporary file, which is empty when no temporary file
			// was made.
			if (hashSimpleUploads) {
				XOs hash = new XOs();
				ComputeSha1(null, tempFile, false, false, hash);
				headers.j("Content-MD5: %s\r\n", new object[] {hash.f()});
			}
			if (((XOh) this).X(etag) > 0) {
				headers.k("If-Match: %s\r\n", new object[] {etag});
			}
			multipart.j();
			// The attributes part comes before the file part in the body.
			if (attributes.V() > 0) {
				XzK attributesPart = new XzK();
				attributesPart.b(4);
				attributesPart.JE("Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n");
				attributesPart.JN(attributes.X());
				multipart.hR().W(attributesPart);
			}
			XzK filePart = new XzK();
			// The file part takes the first source present: the temporary file, then qbu, then
			// base.p() when qbm.p() is above 0, then the localFile bytes.
			if (((XOh) this).X(tempFile) > 0) {
				filePart.JW(tempFile);
			} else if (qbu != null) {
				filePart.JV(qbu);
			} else if (qbm.p() > 0) {
				filePart.JW(base.p());
			} else if (this.localFile.f() > 0) {
				filePart.u = this.localFile.M();
			}
			XOs disposition = new XOs();
			disposition.j("Content-Disposition: form-data; name=\"file\"; filename=\"%s\"\r\nContent-Type: application/octet-stream\r\n", new object[] {fileName});
			filePart.b(4);
			filePart.JE(disposition.f());
			multipart.hR().W(filePart);
			bool useUploadTempFile = false;
			try {
				// With uploadTempFile set, the body is built in that file and its length is taken
				// from the file; otherwise the body is built in memory and sent as a byte array.
				if (uploadTempFile.V() > 0) {
					useUploadTempFile = true;
					multipart.c(uploadTempFile.f());
					multipart.W();
					((Xjw) this).U(uploadTempFile.f());
				} else {
					multipart.l();
				}
				XOs contentType = new XOs();
				// The boundary from multipart goes into the content type so it matches the body.
				contentType.j("multipart/form-data; boundary=\"%s\"", new object[] {multipart.p()});
				pk(contentType.f());
				iM(headers.f());
				skipSearchParams = true;
				if (useUploadTempFile) {
					Jx(Js(uploadTempFile.f()));
					k(url, 2, "");
				} else {
					byte[] body = multipart.z();
					Jx(body.Length);
					this.sm(url, 2, body, body.Length, true);
				}
			} finally {
				if (useUploadTempFile) JF(uploadTempFile.f());
			}
		}

		protected internal override void og(Xqq chunk, long totalSize) {
			// Each chunk goes straight to the session URL, so search parameters are left out.
			skipSearchParams = true;
			XOs hash = new XOs();
			XOs headers = new XOs();
			ComputeSha1(chunk, "", false, true, hash);
			// The byte range runs from qbq to qbq plus the chunk length minus 1 over the total;
			// for example, qbq 0, a 1000-byte chunk and a total of 2500 give "bytes 0-999/2500".
			headers.j("Content-Range: bytes %lld-%lld/%lld\r\nDigest: sha=%s\r\n", new object[] {qbq, qbq + chunk.f() - 1L, totalSize, hash.f()});
			iM(headers.f());
			pk("application/octet-stream");
			this.sm(resumeUrl.f(), 5, chunk.M(), chunk.f(), true);
			// qbq advances only after the send returns, so a failed chunk is not counted and a
			// resume starts at that chunk.
			qbq += chunk.f();
		}
		
		private void BuildRequestUrl(string url, XOs result) {
			result.p(url);
			result.i();
			// searchParams go through M, unless the current request turned them off.
			if (!skipSearchParams) {
				for (int paramIndex = 0; paramIndex < searchParams.Count; paramIndex++) {
					YEp param = (YEp) searchParams[paramIndex];
					M(param.d(), param.T());
				}
			}
			// An existing query in url is split on "&", and each pair goes through M with the URL
			// cut back to its base. "a=1" gives a and 1, "a" or "a=" gives a with an empty value,
			// and "=1" is dropped.
			int queryStart = result.bi('?');
			if (queryStart > -1) {
				XOK pairs = new XOK();
				p(result.be(queryStart + 1), "&", pairs);
				result.e(0, queryStart);
				XOs name = new XOs();
				XOs value = new XOs();
				int pairIndex = 0;
				while (pairIndex < pairs.b()) {
					name.p(pairs.p(pairIndex));
					int separator = name.bi('=');
					bool add = true;
					if (separator < 0 || !(separator < name.V() - 1)) {
						value.d();
						if (separator > 0) name.e(0, separator);
					} else if (separator > 0) {
						value.p(name.be(separator + 1));
						name.e(0, separator);
					} else {
						add = false;
					}
					if (add) {
						M(name.f(), value.f());
					}
					pairIndex++;
				}
			}
			// The query is rebuilt from qbv, with '?' before the first pair and '&' before the
			// others, and each name and value passes through bL.
			for (int index = 0; index < qbv.Count; index++) {
				YEp param = (YEp) qbv[index];
				result.d(index > 0 ? '&' : '?');
				result.bL(param.d());
				result.d('=');
				result.bL(param.T());
			}
		}
			
		protected internal override void sm(string url, int method, byte[] data, int length, bool complete) {
			// A negative length means the whole array.
			if (length < 0) length = data.Length;
			// An OAuth token is applied only when oauth.a() is true and no explicit authorization
			// was set; it is refreshed first when oauth.H() is true.
			if (oauth.a() && authorization.V() == 0) {
				if (oauth.H()) oauth.f(false);
				base.Aw(oauth.X());
			}
			XOs requestUrl = new XOs();
			XOs savedContentType = new XOs();
			try {
				// The current content type is saved and cleared for this request only. It is
				// restored in the finally block only when the saved value was non-empty.
				if (noContentType) {
					savedContentType.p(MJ());
					pk("");
				}
				BuildRequestUrl(url, requestUrl);
				this.pr(requestUrl.f());
				V(data, 0, length);
				U(method, complete);
			} finally {
				if (savedContentType.V() > 0) {
					pk(savedContentType.f());
				}
				// bS is skipped while an upload is in progress; Nh then clears the per-request
				// flags unless keepRequestState is set.
				if (!qbw) bS();
				bj();
				Nh();
			}
		}
		
		protected internal override void Nh() {
			// While l is running, the flags and base state are kept for its Trash retry.
			if (keepRequestState) return;
			noContentType = false;
			skipSearchParams = false;
			base.Nh();
		}
		
		protected internal override void NP(XOs response) {
			XOs message = new XOs();
			// Always throws. The message is built as "Server Error [code]" plus the response
			// message when there is one, or a fixed text when the body can't be parsed.
			JC();
			try {
				base.E.W(response.f());
				base.E.Y();
				base.E.k("/json/code");
				message.j("Server Error [%s]", new object[] {JA()});
				if (p("/json/message")) {
					message.k(": %s", new object[] {JA()});
				}
			} catch (System.Exception) {
				message.p("Unable to parse the response error from the received data.");
			}
			// Auth-related codes found anywhere in the message give code 603.
			if (message.bF("unauthorized") || message.bF("invalid_grant") || message.bF("access_denied_insufficient_permissions")) {
				throw new XOr(603, message.f());
			} else if (message.bF("[trashed]")) {
				throw new XOr(702, message.f());
			} else {
				throw new XOr(600, message.f());
			}
		}

		/// <summary>
		/// The Fire methods forward to the owner when it implements Ydn; otherwise the events are
		/// dropped.
		/// </summary>
		public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (events != null) {
				events.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
			}
		}
		
		public void FireMetadataList(string name, string value, int valueType, string schema, string scope, string resourceId) {
			if (events != null) {
				events.FireMetadataList(name, value, valueType, schema, scope, resourceId);
			}
		}
		
		public void FireResourceList(string id, string name, string description, int resourceType, string parentId, string purgeTime, long size, string owner, string etag, string modifiedTime, bool trashed, string versionId) {
			if (events != null) {
				events.FireResourceList(id, name, description, resourceType, parentId, purgeTime, size, owner, etag, modifiedTime, trashed, versionId);
			}
		}
		}
	}
