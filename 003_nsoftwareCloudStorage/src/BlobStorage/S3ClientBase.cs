/*
 * Adds OAuth handling to the storage engine. It keeps its own copy of the access token, starts an
 * OAuth helper configured with Google's authorization endpoint, token endpoint and cloud-platform
 * scope, and routes OAuth-related config names to that helper. Before each chunk is written, it
 * can fetch a token through the helper and pass it to the base. Reset re-applies the same OAuth
 * configuration so the object returns to its constructed state.
 */
using System.Text;

namespace BlobStorage {
	internal partial class S3ClientBase : EngineBase<CredentialArgs, TransferArgs, ObjectArgs> {
		public S3ClientBase(object o, object o2) : base(o, o2, 2) {
			folderList = new ObjectList2();
			objectList = new ObjectList2();
			partList = new ObjectList2();
			accessToken = new TextBuffer();
			// The helper receives this engine as its third argument, and the same endpoints and
			// scope are set again in Reset.
			oauth = new OAuthSettings2(null, o2, this);
			oauth.ConfigureRequest("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/cloud-platform");
		}

		protected internal override CredentialArgs CreateBucketInfo() {
			return new CredentialArgs();
		}

		protected internal override TransferArgs CreateObjectInfo() {
			return new TransferArgs();
		}

		protected internal override ObjectArgs CreatePartInfo() {
			return new ObjectArgs();
		}

		protected internal override ObjectList2 GetFolderList() {
			return folderList;
		}

		protected internal override ObjectList2 GetObjectList() {
			return objectList;
		}

		protected internal override ObjectList2 GetPartList() {
			return partList;
		}

        /// <summary>
        /// The token is stored in the local buffer, which GetAccessToken reads, and in the base as
        /// well, so both stay in step when set through this method.
        /// </summary>
        public override void SetAccessToken(string str) {
			accessToken.SetString(str);
			base.SetAccessToken(str);
		}

		public override string GetAccessToken() {
			return accessToken.GetString();
		}
	
		/// <summary>
		/// Exposes whatever the helper's AccessTokenLifetime returns, unchanged.
		/// </summary>
		public ClientConfig GetAuthClient() {
			return oauth.AccessTokenLifetime();
		}

		public override void Reset() {
			base.Reset();
			accessToken.Clear();
			oauth.ConfigureRequest("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/cloud-platform");
		}

        /// <summary>
        /// For AccessKey and SecretKey, IsFlag() selects a read that returns the value; otherwise
        /// the value is written and an empty string is returned. The listed names are rejected with
        /// 202 before the OAuth check, so none of them can reach the helper.
        /// </summary>
        protected internal override string GetConfigValue(ConfigEntry name) {
			if(name.NameEquals("AccessKey")) {
				if(name.IsFlag()) return base.GetAccessKey();
				SetAccessKey(name.GetValue());
			}
			else if(name.NameEquals("SecretKey")) {
				if(name.IsFlag()) return GetSecretKey();
				SetSecretKey(name.GetValue());
			} else {
				if(name.NameEquals("CopyPartRange") || name.NameEquals("EnableTransferAcceleration") || name.NameEquals("IncludePartMD5") || name.NameEquals("MaxParts") || name.NameEquals("PartNumberMarker") || name.NameEquals("ProductToken") || name.NameEquals("ResponseCacheControl") || name.NameEquals("ResponseContentDisposition") || name.NameEquals("ResponseContentEncoding") || name.NameEquals("ResponseContentLanguage") || name.NameEquals("ResponseContentType") || name.NameEquals("ResponseExpires") || name.NameEquals("SessionToken") || name.NameEquals("SimpleUploadLimit") || name.NameEquals("UserToken") || name.NameEquals("UseServerSideEncryption") || name.NameEquals("UseTransferAcceleration")) {
					throw new MailProtocolException(202, "Unknown config property name \"" + name.GetName() + "\".");
				}
				if(oauth != null && oauth.IsOAuthSetting(name)) {
					return oauth.ProcessSetting(name);
				}
				// A LogLevel write goes to both the helper and the base, while a read is answered
				// only by the base.
				if(name.NameEquals("LogLevel")) {
					if(name.IsFlag()) return base.GetConfigValue(name);
					oauth.ProcessSetting(name);
					return base.GetConfigValue(name);
				}
				return base.GetConfigValue(name);
			}
			return "";
		}

        /// <summary>
        /// Forces authorization by passing true (WriteChunk passes false) and hands the new token
        /// to the base directly, without touching the local buffer.
        /// </summary>
        public void RefreshAccessToken() {
			oauth.Authorize(true);
			base.SetAccessToken(oauth.GetAccessToken());
		}
	
		protected internal override void WriteChunk(string str, int num, byte[] bytes, int num_0, bool bool_0) {
			// The token is set through base.SetAccessToken, which leaves the local buffer empty.
			// So while the helper is ready and no token was set through SetAccessToken, this block
			// runs again before every chunk.
			if(oauth.IsRequestReady() && accessToken.GetLength() == 0) {
				if(oauth.IsAutoRefresh()) oauth.Authorize(false);
				base.SetAccessToken(oauth.GetAccessToken());
			}
			base.WriteChunk(str, num, bytes, num_0, bool_0);
		}

		/// <summary>
		/// Part-list entries are dropped here; no event is raised.
		/// </summary>
		public override void FirePartEntry(int num, string str, string str_0, long num_0, string str_1, string str_2, string str_3) {
		}
	}
}
