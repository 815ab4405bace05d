using System;
using System.IO;
using System.Text;
using System.Xml;

namespace BlobStorage {
	// The S3 REST engine the S3-style components' engines derive from: bucket, object, multipart, version,
	// ACL and presigned-link requests, signed with AWS Signature Version 4 and sent through
	// the HTTP transport (TransferEngine2/HttpComponent). Results come back in the bucket, object, part and
	// metadata lists and through the list events.
	internal abstract class EngineBase<TBucket, TObject, TPart> : TransferEngine2
		where TBucket : CredentialArgs
		where TObject : TransferArgs
		where TPart : ObjectArgs {
		protected internal TextBuffer Bucket = new TextBuffer();
		private int serviceProvider;
		private string accessKey = "";
		private string secretKey = "";
		private string region = "";
		private string customUrl = "";
		private string accessToken = "";
		private string projectId = "";
		private int accessPolicy = 0;
		private string contentDisposition = "";
		private string contentType = "";
		private byte[] objectData = new byte[0];
		private string objectDelimiter = "";
		private string objectMarker = "";
		private string objectPrefix = "";
		private string otherHeaders = "";
		private string partMarker = "";
		private string versionId = "";
		private string versionMarker = "";
		private bool versioningEnabled = false;
		private bool useSsl = true;
		private bool useVirtualHosting = true;
		private string sessionToken = "";
		private string storageClass = "";
		private bool useServerSideEncryption = false;
		private long simpleUploadLimit = 268435456L;
		private string fragmentObjectName = "";
		private string fragmentUploadId = "";
		private ObjectList2 metadata = new ObjectList2();
		private ObjectList2 queryParams = new ObjectList2();
		private IBucketListEvents listEvents = null;

		protected EngineBase(object o, object o2, int provider) : base(o, o2) {
			serviceProvider = provider;
			if(o is IBucketListEvents) listEvents = (IBucketListEvents)o;
		}

		protected internal abstract TBucket CreateBucketInfo();

		protected internal abstract TObject CreateObjectInfo();

		protected internal abstract TPart CreatePartInfo();

		protected internal abstract ObjectList2 GetFolderList();

		protected internal abstract ObjectList2 GetObjectList();

		protected internal abstract ObjectList2 GetPartList();

		/******* Events (the engines relay them to their component) *******/

		public virtual void FireBucketEntry(string bucketName, string creationDate, string ownerId, string ownerName) {
			if(listEvents != null) listEvents.FireBucketList(bucketName, creationDate, ownerId, ownerName);
		}

		public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
		}

		public virtual void FireMetadataEntry(string name, string value) {
			if(listEvents != null) listEvents.FireMetadataList(name, value);
		}

		public virtual void FireObjectEntry(string bucketName, string objectName, string lastModified, long size, string eTag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
			if(listEvents != null) listEvents.FireObjectList(bucketName, objectName, lastModified, size, eTag, ownerId, ownerName, uploadId, versionId, latestVersion, deleted);
		}

		public virtual void FirePartEntry(int partNumber, string objectName, string lastModified, long size, string eTag, string ownerId, string ownerName) {
		}

		public virtual void FirePrefixEntry(string bucketName, string prefix) {
			if(listEvents != null) listEvents.FirePrefixList(bucketName, prefix);
		}

		/******* Settings *******/

		public virtual void SetAccessToken(string str) {
			accessToken = str ?? "";
		}

		public virtual string GetAccessToken() {
			return accessToken;
		}

		public string GetProjectId() {
			return projectId;
		}

		public void SetProjectId(string str) {
			projectId = str ?? "";
		}

		public int GetServiceProvider() {
			return serviceProvider;
		}

		public void SetServiceProvider(int num) {
			if(num < 0 || (num > 12 && num != 255)) throw new MailProtocolException(202, "Invalid service provider.");
			serviceProvider = num;
		}

		protected internal override string HandleProperty(ConfigEntry name) {
			return GetConfigValue(name);
		}

		protected internal virtual string GetConfigValue(ConfigEntry name) {
			if(name.NameEquals("URL")) {
				if(name.IsFlag()) return customUrl;
				customUrl = name.GetValue().TrimEnd('/');
			}
			else if(name.NameEquals("SessionToken")) {
				if(name.IsFlag()) return sessionToken;
				sessionToken = name.GetValue();
			}
			else if(name.NameEquals("StorageClass")) {
				if(name.IsFlag()) return storageClass;
				storageClass = name.GetValue();
			}
			else if(name.NameEquals("UseServerSideEncryption")) {
				if(name.IsFlag()) return useServerSideEncryption ? "True" : "False";
				useServerSideEncryption = name.AsBool();
			}
			else if(name.NameEquals("SimpleUploadLimit")) {
				if(name.IsFlag()) return simpleUploadLimit.ToString();
				if(name.AsLong() < -1L || name.AsLong() > 5368709120L) throw new MailProtocolException(202, "Invalid SimpleUploadLimit value.");
				simpleUploadLimit = name.AsLong();
			}
			else {
				return base.HandleProperty(name);
			}
			return "";
		}

		public override void Reset() {
			base.Reset();
			Bucket.o();
			accessKey = ""; secretKey = ""; region = "us-east-1"; customUrl = "";
			accessPolicy = 0; contentDisposition = ""; contentType = ""; objectData = new byte[0];
			objectDelimiter = ""; objectMarker = ""; objectPrefix = ""; otherHeaders = ""; partMarker = "";
			versionId = ""; versionMarker = ""; versioningEnabled = false; useSsl = true; useVirtualHosting = true;
			metadata.Clear(); queryParams.Clear();
			sessionToken = ""; storageClass = ""; useServerSideEncryption = false; simpleUploadLimit = 268435456L;
			GetFolderList().Clear(); GetObjectList().Clear(); GetPartList().Clear();
		}

		/******* Requests *******/

		// Clears the query parameters and headers of the previous request.
		protected internal void PrepareRequest() {
			ExtraHeaders.Clear();
			RequestHeaders.Clear();
		}

