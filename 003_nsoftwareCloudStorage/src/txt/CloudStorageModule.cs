/*
 * Wraps a cloud file-sharing service's REST API. Each operation method checks its arguments,
 * stores them in fields and calls DoRequest with an operation code. DoRequest clears that code's
 * result fields. BuildUrl, BuildBody and GetHttpMethod then turn the code and the stored fields
 * into a URL, a body and a verb, and SendRequest issues the call. The response is read back into
 * result fields or into the items, links, permissions and users lists, whose entries are also
 * passed to the owning object as events. Uploads and downloads wrap the same request path in a
 * transfer phase, and chunked uploads send one operation 8 request per chunk.
 */
using System;

namespace cs220U
{
	/// <summary>
	/// Inputs and results live in the fields below and stay set between calls until Reset or
	/// ClearResults empties them. A field written by one operation, such as itemId or targetId, is
	/// therefore still present when a later operation reads it without setting it.
	/// </summary>
	class aNx : akM, apq, GzL, GRq
	{
		bool createPermissionNotify;
		bool deleteChildItemsPermanently;
		bool deleteUserCompletely;
		bool forceSync;
		bool includeDeletedItems;
		bool includeExpiredLinks;
		/// <summary>
		/// Offset sent as the skip query value on searches. ParseSearchResults moves it forward
		/// when the service reports partial results, so the next dv call continues where the last
		/// page ended.
		/// </summary>
		int searchSkip;
		int searchPageSize;
		bool isLastChunk;
		int chunkIndex;
		/// <summary>
		/// Position in permissions of the entry that operation 22 sends back as the updated
		/// permission.
		/// </summary>
		int permissionIndex;
		long uploadFileSize;
		long downloadFileSize;
		bool recursivePermission;
		/// <summary>
		/// Settings for new share links. BuildShareBody reads its title, expiration, access level,
		/// view-only flag and download limit, and BuildUrl reads its notify flag for share
		/// creation.
		/// </summary>
		aNV link = new aNV();
		/// <summary>
		/// Template for the access control that operation 21 adds.
		/// </summary>
		aNy permission = new aNy();
		/// <summary>
		/// Extra name/value pairs added through j(name, value). They are sent on every request
		/// except chunk uploads (operation 8).
		/// </summary>
		aet otherQueryParams = new aet();
		aet items = new aet();
		aet links = new aet();
		aet permissions = new aet();
		aet users = new aet();
		GFk permissionNotifyMessage = new GFk();
		Gzw fileData = new Gzw();
		GFk listUsersType = new GFk();
		/// <summary>
		/// Upload target kept for resumable uploads. Only operation 7, which starts a new session,
		/// clears it, so a resumed upload reuses the stored value.
		/// </summary>
		GFk uploadSessionUrl = new GFk();
		GFk accountSubdomain = new GFk();
		Gzw requestBody = new Gzw();
		Gzw chunkData = new Gzw();
		GFk authorization = new GFk();
		GFk chunkUri = new GFk();
		GFk userCompany = new GFk();
		GFk userEmail = new GFk();
		GFk shareSubject = new GFk();
		GFk shareBody = new GFk();
		GFk userFirstName = new GFk();
		GFk itemId = new GFk();
		GFk targetId = new GFk();
		GFk userLastName = new GFk();
		GFk linkId = new GFk();
		GFk shareUri = new GFk();
		GFk userId = new GFk();
		GFk resultId = new GFk();
		GFk folderName = new GFk();
		GFk fileName = new GFk();
		GFk chunkHash = new GFk();
		GFk fileHash = new GFk();
		GFk customMethod = new GFk();
		GFk itemPath = new GFk();
		GFk searchQuery = new GFk();
		GFk customPath = new GFk();
		GFk localFile = new GFk();
		GFN itemIdList = new GFN();
		GFN emailList = new GFN();
		aNs newUser = new aNs();
		apq owner = null;
		akw oauth;
		/// <summary>
		/// The parent receives list and fragment events only if it implements apq; otherwise the
		/// Fire methods drop them. Reset runs last because it reconfigures the oauth helper created
		/// just before it.
		/// </summary>
		public aNx(object parent, object context) : base(parent,context)
		{
			if (parent is apq) owner = (apq)parent;
			oauth = new akw(null, context, this);
			oauth.E("https://secure.sharefile.com/oauth/authorize", "", "");
			Reset();
		}

