/*
 * Exposes storage operations of the Backblazeb2 component as cancellable async methods, adds a
 * license provider that reads or stores a runtime key, and declares a Box exception type and
 * event-argument classes. Every async method follows one sequence: RTKCheck, wait on that method's
 * own guard unless disposed, pass the token to the shared inner obj, await the inner call, then in
 * finally reset the token to None and release the guard. MailException is first handed to
 * CheckCancelException and then rethrown wrapped in CloudStorageBackblazeb2Exception. The
 * event-argument classes are filled through internal fields and read through public getters.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.IO;
using nsoftware.@async.CloudStorage;
using BlobStorage;
using nsoftware.CloudStorage;
using System.Threading.Tasks;
using System.Threading;

namespace nsoftware.@async.CloudStorage {
	/// <summary>
	/// License provider for Backblazeb2 that looks up a saved runtime key and, when none is found,
	/// asks LicenseHelper for one and stores it in the license context.
	/// </summary>
	internal class Backblazeb2ExtraValues : LicenseProvider {
		/// <summary>
		/// In runtime mode a saved key wins and is returned at once; otherwise control falls
		/// through to the LicenseHelper lookup, which only saves a key and still returns an empty
		/// license.
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
			ComponentLicense licFile = null;
			// With no context there is nowhere to read or save a key, so null is returned and no
			// lookup happens.
			if (context == null) return null;
			if (context.UsageMode == LicenseUsageMode.Runtime) {
				string saveKey = null;
				try {
					saveKey = context.GetSavedLicenseKey(type, null);
				} catch (System.Security.SecurityException) {}
				if (saveKey != null) {
					// The key is stored as bytes with a trailing NUL character, encoded with
					// Encoding.Default, so the bytes depend on the platform's default encoding.
					licFile = new ComponentLicense(System.Text.Encoding.Default.GetBytes(saveKey + "\0"));
					// The cast requires instance to be a Backblazeb2; another type throws
					// InvalidCastException, and a null instance fails when the property is set.
					Backblazeb2 tmpInstance = (Backblazeb2) instance;
					tmpInstance.RuntimeLicense = saveKey;
				}
				if (licFile != null) return licFile;
			}
			// Reached outside runtime mode, or in runtime mode when no saved key was found.
			if (licFile == null) {
				string key = null;
				int offset = 0;
				// Any exception from the lookup is swallowed; key then stays null and nothing is
				// written to the context.
				try { key = LicenseHelper.GetLicenseKey(71, type, ref offset); } catch (Exception) {}
				if (key != null) context.SetSavedLicenseKey(type, key);
			}
			// Returned even when a key was found and saved; the saved key only takes effect on a
			// later runtime call through the branch above.
			return new ComponentLicense(null);
		}
		
	}

	public partial class Backblazeb2 : System.ComponentModel.Component, IFileListEventsV2, IBaseTransferEvents, ISslEvents {

		/// <summary>
		/// Sends a caller-built request through the inner object with the given HTTP method,
		/// operation and body, using the same guard, token and exception handling as the other
		/// async methods.
		/// </summary>
		public async Task SendCustomRequest(string httpMethod, string operation, string requestBody, CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) {
				// Once disposed, the guard is neither awaited nor released, and the call goes
				// straight to obj.
				await SendCustomRequestGuard.WaitAsync(cancellationToken);
			}
			try {
				// The token is set on the shared inner object rather than passed per call, so it
				// applies to whatever obj runs until the finally block clears it.
				obj.SetCancellationToken(cancellationToken);
				await obj.SendCustomRequest(httpMethod, operation, requestBody);
			} catch (MailException e) {
				// Runs before wrapping so that a failure caused by cancellation can surface as a
				// cancellation rather than as a storage exception.
				CheckCancelException(e);
				throw new CloudStorageBackblazeb2Exception(e);
			} finally {
				// Resetting to None keeps an already-cancelled token from affecting later calls on
				// the same inner object.
				obj.SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed) SendCustomRequestGuard.Release();
			}
		}

		/// <summary>
		/// Sets the stream that downloaded data is written to, with the same guard and token
		/// handling as the other async methods.
		/// </summary>
		public async Task SetDownloadStream(Stream downloadStream, CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) {
				await SetDownloadStreamGuard.WaitAsync(cancellationToken);
			}
			try {
				obj.SetCancellationToken(cancellationToken);
				// A null stream is passed through as null; any other stream is wrapped in a
				// StreamAdapter before it reaches the inner object.
				await obj.SetFileStreamAsync(downloadStream == null ? null : new StreamAdapter(downloadStream));
			} catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageBackblazeb2Exception(e);
			} finally {
				obj.SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed) SetDownloadStreamGuard.Release();
			}
		}

		///<summary>Start a multipart upload.</summary>
		///<param name="bucketId">The bucket ID of the bucket to upload to.</param>
		///<param name="fileName">The name of the file to upload.</param>
		///<param name="cancellationToken">A CancellationToken to monitor cancellations.</param>
		///<returns>The resulting multipart file ID.</returns>
		public async Task<string> StartMultipartUpload(string bucketId, string fileName, CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) {
				await StartMultipartUploadGuard.WaitAsync(cancellationToken);
			}
			try {
				obj.SetCancellationToken(cancellationToken);
				// The multipart file ID comes straight from the inner call; later UploadPart calls
				// take it as their multipartFileId.
				return await obj.StartMultipartUpload(bucketId, fileName);
			} catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageBackblazeb2Exception(e);
			} finally {
				obj.SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed) StartMultipartUploadGuard.Release();
			}
		}

		///<summary>Updates a bucket.</summary>
		///<param name="bucketId">The bucket ID of the bucket to update.</param>
		///<param name="newKind">The new bucket type.</param>
		///<param name="newMetadata">Whether or not to update custom metadata as part of the request.</param>
		///<param name="cancellationToken">A CancellationToken to monitor cancellations.</param>
		public async Task UpdateBucket(string bucketId, string newKind, bool newMetadata, CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) {
				await UpdateBucketGuard.WaitAsync(cancellationToken);
			}
			try {
				obj.SetCancellationToken(cancellationToken);
				await obj.UpdateBucket(bucketId, newKind, newMetadata);
			} catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageBackblazeb2Exception(e);
			} finally {
				obj.SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed) UpdateBucketGuard.Release();
			}
		}

		///<summary>Uploads a file to the specified bucket.</summary>
		///<param name="bucketId">The bucket ID of the bucket to upload to.</param>
		///<param name="fileName">The name of the file to upload.</param>
		///<param name="cancellationToken">A CancellationToken to monitor cancellations.</param>
		///<returns>The file ID of the bucket, if successful.</returns>
		public async Task<string> UploadFile(string bucketId, string fileName, CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) {
				await UploadFileGuard.WaitAsync(cancellationToken);
			}
			try {
				obj.SetCancellationToken(cancellationToken);
				return await obj.UploadFile(bucketId, fileName);
			} catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageBackblazeb2Exception(e);
			} finally {
				obj.SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed) UploadFileGuard.Release();
			}
		}

		/// <summary>
		/// Sets the stream that upload data is read from; a null stream is passed on unwrapped,
		/// exactly as in SetDownloadStream.
		/// </summary>
		public async Task SetUploadStream(Stream uploadStream, CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) {
				await SetUploadStreamGuard.WaitAsync(cancellationToken);
			}
			try {
				obj.SetCancellationToken(cancellationToken);
				await obj.SetUploadStreamAsync(uploadStream == null ? null : new StreamAdapter(uploadStream));
			} catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageBackblazeb2Exception(e);
			} finally {
				obj.SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed) SetUploadStreamGuard.Release();
			}
		}

		/// <summary>
		/// Uploads one part of a multipart upload, identified by the ID from StartMultipartUpload
		/// and by partNumber; both values go to the inner object unchecked.
		/// </summary>
		public async Task UploadPart(string multipartFileId, int partNumber, CancellationToken cancellationToken) {
			RTKCheck();
			if (!disposed) {
				await UploadPartGuard.WaitAsync(cancellationToken);
			}
			try {
				obj.SetCancellationToken(cancellationToken);
				await obj.UploadPart(multipartFileId, partNumber);
			} catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageBackblazeb2Exception(e);
			} finally {
				obj.SetCancellationToken(System.Threading.CancellationToken.None);
				if (!disposed) UploadPartGuard.Release();
			}
		}
	}

	/// <summary>
	/// Serializable exception type with the standard constructors; it adds no state, so
	/// serialization defers entirely to the base class.
	/// </summary>
	[Serializable]
	public class CloudStorageBoxException : CloudStorageException {
		public CloudStorageBoxException() : base() {}
		public CloudStorageBoxException(string msg) : base(msg) {}
		public CloudStorageBoxException(string msg, Exception e) : base(msg, e) {}
		protected CloudStorageBoxException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		/// <summary>
		/// The override only calls the base implementation, since this type has no extra fields to
		/// write.
		/// </summary>
		[System.Security.SecurityCritical]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			base.GetObjectData(info, context);
		}
		/// <summary>
		/// Builds the exception from a MailException, so callers inside the assembly can convert
		/// low-level errors directly.
		/// </summary>
		internal CloudStorageBoxException(MailException e) : base(e) { }
	}

	#region EventArg Classes

	/// <summary>
	/// Like the other event-argument classes, the public getters read internal fields that the
	/// event source fills in before raising the event.
	/// </summary>
	public class BoxEndTransferEventArgs : EventArgs
	{

		public int Direction {
			get { return _Direction; }
		}

		/// <summary>
		/// Charset is the encoding name that the classes with byte-array payloads pass to
		/// TextConverter.Decode for their string forms.
		/// </summary>
		internal string Charset = null;
		internal int _Direction = 0;
	}

	public class BoxErrorEventArgs : EventArgs
	{

		public int ErrorCode {
			get { return _ErrorCode; }
		}

		public string Description {
			get { return _Description; }
		}

		internal string Charset = null;
		internal int _ErrorCode = 0;
		internal string _Description = null;
	}

	public class BoxFragmentCompleteEventArgs : EventArgs
	{

		public int FragmentNumber {
			get { return _FragmentNumber; }
		}

		public int FragmentCount {
			get { return _FragmentCount; }
		}

		/// <summary>
		/// The only writable member of this class, so a handler can set it and the event source can
		/// read it back after the event returns.
		/// </summary>
		public bool Interrupt {
			get { return _Interrupt; }
			set { _Interrupt = value; }
		}

		internal string Charset = null;
		internal int _FragmentNumber = 0;
		internal int _FragmentCount = 0;
		internal bool _Interrupt = false;
	}

	public class BoxHeaderEventArgs : EventArgs
	{

		public string Field {
			get { return _Field; }
		}

		public string Value {
			get { return _Value; }
		}

		internal string Charset = null;
		internal string _Field = null;
		internal string _Value = null;
	}

	public class BoxLogEventArgs : EventArgs
	{

		public int LogLevel {
			get { return _LogLevel; }
		}

		public string Message {
			get { return _Message; }
		}

		public string LogType {
			get { return _LogType; }
		}

		internal string Charset = null;
		internal int _LogLevel = 0;
		internal string _Message = null;
		internal string _LogType = null;
	}

	public class BoxMetadataListEventArgs : EventArgs
	{

		public string Name {
			get { return _Name; }
		}

		public string Value {
			get { return _Value; }
		}

		public int ValueType {
			get { return _ValueType; }
		}

		public string ContainerScope {
			get { return _ContainerScope; }
		}

		public string ContainerSchema {
			get { return _ContainerSchema; }
		}

		public string ResourceId {
			get { return _ResourceId; }
		}

		internal string Charset = null;
		internal string _Name = null;
		internal string _Value = null;
		internal int _ValueType = 0;
		internal string _ContainerScope = null;
		internal string _ContainerSchema = null;
		internal string _ResourceId = null;
	}

	public class BoxProgressEventArgs : EventArgs
	{

		public int Direction {
			get { return _Direction; }
		}

		public long BytesTransferred {
			get { return _BytesTransferred; }
		}

		public long TotalBytes {
			get { return _TotalBytes; }
		}

		public int PercentDone {
			get { return _PercentDone; }
		}

		internal string Charset = null;
		internal int _Direction = 0;
		internal long _BytesTransferred = 0;
		internal long _TotalBytes = 0;
		internal int _PercentDone = 0;
	}

	public class BoxResourceListEventArgs : EventArgs
	{

		public string Id {
			get { return _Id; }
		}

		public string Name {
			get { return _Name; }
		}

		public string Description {
			get { return _Description; }
		}

		public int ResourceType {
			get { return _ResourceType; }
		}

		public string CreatedTime {
			get { return _CreatedTime; }
		}

		public string ModifiedTime {
			get { return _ModifiedTime; }
		}

		public long Size {
			get { return _Size; }
		}

		public string VersionId {
			get { return _VersionId; }
		}

		public string ETag {
			get { return _ETag; }
		}

		public string Hash {
			get { return _Hash; }
		}

		public bool Trashed {
			get { return _Trashed; }
		}

		public string SharedLink {
			get { return _SharedLink; }
		}

		internal string Charset = null;
		internal string _Id = null;
		internal string _Name = null;
		internal string _Description = null;
		internal int _ResourceType = 0;
		internal string _CreatedTime = null;
		internal string _ModifiedTime = null;
		internal long _Size = 0;
		internal string _VersionId = null;
		internal string _ETag = null;
		internal string _Hash = null;
		internal bool _Trashed = false;
		internal string _SharedLink = null;
	}

	public class BoxSSLServerAuthenticationEventArgs : EventArgs
	{

		/// <summary>
		/// Raw bytes of the certificate as received; CertEncoded is derived from them.
		/// </summary>
		public byte[] CertEncodedB {
			get { return _CertEncodedB; }
		}

		/// <summary>
		/// Decoded from CertEncodedB with Charset on every access, so each read does a new
		/// conversion and no string is cached.
		/// </summary>
		public string CertEncoded {
			get { return TextConverter.Decode(CertEncodedB, Charset); }
		}

		public string CertSubject {
			get { return _CertSubject; }
		}

		public string CertIssuer {
			get { return _CertIssuer; }
		}

		public string Status {
			get { return _Status; }
		}

		/// <summary>
		/// Writable so the handler can report its decision back; it starts as false.
		/// </summary>
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}

		internal string Charset = null;
		internal byte[] _CertEncodedB = null;
		internal string _CertSubject = null;
		internal string _CertIssuer = null;
		internal string _Status = null;
		internal bool _Accept = false;
	}

	public class BoxSSLStatusEventArgs : EventArgs
	{

		public string Message {
			get { return _Message; }
		}

		internal string Charset = null;
		internal string _Message = null;
	}

	public class BoxStartTransferEventArgs : EventArgs
	{

		public int Direction {
			get { return _Direction; }
		}

		internal string Charset = null;
		internal int _Direction = 0;
	}

	public class BoxTransferEventArgs : EventArgs
	{

		public int Direction {
			get { return _Direction; }
		}

		public long BytesTransferred {
			get { return _BytesTransferred; }
		}

		public int PercentDone {
			get { return _PercentDone; }
		}

		/// <summary>
		/// Raw transferred bytes; Text decodes them with Charset each time it is read.
		/// </summary>
		public byte[] TextB {
			get { return _TextB; }
		}

		public string Text {
			get { return TextConverter.Decode(TextB, Charset); }
		}

		internal string Charset = null;
		internal int _Direction = 0;
		internal long _BytesTransferred = 0;
		internal int _PercentDone = 0;
		internal byte[] _TextB = null;
	}

	#endregion
}