		// The service's host for the provider and region (the URL config setting overrides it).
		protected internal string GetServiceHost() {
			string r = region.Length > 0 ? region : "us-east-1";
			switch(serviceProvider) {
				case 0: return r == "us-east-1" ? "s3.amazonaws.com" : "s3." + r + ".amazonaws.com";
				case 1: return r + ".digitaloceanspaces.com";
				case 2: return "storage.googleapis.com";
				case 3: return "s3." + r + ".wasabisys.com";
				case 4: return "s3." + r + ".backblazeb2.com";
				case 5: return "obs." + r + ".myhuaweicloud.com";
				case 6: return "oss-" + r + ".aliyuncs.com";
				case 7: return "s3." + r + ".cloud-object-storage.appdomain.cloud";
				case 8: return projectId + ".compat.objectstorage." + r + ".oraclecloud.com";
				case 9: return r + ".linodeobjects.com";
				case 10: return projectId + ".r2.cloudflarestorage.com";
				case 11: return "s3." + r + ".lyvecloud.seagate.com";
				case 12: return "s3-standard.oortech.com";
				default:
					throw new MailProtocolException(202, "The URL config setting must be set for a custom service provider.");
			}
		}

		// Writes the request URL (without its query) for the bucket and object into result.
		protected internal void BuildRequestUrl(string bucket, string objectName, TextBuffer result) {
			string scheme = useSsl ? "https://" : "http://";
			string host;
			if(customUrl.Length > 0) {
				int sep = customUrl.IndexOf("://");
				if(sep > 0) {
					scheme = customUrl.Substring(0, sep + 3);
					host = customUrl.Substring(sep + 3);
				}
				else host = customUrl;
			}
			else host = GetServiceHost();
			StringBuilder url = new StringBuilder(scheme);
			bucket = bucket ?? "";
			if(bucket.Length > 0 && useVirtualHosting) {
				url.Append(bucket).Append('.').Append(host).Append('/');
			}
			else {
				url.Append(host).Append('/');
				if(bucket.Length > 0) url.Append(EncodePath(bucket)).Append('/');
			}
			if(!string.IsNullOrEmpty(objectName)) url.Append(EncodePath(objectName));
			result.k(url.ToString());
		}

		private static string EncodePath(string path) {
			string[] segments = path.Split('/');
			for(int i = 0; i < segments.Length; i++) segments[i] = Uri.EscapeDataString(segments[i]);
			return string.Join("/", segments);
		}

		// Percent-encodes all but the unreserved characters (A-Z a-z 0-9 - _ . ~), as SigV4 wants.
		private static string EncodeQuery(string value) {
			StringBuilder sb = new StringBuilder();
			foreach(byte b in Encoding.UTF8.GetBytes(value ?? "")) {
				char ch = (char)b;
				if((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '-' || ch == '_' || ch == '.' || ch == '~') sb.Append(ch);
				else sb.Append('%').Append(b.ToString("X2"));
			}
			return sb.ToString();
		}

		// The query parameters (the engine's and the caller's) as signer pairs.
		private ObjectList BuildQuery() {
			ObjectList query = new ObjectList();
			for(int i = 0; i < ExtraHeaders.Count; i++) AddPair(query, ((TextPair)ExtraHeaders[i]).GetName(), ((TextPair)ExtraHeaders[i]).GetValue());
			for(int i = 0; i < queryParams.Count; i++) AddPair(query, ((TextPair)queryParams[i]).GetName(), ((TextPair)queryParams[i]).GetValue());
			return query;
		}

		private static void AddPair(ObjectList list, string name, string value) {
			ErrorBase pair = new ErrorBase();
			pair.I(name);
			pair.V(value ?? "");
			list.Add(pair);
		}

		private static string JoinQuery(ObjectList query) {
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < query.Count; i++) {
				ErrorBase pair = (ErrorBase)query[i];
				sb.Append(i == 0 ? '?' : '&').Append(EncodeQuery(pair.P())).Append('=').Append(EncodeQuery(pair.r()));
			}
			return sb.ToString();
		}

