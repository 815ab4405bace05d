namespace nsoftware.async.CloudStorage {
	#region Imports

	using System;
	using System.ComponentModel;
	using System.Runtime;
	using System.Threading;
	using System.IO;

	using BlobStorage;

	#endregion

	#region Class Definitions

	public partial class Sharefile : System.ComponentModel.Component, BlobStorage.IItemListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
		#region Fields

		private static readonly object licenseManagerLock = new object();
		private static object httpCtx = null;

		#endregion

		#region Public Methods

		internal async System.Threading.Tasks.Task addqueryparam(string name, string value, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) await AddQueryParamGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);
				await obj.i(name, value);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
				if (!disposed) AddQueryParamGuard.Release();
			}
		}

		internal async System.Threading.Tasks.Task authorize(System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) await AuthorizeGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);
				await obj.gJ();
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
				if (!disposed) AuthorizeGuard.Release();
			}
		}

		internal async System.Threading.Tasks.Task calcAuthorization(System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) await CalcAuthorizationGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);
				await ((BlobStorage.HttpClientSession)obj).a();
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
				if (!disposed) CalcAuthorizationGuard.Release();
			}
		}

		/// <summary>
		/// This method sends any HTTP request to Sharefile.
		/// </summary>
		/// <param name="httpMethod">The HTTP method to use for this request (e.g. <i>GET</i>, <i>PUT</i>, or <i>POST</i>).</param>
		/// <param name="requestPath">The URL (path suffix) of the file to access.</param>
		/// <param name="requestBody">The request body (if any).</param>
		public async System.Threading.Tasks.Task SendCustomRequest(string httpMethod, string requestPath, string requestBody, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			try {
				obj.I(cancellationToken);
				await obj.a(httpMethod, requestPath, requestBody);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
			}
		}

		public System.Threading.Tasks.Task SetDownloadStream(System.IO.Stream downloadStream) {
			return SetDownloadStream(downloadStream, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task SetDownloadStream(System.IO.Stream downloadStream, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			try {
				obj.I(cancellationToken);
				await obj.o(downloadStream);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
			}
		}

		public System.Threading.Tasks.Task SetUploadStream(System.IO.Stream uploadStream) {
			return SetUploadStream(uploadStream, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task SetUploadStream(System.IO.Stream uploadStream, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			try {
				obj.I(cancellationToken);
				await obj.p(uploadStream);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
			}
		}

		/// <summary>
		/// Updates info about this client.
		/// </summary>
		public System.Threading.Tasks.Task UpdateClient(string userId, string firstName, string lastName, string email, string company) {
			return UpdateClient(userId, firstName, lastName, email, company, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task UpdateClient(string userId, string firstName, string lastName, string email, string company, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			try {
				obj.I(cancellationToken);
				await obj.a(userId, firstName, lastName, email, company);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
			}
		}

		/// <summary>
		/// Updates info about an item.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemInfo(string itemId) {
			return UpdateItemInfo(itemId, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task UpdateItemInfo(string itemId, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			try {
				obj.I(cancellationToken);
				await obj.l(itemId);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
			}
		}

		/// <summary>
		/// Updates info about a link.
		/// </summary>
		public System.Threading.Tasks.Task UpdateLink(string linkId) {
			return UpdateLink(linkId, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task UpdateLink(string linkId, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			try {
				obj.I(cancellationToken);
				await obj.B(linkId);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
			}
		}

		/// <summary>
		/// Updates info about a permission.
		/// </summary>
		public System.Threading.Tasks.Task UpdatePermission(int index, bool recursive) {
			return UpdatePermission(index, recursive, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task UpdatePermission(int index, bool recursive, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			try {
				obj.I(cancellationToken);
				await obj.a(index, recursive);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
			}
		}

		/// <summary>
		/// Uploads a file
		/// </summary>
		public System.Threading.Tasks.Task<string> UploadFile(string fileName, string parentId) {
			return UploadFile(fileName, parentId, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<string> UploadFile(string fileName, string parentId, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			try {
				obj.I(cancellationToken);
				return await obj.a(fileName, parentId);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
			}
		}

		/// <summary>
		/// Gets the value of the specified configuration setting.
		/// </summary>
		internal async System.Threading.Tasks.Task<string> config(string configurationString, System.Threading.CancellationToken cancellationToken) {
			string result;
			if (configurationString == "NodeID") {
				return BlobStorage.MachineInfo.bs();
			}
			if (configurationString == "BuildInfo") {
				return "22.0.8669";
			}
			if (configurationString == "MajorVersion") {
				return "22";
			}
			if (configurationString == "LicenseInfo") {
				return BlobStorage.LicenseHelper.a(81, typeof(nsoftware.async.CloudStorage.Sharefile), rtk, "");
			}
			if ((configurationString != null) && (configurationString.TrimStart(new char[0]).StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase)) && (configurationString.IndexOf('=') > 0)) {
				BlobStorage.LicenseHelper.R(rtk);
			}
			RTKCheck();
			if (!disposed) await ConfigGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);
				result = await obj.h(configurationString);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
				if (!disposed) ConfigGuard.Release();
			}
			return result;
		}

		/// <summary>
		/// Copies an item to a new parent.
		/// </summary>
		/// <param name="itemId">The ID of the item to copy.</param>
		/// <param name="parentId">The ID of the destination folder.</param>
		/// <returns>The ID of the copied item.</returns>
		public async System.Threading.Tasks.Task<string> CopyItem(string itemId, string parentId, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) await CopyItemGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);
				return await obj.R(itemId, parentId);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
				if (!disposed) CopyItemGuard.Release();
			}
		}

		/// <summary>
		/// Creates a link to a file or folder and emails it to the listed recipients.
		/// </summary>
		/// <param name="itemIds">The IDs of the files and/or folders to create a link for.</param>
		/// <param name="emails">The emails addresses of the recipients.</param>
		/// <param name="subject">The subject of the email.</param>
		/// <param name="note">The note to be included in the body of the email.</param>
		/// <returns>The ID of the created link.</returns>
		public async System.Threading.Tasks.Task<string> CreateAndEmailLink(string itemIds, string emails, string subject, string note, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) await CreateAndEmailLinkGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);
				return await obj.a(itemIds, emails, subject, note);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
				if (!disposed) CreateAndEmailLinkGuard.Release();
			}
		}

		/// <summary>
		/// Creates an folder upload request link and emails it to the listed recipients.
		/// </summary>
		/// <param name="folderId">The IDs of the folder to create the link for.</param>
		/// <param name="emails">The emails addresses of the recipients.</param>
		/// <param name="subject">The subject of the email.</param>
		/// <param name="note">The note to be included in the body of the email.</param>
		/// <returns>The ID of the created link.</returns>
		public async System.Threading.Tasks.Task<string> CreateAndEmailRequestLink(string folderId, string emails, string subject, string note, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) await CreateAndEmailRequestLinkGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);
				return await obj.H(folderId, emails, subject, note);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
				if (!disposed) CreateAndEmailRequestLinkGuard.Release();
			}
		}

		/// <summary>
		/// Creates a new client.
		/// </summary>
		/// <param name="firstName">The first name of the client.</param>
		/// <param name="lastName">The last name of the client.</param>
		/// <param name="email">The email address of the client.</param>
		/// <param name="company">The company associated with the client.</param>
		/// <returns>The new client ID.</returns>
		public async System.Threading.Tasks.Task<string> CreateClient(string firstName, string lastName, string email, string company, System.Threading.CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) await CreateClientGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);
				return await obj.S(firstName, lastName, email, company);
			} catch (BlobStorage.MailException ex) {
				CheckCancelException(ex);
				throw new nsoftware.async.CloudStorage.CloudStorageSharefileException(ex);
			} finally {
				obj.I(System.Threading.CancellationToken.None);
				if (!disposed) CreateClientGuard.Release();
			}
		}

		#endregion

	}

	#endregion
}