		/// <summary>
		/// Returns every option to its default: forceSync on, no search page limit (-1), empty
		/// lists and buffers, and the oauth helper pointed back at the authorize endpoint. Called
		/// from the constructor and from iO after the base class resets.
		/// </summary>
		void Reset()
		{
			createPermissionNotify = false;
			deleteChildItemsPermanently = false;
			deleteUserCompletely = false;
			downloadFileSize = 0;
			forceSync = true;
			isLastChunk = false;
			chunkIndex = 0;
			includeDeletedItems = false;
			includeExpiredLinks = false;
			recursivePermission = false;
			searchSkip = 0;
			searchPageSize = -1;
			uploadFileSize = 0;
			wl(1);
			Ux("application/json");
			link.E();
			permissionNotifyMessage.E();
			permission.M();
			newUser.E();
			accountSubdomain.E();
			items.Clear();
			links.Clear();
			listUsersType.E();
			permissions.Clear();
			uploadSessionUrl.E();
			users.Clear();
			userCompany.E();
			userEmail.E();
			shareSubject.E();
			shareBody.E();
			userFirstName.E();
			itemId.E();
			targetId.E();
			userLastName.E();
			linkId.E();
			shareUri.E();
			userId.E();
			resultId.E();
			chunkUri.E();
			folderName.E();
			fileName.E();
			requestBody.v();
			fileData.v();
			chunkData.v();
			chunkHash.E();
			fileHash.E();
			customMethod.E();
			itemPath.E();
			searchQuery.E();
			customPath.E();
			localFile.E();
			authorization.E();
			oauth.E("https://secure.sharefile.com/oauth/authorize", "", "");
			itemIdList.K();
			emailList.K();
		}
		public aNV x()
		{
			return link;
		}
		public void j(aNV value)
		{
			link = value;
		}
		public aNy N()
		{
			return permission;
		}
		public void M(aNy value)
		{
			permission = value;
		}
		public string o()
		{
			return accountSubdomain.M();
		}
		public void v(string value)
		{
			accountSubdomain.f(value);
		}
		/// <summary>
		/// Stores an explicit authorization value and passes it to the base class. While this value
		/// is non-empty, DoRequest stops taking the header from the oauth helper.
		/// </summary>
		public void r(string value)
		{
			authorization.f(value);
			authorization.Aw();
			base.wq(authorization.M());
		}
		public string M()
		{
			return authorization.M();
		}
		public aet r()
		{
			return items;
		}
		public aet p()
		{
			return links;
		}
		public aet v()
		{
			return permissions;
		}
		public aet b()
		{
			return users;
		}
		public aet E()
		{
			return otherQueryParams;
		}
		public string j()
		{
			return uploadSessionUrl.M();
		}
		public void o(string value)
		{
			uploadSessionUrl.f(value);
		}
		public int ad()
		{
			return searchSkip;
		}
		public void C(int value)
		{
			searchSkip = value;
		}
		public int aa()
		{
			return searchPageSize;
		}
		/// <summary>
		/// Example: 0 or -5 throws, -1 turns the limit off, and 25 makes searches send
		/// maxResults=25.
		/// </summary>
		public void I(int value)
		{
			if(value != -1 && value < 1) throw new GFF(202, "Invalid values.");
			searchPageSize = value;
		}
		public byte[] ax()
		{
			return fileData.l();
		}
		public void Q(byte[] value)
		{
			fileData.N(value);
		}
		public aNR aq() {
			return oauth.H();
		}
		public override void iO()
		{
			base.iO();
			Reset();
		}
		/// <summary>
		/// Handles the component's own settings by name. Each branch either returns the current
		/// value (booleans as "True"/"False") or stores a new one and returns an empty string.
		/// Names not listed go to the oauth helper if it accepts them, and otherwise to the base
		/// class. A new LogLevel is given to both the oauth helper and the base class.
		/// </summary>
		protected internal override string Xd(GFB setting)
		{
			if(setting.E("IncludeDeletedItems")) 	
			{
				if(setting.S()) return includeDeletedItems ? "True" : "False"; else
				{
					includeDeletedItems = setting.b();
					return "";
				}
			}
			else if(setting.E("IncludeExpiredLinks")) 	
			{
				if(setting.S()) return includeExpiredLinks ? "True" : "False"; else
				{
					includeExpiredLinks = setting.b();
					return "";
				}
			}
			else if(setting.E("DeleteUserCompletely")) 	
			{
				if(setting.S()) return deleteUserCompletely ? "True" : "False"; else
				{
					deleteUserCompletely = setting.b();
					return "";
				}
			}
			else if(setting.E("ListUsersType")) 	
			{
				if(setting.S()) return listUsersType.M(); else
				{
					listUsersType.f(setting.N());
					return "";
				}
			}
			else if(setting.E("CreatePermissionNotify")) 	
			{
				if(setting.S()) return createPermissionNotify ? "True" : "False"; else
				{
					createPermissionNotify = setting.b();
					return "";
				}
			}
			else if(setting.E("CreatePermissionNotifyMessage")) 	
			{
				if(setting.S()) return permissionNotifyMessage.M(); else
				{
					permissionNotifyMessage.f(setting.N());
					return "";
				}
			}
			else if(setting.E("DeleteChildItemsPermanently")) 	
			{
				if(setting.S()) return deleteChildItemsPermanently ? "True" : "False"; else
				{
					deleteChildItemsPermanently = setting.b();
					return "";
				}
			}
			else if(setting.E("ForceSync")) 	
			{
				if(setting.S()) return forceSync ? "True" : "False"; else
				{
					forceSync = setting.b();
					return "";
				}
			}
			else if(setting.E("SearchPageSize")) 	
			{
				if(setting.S()) return aa().ToString() ?? ""; else
				{
					I(setting.l());
					return "";
				}
			}
			else if(oauth != null && oauth.t(setting)) 	
			{
				return oauth.u(setting);
			}
			else if(setting.E("LogLevel")) 	
			{
				if(setting.S()) return base.Xd(setting); else
				{
					oauth.u(setting);
					return base.Xd(setting);
				}

			}
			else return base.Xd(setting);
		}
		public void j(string name, string value)
		{
			Y(otherQueryParams, name, value, false);
		}
		/// <summary>
		/// Runs the oauth helper with true and copies its result into the base request's
		/// authorization header. DoRequest runs a similar sequence before each request when no
		/// explicit authorization is set.
		/// </summary>
		public void ay()
		{
			oauth.p(true);
			base.r.f(oauth.S());
			base.r.Aw();
			base.wq(base.r.M());
		}
		/// <summary>
		/// Operation 1 posts to Items(id)/Copy with targetid set to destinationId. It returns the
		/// id read from the response, or an empty string if none was found.
		/// </summary>
		public string M(string id, string destinationId)
		{
			string result = "";
			CheckSubdomain();
			Au(id, "Item id must be set before calling this method.");
			itemId.f(id);
			targetId.f(destinationId);
			DoRequest(1);
			result = resultId.M();
			return result;
		}
		/// <summary>
		/// Operation 2 creates a folder under parentId with a JSON body that holds only the name.
		/// parentId may be empty but not null.
		/// </summary>
		public string v(string name, string parentId)
		{
			string result = "";
			CheckSubdomain();
			Au(name, "Folder name must be set before calling this method.");
			if(parentId == null) throw new GFF(202, "Parent id can not be null when calling this method.");
			folderName.f(name);
			itemId.f(parentId);
			DoRequest(2);
			result = resultId.M();
			return result;
		}
		/// <summary>
		/// Operation 10 splits ids on commas into itemIdList, which becomes the Items array of a
		/// Send share without email. The finally block empties the list even when the request
		/// fails. The new link is stored as the only entry of links, without firing an event, and
		/// its URI is returned.
		/// </summary>
		public string f(string ids)
		{
			string result = "";
			CheckSubdomain();
			Au(ids, "ItemIds must be set before calling this method.");
			f(ids, ",", itemIdList);
			try 	
			{
				DoRequest(10);
			}
			finally 	
			{
				itemIdList.K();
			}

			result = shareUri.M();
			return result;
		}
		/// <summary>
		/// Operation 30 works like f(ids) but posts to Shares/Send with the recipient list, subject
		/// and body. In this body the items are plain strings, and subject and body pass through
		/// JsonText.
		/// </summary>
		public string M(string ids, string emails, string subject, string body)
		{
			string result = "";
			CheckSubdomain();
			Au(ids, "ItemIds must be set before calling this method.");
			Au(emails, "Emails must be set before calling this method.");
			Au(subject, "Subject must be set before calling this method.");
			shareSubject.f(subject);
			shareBody.f(body);
			f(ids, ",", itemIdList);
			f(emails, ",", emailList);
			try 	
			{
				DoRequest(30);
			}
			finally 	
			{
				itemIdList.K();
			}

			result = shareUri.M();
			return result;
		}
		/// <summary>
		/// Operation 29 creates a Request share that points at the folder through a Parent object
		/// and returns its URI.
		/// </summary>
		public string p(string folderId)
		{
			string result = "";
			CheckSubdomain();
			Au(folderId, "FolderId must be set before calling this method.");
			targetId.f(folderId);
			DoRequest(29);
			result = shareUri.M();
			return result;
		}
		/// <summary>
		/// Operation 31 posts a Request share to Shares/Request with FolderId, recipients, subject
		/// and body, and returns the share URI.
		/// </summary>
		public string K(string folderId, string emails, string subject, string body)
		{
			string result = "";
			CheckSubdomain();
			Au(folderId, "FolderId must be set before calling this method.");
			Au(emails, "Emails must be set before calling this method.");
			Au(subject, "Subject must be set before calling this method.");
			targetId.f(folderId);
			shareSubject.f(subject);
			shareBody.f(body);
			f(emails, ",", emailList);
			DoRequest(31);
			result = shareUri.M();
			return result;
		}
		/// <summary>
		/// Operation 16 creates a user. company may be empty but not null. The finally block clears
		/// newUser even on failure, and the id read from the response is returned.
		/// </summary>
		public string E(string firstName, string lastName, string email, string company)
		{
			string result = "";
			CheckSubdomain();
			Au(firstName, "FirstName must be set before calling this method.");
			Au(lastName, "LastName must be set before calling this method.");
			Au(email, "Email must be set before calling this method.");
			if(company == null) throw new GFF(202, "Company can not be null when calling this method.");
			newUser.a(firstName);
			newUser.f(lastName);
			newUser.S(email);
			newUser.C(company);
			try 	
			{
				DoRequest(16);
			}
			finally 	
			{
				newUser.E();
			}

			result = resultId.M();
			return result;
		}
		/// <summary>
		/// Operation 21 posts the permission template to the folder's AccessControls. The composite
		/// id is built from these two ids rather than from the template.
		/// </summary>
		public void E(string folderId, string principalId, bool recursive)
		{
			CheckSubdomain();
			Au(folderId, "Folder id must be set before calling this method.");
			Au(principalId, "User id must be set before calling this method.");
			itemId.f(folderId);
			userId.f(principalId);
			recursivePermission = recursive;
			DoRequest(21);
		}
		/// <summary>
		/// Operation 3 sends DELETE to Items(id), with forceSync taken from the ForceSync setting.
		/// </summary>
		public void t(string id)
		{
			CheckSubdomain();
			Au(id, "Item id must be set before calling this method.");
			itemId.f(id);
			DoRequest(3);
		}
		/// <summary>
		/// Operation 33 posts the comma-separated ids as a JSON string array to the parent's
		/// BulkDelete. deletePermanently and forceSync come from the settings.
		/// </summary>
		public void r(string parentId, string ids)
		{
			CheckSubdomain();
			Au(parentId, "Parent Id must be set before calling this method.");
			Au(ids, "Item ids must be set before calling this method.");
			f(ids, ",", itemIdList);
			itemId.f(parentId);
			DoRequest(33);
		}
		public void a(string id)
		{
			CheckSubdomain();
			Au(id, "Link id must be set before calling this method.");
			linkId.f(id);
			DoRequest(11);
		}
		public void o(string folderId, string principalId)
		{
			CheckSubdomain();
			Au(folderId, "Folder id must be set before calling this method.");
			Au(principalId, "User id must be set before calling this method.");
			itemId.f(folderId);
			userId.f(principalId);
			DoRequest(32);
		}
		/// <summary>
		/// Operation 17 deletes the user; the completely flag comes from the DeleteUserCompletely
		/// setting.
		/// </summary>
		public void Z(string id)
		{
			CheckSubdomain();
			Au(id, "Item id must be set before calling this method.");
			userId.f(id);
			DoRequest(17);
		}
		/// <summary>
		/// Downloads in two requests. Operation 28 first reads the item's FileSizeBytes into
		/// downloadFileSize, which is passed on before the transfer. Operation 9 then GETs
		/// Items(id)/Download. qis stays true during the transfer so SendRequest skips its trailing
		/// wv call, and the finally block resets it even if the download fails.
		/// </summary>
		public void dj(string id)
		{
			CheckSubdomain();
			Au(id, "Item id must be set before calling this method.");
			itemId.f(id);
			DoRequest(28);
			Q(true, downloadFileSize);
			wv();
			qis = true;
			try 	
			{
				DoRequest(9);
			}
			finally 	
			{
				wE();
				qis = false;
			}

			v(fileData, true);
		}
		/// <summary>
		/// A value with no '/' is used as an item id (Items(id) with includeDeleted). Any value
		/// containing '/' is used as a path (Items/ByPath with a path parameter). itemId is emptied
		/// first because BuildUrl picks the route from itemId, and a leftover id would hide the
		/// path.
		/// </summary>
		public void dd(string idOrPath)
		{
			CheckSubdomain();
			if(idOrPath == null) throw new GFF(202, "Item id can not be null when calling this method.");
			itemId.E();
			itemPath.E();
			if(idOrPath.IndexOf('/') == -1) {
				itemId.f(idOrPath);
			} else {
				itemPath.f(idOrPath);
			}
			DoRequest(5);
		}
		/// <summary>
		/// Operation 13 reads one link with Settings expanded, so NotifyOnUse is present, and
		/// replaces links with it.
		/// </summary>
		public void dX(string id)
		{
			CheckSubdomain();
			Au(id, "Link id must be set before calling this method.");
			linkId.f(id);
			DoRequest(13);
		}
		/// <summary>
		/// A value with no '@' is used as a user id; otherwise it is an email looked up through
		/// Users with emailaddress. userEmail is emptied before and after the call, so a later
		/// lookup by id does not take the email route.
		/// </summary>
		public void dU(string idOrEmail)
		{
			CheckSubdomain();
			if(idOrEmail == null) throw new GFF(202, "user id or email address can not be null when calling this method.");
			userEmail.E();
			if(idOrEmail.IndexOf('@') == -1) {
				userId.f(idOrEmail);
			} else {
				userEmail.f(idOrEmail);
			}
			try 	
			{
				DoRequest(19);
			}
			finally 	
			{
				userEmail.E();
			}

		}
		/// <summary>
		/// Operation 23 GETs one access control addressed by principal and item, and replaces
		/// permissions with that single entry. Operation 32 in o() deletes the same address.
		/// </summary>
		public void C(string folderId,string principalId)
		{
			CheckSubdomain();
			Au(folderId, "Folder id must be set before calling this method.");
			Au(principalId, "User id must be set before calling this method.");
			itemId.f(folderId);
			userId.f(principalId);
			DoRequest(23);
		}
		/// <summary>
		/// Operation 6 lists the folder's children into items, firing FireItemList for each child.
		/// includeDeleted comes from the settings.
		/// </summary>
		public void dM(string folderId)
		{
			CheckSubdomain();
			itemId.f(folderId);
			DoRequest(6);
		}
		public void aL()
		{
			CheckSubdomain();
			DoRequest(14);
		}
		public void dw(string id)
		{
			CheckSubdomain();
			Au(id, "Link id must be set before calling this method.");
			linkId.f(id);
			DoRequest(15);
		}
		/// <summary>
		/// Operation 24 lists the folder's access controls into permissions; the folder id may be
		/// empty but not null.
		/// </summary>
		public void dn(string folderId)
		{
			CheckSubdomain();
			if(folderId == null) throw new GFF(202, "Folder id can not be null when calling this method.");
			itemId.f(folderId);
			DoRequest(24);
		}
		/// <summary>
		/// Operation 20 reads the address book into users, passing the ListUsersType setting as
		/// type.
		/// </summary>
		public void ak()
		{
			CheckSubdomain();
			DoRequest(20);
		}
		/// <summary>
		/// Operation 27 PATCHes the item with a new Parent and, when newName is given, a new Name,
		/// so the call can move, rename or do both.
		/// </summary>
		public void t(string id,string parentId,string newName)
		{
			CheckSubdomain();
			Au(id, "Item id must be set before calling this method.");
			if(parentId == null) throw new GFF(202, "Parent id can not be null when calling this method.");
			itemId.f(id);
			targetId.f(parentId);
			fileName.f(newName);
			DoRequest(27);
		}
		/// <summary>
		/// Operation 25 searches with the current searchSkip, which a previous partial page may
		/// have advanced.
		/// </summary>
		public void dv(string query)
		{
			CheckSubdomain();
			searchQuery.f(query);
			DoRequest(25);
		}
		/// <summary>
		/// Accepts GET, POST, HEAD, PUT, DELETE and PATCH, maps an empty method to GET and rejects
		/// anything else. path is appended to the API base after the subdomain, and body is sent as
		/// given. After the request, when t() holds, the response text is read again and passed to
		/// AV.
		/// </summary>
		public void W(string method,string path,string body)
		{
			CheckSubdomain();
			if(method == null) throw new GFF(202, "Invalid HTTP Method.");
			if(!(W(method, "GET")!= 0 && W(method, "POST")!= 0 && W(method, "HEAD")!= 0 && W(method, "PUT")!= 0 && W(method, "DELETE")!= 0) || W(method, "PATCH")== 0) 	
			{
				customMethod.f(method);
			}
			else if(W(method, "")== 0)
			{
				customMethod.f("GET");
			}
			else
			{
				throw new GFF(202, "Invalid HTTP Method.");
			}

			if(E(path)== 0) throw new GFF(202, "RequestPath must not be empty.");
			customPath.f(path);
			requestBody.I(body);
			M(false, -1L, false);
			DoRequest(26);
			v(fileData, false);
			if(t())
			{
				GFk response = new GFk();
				ss(response);
				AV(response);
			}

		}
		/// <summary>
		/// Operation 4 PATCHes an item using its cached copy in items, so the id must have been
		/// loaded by an earlier listing or get. CheckInList throws otherwise, which keeps FindItem
		/// in BuildBody from returning null.
		/// </summary>
		public void dr(string id)
		{
			CheckSubdomain();
			CheckInList(id, 4);
			itemId.f(id);
			DoRequest(4);
		}
		/// <summary>
		/// Same rule for links: operation 12 builds its body from the entry found in links.
		/// </summary>
		public void @do(string id)
		{
			CheckSubdomain();
			CheckInList(id, 12);
			linkId.f(id);
			DoRequest(12);
		}
		/// <summary>
		/// Operation 22 sends permissions[index] back as a PATCH. index must be below the count of
		/// the last loaded permission list.
		/// </summary>
		public void I(int index,bool recursive)
		{
			CheckSubdomain();
			if(!(index < permissions.Count)) throw new GFF(202, "Invalid index.");
			recursivePermission = recursive;
			permissionIndex = index;
			DoRequest(22);
		}
		/// <summary>
		/// Operation 18 PATCHes the user. BuildBody checks each of the four fields separately
		/// before writing it, so the body may carry any subset of them.
		/// </summary>
		public void M(string id,string firstName,string lastName,string email,string company)
		{
			CheckSubdomain();
			Au(id, "User id must be set before calling this method.");
			userId.f(id);
			userFirstName.f(firstName);
			userLastName.f(lastName);
			userEmail.f(email);
			userCompany.f(company);
			DoRequest(18);
		}
		/// <summary>
		/// Uploads the data as name into parentId through Upload and returns the id read from the
		/// last upload response.
		/// </summary>
		public string Q(string name,string parentId)
		{
			string result = "";
			CheckSubdomain();
			Au(name, "File name must be set before calling this method.");
			if(parentId == null) throw new GFF(202, "Parent id can not be null when calling this method.");
			fileName.f(name);
			itemId.f(parentId);
			Upload();
			result = resultId.M();
			return result;
		}
		/// <summary>
		/// Parses one item at path, appends it to items and forwards its fields to the owner in
		/// FireItemList's argument order.
		/// </summary>
		void AddItem(string path)
		{
			aNq item = new aNq();
			ParseItem(path, item);
			items.Add(item);
			FireItemList(item.b(), item.l(), item.M(), item.v(), item.S(), item.t(), item.W(), item.N(), item.f(), item.a(), item.j());
		}
		/// <summary>
		/// fireEvent is false when the link comes from creating a share, so only link listings and
		/// single-link gets raise FireLinkList.
		/// </summary>
		void AddLink(string path,bool fireEvent)
		{
			aNV entry = new aNV();
			ParseLink(path, entry);
			links.Add(entry);
			if(fireEvent) FireLinkList(entry.Q(), entry.G(), entry.o(), entry.N(), entry.t(), entry.b(), entry.W(), entry.j(), entry.u(), entry.K(), entry.Y());
		}
		void AddUser(string path)
		{
			aNs user = new aNs();
			ParseUser(path, user);
			users.Add(user);
			FireUserList(user.j(), user.Q(), user.u(), user.t(), user.b(), user.W());
		}
		void AddPermission(string path)
		{
			aNy entry = new aNy();
			ParsePermission(path, entry);
			permissions.Add(entry);
			FirePermissionList(entry.AM(), entry.AK(), entry.K(), entry.E(), entry.I(), entry.u(), entry.Q(), entry.v(), entry.f(), entry.H());
		}
		void AddSearchResult(string path)
		{
			aNq item = new aNq();
			ParseSearchResult(path, item);
			items.Add(item);
			FireItemList(item.b(), item.l(), item.M(), item.v(), item.S(), item.t(), item.W(), item.N(), item.f(), item.a(), item.j());
		}
		void CheckSubdomain()
		{
			Au(accountSubdomain.M(), "AccountSubdomain must be specified before performing this operation.");
		}
		/// <summary>
		/// Only operations 4 and 12 have a list to check, and any other code falls through to the
		/// error. Example: dr("abc") with no item "abc" in items throws Can't find id: "abc" in the
		/// list.
		/// </summary>
		void CheckInList(string id,int operation)
		{
			if(operation == 4) 	
			{
				if(FindItem(id) != null) return;
			}
			else if(operation == 12)
			{
				if(FindLink(id) != null) return;
			}

			GFk message = new GFk();
			message.I("Can't find id: \"%s\" in the list.", new object[] { id });
			throw new GFF(202, message.M());
		}
		/// <summary>
		/// Linear search of items, matching id against the value each item reports as the first
		/// argument of FireItemList.
		/// </summary>
		aNq FindItem(string id)
		{
			if(E(id)== 0) return null;
			for(int index = 0; index < items.Count; index++) 	
			{
				aNq item = (aNq)items[index];
				if(W(id, item.b())== 0) return item;
			}

			return null;
		}
		aNV FindLink(string id)
		{
			if(E(id)== 0) return null;
			for(int index = 0; index < links.Count; index++) 	
			{
				aNV entry = (aNV)links[index];
				if(W(id, entry.Q())== 0) return entry;
			}

			return null;
		}
		/// <summary>
		/// Accepts both the qualified odata.type names read by ParseItem and the short lowercase
		/// ItemType values read by ParseSearchResult. Unrecognised values fall back to 0, the same
		/// code as a file.
		/// </summary>
		int ParseItemType(string value)
		{
			if(W(value, "ShareFile.Api.Models.File")== 0 || W(value, "file")== 0) return 0;
			else if(W(value, "ShareFile.Api.Models.Folder")== 0 || W(value, "folder")== 0) return 1;
			else if(W(value, "ShareFile.Api.Models.Link")== 0 || W(value, "link")== 0) return 2;
			else if(W(value, "ShareFile.Api.Models.Note")== 0 || W(value, "note")== 0) return 3;
			else if(W(value, "ShareFile.Api.Models.SymbolicLink")== 0 || W(value, "symboliclink")== 0) return 4;
			else return 0;
		}
		int ParseShareType(string value)
		{
			if(W(value, "Send")== 0) return 0;
			else if(W(value, "Request")== 0) return 1;
			else return 0;
		}
		/// <summary>
		/// Codes 0 to 3 match the order in which BuildShareBody writes the names back. Unknown text
		/// maps to 0, Anonymous.
		/// </summary>
		int ParseAccessLevel(string value)
		{
			if(W(value, "Anonymous")== 0) return 0;
			else if(W(value, "RequireUserInfo")== 0) return 1;
			else if(W(value, "RequireLoginEmployeesAndClients")== 0) return 2;
			else if(W(value, "RequireLoginEmployeesOnly")== 0) return 3;
			else return 0;
		}
		/// <summary>
		/// base.g selects streamed; the same flag controls canResume and whether Upload sends
		/// chunks.
		/// </summary>
		string UploadMethod()
		{
			if(base.g) return "streamed"; else return "standard";
		}
		void ComputeHash(Gzw data,string path,GFk hash)
		{
			E("md5", path, data, fileData, false, false, hash);
		}
		/// <summary>
		/// Each field is copied only if it is present under path. The parent id is read from the Id
		/// of the nested Parent object.
		/// </summary>
		void ParseItem(string path,aNq item)
		{
			GFk parentPath = new GFk();
			if(f(path, "CreatorFirstName")) 	
			{
				item.b(C());
			}

			if(f(path, "CreatorLastName")) 	
			{
				item.p(C());
			}

			if(f(path, "CreationDate")) 	
			{
				item.S(C());
			}

			if(f(path, "Description")) 	
			{
				item.H(C());
			}

			if(f(path, "ExpirationDate")) 	
			{
				item.M(C());
			}

			if(f(path, "id")) 	
			{
				item.I(C());
			}

			if(f(path, "Name")) 	
			{
				item.G(C());
			}

			if(f(path, "path")) 	
			{
				item.l(C());
			}

			if(f(path, "odata.type")) 	
			{
				item.C(ParseItemType(C()));
			}

			if(f(path, "FileSizeBytes")) 	
			{
				item.t(base.p());
			}

			parentPath.f(path);
			parentPath.M("Parent/");
			if(f(parentPath.M(), "Id"))
			{
				item.o(C());
			}

		}
		/// <summary>
		/// NotifyOnUse sits under Settings, which operations 13 and 14 ask for with
		/// $expand=Settings.
		/// </summary>
		void ParseLink(string path,aNV entry)
		{
			if(f(path, "Id"))
			{
				entry.N(C());
			}

			if(f(path, "Uri"))
			{
				entry.I(C());
			}

			if(f(path, "Title"))
			{
				entry.C(C());
			}

			if(f(path, "ShareType"))
			{
				entry.b(ParseShareType(C()));
			}

			if(f(path, "ShareAccessLevel"))
			{
				entry.x(ParseAccessLevel(C()));
			}

			if(f(path, "CreationDate"))
			{
				entry.E(C());
			}

			if(f(path, "ExpirationDate")) 	
			{
				entry.G(C());
			}

			if(f(path, "IsViewOnly")) 	
			{
				entry.j(S());
			}

			if(f(path, "MaxDownloads")) 	
			{
				entry.D(f());
			}

			if(f(path, "Settings/NotifyOnUse")) 	
			{
				entry.K(S());
			}

			if(f(path, "TotalDownloads")) 	
			{
				entry.t(f());
			}

		}
		/// <summary>
		/// The flags come from named fields. The item and principal ids are both cut from the
		/// single Id value at its '=' and ',' positions. BuildPermissionBody writes that Id in the
		/// form principalid=...,itemid=....
		/// </summary>
		void ParsePermission(string path,aNy entry)
		{
			GFk id = new GFk();
			GFk itemPart = new GFk();
			GFk principalPart = new GFk();
			if(f(path, "CanUpload")) 	
			{
				entry.v(S());
			}

			if(f(path, "CanDownload")) 	
			{
				entry.l(S());
			}

			if(f(path, "CanView")) 	
			{
				entry.o(S());
			}

			if(f(path, "CanDelete")) 	
			{
				entry.N(S());
			}

			if(f(path, "CanManagePermissions")) 	
			{
				entry.Y(S());
			}

			if(f(path, "NotifyOnDownload")) 	
			{
				entry.D(S());
			}

			if(f(path, "NotifyOnUpload")) 	
			{
				entry.I(S());
			}

			if(f(path, "IsOwner")) 	
			{
				entry.C(S());
			}

			ReadPath(path, "Id", id);
			itemPart.f(id.M());
			principalPart.f(id.M());
			principalPart.E(id.wY('=')+1, id.wY(','));
			itemPart.o(id.wD('=')+1);
			entry.f(itemPart.M());
			entry.G(principalPart.M());
		}
		/// <summary>
		/// Search results use different field names (ItemID, DisplayName, Path, ItemType, Size,
		/// ParentID) but fill the same item type. Listings and searches therefore share items and
		/// FireItemList.
		/// </summary>
		void ParseSearchResult(string path,aNq item)
		{
			if(f(path, "CreatorFirstName")) 	
			{
				item.b(C());
			}

			if(f(path, "CreatorLastName")) 	
			{
				item.p(C());
			}

			if(f(path, "CreationDate")) 	
			{
				item.S(C());
			}

			if(f(path, "ItemID")) 	
			{
				item.I(C());
			}

			if(f(path, "DisplayName")) 	
			{
				item.G(C());
			}

			if(f(path, "Path")) 	
			{
				item.l(C());
			}

			if(f(path, "ItemType")) 	
			{
				item.C(ParseItemType(C()));
			}

			if(f(path, "Size")) 	
			{
				item.t(base.p());
			}

			if(f(path, "ParentID")) 	
			{
				item.o(C());
			}

		}
		void ParseUser(string path,aNs user)
		{
			if(f(path, "Id"))
			{
				user.N(C());
			}

			if(f(path, "FirstName")) 	
			{
				user.a(C());
			}

			if(f(path, "LastName")) 	
			{
				user.f(C());
			}

			if(f(path, "Company")) 	
			{
				user.C(C());
			}

			if(f(path, "Email")) 	
			{
				user.S(C());
			}

			if(f(path, "CreatedDate")) 	
			{
				user.v(C());
			}

		}
		/// <summary>
		/// Entries are addressed from 1. With odata.count 3 and path "/json/", the entries read are
		/// "/json/value/[1]/" through "/json/value/[3]/". items is emptied first, so it holds only
		/// this listing.
		/// </summary>
		void ParseItemList(string path)
		{
			items.Clear();
			GFk entryPath = new GFk();
			GFk count = new GFk();
			ReadPath(path, "odata.count", count);
			for(int index = 0; index < count.H(); index++) 	
			{
				entryPath.f(path);
				entryPath.M("value/[");
				entryPath.Y(index + 1);
				entryPath.M("]/");
				AddItem(entryPath.M());
			}

		}
		void ParseLinkList(string path)
		{
			links.Clear();
			GFk entryPath = new GFk();
			GFk count = new GFk();
			ReadPath(path, "odata.count", count);
			for(int index = 0; index < count.H(); index++) 	
			{
				entryPath.f(path);
				entryPath.M("value/[");
				entryPath.Y(index + 1);
				entryPath.M("]/");
				AddLink(entryPath.M(), true);
			}

		}
		void ParsePermissionList(string path)
		{
			permissions.Clear();
			GFk entryPath = new GFk();
			GFk count = new GFk();
			ReadPath(path, "odata.count", count);
			for(int index = 0; index < count.H(); index++) 	
			{
				entryPath.f(path);
				entryPath.M("value/[");
				entryPath.Y(index + 1);
				entryPath.M("]/");
				AddPermission(entryPath.M());
			}

		}
		/// <summary>
		/// The count comes from the Results array, and PartialResults drives paging. Example: with
		/// searchSkip 0 and 50 results marked partial, searchSkip becomes 50 for the next search. A
		/// page not marked partial resets it to 0.
		/// </summary>
		void ParseSearchResults()
		{
			items.Clear();
			GFk entryPath = new GFk();
			b("/json/Results");
			int count = G();
			b("/json/PartialResults");
			if(S()) searchSkip += count; else searchSkip = 0;
			for(int index = 0; index < count; index++) 	
			{
				entryPath.f("/json/");
				entryPath.M("Results/[");
				entryPath.Y(index + 1);
				entryPath.M("]/");
				AddSearchResult(entryPath.M());
			}

		}
		void ParseUserList(string path)
		{
			users.Clear();
			GFk entryPath = new GFk();
			GFk count = new GFk();
			ReadPath(path, "odata.count", count);
			for(int index = 0; index < count.H(); index++) 	
			{
				entryPath.f(path);
				entryPath.M("value/[");
				entryPath.Y(index + 1);
				entryPath.M("]/");
				AddUser(entryPath.M());
			}

		}
		/// <summary>
		/// An upload is resuming when resumable mode is on and qim, the value sent as byteOffset,
		/// is above zero. A resumed upload does not rewrite the temporary file and skips operation
		/// 7, so the stored session URL is reused. The one-shot path sends a single operation 8.
		/// The resumable path computes the file MD5 once and hands size and file to K. Afterwards
		/// the temporary file is deleted and the chunk state is reset.
		/// </summary>
		void Upload()
		{
			bool resuming = base.g && qim > 0L;
			uploadFileSize = PY(fileData);
			bool usesTempFile = false;
			if(uploadFileSize > 0L&& Av()) 	
			{
				if(!resuming) 	
				{
					Pj(localFile);
					N(localFile.M(), true, fileData, base.P);
				}

				usesTempFile = true;
				uploadFileSize = Pu(localFile.M());
			}

			wv();
			qis = true;
			try 	
			{
				if(qim == 0L) 	
				{
					DoRequest(7);
				}

				if(base.g) 	
				{
					if(fileHash.I()== 0) 	
					{
						ComputeHash(null, localFile.M(), fileHash);
					}

					K(uploadFileSize, fileData, localFile.M());
				}
				else
				{
					DoRequest(8);
				}

			}
			finally 	
			{
				if(!base.g) wu();
				qis = false;
			}

			if(usesTempFile) 	
			{
				PQ(localFile.M());
				localFile.E();
			}
			Aq();
			chunkData.v();
			chunkHash.E();
			fileHash.E();
			isLastChunk = false;
			uploadFileSize = 0;
		}
		/// <summary>
		/// For each chunk, the index is the byte offset divided by qih, and the chunk is the last
		/// one when no more than qih bytes remain. Example: with qih 1000, total 2500 and offset
		/// 2000, the index is 2 and 500 ≤ 1000 marks it last, so finish=true and the file hash are
		/// sent. The offset advances only after the request returns.
		/// </summary>
		protected internal override void Oy(Gzw chunk,long totalSize)
		{
			chunkIndex = (int)qim / qih;
			if (!(totalSize - qim > qih))
			{
				isLastChunk = true;
			}

			ComputeHash(chunk, "", chunkHash);
			chunkData.N(chunk.l());
			DoRequest(8);
			qim += chunk.o();
		}
		/// <summary>
		/// Runs before each request, so a failed call leaves the result empty instead of holding
		/// the previous call's value. Operation 7 clears both upload URLs, which is why a resumed
		/// upload must skip it.
		/// </summary>
		void ClearResults(int operation)
		{
			if(operation == 1 || operation == 2 || operation == 8 || operation == 16) 	
			{
				resultId.E();
			}
			else if(operation == 10 || operation == 29 || operation == 30 || operation == 31)
			{
				shareUri.E();
			}
			else if(operation == 7)
			{
				chunkUri.E();
				uploadSessionUrl.E();
			}
			else if(operation == 9)
			{
				fileData.v();
			}
			else if(operation == 28)
			{
				downloadFileSize = 0;
			}
		}
		/// <summary>
		/// Chunk uploads start from the URL the service returned. Other operations start from the
		/// API base with the subdomain placeholder and the extra pairs from otherQueryParams.
		/// Parameters collected in qir are appended at the end, the first after '?' and the rest
		/// after '&amp;'.
		/// </summary>
		void BuildUrl(int operation,GFk url)
		{
			qir.Clear();
			int queryStart = 0;
			if(operation == 8) 	
			{
				if(E(uploadSessionUrl.M())!= 0) 	
				{
					url.f(uploadSessionUrl.M());
				}
				else
				{
					url.f(chunkUri.M());
				}

			}
			else
			{
				url.f("https://[SUBDOMAIN].sf-api.com/sf/v3");
				for(int index = 0; index < otherQueryParams.Count; index++) 	
				{
					Gzo entry = (Gzo)otherQueryParams[index];
					As(entry.b(), entry.p());
				}

			}

			// Only the operation 8 URL can contain '?' here, since the API base does not. Its
			// query is split on '&', each pair at '=', and re-added, so the upload URL's own
			// parameters join fmt, index and the rest. A pair without a value, or one ending in
			// '=', is kept with an empty value.
			queryStart = url.wY('?');
			if(queryStart > -1) 	
			{
				GFN pairs = new GFN();
				f(url.wE(queryStart + 1), "&", pairs);
				url.E(0, queryStart);
				GFk name = new GFk();
				GFk value = new GFk();
				for(int index = 0; index < pairs.M(); index++) 	
				{
					name.f(pairs.E(index));
					int separator = name.wY('=');
					if(separator > 0 && separator < name.I()- 1) 	
					{
						value.f(name.wE(separator + 1));
					}
					else
					{
						value.E();
					}

					name.E(0, separator);
					As(name.M(), value.M());
				}

			}

			if(operation == 1) 	
			{
				url.M("/Items([ITEMID])/Copy");
				As("targetid", targetId.M());
			}
			else if(operation == 2)
			{
				url.M("/Items([ITEMID])/Folder");
			}
			else if(operation == 3 || operation == 4)
			{
				url.M("/Items([ITEMID])");
				As("forceSync", forceSync ? "true" : "false");
			}
			else if(operation == 5)
			{
				if(itemId.I()!= 0) 	
				{
					url.M("/Items([ITEMID])");
					As("includeDeleted", includeDeletedItems ? "true" : "false");
				}
				else
				{
					url.M("/Items/ByPath");
					As("path", itemPath.M());
				}

			}
			else if(operation == 6)
			{
				url.M("/Items([ITEMID])/Children");
				As("includeDeleted", includeDeletedItems ? "true" : "false");
			}
			else if(operation == 7)
			{
				url.M("/Items([ITEMID])/Upload");
				As("method", UploadMethod());
				As("canResume", base.g ? "true" : "false");
				As("fileName", fileName.M());
				AB("fileSize", uploadFileSize);
				As("raw", "true");
				As("overwrite", base.O ? "true" : "false");
			}
			else if(operation == 8)
			{
				As("fmt", "json");
				if(base.g) 	
				{
					AK("index", chunkIndex);
					AB("byteOffset", qim);
					As("hash", chunkHash.M());
					As("finish", isLastChunk ? "true" : "false");
					AE("filehash", isLastChunk ? fileHash.M() : "");
				}

			}
			else if(operation == 9)
			{
				url.M("/Items([ITEMID])/Download");
			}
			else if(operation == 10 || operation == 29)
			{
				url.M("/Shares");
				As("notify", link.Y() ? "true" : "false");
			}
			else if(operation == 13)
			{
				url.M("/Shares([LINKID])");
				As("includeExpired", includeExpiredLinks ? "true" : "false");
				As("$expand", "Settings");
			}
			else if(operation == 11)
			{
				url.M("/Shares([LINKID])");
			}
			else if(operation == 14)
			{
				url.M("/Shares");
				As("includeExpired", includeExpiredLinks ? "true" : "false");
				As("$expand", "Settings");
			}
			else if(operation == 15)
			{
				url.M("/Shares([LINKID])/items");
			}
			else if(operation == 12)
			{
				url.M("/Shares([LINKID])");
			}
			else if(operation == 16)
			{
				url.M("/Users");
			}
			else if(operation == 17)
			{
				url.M("/Users([USERID])");
				As("completely", deleteUserCompletely ? "true" : "false");
			}
			else if(operation == 18)
			{
				url.M("/Users([USERID])");
			}
			else if(operation == 19)
			{
				if(E(userEmail.M())== 0) 	
				{
					url.M("/Users([USERID])");
				}
				else
				{
					url.M("/Users");
					As("emailaddress", userEmail.M());
				}

			}
			else if(operation == 20)
			{
				url.M("/Accounts/AddressBook");
				AE("type", listUsersType.M());
			}
			else if(operation == 21 || operation == 22)
			{
				url.M("/Items([ITEMID])/AccessControls");
				As("recursive", recursivePermission ? "true" : "false");
			}
			else if(operation == 23 || operation == 32)
			{
				url.M("/AccessControls(principalid=[USERID],itemid=[ITEMID])");
			}
			else if(operation == 24)
			{
				url.M("/Items([ITEMID])/AccessControls");
			}
			else if(operation == 25)
			{
				url.M("/Items/Search");
				As("query", searchQuery.M());
				AK("skip", searchSkip);
				// maxResults is sent only when the page size is above zero, so the default -1
				// leaves the page size to the service.
				if(searchPageSize > 0) AK("maxResults", searchPageSize);
			}
			else if(operation == 26)
			{
				url.M(customPath.M());
			}
			else if(operation == 27)
			{
				url.M("/Items([ITEMID])");
			}
			else if(operation == 28)
			{
				url.M("/Items([ITEMID])");
			}
			else if(operation == 30)
			{
				url.M("/Shares/Send");
				As("notify", link.Y() ? "true" : "false");
			}
			else if(operation == 31)
			{
				url.M("/Shares/Request");
				As("notify", link.Y() ? "true" : "false");
			}
			else if(operation == 33)
			{
				url.M("/Items([ITEMID])/BulkDelete");
				As("deletePermanently", deleteChildItemsPermanently ? "true" : "false");
				As("forceSync", forceSync ? "true" : "false");
			}

			// Placeholders are filled after the route is chosen, so a route containing [ITEMID]
			// takes whatever itemId holds at that moment, even a value left from an earlier call.
			url.N("[SUBDOMAIN]", accountSubdomain.M());
			url.N("[ITEMID]", itemId.M());
			url.N("[LINKID]", linkId.M());
			url.N("[USERID]", userId.M());
			for(int index = 0; index < qir.Count; index++) 	
			{
				Gzo entry = (Gzo)qir[index];
				url.N(index > 0 ? '&' : '?');
				url.wA(entry.b());
				url.N('=');
				if(operation == 8) 	
				{
					url.M(entry.p());
				}
				else
				{
					url.wA(entry.p());
				}

			}

		}
		/// <summary>
		/// Every operation sets a body, an empty one when nothing else applies. Most JSON is built
		/// as text, and only the share subject and body are escaped through JsonText.
		/// </summary>
		void BuildBody(int operation)
		{
			GFk body = new GFk();
			aNq item;
			aNV entry;
			aNy access;
			item = null;
			entry = null;
			access = null;
			if(operation == 2) 	
			{
				body.M("{\r\n");
				body.M("\"name\":\"");
				body.M(folderName.M());
				body.M("\"\r\n}");
				UC(pae.ig(body.M()));
			}
			else if(operation == 33)
			{
				body.M("[");
				for(int index = 0; index< itemIdList.M(); index++) 	
				{
					body.M("\"");
					body.M(itemIdList.E(index));
					body.M("\"");
					if(!(index == itemIdList.M()- 1)) 	
					{
						body.M(",");
					}

				}
				body.M("]");

				UC(pae.ig(body.M()));
			}
			else if(operation == 8)
			{
				// The chunk body is loaded here, which is why BuildBody must run before
				// SendRequest for operation 8.
				LoadChunk(uploadFileSize, localFile.M());
				if(requestBody.o()> 0) UC(requestBody.l());
			}
			else if(operation == 4)
			{
				item = FindItem(itemId.M());
				body.M("{\r\n");
				body.M("\"Name\":\"");
				body.M(item.l());
				body.M("\",\r\n\"Description\":\"");
				body.M(item.N());
				body.M("\",\r\n\"ExpirationDate\":\"");
				body.M(item.f());
				body.M("\",\r\n\"Parent\":{\r\n \"Id\":\"");
				body.M(item.W());
				body.M("\"\r\n}\r\n}");
				UC(pae.ig(body.M()));
			}
			else if(operation == 10)
			{
				entry = link;
				BuildShareBody(0, false, entry);
				if(requestBody.o()> 0) UC(requestBody.l());
			}
			else if(operation == 30)
			{
				entry = link;
				BuildShareBody(0, true, entry);
				if(requestBody.o()> 0) UC(requestBody.l());
			}
			else if(operation == 29)
			{
				entry = link;
				BuildShareBody(1, false, entry);
				if(requestBody.o()> 0) UC(requestBody.l());
			}
			else if(operation == 31)
			{
				entry = link;
				BuildShareBody(1, true, entry);
				if(requestBody.o()> 0) UC(requestBody.l());
			}
			else if(operation == 12)
			{
				entry = FindLink(linkId.M());
				body.M("{\r\n");
				body.M("\"Title\":\"");
				body.M(entry.G());
				body.M("\",\r\n\"ShareAccessLevel\":\"");
				body.Y(entry.t());
				body.M("\",\r\n\"ExpirationDate\":\"");
				body.M(entry.b());
				body.M("\",\r\n\"IsViewOnly\":\"");
				body.M(entry.j() ? "true" : "false");
				body.M("\",\r\n\"NotifyOnUse\":\"");
				body.M(entry.Y() ? "true" : "false");
				body.M("\",\r\n\"MaxDownloads\":\"");
				body.Y(entry.u());
				body.M("\"\r\n}");
				UC(pae.ig(body.M()));
			}
			else if(operation == 16)
			{
				body.Y("{\r\n\"FirstName\":\"%s\",\r\n\"LastName\":\"%s\",\r\n\"Email\":\"%s\",\r\n\"Company\":\"%s\"}", new object[] { newUser.Q(), newUser.u(), newUser.b(), newUser.t() });
				UC(pae.ig(body.M()));
			}
			else if(operation == 18)
			{
				base.b();
				qyb.UU();
				if(userFirstName.I()!= 0) base.M("FirstName", userFirstName.M());
				if(userLastName.I()!= 0) base.M("LastName", userLastName.M());
				if(userEmail.I()!= 0) base.M("Email", userEmail.M());
				if(userCompany.I()!= 0) base.M("Company", userCompany.M());
				qyb.Uw();
				body.M(qyb.p());
				UC(pae.ig(body.M()));
			}
			else if(operation == 21)
			{
				// Adding (21) uses the template with the current itemId and userId. Updating (22)
				// sends a stored entry with its own ids.
				access = permission;
				BuildPermissionBody(body, access, true);
				UC(pae.ig(body.M()));
			}
			else if(operation == 22)
			{
				access = (aNy)permissions[permissionIndex];
				BuildPermissionBody(body, access, false);
				UC(pae.ig(body.M()));
			}
			else if(operation == 26)
			{
				if(requestBody.o()> 0) UC(requestBody.l());
			}
			else if(operation == 27)
			{
				body.M("{\r\n");
				if(fileName.I()> 0) 	
				{
					body.M("\"Name\":\"");
					body.M(fileName.M());
					body.M("\",");
				}

				body.M("\r\n\"Parent\":{\r\n \"Id\":\"");
				body.M(targetId.M());
				body.M("\"\r\n}\r\n}");
				UC(pae.ig(body.M()));
			}
			else
			{
				UC(pae.ig(body.M()));
			}

		}
		/// <summary>
		/// Codes not listed fall back to GET. Operation 26 uses the verb already checked in W.
		/// </summary>
		void GetHttpMethod(int operation,GFk method)
		{
			if(operation == 1) 	
			{
				method.f("POST");
			}
			else if(operation == 2)
			{
				method.f("POST");
			}
			else if(operation == 3)
			{
				method.f("DELETE");
			}
			else if(operation == 4)
			{
				method.f("PATCH");
			}
			else if(operation == 5)
			{
				method.f("GET");
			}
			else if(operation == 6)
			{
				method.f("GET");
			}
			else if(operation == 7)
			{
				method.f("POST");
			}
			else if(operation == 8)
			{
				method.f("POST");
			}
			else if(operation == 9)
			{
				method.f("GET");
			}
			else if(operation == 10)
			{
				method.f("POST");
			}
			else if(operation == 13)
			{
				method.f("GET");
			}
			else if(operation == 11)
			{
				method.f("DELETE");
			}
			else if(operation == 12)
			{
				method.f("PATCH");
			}
			else if(operation == 14)
			{
				method.f("GET");
			}
			else if(operation == 15)
			{
				method.f("GET");
			}
			else if(operation == 16)
			{
				method.f("POST");
			}
			else if(operation == 17)
			{
				method.f("DELETE");
			}
			else if(operation == 18)
			{
				method.f("PATCH");
			}
			else if(operation == 19)
			{
				method.f("GET");
			}
			else if(operation == 20)
			{
				method.f("GET");
			}
			else if(operation == 21)
			{
				method.f("POST");
			}
			else if(operation == 22)
			{
				method.f("PATCH");
			}
			else if(operation == 23)
			{
				method.f("GET");
			}
			else if(operation == 32)
			{
				method.f("DELETE");
			}
			else if(operation == 24)
			{
				method.f("GET");
			}
			else if(operation == 25)
			{
				method.f("GET");
			}
			else if(operation == 26)
			{
				method.f(customMethod.M());
			}
			else if(operation == 27)
			{
				method.f("PATCH");
			}
			else if(operation == 28)
			{
				method.f("GET");
			}
			else if(operation == 29)
			{
				method.f("POST");
			}
			else if(operation == 30)
			{
				method.f("POST");
			}
			else if(operation == 31)
			{
				method.f("POST");
			}
			else if(operation == 33)
			{
				method.f("POST");
			}
			else
			{
				method.f("GET");
			}
		}
		/// <summary>
		/// PATCH goes through the PUT call G after "PATCH" is passed to wx, and the finally block
		/// passes an empty string to wx on every path. When a request fails, a message built from
		/// the response becomes a new error with code 600; if no text results, the original error
		/// is rethrown. A JSON response is passed to AV, and wv is skipped while qis is set for a
		/// transfer.
		/// </summary>
		void SendRequest(GFk method,string url)
		{
			GFk contentType = new GFk();
			GFk response = new GFk();
			try 	
			{
				if(method.Z("GET")) ((Gya)this).H(url); else if(method.Z("POST")) I(url); else if(method.Z("PUT")) this.G(url); else if(method.Z("DELETE")) S(url); else if(method.Z("HEAD")) 	
				{
					((Gya)this).M(url);
				}
				else if(method.Z("PATCH"))
				{
					wx("PATCH");
					this.G(url);
				}

			}
			catch(GFF ex)
			{
				GFk message = new GFk();
				I();
				ss(response);
				if(response.I()!= 0) 	
				{
					if(contentType.wh("application/json"))
					{
						qyc.E(response.M());
						qyc.Un();
						GFk code = new GFk();
						qyc.G("/json/code");
						code.f(qyc.t());
						if(code.I()> 0) 	
						{
							message.f(code.M());
							message.N(':');
						}

						code.E();
						qyc.G("/json/message");
						message.M(qyc.t());
					}
					else
					{
						message.f(response.M());
					}

				}

				if(message.I() == 0) 	
				{
					throw(ex);
				}
				else
				{
					throw new GFF(600, message.M());
				}

			}
			finally 	
			{
				wx("");
			}
			contentType.f(sA());
			if(contentType.wh("application/json")) 	
			{
				ss(response);
				AV(response);
			}

			if(!qis) wv();
			wQ();
		}
		/// <summary>
		/// A chunk already handed over by Oy is sent as it is. Otherwise the local file is loaded
		/// whole, and requestBody stays empty if loading fails.
		/// </summary>
		void LoadChunk(long size,string path)
		{
			requestBody.v();
			if(chunkData.o()> 0) 	
			{
				requestBody.N(chunkData.l());
			}
			else
			{
				PZ(size);
				bool loaded = Po(path);
				if(loaded) 	
				{
					requestBody.N(fileData.l());
				}

			}

		}
		/// <summary>
		/// Separators are written with each entry and the closing bracket with the last one. Email
		/// shares get "Items":["a","b"], and other shares get "Items":[{"Id":"a"},{"Id":"b"}].
		/// Title and ExpirationDate appear only when set, and access codes 0–3 become the names
		/// ParseAccessLevel reads.
		/// </summary>
		void BuildShareBody(int shareType,bool sendEmail,aNV entry)
		{
			requestBody.v();
			requestBody.K("{\r\n");
			requestBody.K("\"ShareType\":\"");
			requestBody.K(shareType == 0 ? "Send" : "Request");
			requestBody.K("\",\r\n");
			if(shareType == 0) 	
			{
				requestBody.K("\"Items\":[");
				for(int index = 0; index < itemIdList.M(); index++) 	
				{
					requestBody.K(sendEmail ? "\"" : "{\"Id\":\"");
					requestBody.K(itemIdList.E(index));
					if(!(index == itemIdList.M()- 1)) 	
					{
						requestBody.K(sendEmail ? "\"," : "\"},\r\n");
					}
					else
					{
						requestBody.K(sendEmail ? "\"],\r\n" : "\"}],\r\n");
					}

				}

			}
			else if(shareType == 1)
			{
				if(sendEmail) 	
				{
					requestBody.K("\"FolderId\":\"");
					requestBody.K(targetId.M());
					requestBody.K("\",\r\n");
				}
				else
				{
					requestBody.K("\"Parent\":{\"Id\":\"");
					requestBody.K(targetId.M());
					requestBody.K("\"},\r\n");
				}

			}

			if(sendEmail) 	
			{
				requestBody.K("\"Emails\":[");
				for(int index = 0; index < emailList.M(); index++) 	
				{
					requestBody.K("\"");
					requestBody.K(emailList.E(index));
					requestBody.K("\"");
					if(!(index == emailList.M()- 1)) 	
					{
						requestBody.K(",");
					}
					else
					{
						requestBody.K("],\r\n");
					}

				}

				requestBody.K("\"Subject\":\"");
				requestBody.K(JsonText(shareSubject.M()));
				requestBody.K("\",\r\n\"Body\":\"");
				requestBody.K(JsonText(shareBody.M()));
				requestBody.K("\",\r\n");
			}

			if(E(entry.G())!= 0) 	
			{
				requestBody.K("\"Title\":\"");
				requestBody.K(entry.G());
				requestBody.K("\",\r\n");
			}

			if(E(entry.b())!= 0) 	
			{
				requestBody.K("\"ExpirationDate\":\"");
				requestBody.K(entry.b());
				requestBody.K("\",\r\n");
			}

			requestBody.K("\"ShareAccessLevel\":\"");
			switch(entry.t()) {
			case 0:
				requestBody.K("Anonymous");
				break;
			case 1:
				requestBody.K("RequireUserInfo");
				break;
			case 2:
				requestBody.K("RequireLoginEmployeesAndClients");
				break;
			case 3:
				requestBody.K("RequireLoginEmployeesOnly");
				break;
			}

			requestBody.K("\",\r\n");
			if(entry.j()) 	
			{
				requestBody.K("\"ShareAccessRight\":{\"ShareAccessRightType\":\"ViewOnline\"},\r\n");
			}

			requestBody.K("\"MaxDownloads\":\"");
			requestBody.C(entry.u());
			requestBody.K("\"\r\n}");
		}
		/// <summary>
		/// Backslashes are doubled first so the escapes added afterwards are not doubled again.
		/// Example: a"b followed by a newline becomes a\"b\n. Null becomes an empty string.
		/// </summary>
		static string JsonText(string value)
		{
			return value == null ? "" : value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
		}
		/// <summary>
		/// One principal id fills both Principal.Id and the principalid part of the composite Id.
		/// With useCurrentIds the ids come from userId and itemId; otherwise they come from the
		/// stored entry. A Message property is added only when CreatePermissionNotify is on.
		/// </summary>
		void BuildPermissionBody(GFk body,aNy access,bool useCurrentIds)
		{
			body.E();
			body.Y("{\r\n\"Principal\":{\"Id\":\"%s\"},\r\n\"Id\":\"principalid=%s,itemid=%s\",\r\n", new object[] { useCurrentIds ? userId.M() : access.AK(), useCurrentIds ? userId.M() : access.AK(), useCurrentIds ? itemId.M() : access.AM() });
			body.Y("\"CanUpload\":\"%s\",\r\n\"CanDownload\":\"%s\",\r\n\"CanView\":\"%s\",\r\n\"CanDelete\":\"%s\",\r\n\"CanManagePermissions\":\"%s\"", new object[] { access.u() ? "true" : "false", access.E() ? "true" : "false", access.Q() ? "true" : "false", access.K() ? "true" : "false", access.I() ? "true" : "false" });
			body.Y(",\r\n\"NotifyOnUpload\":\"%s\",\r\n\"NotifyOnDownload\":\"%s\"", new object[] { access.H() ? "true" : "false", access.f() ? "true" : "false" });
			if(createPermissionNotify) 	
			{
				body.M(",\r\n\"Message\":\"");
				body.M(permissionNotifyMessage.M());
				body.M("\"");
			}

			body.M("}");
		}
		void ReadPath(string basePath,string name,GFk value)
		{
			GFk fullPath = new GFk();
			fullPath.M(basePath);
			fullPath.M(name);
			ReadValue(fullPath.M(), value);
		}
		/// <summary>
		/// value is emptied first, so a field missing from the response leaves it empty rather than
		/// holding an older value.
		/// </summary>
		void ReadValue(string path,GFk value)
		{
			value.E();
			if(M(path)) 	
			{
				value.f(C());
			}

		}
		/// <summary>
		/// When oauth.b() holds and no explicit authorization is set, the header is refreshed from
		/// the oauth helper before the request. The steps then run in a fixed order: clear, URL,
		/// body, verb, send, parse. Parsing reads the response that SendRequest left behind. Aq is
		/// not called here for operations 8 and 9; Upload calls it once after all chunks.
		/// </summary>
		void DoRequest(int operation)
		{
			GFk url = new GFk();
			GFk method = new GFk();
			if(oauth.b()&& authorization.I()== 0) 	
			{
				if(oauth.p()) oauth.p(false);
				base.r.f(oauth.S());
				base.r.Aw();
				base.wq(base.r.M());
			}

			ClearResults(operation);
			BuildUrl(operation, url);
			BuildBody(operation);
			GetHttpMethod(operation, method);
			SendRequest(method, url.M());
			if(operation == 1) 	
			{
				ReadValue("/json/id", resultId);
			}
			else if(operation == 2)
			{
				ReadValue("/json/id", resultId);
			}
			else if(operation == 5)
			{
				items.Clear();
				AddItem("/json/");
			}
			else if(operation == 6)
			{
				ParseItemList("/json/");
			}
			else if(operation == 7)
			{
				ReadValue("/json/ChunkUri", chunkUri);
				if(base.g) ReadValue("/json/ChunkUri", uploadSessionUrl);
			}
			else if(operation == 8)
			{
				ReadValue("/json/value/[1]/id", resultId);
			}
			else if(operation == 10 || operation == 29 || operation == 30 || operation == 31)
			{
				links.Clear();
				AddLink("/json/", false);
				ReadValue("/json/Uri", shareUri);
			}
			else if(operation == 13)
			{
				links.Clear();
				AddLink("/json/", true);
			}
			else if(operation == 14)
			{
				ParseLinkList("/json/");
			}
			else if(operation == 15)
			{
				ParseItemList("/json/");
			}
			else if(operation == 16)
			{
				ReadValue("/json/id", resultId);
			}
			else if(operation == 19)
			{
				users.Clear();
				AddUser("/json/");
			}
			else if(operation == 20)
			{
				ParseUserList("/json/");
			}
			else if(operation == 23)
			{
				permissions.Clear();
				AddPermission("/json/");
			}
			else if(operation == 24)
			{
				ParsePermissionList("/json/");
			}
			else if(operation == 25)
			{
				ParseSearchResults();
			}
			else if(operation == 28)
			{
				// The size is read into base.r and then converted to the number stored in
				// downloadFileSize.
				ReadValue("/json/FileSizeBytes", base.r);
				downloadFileSize = base.r.AX();
			}

			if(operation != 9 && operation != 8) Aq();
		}
		protected internal override void ce(string name,int index,byte[] data,int length,bool last)
		{
		}
		protected internal override void AB(GFk value)
		{
		}
		/// <summary>
		/// Each Fire method below forwards to owner when the parent implemented apq, and does
		/// nothing otherwise.
		/// </summary>
		public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] cancel)
		{
			if(owner != null) 	
			{
				owner.FireFragmentComplete(fragmentNumber, fragmentCount, cancel);
			}

		}
		public void FireItemList(string itemId, string name, string path, string creatorFirstName, string creatorLastName, int itemType, string parentId, string description, string expirationDate, string creationDate, long size)
		{
			if(owner != null) 	
			{
				owner.FireItemList(itemId, name, path, creatorFirstName, creatorLastName, itemType, parentId, description, expirationDate, creationDate, size);
			}

		}
		public void FireLinkList(string linkId, string title, string uri, int shareType, int accessLevel, string expirationDate, string creationDate, bool viewOnly, int maxDownloads, int totalDownloads, bool notifyOnUse)
		{
			if(owner != null) 	
			{
				owner.FireLinkList(linkId, title, uri, shareType, accessLevel, expirationDate, creationDate, viewOnly, maxDownloads, totalDownloads, notifyOnUse);
			}

		}
		public void FirePermissionList(string itemId, string userId, bool canDelete, bool canDownload, bool canManagePermissions, bool canUpload, bool canView, bool isOwner, bool notifyOnDownload, bool notifyOnUpload)
		{
			if(owner != null) 	
			{
				owner.FirePermissionList(itemId, userId, canDelete, canDownload, canManagePermissions, canUpload, canView, isOwner, notifyOnDownload, notifyOnUpload);
			}

		}
		public void FireUserList(string userId, string firstName, string lastName, string company, string email, string createdDate)
		{
			if(owner != null) 	
			{
				owner.FireUserList(userId, firstName, lastName, company, email, createdDate);
			}

		}
	}

}