		// Signs the request with AWS Signature Version 4 through RequestSigner. Headers get Date, x-amz-date and
		// host (host is removed again, the transport sends it) and the value of the Authorization header is
		// returned; with presign the X-Amz-* parameters and the signature go into the query instead and "" is returned.
		protected internal string SignRequest(bool presign, string method, string url, ObjectList query, ObjectList headers, string payloadHash, int expires, DateTime now) {
			RequestSigner signer = new RequestSigner(this);
			signer.SetCredentials(accessKey, secretKey, "s3");
			signer.SetSigningEpoch((long)(now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
			signer.SetExpiresSeconds(expires);
			TextBuffer3 authorization = new TextBuffer3();
			signer.SignRequest(presign, method, region.Length > 0 ? region : "us-east-1", url, query, headers, payloadHash, authorization);
			return presign ? "" : authorization.T();
		}

		protected internal override void SendRequestRaw(string url, int action, byte[] data, int length, bool parseResponse) {
			WriteChunk(url, action, data, length, parseResponse);
		}

		// Signs and sends the request for the URL (without query) with the action and body; the response is
		// read into the transport's buffers; an error reply ends in the engine's error (OnResponseError).
		// With an access token (OAuth providers) the request carries it instead of a signature.
		protected internal virtual void WriteChunk(string url, int action, byte[] data, int length, bool parseResponse) {
			if(data == null) data = new byte[0];
			if(length >= 0 && length < data.Length) {
				byte[] cut = new byte[length];
				Array.Copy(data, cut, length);
				data = cut;
			}
			string method;
			if(action == (int)HTTPActions.atGet) method = "GET";
			else if(action == (int)HTTPActions.atPost) method = "POST";
			else if(action == (int)HTTPActions.atHead) method = "HEAD";
			else if(action == (int)HTTPActions.atPut) method = "PUT";
			else if(action == (int)HTTPActions.atDelete) method = "DELETE";
			else if(action == (int)HTTPActions.atPatch) method = "PATCH";
			else method = "MOVE";

			ObjectList query = BuildQuery();
			ObjectList headers = new ObjectList();
			string payloadHash = Encoding.ASCII.GetString(CryptoStream.OF(CipherFactory.HashData("sha-256", data), false));
			AddPair(headers, "x-amz-content-sha256", payloadHash);
			if(sessionToken.Length > 0) AddPair(headers, "x-amz-security-token", sessionToken);
			for(int i = 0; i < RequestHeaders.Count; i++) {
				TextPair header = (TextPair)RequestHeaders[i];
				AddPair(headers, header.GetName().ToLowerInvariant(), header.GetValue());
			}
			foreach(string line in otherHeaders.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)) {
				int colon = line.IndexOf(':');
				if(colon > 0) AddPair(headers, line.Substring(0, colon).Trim().ToLowerInvariant(), line.Substring(colon + 1).Trim());
			}
			// (an access token from the OAuth settings comes with its "Bearer " already)
			string authorization = accessToken.Length > 0 ? (accessToken.StartsWith("Bearer ", StringComparison.Ordinal) ? accessToken : "Bearer " + accessToken) : SignRequest(false, method, url, query, headers, payloadHash, 0, DateTime.UtcNow);

			StringBuilder head = new StringBuilder();
			for(int i = 0; i < headers.Count; i++) {
				ErrorBase header = (ErrorBase)headers[i];
				head.Append(header.P()).Append(": ").Append(header.r()).Append("\r\n");
			}
			SetUrl(url + JoinQuery(query));
			base.SetOtherHeaders(head.ToString());
			base.SetContentType("");
			SetAuthorization(authorization);
			SetPostData(data);
			bool sendsBody = action == (int)HTTPActions.atPut || action == (int)HTTPActions.atPost;
			if(!sendsBody && data.Length > 0) throw new MailProtocolException(202, "A request body needs a PUT or POST.");
			PerformRequest(action, parseResponse);
			ObjectList2 received = GetResponseHeaders();
			for(int i = 0; i < received.Count; i++) {
				HeaderEntry header = (HeaderEntry)received[i];
				FireHeader(header.GetName(), header.GetValue());
			}
		}

		// An error reply: the service's code and message become the engine's error.
		protected internal override void OnResponseError(TextBuffer response) {
			string code = "";
			string message = "";
			try {
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(response.n());
				code = ChildText(doc.DocumentElement, "Code");
				message = ChildText(doc.DocumentElement, "Message");
			}
			catch(XmlException) {
				return;
			}
			if(code.Length == 0 && message.Length == 0) return;
			throw new MailProtocolException(600, code + ": " + message);
		}

		protected internal override void OnResponseReceived(TextBuffer response) {
		}

		private void Send(int action, string bucket, string objectName, byte[] body) {
			TextBuffer url = new TextBuffer();
			BuildRequestUrl(bucket, objectName, url);
			SendRequestRaw(url.n(), action, body, -1, false);
		}

		private XmlElement ReadXml() {
			byte[] body = GetResponseBody();
			if(body.Length == 0) return null;
			XmlDocument doc = new XmlDocument();
			using(MemoryStream ms = new MemoryStream(body)) doc.Load(ms);
			return doc.DocumentElement;
		}

		private static string ChildText(XmlNode node, string name) {
			if(node == null) return "";
			foreach(XmlNode child in node.ChildNodes) {
				if(child.NodeType == XmlNodeType.Element && child.LocalName == name) return child.InnerText;
			}
			return "";
		}

		private static long ChildLong(XmlNode node, string name) {
			long value;
			return long.TryParse(ChildText(node, name), out value) ? value : 0;
		}

		private static XmlNode Child(XmlNode node, string name) {
			if(node == null) return null;
			foreach(XmlNode child in node.ChildNodes) {
				if(child.NodeType == XmlNodeType.Element && child.LocalName == name) return child;
			}
			return null;
		}

		private void AddAclHeader() {
			string[] acl = { "private", "public-read", "public-read-write", "authenticated-read", "bucket-owner-read", "bucket-owner-full-control" };
			if(accessPolicy >= 0 && accessPolicy < acl.Length) SetCookie("x-amz-acl", acl[accessPolicy]);
		}

		private void AddMetadataHeaders() {
			for(int i = 0; i < metadata.Count; i++) {
				TextPair item = (TextPair)metadata[i];
				SetCookie("x-amz-meta-" + item.GetName(), item.GetValue());
			}
		}

		private void AddObjectHeaders() {
			if(contentType.Length > 0) SetCookie("Content-Type", contentType);
			if(contentDisposition.Length > 0) SetCookie("Content-Disposition", contentDisposition);
			AddAclHeader();
			AddMetadataHeaders();
			if(storageClass.Length > 0) SetCookie("x-amz-storage-class", storageClass);
			if(useServerSideEncryption) SetCookie("x-amz-server-side-encryption", "AES256");
		}

		private void CheckBucket() {
			if(Bucket.e() == 0) throw new MailProtocolException(202, "Bucket must be set.");
		}

		// The body to upload: the upload stream, else the local file, else ObjectData.
		private byte[] ReadUploadData() {
			if(UploadStream != null) {
				MemoryStream ms = new MemoryStream();
				UploadStream.CopyTo(ms);
				if(GetCloseStreamAfterTransfer()) UploadStream.Close();
				return ms.ToArray();
			}
			if(LocalFile.Length() > 0) {
				try {
					return File.ReadAllBytes(GetLocalFilePath());
				}
				catch(IOException e) {
					throw new MailProtocolException(611, "Cannot open file \"" + GetLocalFilePath() + "\" for reading: " + e.Message);
				}
			}
			return objectData;
		}

		// The downloaded body (decrypted with decrypt and an encryption password, key or IV) goes to the download
		// stream, else the local file, else ObjectData.
		private void StoreDownloadData(bool decrypt) {
			byte[] body = GetResponseBody();
			if(decrypt && body.Length > 0 && IsEncryptionRequired()) {
				TextBuffer tempFile = new TextBuffer();
				ByteBuffer4 data = new ByteBuffer4();
				WriteLocalFileName(tempFile);
				try {
					File.WriteAllBytes(tempFile.n(), body);
					TransformData(tempFile.n(), false, data, null);
				}
				finally {
					DeleteFileQuietly(tempFile.n());
				}
				if(DownloadStream == null && LocalFile.Length() > 0) {
					objectData = new byte[0];
					return;
				}
				body = data.Q();
			}
			if(DownloadStream != null) {
				DownloadStream.Write(body, 0, body.Length);
				if(GetCloseStreamAfterTransfer()) DownloadStream.Close();
				objectData = new byte[0];
			}
			else if(LocalFile.Length() > 0) {
				using(FileStream fs = new FileStream(GetLocalFilePath(), StartByte > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write)) fs.Write(body, 0, body.Length);
				objectData = new byte[0];
			}
			else objectData = body;
		}

		private void ReadMetadataHeaders() {
			metadata.Clear();
			ObjectList2 received = GetResponseHeaders();
			for(int i = 0; i < received.Count; i++) {
				HeaderEntry header = (HeaderEntry)received[i];
				if(header.GetName().StartsWith("x-amz-meta-", StringComparison.OrdinalIgnoreCase)) {
					string name = header.GetName().Substring(11);
					metadata.Add(new TextPair(name, header.GetValue()));
					FireMetadataEntry(name, header.GetValue());
				}
			}
		}

		public void ListBuckets() {
			PrepareRequest();
			if(serviceProvider == 2 && projectId.Length > 0) SetCookie("x-goog-project-id", projectId);
			Send((int)HTTPActions.atGet, "", "", null);
			GetFolderList().Clear();
			XmlElement root = ReadXml();
			XmlNode owner = Child(root, "Owner");
			XmlNode list = Child(root, "Buckets");
			if(list == null) return;
			foreach(XmlNode node in list.ChildNodes) {
				if(node.NodeType != XmlNodeType.Element || node.LocalName != "Bucket") continue;
				TBucket info = CreateBucketInfo();
				info.SetBucketName(ChildText(node, "Name"));
				info.SetCreationDate(ChildText(node, "CreationDate"));
				info.SetOwnerId(ChildText(owner, "ID"));
				info.SetOwnerName(ChildText(owner, "DisplayName"));
				GetFolderList().Add(info);
				FireBucketEntry(info.GetBucketName(), info.GetCreationDate(), info.GetOwnerId(), info.GetOwnerName());
			}
		}

		public void CreateBucket() {
			CheckBucket();
			PrepareRequest();
			if(serviceProvider == 2 && projectId.Length > 0) SetCookie("x-goog-project-id", projectId);
			AddAclHeader();
			string body = "";
			if(serviceProvider == 0 && region.Length > 0 && region != "us-east-1") {
				body = "<CreateBucketConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><LocationConstraint>" + region + "</LocationConstraint></CreateBucketConfiguration>";
			}
			Send((int)HTTPActions.atPut, Bucket.n(), "", Encoding.UTF8.GetBytes(body));
		}

		public void DeleteBucket() {
			CheckBucket();
			PrepareRequest();
			Send((int)HTTPActions.atDelete, Bucket.n(), "", null);
		}

		public bool BucketExists() {
			CheckBucket();
			PrepareRequest();
			try {
				Send((int)HTTPActions.atHead, Bucket.n(), "", null);
			}
			catch(MailProtocolException) {
				if(GetStatusCode() == 404) return false;
				throw;
			}
			return true;
		}

		public string GetBucketLocation() {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("location", "");
			Send((int)HTTPActions.atGet, Bucket.n(), "", null);
			XmlElement root = ReadXml();
			return root == null ? "" : root.InnerText;
		}

		public void UpdateBucketACL() {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("acl", "");
			AddAclHeader();
			Send((int)HTTPActions.atPut, Bucket.n(), "", null);
		}

		public void UpdateObjectACL(string objectName) {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("acl", "");
			if(versionId.Length > 0) AddExtraHeader("versionId", versionId);
			AddAclHeader();
			Send((int)HTTPActions.atPut, Bucket.n(), objectName, null);
		}

		private void SetVersioning(string status) {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("versioning", "");
			string body = "<VersioningConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Status>" + status + "</Status></VersioningConfiguration>";
			Send((int)HTTPActions.atPut, Bucket.n(), "", Encoding.UTF8.GetBytes(body));
		}

		public void EnableVersioning() {
			SetVersioning("Enabled");
			versioningEnabled = true;
		}

		public void DisableVersioning() {
			SetVersioning("Suspended");
			versioningEnabled = false;
		}

		public bool CheckVersioningEnabled() {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("versioning", "");
			Send((int)HTTPActions.atGet, Bucket.n(), "", null);
			versioningEnabled = ChildText(ReadXml(), "Status") == "Enabled";
			return versioningEnabled;
		}

		// Uploads the object (encrypted first with an encryption password, key or IV) by one PUT, or over
		// SimpleUploadLimit (-1: never) as a multipart upload of FragmentSize parts (OnFragmentData).
		public void CreateObject(string objectName) {
			CheckBucket();
			ValidateLocalFileReadable();
			ByteBuffer4 data = new ByteBuffer4();
			data.k(objectData);
			TextBuffer tempFile = new TextBuffer();
			long size = GetContentLength(data);
			bool encrypted = (size > 0 || UploadStream != null) && IsEncryptionRequired();
			try {
				if(encrypted) {
					WriteLocalFileName(tempFile);
					TransformData(tempFile.n(), true, data, UploadStream);
					size = GetFileLength(tempFile.n());
				}
				if(simpleUploadLimit != -1L && size > simpleUploadLimit) {
					fragmentUploadId = StartMultipartUpload(objectName);
					fragmentObjectName = objectName;
					RunFragmentedTransfer(size, data, tempFile.n());
					CompleteMultipartUpload(objectName, fragmentUploadId);
					return;
				}
				PrepareRequest();
				AddObjectHeaders();
				byte[] body = encrypted ? File.ReadAllBytes(tempFile.n()) : ReadUploadData();
				BeginFragmentProgress(body.Length);
				try {
					Send((int)HTTPActions.atPut, Bucket.n(), objectName, body);
				}
				finally {
					EndProgress();
				}
			}
			finally {
				if(encrypted) DeleteFileQuietly(tempFile.n());
			}
		}

		// A fragment of CreateObject's multipart upload: the part numbered by its position.
		protected internal override void OnFragmentData(ByteBuffer4 fragment, long totalLength) {
			SendPart(fragmentObjectName, (int)(StartByte / FragmentSize) + 1, fragmentUploadId, fragment.Q());
			StartByte += fragment.J();
		}

		// Appends the upload data at the end of the object (providers with appendable objects).
		public void AppendObject(string objectName) {
			CheckBucket();
			long position = 0;
			PrepareRequest();
			try {
				Send((int)HTTPActions.atHead, Bucket.n(), objectName, null);
				long.TryParse(GetHeaderValue("Content-Length"), out position);
			}
			catch(MailProtocolException) {
				if(GetStatusCode() != 404) throw;
			}
			PrepareRequest();
			AddExtraHeader("append", "");
			AddExtraHeader("position", position.ToString());
			AddObjectHeaders();
			Send((int)HTTPActions.atPost, Bucket.n(), objectName, ReadUploadData());
		}

		public void GetObject(string objectName) {
			CheckBucket();
			if(DownloadStream == null && LocalFile.Length() > 0 && !Overwrite && StartByte == 0 && File.Exists(GetLocalFilePath())) {
				throw new MailProtocolException(608, "LocalFile exists and Overwrite is set to False.");
			}
			PrepareRequest();
			if(versionId.Length > 0) AddExtraHeader("versionId", versionId);
			TextBuffer range = new TextBuffer();
			BuildRangeHeader(range);
			if(range.e() > 0) SetCookie("Range", range.n());
			StartResponseProgress(-1);
			try {
				Send((int)HTTPActions.atGet, Bucket.n(), objectName, null);
			}
			finally {
				EndProgress();
			}
			ReadMetadataHeaders();
			StoreDownloadData(true);
		}

		public void GetTorrent(string objectName) {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("torrent", "");
			Send((int)HTTPActions.atGet, Bucket.n(), objectName, null);
			StoreDownloadData(false);
		}

		public void GetObjectInfo(string objectName) {
			CheckBucket();
			PrepareRequest();
			if(versionId.Length > 0) AddExtraHeader("versionId", versionId);
			Send((int)HTTPActions.atHead, Bucket.n(), objectName, null);
			TObject info = CreateObjectInfo();
			long size;
			long.TryParse(GetHeaderValue("Content-Length"), out size);
			info.SetBucketName(Bucket.n());
			info.SetObjectName(objectName);
			info.SetLastModified(GetHeaderValue("Last-Modified"));
			info.SetSize(size);
			info.SetETag(GetHeaderValue("ETag"));
			info.SetVersionId(GetHeaderValue("x-amz-version-id"));
			info.SetLatestVersion(true);
			GetObjectList().Clear();
			GetObjectList().Add(info);
			FireObjectEntry(info.GetBucketName(), info.GetObjectName(), info.GetLastModified(), info.GetSize(), info.GetETag(), "", "", "", info.GetVersionId(), true, false);
			ReadMetadataHeaders();
		}

		public void DeleteObject(string objectName) {
			CheckBucket();
			PrepareRequest();
			if(versionId.Length > 0) AddExtraHeader("versionId", versionId);
			Send((int)HTTPActions.atDelete, Bucket.n(), objectName, null);
		}

		private string CopySource(string srcObjectName) {
			string source = "/" + Bucket.n() + "/" + EncodePath(srcObjectName);
			if(versionId.Length > 0) source += "?versionId=" + EncodeQuery(versionId);
			return source;
		}

		public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
			CheckBucket();
			PrepareRequest();
			SetCookie("x-amz-copy-source", CopySource(srcObjectName));
			if(metadata.Count > 0) SetCookie("x-amz-metadata-directive", "REPLACE");
			AddObjectHeaders();
			Send((int)HTTPActions.atPut, destBucket.Length > 0 ? destBucket : Bucket.n(), destObjectName, null);
		}

		public string StartMultipartUpload(string objectName) {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("uploads", "");
			AddObjectHeaders();
			Send((int)HTTPActions.atPost, Bucket.n(), objectName, null);
			GetPartList().Clear();
			return ChildText(ReadXml(), "UploadId");
		}

		public void UploadPart(string objectName, int partNumber, string uploadId) {
			CheckBucket();
			SendPart(objectName, partNumber, uploadId, ReadUploadData());
		}

		private void SendPart(string objectName, int partNumber, string uploadId, byte[] body) {
			PrepareRequest();
			AddExtraHeader("partNumber", partNumber.ToString());
			AddExtraHeader("uploadId", uploadId);
			BeginFragmentProgress(body.Length);
			try {
				Send((int)HTTPActions.atPut, Bucket.n(), objectName, body);
			}
			finally {
				EndProgress();
			}
			AddPart(partNumber, objectName, "", body.Length, GetHeaderValue("ETag"));
		}

		public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("partNumber", destPartNumber.ToString());
			AddExtraHeader("uploadId", destUploadId);
			SetCookie("x-amz-copy-source", CopySource(srcObjectName));
			if(Range.e() > 0) SetCookie("x-amz-copy-source-range", "bytes=" + Range.n());
			Send((int)HTTPActions.atPut, destBucket.Length > 0 ? destBucket : Bucket.n(), destObjectName, null);
			XmlElement root = ReadXml();
			AddPart(destPartNumber, destObjectName, ChildText(root, "LastModified"), 0, ChildText(root, "ETag"));
		}

		private void AddPart(int partNumber, string objectName, string lastModified, long size, string eTag) {
			ObjectList2 parts = GetPartList();
			for(int i = 0; i < parts.Count; i++) {
				if(((TPart)parts[i]).GetPartNumber() == partNumber) {
					parts.RemoveAt(i);
					break;
				}
			}
			TPart part = CreatePartInfo();
			part.SetPartNumber(partNumber);
			part.SetObjectName(objectName);
			part.SetLastModified(lastModified);
			part.SetSize(size);
			part.SetETag(eTag);
			parts.Add(part);
		}

		// Completes the upload from the parts in the part list (listed from the service when it is empty).
		public void CompleteMultipartUpload(string objectName, string uploadId) {
			CheckBucket();
			if(GetPartList().Count == 0) ListParts(objectName, uploadId);
			ObjectList2 parts = GetPartList();
			TPart[] sorted = new TPart[parts.Count];
			parts.CopyTo(sorted);
			Array.Sort(sorted, (x, y) => x.GetPartNumber().CompareTo(y.GetPartNumber()));
			StringBuilder body = new StringBuilder("<CompleteMultipartUpload>");
			foreach(TPart part in sorted) {
				body.Append("<Part><PartNumber>").Append(part.GetPartNumber()).Append("</PartNumber><ETag>").Append(SecurityElementEscape(part.GetETag())).Append("</ETag></Part>");
			}
			body.Append("</CompleteMultipartUpload>");
			PrepareRequest();
			AddExtraHeader("uploadId", uploadId);
			Send((int)HTTPActions.atPost, Bucket.n(), objectName, Encoding.UTF8.GetBytes(body.ToString()));
			XmlElement root = ReadXml();
			if(root != null && root.LocalName == "Error") throw new MailProtocolException(600, ChildText(root, "Code") + ": " + ChildText(root, "Message"));
			GetPartList().Clear();
		}

		private static string SecurityElementEscape(string text) {
			return System.Security.SecurityElement.Escape(text);
		}

		public void AbortMultipartUpload(string objectName, string uploadId) {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("uploadId", uploadId);
			Send((int)HTTPActions.atDelete, Bucket.n(), objectName, null);
			GetPartList().Clear();
		}

		public void ListParts(string objectName, string uploadId) {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("uploadId", uploadId);
			if(partMarker.Length > 0) AddExtraHeader("part-number-marker", partMarker);
			Send((int)HTTPActions.atGet, Bucket.n(), objectName, null);
			if(partMarker.Length == 0) GetPartList().Clear();
			XmlElement root = ReadXml();
			XmlNode owner = Child(root, "Owner");
			foreach(XmlNode node in root.ChildNodes) {
				if(node.NodeType != XmlNodeType.Element || node.LocalName != "Part") continue;
				int number;
				int.TryParse(ChildText(node, "PartNumber"), out number);
				AddPart(number, objectName, ChildText(node, "LastModified"), ChildLong(node, "Size"), ChildText(node, "ETag"));
				FirePartEntry(number, objectName, ChildText(node, "LastModified"), ChildLong(node, "Size"), ChildText(node, "ETag"), ChildText(owner, "ID"), ChildText(owner, "DisplayName"));
			}
			partMarker = ChildText(root, "IsTruncated") == "true" ? ChildText(root, "NextPartNumberMarker") : "";
		}

		public void ListObjects() {
			CheckBucket();
			PrepareRequest();
			if(objectPrefix.Length > 0) AddExtraHeader("prefix", objectPrefix);
			if(objectDelimiter.Length > 0) AddExtraHeader("delimiter", objectDelimiter);
			if(objectMarker.Length > 0) AddExtraHeader("marker", objectMarker);
			Send((int)HTTPActions.atGet, Bucket.n(), "", null);
			if(objectMarker.Length == 0 || !AccumulatePages) GetObjectList().Clear();
			XmlElement root = ReadXml();
			string last = "";
			foreach(XmlNode node in root.ChildNodes) {
				if(node.NodeType != XmlNodeType.Element) continue;
				if(node.LocalName == "Contents") {
					XmlNode owner = Child(node, "Owner");
					TObject info = CreateObjectInfo();
					info.SetBucketName(Bucket.n());
					info.SetObjectName(ChildText(node, "Key"));
					info.SetLastModified(ChildText(node, "LastModified"));
					info.SetSize(ChildLong(node, "Size"));
					info.SetETag(ChildText(node, "ETag"));
					info.SetOwnerId(ChildText(owner, "ID"));
					info.SetOwnerName(ChildText(owner, "DisplayName"));
					info.SetLatestVersion(true);
					GetObjectList().Add(info);
					last = info.GetObjectName();
					FireObjectEntry(info.GetBucketName(), info.GetObjectName(), info.GetLastModified(), info.GetSize(), info.GetETag(), info.GetOwnerId(), info.GetOwnerName(), "", "", true, false);
				}
				else if(node.LocalName == "CommonPrefixes") {
					string prefix = ChildText(node, "Prefix");
					last = prefix;
					FirePrefixEntry(Bucket.n(), prefix);
				}
			}
			if(ChildText(root, "IsTruncated") == "true") {
				string next = ChildText(root, "NextMarker");
				objectMarker = next.Length > 0 ? next : last;
			}
			else objectMarker = "";
		}

		public void ListVersions() {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("versions", "");
			if(objectPrefix.Length > 0) AddExtraHeader("prefix", objectPrefix);
			if(objectDelimiter.Length > 0) AddExtraHeader("delimiter", objectDelimiter);
			if(objectMarker.Length > 0) AddExtraHeader("key-marker", objectMarker);
			if(versionMarker.Length > 0) AddExtraHeader("version-id-marker", versionMarker);
			Send((int)HTTPActions.atGet, Bucket.n(), "", null);
			if((objectMarker.Length == 0 && versionMarker.Length == 0) || !AccumulatePages) GetObjectList().Clear();
			XmlElement root = ReadXml();
			foreach(XmlNode node in root.ChildNodes) {
				if(node.NodeType != XmlNodeType.Element) continue;
				if(node.LocalName == "Version" || node.LocalName == "DeleteMarker") {
					XmlNode owner = Child(node, "Owner");
					TObject info = CreateObjectInfo();
					info.SetBucketName(Bucket.n());
					info.SetObjectName(ChildText(node, "Key"));
					info.SetLastModified(ChildText(node, "LastModified"));
					info.SetSize(ChildLong(node, "Size"));
					info.SetETag(ChildText(node, "ETag"));
					info.SetOwnerId(ChildText(owner, "ID"));
					info.SetOwnerName(ChildText(owner, "DisplayName"));
					info.SetVersionId(ChildText(node, "VersionId"));
					info.SetLatestVersion(ChildText(node, "IsLatest") == "true");
					info.SetDeleted(node.LocalName == "DeleteMarker");
					GetObjectList().Add(info);
					FireObjectEntry(info.GetBucketName(), info.GetObjectName(), info.GetLastModified(), info.GetSize(), info.GetETag(), info.GetOwnerId(), info.GetOwnerName(), "", info.GetVersionId(), info.GetLatestVersion(), info.GetDeleted());
				}
				else if(node.LocalName == "CommonPrefixes") {
					FirePrefixEntry(Bucket.n(), ChildText(node, "Prefix"));
				}
			}
			if(ChildText(root, "IsTruncated") == "true") {
				objectMarker = ChildText(root, "NextKeyMarker");
				versionMarker = ChildText(root, "NextVersionIdMarker");
			}
			else {
				objectMarker = "";
				versionMarker = "";
			}
		}

		public void ListMultipartUploads() {
			CheckBucket();
			PrepareRequest();
			AddExtraHeader("uploads", "");
			if(objectPrefix.Length > 0) AddExtraHeader("prefix", objectPrefix);
			if(objectDelimiter.Length > 0) AddExtraHeader("delimiter", objectDelimiter);
			if(objectMarker.Length > 0) AddExtraHeader("key-marker", objectMarker);
			Send((int)HTTPActions.atGet, Bucket.n(), "", null);
			if(objectMarker.Length == 0 || !AccumulatePages) GetObjectList().Clear();
			XmlElement root = ReadXml();
			foreach(XmlNode node in root.ChildNodes) {
				if(node.NodeType != XmlNodeType.Element || node.LocalName != "Upload") continue;
				XmlNode owner = Child(node, "Owner");
				TObject info = CreateObjectInfo();
				info.SetBucketName(Bucket.n());
				info.SetObjectName(ChildText(node, "Key"));
				info.SetLastModified(ChildText(node, "Initiated"));
				info.SetOwnerId(ChildText(owner, "ID"));
				info.SetOwnerName(ChildText(owner, "DisplayName"));
				info.SetUploadId(ChildText(node, "UploadId"));
				GetObjectList().Add(info);
				FireObjectEntry(info.GetBucketName(), info.GetObjectName(), info.GetLastModified(), 0, "", info.GetOwnerId(), info.GetOwnerName(), info.GetUploadId(), "", false, false);
			}
			objectMarker = ChildText(root, "IsTruncated") == "true" ? ChildText(root, "NextKeyMarker") : "";
		}

		// A presigned GET link for the object, valid for the given number of seconds.
		public string GetLink(string objectName, int expires) {
			CheckBucket();
			PrepareRequest();
			if(versionId.Length > 0) AddExtraHeader("versionId", versionId);
			TextBuffer url = new TextBuffer();
			BuildRequestUrl(Bucket.n(), objectName, url);
			ObjectList query = BuildQuery();
			if(sessionToken.Length > 0) AddPair(query, "X-Amz-Security-Token", sessionToken);
			SignRequest(true, "GET", url.n(), query, new ObjectList(), "UNSIGNED-PAYLOAD", expires, DateTime.UtcNow);
			return url.n() + JoinQuery(query);
		}

		// Sends a request of the caller's method for the object (empty: the bucket); the reply body is in ObjectData.
		public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
			PrepareRequest();
			string method = (httpMethod ?? "").ToUpperInvariant();
			int action;
			switch(method) {
				case "GET": action = (int)HTTPActions.atGet; break;
				case "POST": action = (int)HTTPActions.atPost; break;
				case "HEAD": action = (int)HTTPActions.atHead; break;
				case "PUT": action = (int)HTTPActions.atPut; break;
				case "DELETE": action = (int)HTTPActions.atDelete; break;
				default: throw new MailProtocolException(202, "Unsupported HTTP method: " + httpMethod);
			}
			AddObjectHeaders();
			Send(action, Bucket.n(), objectName, Encoding.UTF8.GetBytes(requestBody ?? ""));
			objectData = GetResponseBody();
		}

		/******* Reading the last reply by path (the derived engines' parsing) *******/

		private XmlNode xpathNode = null;

		// Finds the element at the path (/A/B, by local names) in the last reply's XML; true when it is there.
		protected internal bool SelectXPath(string path) {
			xpathNode = null;
			XmlNode node;
			try {
				node = ReadXml();
			}
			catch(XmlException) {
				return false;
			}
			string[] names = path.Trim('/').Split('/');
			if(node == null || node.LocalName != names[0]) return false;
			for(int i = 1; i < names.Length && node != null; i++) node = Child(node, names[i]);
			xpathNode = node;
			return node != null;
		}

		protected internal bool HasXPath(string path) {
			return SelectXPath(path);
		}

		// Text of the element the last SelectXPath/HasXPath found.
		protected internal string GetXText() {
			return xpathNode == null ? "" : xpathNode.InnerText;
		}

		protected internal int GetXTextInt() {
			int value;
			return int.TryParse(GetXText(), out value) ? value : 0;
		}

		/******* Sending the object data (the derived engines' uploads) *******/

		// The object data set on the engine (ObjectData).
		protected internal byte[] UploadData {
			get { return objectData; }
		}

		// Sends the upload stream, else the local file, else the data, to the URL.
		protected internal void SendRequestData(string url, int action, byte[] data) {
			byte[] saved = objectData;
			objectData = data ?? new byte[0];
			try {
				SendRequestRaw(url, action, ReadUploadData(), -1, false);
			}
			finally {
				objectData = saved;
			}
		}

		public string GetAccessKey() {
			return accessKey;
		}

		public string GetSecretKey() {
			return secretKey;
		}

		public void SetSecretKey(string str) {
			secretKey = str ?? "";
		}

		/******* Settings and results as the components call them *******/

		public void SetAccessKey(string str) { accessKey = str ?? ""; }
		public void SetProxy(ProxySettings proxy) { SetProxySettings(proxy); }
		public int GetAccessPolicy() { return accessPolicy; }
		public void SetAccessPolicy(int num) { accessPolicy = num; }
		public string GetBucket() { return Bucket.n(); }
		public void SetBucket(string str) { Bucket.k(str); }
		public ObjectList2 GetBuckets() { return GetFolderList(); }
		public string GetContentDisposition() { return contentDisposition; }
		public void SetContentDisposition(string str) { contentDisposition = str ?? ""; }
		public new string GetContentType() { return contentType; }
		public new void SetContentType(string str) { contentType = str ?? ""; }
		public string GetObjectContentType() { return GetContentType(); }
		public void SetObjectContentType(string str) { SetContentType(str); }
		public string GetLocalFile() { return GetLocalFilePath(); }
		public ObjectList2 GetMetadata() { return metadata; }
		public void AddMetadata(string name, string value) { metadata.Add(new TextPair(name, value)); }
		public void AddMetadataItem(string name, string value) { AddMetadata(name, value); }
		public byte[] GetObjectData() { return objectData; }
		public void SetObjectData(byte[] data) { objectData = data ?? new byte[0]; }
		public string GetObjectDelimiter() { return objectDelimiter; }
		public void SetObjectDelimiter(string str) { objectDelimiter = str ?? ""; }
		public string GetObjectMarker() { return objectMarker; }
		public void SetObjectMarker(string str) { objectMarker = str ?? ""; }
		public string GetObjectPrefix() { return objectPrefix; }
		public void SetObjectPrefix(string str) { objectPrefix = str ?? ""; }
		public ObjectList2 GetObjects() { return GetObjectList(); }
		public new string GetOtherHeaders() { return otherHeaders; }
		public new void SetOtherHeaders(string str) { otherHeaders = str ?? ""; }
		public ObjectList2 GetParsedHeaders() { return GetResponseHeaders(); }
		public string GetPartMarker() { return partMarker; }
		public void SetPartMarker(string str) { partMarker = str ?? ""; }
		public ObjectList2 GetParts() { return GetPartList(); }
		public ObjectList2 GetQueryParams() { return queryParams; }
		public void AddQueryParam(string name, string value) { queryParams.Add(new TextPair(name, value)); }
		public void AddQueryParameter(string name, string value) { AddQueryParam(name, value); }
		public string GetRange() { return Range.n(); }
		public void SetRange(string str) { Range.k(str); }
		public string GetRegion() { return region; }
		public void SetRegion(string str) { region = str ?? ""; }
		public bool GetUseSsl() { return useSsl; }
		public void SetUseSsl(bool flag) { useSsl = flag; }
		public bool GetUseSSL() { return GetUseSsl(); }
		public void SetUseSSL(bool flag) { SetUseSsl(flag); }
		public bool GetUseVirtualHosting() { return useVirtualHosting; }
		public void SetUseVirtualHosting(bool flag) { useVirtualHosting = flag; }
		public string GetVersionId() { return versionId; }
		public void SetVersionId(string str) { versionId = str ?? ""; }
		public bool GetVersioningEnabled() { return versioningEnabled; }
		public void SetVersioningEnabled(bool flag) { versioningEnabled = flag; }
		public string GetVersionMarker() { return versionMarker; }
		public void SetVersionMarker(string str) { versionMarker = str ?? ""; }
		public new void SetUploadStream(IStreamAdapter stream) { SetUploadStream2(stream); }
		public void SetObjectUploadStream(IStreamAdapter stream) { SetUploadStream2(stream); }
		public void SetObjectDownloadStream(IStreamAdapter stream) { SetDownloadStream(stream); }
		public void CopyObjectTo(string srcObjectName, string destBucket, string destObjectName) { CopyObject(srcObjectName, destBucket, destObjectName); }
		public void SendCustom(string httpMethod, string objectName, string requestBody) { SendCustomRequest(httpMethod, objectName, requestBody); }
		public void Interrupt() { Cancel(); }
		public void ResetHeaders() { otherHeaders = ""; contentType = ""; contentDisposition = ""; Range.o(); SetStartByte(0); }

		/******* Wasabi, Googlestorage *******/

		// Composes the object from the objects named in the part list (in part-number order) by a
		// PUT ...?compose with a ComposeRequest body.
		public void ComposeObjects(string composedObjectName) {
			CheckBucket();
			ObjectList2 parts = GetPartList();
			TPart[] sorted = new TPart[parts.Count];
			parts.CopyTo(sorted);
			Array.Sort(sorted, (x, y) => x.GetPartNumber().CompareTo(y.GetPartNumber()));
			StringBuilder body = new StringBuilder("<ComposeRequest>");
			foreach(TPart part in sorted) {
				body.Append("<Component><Name>").Append(SecurityElementEscape(part.GetObjectName())).Append("</Name></Component>");
			}
			body.Append("</ComposeRequest>");
			PrepareRequest();
			AddExtraHeader("compose", "");
			AddObjectHeaders();
			Send((int)HTTPActions.atPut, Bucket.n(), composedObjectName, Encoding.UTF8.GetBytes(body.ToString()));
		}
			/******* Cloudfiles (CloudFileClient's S3-style providers and their file systems) *******/

		private bool listByPrefix;

		public void SetDelimiter(string str) { SetObjectDelimiter(str); }
		public void SetPrefix(string str) { SetObjectPrefix(str); }
		public string GetMarker() { return GetObjectMarker(); }
		public void SetMarker(string str) { SetObjectMarker(str); }
		public void SetListByPrefix(bool flag) { listByPrefix = flag; }

		// Deletes every object whose name starts with the folder's prefix, then the folder object itself.
		public void DeleteFolderObjects(string folder) {
			string prefix = folder;
			if(prefix.Length > 0 && !prefix.EndsWith("/")) prefix += "/";
			string oldPrefix = objectPrefix, oldDelimiter = objectDelimiter;
			System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
			try {
				objectPrefix = prefix; objectDelimiter = ""; objectMarker = "";
				do {
					ListObjects();
					for(int j = 0; j < GetObjectList().Count; j++) {
						string name = ((TObject)GetObjectList()[j]).GetObjectName();
						if(!names.Contains(name)) names.Add(name);
					}
				} while(objectMarker.Length > 0);
			}
			finally {
				objectPrefix = oldPrefix; objectDelimiter = oldDelimiter; objectMarker = "";
			}
			foreach(string name in names) DeleteObject(name);
			if(!names.Contains(prefix) && prefix.Length > 0) DeleteObject(prefix);
		}

		// Moves an object of the selected bucket to destBucket/destObjectName: a copy, then a delete of the source.
		public void MoveObject(string srcObjectName, string destBucket, string destObjectName) {
			CopyObject(srcObjectName, destBucket, destObjectName);
			DeleteObject(srcObjectName);
		}
	}
}
