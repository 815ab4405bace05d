/*
 * Wraps a BlobStorage.S3ClientBase instance in a designer-friendly Component for bucket and object
 * work, exposing its settings as properties, its operations as methods and its callbacks as
 * events. The constructor creates the client, seeds its defaults and validates a license. Methods
 * then call RTKCheck before delegating, and property accessors and methods rethrow each
 * BlobStorage.MailProtocolException as CloudStorageGooglestorageException. The Fire methods belong
 * to the BlobStorage event interfaces the class implements. Each fills one of the EventArgs
 * classes at the top and runs handlers either directly or through InvokeThrough. Handler failures
 * are stored on the client with SetError and, outside FireError, also reported to OnError.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using BlobStorage;

namespace nsoftware.CloudStorage {

	#region EventArg Classes
	/// <summary>
	/// Carries one bucket's fields to OnBucketList handlers. FireBucketList assigns the internal
	/// fields before any handler runs, and since the getters are read-only, a handler can inspect
	/// what the client reported but cannot alter it.
	/// </summary>
	public class GooglestorageBucketListEventArgs : EventArgs {
		/// <summary>
		/// Filled from obj.GetCharset() when the event fires. Nothing in this file reads it back
		/// after handlers return, so setting it in a handler changes only this args instance; the
		/// same holds for every Charset property below.
		/// </summary>
		public String Charset {get; set;}

		public string BucketName { get { return _BucketName; }  }
		internal string _BucketName;

		public string CreationDate { get { return _CreationDate; }  }
		internal string _CreationDate;

		public string OwnerId { get { return _OwnerId; }  }
		internal string _OwnerId;

		public string OwnerName { get { return _OwnerName; }  }
		internal string _OwnerName;

	}

	/// <summary>
	/// Created by FireEndTransfer with the client's direction integer passed through unchanged;
	/// this file defines no mapping for its values, so compare it against the same values seen in
	/// StartTransfer and Progress.
	/// </summary>
	public class GooglestorageEndTransferEventArgs : EventArgs {
		public String Charset {get; set;}

		/// <summary>
		/// Type of Direction.
		/// </summary>
		public int Direction { get { return _Direction; } }
		internal int _Direction;
	}

	/// <summary>
	/// Built in two places: FireError copies the client's code and text and sets Charset, while
	/// ReportEventError fills code and text from a wrapped handler exception and leaves Charset at
	/// null.
	/// </summary>
	public class GooglestorageErrorEventArgs : EventArgs {
		public string Charset { get; set; }

		/// <summary>
		/// The error code returned from the server.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; }  }
		internal int _ErrorCode;
		
		/// <summary>
		/// The error description sent by the server.
		/// </summary>
		public string Description { get { return _Description; }  }
		internal string _Description;

	}

	/// <summary>
	/// One instance is created per FireHeader call, so a handler sees a single field and value pair
	/// at a time; repeated header fields arrive as separate events rather than being merged here.
	/// </summary>
	public class GooglestorageHeaderEventArgs : EventArgs {
		public string Charset { get; set; }

		/// <summary>
		/// Header field.
		/// </summary>
		public string Field { get { return _Field; } }
		internal string _Field;
		
		/// <summary>
		/// Header value.
		/// </summary>
		public string Value { get { return _Value; } }
		internal string _Value;

	}

	/// <summary>
	/// LogLevel, Message and LogType arrive exactly as passed to FireLog; no level filtering
	/// happens in this file, so each call made while a handler is attached reaches that handler.
	/// </summary>
	public class GooglestorageLogEventArgs : EventArgs {
		public string Charset { get; set; }

		/// <summary>
		/// The log level for the message.
		/// </summary>
		public int LogLevel { get { return _LogLevel; }  }
		internal int _LogLevel;
		
		/// <summary>
		/// The text of the log message.
		/// </summary>
		public string Message { get { return _Message; }  }
		internal string _Message;
		
		/// <summary>
		/// The type of log message.
		/// </summary>
		public string LogType { get { return _LogType; }  }
		internal string _LogType;

	}

	/// <summary>
	/// FireMetadataList builds a fresh instance for each name and value pair, so a handler that
	/// keeps a reference to an earlier instance still sees that earlier pair.
	/// </summary>
	public class GooglestorageMetadataListEventArgs : EventArgs {
		public String Charset {get; set;}

		public string Name { get { return _Name; }  }
		internal string _Name;

		public string Value { get { return _Value; }  }
		internal string _Value;

	}

	/// <summary>
	/// Each of FireObjectList's eleven parameters lands in its own field, which lets one type serve
	/// object, version and upload listings; every field is assigned on each call, so fields a
	/// listing does not use hold exactly what the client passed for them.
	/// </summary>
	public class GooglestorageObjectListEventArgs : EventArgs {
		public String Charset {get; set;}

		public string BucketName { get { return _BucketName; }  }
		internal string _BucketName;

		public string ObjectName { get { return _ObjectName; }  }
		internal string _ObjectName;

		public string LastModified { get { return _LastModified; }  }
		internal string _LastModified;

		public long Size { get { return _Size; }  }
		internal long _Size;

		public string ETag { get { return _ETag; }  }
		internal string _ETag;

		public string OwnerId { get { return _OwnerId; }  }
		internal string _OwnerId;

		public string OwnerName { get { return _OwnerName; }  }
		internal string _OwnerName;

		public string UploadId { get { return _UploadId; }  }
		internal string _UploadId;

		public string VersionId { get { return _VersionId; }  }
		internal string _VersionId;

		public bool LatestVersion { get { return _LatestVersion; }  }
		internal bool _LatestVersion;

		public bool Deleted { get { return _Deleted; }  }
		internal bool _Deleted;

	}

	/// <summary>
	/// FirePrefixList pairs every prefix with the bucket name it was reported for, so handlers can
	/// tell apart prefixes that come from different buckets.
	/// </summary>
	public class GooglestoragePrefixListEventArgs : EventArgs {
		public String Charset {get; set;}

		public string BucketName { get { return _BucketName; }  }
		internal string _BucketName;

		public string Prefix { get { return _Prefix; }  }
		internal string _Prefix;

	}

	/// <summary>
	/// PercentDone arrives precomputed from the client; it is not derived here from
	/// BytesTransferred and TotalBytes, so the three values are shown exactly as passed to
	/// FireProgress.
	/// </summary>
	public class GooglestorageProgressEventArgs : EventArgs {
		public string Charset { get; set; }

		/// <summary>
		/// Type of direction.
		/// </summary>
		public int Direction { get { return _Direction; }  }
		internal int _Direction;
		
		/// <summary>
		/// The number of bytes transferred at the time of the event.
		/// </summary>
		public long BytesTransferred { get { return _BytesTransferred; }  }
		internal long _BytesTransferred;
		
		/// <summary>
		/// The total number of bytes in the transfer.
		/// </summary>
		public long TotalBytes { get { return _TotalBytes; }  }
		internal long _TotalBytes;
		
		/// <summary>
		/// The percent of the transfer that has been completed.
		/// </summary>
		public int PercentDone { get { return _PercentDone; }  }
		internal int _PercentDone;

	}

	/// <summary>
	/// Accept is the one value that FireSSLServerAuthentication reads back after handlers run;
	/// every other field is written before the handlers and only read by them.
	/// </summary>
	public class GooglestorageSSLServerAuthenticationEventArgs : EventArgs {
		public string Charset { get; set; }

		/// <summary>
		/// The certificate encoded in Base64 (PEM).
		/// </summary>
		public string CertEncoded { get { if (_CertEncoded == null) _CertEncoded = System.Text.Encoding.ASCII.GetString(CertEncodedB); return _CertEncoded; }  }
		internal string _CertEncoded;
		/// <summary>
		/// Returns the very array FireSSLServerAuthentication stored, without copying, so a handler
		/// that modifies it modifies the array the client passed in.
		/// </summary>
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		internal byte[] _CertEncodedB;


		/// <summary>
		/// The subject of the certificate.
		/// </summary>
		public string CertSubject { get { return _CertSubject; }  }
		internal string _CertSubject;
		
		/// <summary>
		/// The issuer of the certificate.
		/// </summary>
		public string CertIssuer { get { return _CertIssuer; }  }
		internal string _CertIssuer;
		
		/// <summary>
		/// The validation result of the leaf certificate
		/// </summary>
		public string Status { get { return _Status; }  }
		internal string _Status;
		
		/// <summary>
		/// Set to true to accept the certificate being passed in, or false to reject the connection
		/// </summary>
		public bool Accept { get { return _Accept; } set {_Accept = value;} }
		internal bool _Accept;

	}

	public class GooglestorageSSLStatusEventArgs : EventArgs {
		public string Charset { get; set; }

		/// <summary>
		/// This message gives information on the status of the secure connection.
		/// </summary>
		public string Message { get { return _Message; }  }
		internal string _Message;

	}

	public class GooglestorageStartTransferEventArgs : EventArgs {
		public String Charset {get; set;}

		/// <summary>
		/// The direction indicates download or upload.
		/// </summary>
		public int Direction { get { return _Direction; } }
		internal int _Direction;
	}

	/// <summary>
	/// The transferred chunk is kept as bytes in TextB and only turned into a string when Text is
	/// read, so handlers that use TextB never pay for decoding.
	/// </summary>
	public class GooglestorageTransferEventArgs : EventArgs {
		public string Charset { get; set; }

		/// <summary>
		/// The direction indicates download or upload.
		/// </summary>
		public int Direction { get { return _Direction; }  }
		internal int _Direction;
		
		/// <summary>
		/// The number of bytes transferred since the beginning of the transfer.
		/// </summary>
		public long BytesTransferred { get { return _BytesTransferred; }  }
		internal long _BytesTransferred;
		
		/// <summary>
		/// Percent of the transfer completed.
		/// </summary>
		public int PercentDone { get { return _PercentDone; }  }
		internal int _PercentDone;
		
		/// <summary>
		/// Contains the available text transferred.
		/// </summary>
		public string Text { get { if (_Text == null) _Text = System.Text.Encoding.ASCII.GetString(TextB); return _Text; }  }
		internal string _Text;
		public byte[] TextB { get { return _TextB; } }
		internal byte[] _TextB;

	}
	#endregion

	/// <summary>
	/// The Cloud Storage control communicates with Google Storage to allow users to access Google Storage resources to upload, retrieve, and manage buckets and objects.
	/// </summary>
	/// <remarks><para>
	/// The Cloud Storage control enables users to communicate with Google Storage and access the resources available. 
	/// To start a transfer, provide user-specific information through the <see cref="LocalFile"/> properties as well as the Google Storage-specific information 
	/// (<see cref="Bucket"/> and <see cref="ObjectData"/>).
	/// </para><para>
	/// This component must be configured to access data through an authorized account at Google Storage.
	/// </para></remarks>
	[DefaultEvent("OnTransfer")]
	[LicenseProvider(typeof(GooglestorageExtraValues))]
	public partial class Googlestorage: Component, BlobStorage.IGooglestorageEvents, BlobStorage.IBucketListEvents, BlobStorage.IBaseTransferEvents , BlobStorage.ISslEvents {

		#region Private Code
		/// <summary>
		/// Static token handed to LicenseManager.LockContext and UnlockContext so the swapped
		/// license context in the constructor stays locked by this class for the duration of
		/// validation.
		/// </summary>
		private static readonly object licenseManagerLock = new object();
		private static object httpCtx = null;
		/// <summary>
		/// Returns httpCtx when it holds a value and otherwise GetHttpContextBase's result; any
		/// exception is swallowed and reported as null, so callers treat a failure the same as
		/// having no context.
		/// </summary>
		private static object GetHttpContext() {
            try {
                return httpCtx ?? GetHttpContextBase();
            } catch {
                return null;
            }
        }

        private static object GetHttpContextBase() {
            return null;
        }


		#endregion
		
		#region Constructors/Destructors
		/// <summary>
		/// Chains to the full constructor with no container and no runtime key, so licensing goes
		/// through LicenseManager rather than RTKCheck.
		/// </summary>
		public Googlestorage() : this(null, null) {}
		
		/// <summary>
		/// Supplying a runtime key makes the full constructor validate it immediately through
		/// RTKCheck, so an invalid key fails at construction instead of on the first method call.
		/// </summary>
		public Googlestorage(string rtk) : this(null, rtk) {}
		
		/// <summary>
		/// Used when a designer or caller owns an IContainer; the full constructor adds this
		/// component to it.
		/// </summary>
		public Googlestorage(IContainer container) : this(container, null) {}
		
		/// <summary>
		/// Builds the client, seeds its defaults, then picks a licensing route: an explicit runtime
		/// key, a swapped runtime license context, or plain LicenseManager validation.
		/// </summary>
		public Googlestorage(IContainer container, string rtk) {
         // Cleared first so RTKCheck performs at least one validation for this instance before
         // marking it passed.
         rtk_pass = false;
         // Adding to the container lets the container dispose this component together with its
         // other members, which runs MyDispose.
         if(container != null)
            container.Add(this);
         try {
               // Created before the client because the client receives the same object;
               // InvokeEvent later locks and waits on it while a posted handler runs.
               syncObj = new object();
               // The client is given this component and syncObj, and every property and method
               // below goes through this one field.
               obj = new BlobStorage.S3ClientBase(this, syncObj);
               obj.SetText("CloudStorage");
               ((BlobStorage.ProviderBase)(obj)).SetTag("8669");
               // These defaults match the DefaultValue attributes on the corresponding properties,
               // for example Region "us" and Timeout 60; changing one side without the other makes
               // the designer treat the new value as non-default.
               obj.SetAccessPolicy(0);
               obj.SetAccessToken("");
               obj.SetBucket("");
               obj.SetEncryptionAlgorithm(0);
               obj.SetFollowRedirects(0);
               obj.SetLocalFile("");
               obj.SetOverwrite(false);
               obj.SetProjectId("");
               obj.SetRegion("us");
               obj.SetSSLProvider(0);
               obj.SetTimeout(60);
               
               
         } catch (BlobStorage.MailProtocolException) {
         }
         
		// With a key, validation runs through RTKCheck; without one, the license from
		// LicenseManager.Validate is kept in lob so MyDispose can release it later.
		if (rtk != null) {
            this.rtk = rtk;
            RTKCheck();
         } else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
            // Swaps in a BlobStorage.RuntimeLicenseContext under a lock on the LicenseManager type
            // and restores the saved context in finally, so other code never sees the swapped
            // context; exceptions from Validate in this branch are swallowed and no license is
            // kept in lob.
            lock(typeof(LicenseManager)) {
               LicenseContext saveContext = LicenseManager.CurrentContext;
               try {
                  LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext();
                  LicenseManager.LockContext(licenseManagerLock);
                  LicenseManager.Validate(typeof(Googlestorage), this);
               } catch (Exception) {
               } finally {
                  LicenseManager.UnlockContext(licenseManagerLock);
                  LicenseManager.CurrentContext = saveContext;
               }
            }
         } else lob = LicenseManager.Validate(typeof(Googlestorage), this);
		}

		#endregion

      #region Properties
      /// <summary>
		/// Information about the component. Click to visit the product web page.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValueAttribute("Cloud Storage 2022 - www.nsoftware.example")]
		[ParenthesizePropertyName(true)]
		[Editor("nsoftware.CloudStorage.AboutGooglestorageTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public string About {
				// Returns fixed text regardless of any assignment, since the setter below discards
				// its value.
				get { return "Cloud Storage 2022 [Build 8669]"; }
      set { }
		}

		/// <summary>
		/// Runtime license key (derived automatically from the development license).
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Runtime license key (derived automatically from the development license).")]
		[DefaultValue("")]
		[Category("GoogleStorage")]
		public string RuntimeLicense {
			// Returns a key already held in rtk; otherwise derives one through
			// LicenseKeyHelper.GetRuntimeLicense, keeps it in rtk, and reports an empty string
			// when that fails or returns null.
			get { 
				if (rtk != null && rtk.Length > 0) return rtk;
				try {
               int token = 0;
					rtk = BlobStorage.LicenseKeyHelper.GetRuntimeLicense(48, typeof(Googlestorage), ref token);
            } catch (Exception) {}
				return rtk == null ? "" : rtk;
			}
			// Null or empty assignments are ignored and the old key stays; assigning "-" first
			// stores "-" and then clears rtk to null, so the next read derives a key again.
			set {
				if (value != null && value.Length > 0) {
            rtk = value;
         }
         if (value == "-") rtk = null;
			}
		}
		/// <summary>
		/// Validates rtk once per instance: rtk_pass is set only after ValidateRuntimeLicense
		/// returns, so if it throws, the next method call validates again.
		/// </summary>
		private void RTKCheck() {
         if (!rtk_pass) {
            BlobStorage.LicenseKeyHelper.ValidateRuntimeLicense(48, typeof(Googlestorage), rtk);
            rtk_pass = true;
         }
		}
		#endregion

		/// <summary>
		/// Releases the LicenseManager license and nulls lob so a second call skips it, then
		/// disposes the client.
		/// </summary>
		private void MyDispose() {
         if (lob != null) {
            lob.Dispose(); lob = null;
         }
         if (obj != null)
            obj.Dispose();
		}

      #region IDisposable Implementation

      /// <summary>
      /// MyDispose runs inside try so base.Dispose still runs even when releasing the license or
      /// the client throws.
      /// </summary>
      protected override void Dispose(bool disposing) {
			try {
            MyDispose();
         } finally {
            base.Dispose(disposing);
         }
      }

      #endregion

		#region Events and Event Delegates
      #region OnBucketList
      /// <summary>
      /// Fires once for each bucket returned when listing buckets.
      /// </summary>
      [Description("Fires once for each bucket returned when listing buckets.")]
      public event OnBucketListHandler OnBucketList;
      public delegate void OnBucketListHandler(object sender, GooglestorageBucketListEventArgs e);

      /// <summary>
      /// Like every Fire method, builds its args only when at least one handler is attached, so an
      /// unsubscribed event costs nothing beyond the null check.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) { 
          if (OnBucketList != null) {
            GooglestorageBucketListEventArgs e = new GooglestorageBucketListEventArgs();
            e.Charset = obj.GetCharset();
            e._BucketName = bucketName;
            e._CreationDate = creationDate;
            e._OwnerId = ownerId;
            e._OwnerName = ownerName;
              try {
                // Handlers run through InvokeEvent only when a context is set and differs from the
                // current thread's context; otherwise they run directly on the calling thread.
                // Because & evaluates both sides, SynchronizationContext.Current is read even when
                // invoker is null.
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnBucketList, e);
                } else OnBucketList((object)this, e);
              } catch (Exception ex) {
                // Any handler exception, including one rethrown from the posted call in
                // InvokeEvent, is wrapped with code -1 and a message naming the event, then
                // reported to OnError and stored on the client through SetError rather than
                // propagated to the caller.
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnEndTransfer
      /// <summary>
      /// This event fires when a document finishes transferring. 
      /// </summary>
      [Description("This event fires when a document finishes transferring.")]
      public event OnEndTransferHandler OnEndTransfer;
      public delegate void OnEndTransferHandler(object sender, GooglestorageEndTransferEventArgs e);

      /// <summary>
      /// Same pattern as FireBucketList, carrying only the direction value the client passes when a
      /// transfer ends.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireEndTransfer(int direction) { 
          if (OnEndTransfer != null) {
            GooglestorageEndTransferEventArgs e = new GooglestorageEndTransferEventArgs();
            e.Charset = obj.GetCharset();
            e._Direction = direction;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnEndTransfer, e);
                } else OnEndTransfer((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnError
      /// <summary>
      /// Information about errors during data delivery.
      /// </summary>
      [Description("Information about errors during data delivery.")]
      public event OnErrorHandler OnError;
      public delegate void OnErrorHandler(object sender, GooglestorageErrorEventArgs e);

      /// <summary>
      /// Delivers client errors to OnError using the same dispatch rule as the other Fire methods.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireError(int errorCode, string description) { 
          if (OnError != null) {
            GooglestorageErrorEventArgs e = new GooglestorageErrorEventArgs();
            e.Charset = obj.GetCharset();
            e._ErrorCode = errorCode;
            e._Description = description;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnError, e);
                } else OnError((object)this, e);
              } catch (Exception ex) {
                // Unlike the other Fire methods, a failing Error handler is not passed to
                // ReportEventError, so its exception is only stored on the client through SetError
                // and the handler is not invoked a second time.
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnHeader
      /// <summary>
      /// This event is fired every time a header line comes in. 
      /// </summary>
      [Description("This event is fired every time a header line comes in.")]
      public event OnHeaderHandler OnHeader;
      public delegate void OnHeaderHandler(object sender, GooglestorageHeaderEventArgs e);

      /// <summary>
      /// Raised once per header line the client reports, with each call producing its own args
      /// instance.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireHeader(string field, string value) { 
          if (OnHeader != null) {
            GooglestorageHeaderEventArgs e = new GooglestorageHeaderEventArgs();
            e.Charset = obj.GetCharset();
            e._Field = field;
            e._Value = value;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnHeader, e);
                } else OnHeader((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnLog
      /// <summary>
      /// This event fires once for each log message. 
      /// </summary>
      [Description("This event fires once for each log message.")]
      public event OnLogHandler OnLog;
      public delegate void OnLogHandler(object sender, GooglestorageLogEventArgs e);

      /// <summary>
      /// Passes the client's level, text and type unchanged; any filtering by level is left to the
      /// handler.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireLog(int logLevel, string message, string logType) { 
          if (OnLog != null) {
            GooglestorageLogEventArgs e = new GooglestorageLogEventArgs();
            e.Charset = obj.GetCharset();
            e._LogLevel = logLevel;
            e._Message = message;
            e._LogType = logType;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnLog, e);
                } else OnLog((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnMetadataList
      /// <summary>
      /// Fires once for each metadata item returned when object information and metadata is retrieved.
      /// </summary>
      [Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
      public event OnMetadataListHandler OnMetadataList;
      public delegate void OnMetadataListHandler(object sender, GooglestorageMetadataListEventArgs e);

      /// <summary>
      /// Raised once per metadata pair the client reports, with the same dispatch and error
      /// handling as FireBucketList.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireMetadataList(string name, string value) { 
          if (OnMetadataList != null) {
            GooglestorageMetadataListEventArgs e = new GooglestorageMetadataListEventArgs();
            e.Charset = obj.GetCharset();
            e._Name = name;
            e._Value = value;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnMetadataList, e);
                } else OnMetadataList((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnObjectList
      /// <summary>
      /// Fires once for each object, object version, or multipart upload returned when listing such items.
      /// </summary>
      [Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
      public event OnObjectListHandler OnObjectList;
      public delegate void OnObjectListHandler(object sender, GooglestorageObjectListEventArgs e);

      /// <summary>
      /// The ETag parameter keeps the same name as the args property, so it is assigned to e._ETag
      /// explicitly; the eleven values are copied in order before dispatch.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) { 
          if (OnObjectList != null) {
            GooglestorageObjectListEventArgs e = new GooglestorageObjectListEventArgs();
            e.Charset = obj.GetCharset();
            e._BucketName = bucketName;
            e._ObjectName = objectName;
            e._LastModified = lastModified;
            e._Size = size;
            e._ETag = ETag;
            e._OwnerId = ownerId;
            e._OwnerName = ownerName;
            e._UploadId = uploadId;
            e._VersionId = versionId;
            e._LatestVersion = latestVersion;
            e._Deleted = deleted;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnObjectList, e);
                } else OnObjectList((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnPrefixList
      /// <summary>
      /// Fires once for each common prefix returned when listing objects.
      /// </summary>
      [Description("Fires once for each common prefix returned when listing objects.")]
      public event OnPrefixListHandler OnPrefixList;
      public delegate void OnPrefixListHandler(object sender, GooglestoragePrefixListEventArgs e);

      /// <summary>
      /// Raised once per common prefix the client reports, carrying the bucket name alongside it.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FirePrefixList(string bucketName, string prefix) { 
          if (OnPrefixList != null) {
            GooglestoragePrefixListEventArgs e = new GooglestoragePrefixListEventArgs();
            e.Charset = obj.GetCharset();
            e._BucketName = bucketName;
            e._Prefix = prefix;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnPrefixList, e);
                } else OnPrefixList((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnProgress
      /// <summary>
      /// Fires during an upload or download to indicate transfer progress.
      /// </summary>
      /// <remarks>
      /// This event fires after every block that is transferred; the PercentDone and BytesTransferred parameters show the percent and number of bytes, respectively, of the transfer that has been completed thus far.
      /// </remarks>
      [Description("Fires during an upload or download to indicate transfer progress.")]
      public event OnProgressHandler OnProgress;
      public delegate void OnProgressHandler(object sender, GooglestorageProgressEventArgs e);

      /// <summary>
      /// Forwards the client's counters unchanged; for example, 512 of 2048 bytes arrives with
      /// whatever PercentDone the client computed, normally 25, without recalculation here.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { 
          if (OnProgress != null) {
            GooglestorageProgressEventArgs e = new GooglestorageProgressEventArgs();
            e.Charset = obj.GetCharset();
            e._Direction = direction;
            e._BytesTransferred = bytesTransferred;
            e._TotalBytes = totalBytes;
            e._PercentDone = percentDone;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnProgress, e);
                } else OnProgress((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnSSLServerAuthentication
      /// <summary>
      /// Fired after the server presents its certificate to the client.
      /// </summary>
      /// <remarks>
      /// This event is fired after the server presents its certificate to the client. This event provides all of the information about this certificate. If the server did not present a trusted certificate, Accept will be false. This event is commonly used to prompt the user about unknown certificates, and to determine if the user wants to accept the certificate.
      /// </remarks>
      [Description("Fired after the server presents its certificate to the client.")]
      public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
      public delegate void OnSSLServerAuthenticationHandler(object sender, GooglestorageSSLServerAuthenticationEventArgs e);

      /// <summary>
      /// The accept array is an in-out slot: element 0 carries the client's initial verdict into
      /// the args and receives the handlers' verdict back, so callers must pass an array with at
      /// least one element.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { 
          if (OnSSLServerAuthentication != null) {
            GooglestorageSSLServerAuthenticationEventArgs e = new GooglestorageSSLServerAuthenticationEventArgs();
            e.Charset = obj.GetCharset();
            e._CertEncodedB = certEncoded;
            e._CertSubject = certSubject;
            e._CertIssuer = certIssuer;
            e._Status = status;
            // If accept is empty, this index throws before any handler runs, and the exception is
            // not caught by the handler try block below.
            e._Accept = accept[0];
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnSSLServerAuthentication, e);
                } else OnSSLServerAuthentication((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
            // Runs after the try block, so even when a handler throws, the Accept value it set
            // before throwing still reaches the client.
            accept[0] = e._Accept;
          }
      }
      
      #endregion

      #region OnSSLStatus
      /// <summary>
      /// Shows the progress of the secure connection.
      /// </summary>
      /// <remarks>
      /// This event is fired to indicate changes in the secure connection.
      /// </remarks>
      [Description("Shows the progress of the secure connection.")]
      public event OnSSLStatusHandler OnSSLStatus;
      public delegate void OnSSLStatusHandler(object sender, GooglestorageSSLStatusEventArgs e);

      /// <summary>
      /// Forwards each status message about the secure connection, with the usual dispatch and
      /// error handling.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireSSLStatus(string message) { 
          if (OnSSLStatus != null) {
            GooglestorageSSLStatusEventArgs e = new GooglestorageSSLStatusEventArgs();
            e.Charset = obj.GetCharset();
            e._Message = message;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnSSLStatus, e);
                } else OnSSLStatus((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnStartTransfer
      /// <summary>
      /// This event fires when a document starts transferring (after the headers).
      /// </summary>
      [Description("This event fires when a document starts transferring (after the headers).")]
      public event OnStartTransferHandler OnStartTransfer;
      public delegate void OnStartTransferHandler(object sender, GooglestorageStartTransferEventArgs e);

      /// <summary>
      /// Raised when the client reports that a transfer is starting, with the same direction values
      /// as FireEndTransfer.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireStartTransfer(int direction) { 
          if (OnStartTransfer != null) {
            GooglestorageStartTransferEventArgs e = new GooglestorageStartTransferEventArgs();
            e.Charset = obj.GetCharset();
            e._Direction = direction;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnStartTransfer, e);
                } else OnStartTransfer((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      
      #endregion

      #region OnTransfer
      /// <summary>
      /// This event is fired while a document transfers (delivers document).
      /// </summary>
      [Description("This event is fired while a document transfers (delivers document).")]
      public event OnTransferHandler OnTransfer;
      public delegate void OnTransferHandler(object sender, GooglestorageTransferEventArgs e);

      /// <summary>
      /// Carries each transferred chunk together with running totals; the byte array is stored by
      /// reference and decoded only if a handler reads Text.
      /// </summary>
      [EditorBrowsableAttribute(EditorBrowsableState.Never)]
      public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { 
          if (OnTransfer != null) {
            GooglestorageTransferEventArgs e = new GooglestorageTransferEventArgs();
            e.Charset = obj.GetCharset();
            e._Direction = direction;
            e._BytesTransferred = bytesTransferred;
            e._PercentDone = percentDone;
            // The array is not copied, so handlers see the client's buffer as it was passed to
            // this call.
            e._TextB = text;
              try {
                if(invoker != null & invoker != SynchronizationContext.Current) {
                    InvokeEvent(OnTransfer, e);
                } else OnTransfer((object)this, e);
              } catch (Exception ex) {
                BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
                ReportEventError(ce);
                ((BlobStorage.ProviderBase)(obj)).SetError(ce);
              }
          }
      }
      #endregion

      /// <summary>
      /// Reports a wrapped handler failure to OnError directly on the current thread, bypassing
      /// InvokeThrough; the args get the wrapper's code and text but no Charset.
      /// </summary>
      private void ReportEventError(BlobStorage.MailProtocolException ce) {
          if (OnError != null) {
            GooglestorageErrorEventArgs e = new GooglestorageErrorEventArgs();
            e._ErrorCode = ce.GetErrorCode();
            e._Description = ce.GetErrorText();
            OnError(this, e);
          }
      }

		#endregion

      #region Threading Support

      /// <summary>
      /// Shared with the client at construction and used by InvokeEvent as both the lock and the
      /// object waited on while a posted handler runs.
      /// </summary>
      private object syncObj;
      /// <summary>
      /// Holds the runtime key set in the constructor, through RuntimeLicense, or derived by its
      /// getter; RTKCheck and Config read it.
      /// </summary>
      private string rtk;
      /// <summary>
      /// License from LicenseManager.Validate when no runtime key was given; MyDispose disposes it.
      /// </summary>
      private System.ComponentModel.License lob;
      /// <summary>
      /// True once RTKCheck has validated rtk, so later method calls skip validation.
      /// </summary>
      private bool rtk_pass;

		/// <summary>
      /// If set to a valid Control, all event calls are synchronized through it.
      /// </summary>
      [Browsable(true)]
      [DefaultValue(null)]
      [Description("If set to a valid Control, all event calls are synchronized through it.")]
      public System.Threading.SynchronizationContext InvokeThrough { 
          // Returns the same context given to the setter; the Fire methods compare it with
          // SynchronizationContext.Current on each event.
          get {
              return invoker;
          }
          set {
              invoker = value;
          }
      }

      /// <summary>
      /// Null by default, which makes every Fire method call handlers directly on the thread that
      /// raised the event.
      /// </summary>
      private System.Threading.SynchronizationContext invoker;

      /// <summary>
      /// Runs a handler synchronously on the invoker context: it posts the call, then blocks the
      /// raising thread under syncObj until the posted delegate finishes, and rethrows any handler
      /// exception to the Fire method that called it.
      /// </summary>
      private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs){
          lock(syncObj) {
              // Written by the posted delegate and polled by this thread; it is set in finally so
              // the wait ends even when the handler throws.
              bool finished = false;
              System.Exception error = null;

                // Post queues the call and returns at once, which is why the loop below must wait
                // for finished before the args can be read back, as FireSSLServerAuthentication
                // does with Accept.
                invoker.Post(delegate(object obj) {
                    try {
					  onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs});
                    } catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
                        // Setting this in finally also covers a TargetInvocationException from
                        // DynamicInvoke, whose InnerException holds the handler's own exception
                        // that is stored in error.
                        finished = true;
                    }
                }, null);

                // Waits in 10-unit slices on syncObj until the posted handler completes; if the
                // invoker context never runs the posted delegate, this loop does not end.
                while(!finished) {
                    BlobStorage.PlatformUtil.WaitOnMonitor(syncObj, 10);
                }
                // Rethrows the handler's own exception here, so the calling Fire method wraps it
                // and reports it like a directly invoked handler's failure.
                if (error != null) throw error;
          }
      }

      /// <summary>
      /// Gets or sets an object that can be used to synchronize access to this component.
      /// </summary>
      [Browsable(false)]
      [Description("Gets or sets an object that can be used to synchronize access to this component.")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public object SyncRoot {
          // Passes the value straight to the client; this is separate from the private syncObj
          // that InvokeEvent locks.
          set { obj.SetSyncRoot(value); }
          get { return obj.GetSyncRoot(); }
      }
      #endregion

      #region Component Properties
      /// <summary>
      /// The canned access policy to apply to a bucket or object.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Browsable(true)]
      [DefaultValue(GooglestorageAccessPolicies.ptPrivate)]
      [Category("GoogleStorage")]
      [Description("The canned access policy to apply to a bucket or object.")]
      public GooglestorageAccessPolicies AccessPolicy {
          // The client stores the policy as an int, so the cast back to the enum returns whatever
          // number is held, even one with no named member.
          get {
              try {
                  return (GooglestorageAccessPolicies)obj.GetAccessPolicy();
              } catch (BlobStorage.MailProtocolException ex) {
                  // Every property accessor wraps client failures the same way, so callers only
                  // need to catch CloudStorageGooglestorageException for client errors.
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  // The enum is passed as its underlying int without a range check, so an
                  // undefined value cast to the enum reaches the client unchanged.
                  obj.SetAccessPolicy((int)value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// OAuth 2.0 Authorization Token.
      /// </summary>
      [Browsable(true)]
      [DefaultValue("")]
      [Description("OAuth 2.0 Authorization Token.")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Category("GoogleStorage")]
      public string Authorization {
          // Reads and writes the client's access token, the same value that Authorize and
          // CalcAuthorization refresh through RefreshAccessToken.
          get {
              try {
                  return obj.GetAccessToken();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetAccessToken(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Selects a bucket.
      /// </summary>
      [Category("GoogleStorage")]
      [Description("Selects a bucket.")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [DefaultValue("")]
      [Browsable(true)]
      public string Bucket {
          // Bucket's setter is the only place this component stores a bucket name on the client;
          // CopyObject passes its destination bucket as an argument instead.
          get {
              try {
                  return obj.GetBucket();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetBucket(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// A collection of buckets.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Browsable(false)]
      [Description("A collection of buckets.")]
      [Category("GoogleStorage")]
      public S3BucketList Buckets {
          get {
              try {
                  // Wraps the client's current list in a new S3BucketList on every read, passing
                  // true as the second argument, as ParsedHeaders does, while Metadata, Objects
                  // and QueryParams pass false.
                  return new S3BucketList(obj.GetBuckets(), true);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Content disposition to send for an object.
      /// </summary>
      [Category("GoogleStorage")]
      [DefaultValue("")]
      [Description("Content disposition to send for an object.")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(false)]
      public string ContentDisposition {
          get {
              try {
                  // Plain pass-through to the client's content disposition; an empty string is the
                  // designer default.
                  return obj.GetContentDisposition();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetContentDisposition(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Content type to send for an object.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Category("GoogleStorage")]
      [DefaultValue("")]
      [Description("Content type to send for an object.")]
      [Browsable(false)]
      public string ContentType {
          // Maps to the client's object content type, so the name here differs from the client
          // method it calls.
          get {
              try {
                  return obj.GetObjectContentType();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetObjectContentType(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The encryption algorithm.
      /// </summary>
      [Category("GoogleStorage")]
      [DefaultValue(GooglestorageEncryptionAlgorithms.eaAES)]
      [Description("The encryption algorithm.")]
      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      public GooglestorageEncryptionAlgorithms EncryptionAlgorithm {
          // Same int round-trip as AccessPolicy; the constructor seeds 0, which must stay in step
          // with the eaAES designer default.
          get {
              try {
                  return (GooglestorageEncryptionAlgorithms)obj.GetEncryptionAlgorithm();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetEncryptionAlgorithm((int)value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The encryption password.
      /// </summary>
      [Category("GoogleStorage")]
      [DefaultValue("")]
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Description("The encryption password.")]
      public string EncryptionPassword {
          // Stored on the client as given; the property is hidden from the designer, so it is
          // never written into generated code.
          get {
              try {
                  return obj.GetEncryptionPassword();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetEncryptionPassword(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// A set of properties related to firewall access.
      /// </summary>
      [Category("GoogleStorage")]
      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Description("A set of properties related to firewall access.")]
      public Firewall Firewall {
          get {
              try {
                  // Each read wraps the client's settings in a new Firewall, so two reads give two
                  // distinct wrappers, and a null from the client yields null rather than an empty
                  // object.
                  BlobStorage.FirewallSettings2 settings = obj.GetFirewall();
                  return settings != null ? new Firewall(settings) : null;
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  // Unwrap hands the client the settings object behind the wrapper, and null is
                  // passed through as null.
                  obj.SetFirewall(value != null ? value.Unwrap() : null);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The designer finds this method by naming convention; since it reads Firewall, the property
      /// is serialized whenever the client reports any settings.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeFirewall() {
          return this.Firewall != null;
      }

      /// <summary>
      /// Determines what happens when the server issues a redirect.
      /// </summary>
      [Description("Determines what happens when the server issues a redirect.")]
      [Category("GoogleStorage")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Browsable(true)]
      [DefaultValue(GooglestorageFollowRedirects.frNever)]
      public GooglestorageFollowRedirects FollowRedirects {
          // Same int round-trip as AccessPolicy; the constructor seeds 0, which must stay in step
          // with the frNever designer default.
          get {
              try {
                  return (GooglestorageFollowRedirects)obj.GetFollowRedirects();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetFollowRedirects((int)value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The current status of the component.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Description("The current status of the component.")]
      [ReadOnly(true)]
      [Browsable(true)]
      [Category("GoogleStorage")]
      [DefaultValue(true)]
      public bool Idle {
          get {
              try {
                  // Read-only view of the client's IsIdle; there is no setter, so the ReadOnly
                  // attribute matches the code.
                  return obj.IsIdle();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The location of the local file.
      /// </summary>
      [Description("The location of the local file.")]
      [Browsable(true)]
      [Category("GoogleStorage")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [DefaultValue("")]
      public string LocalFile {
          // The constructor seeds an empty string here, matching the designer default.
          get {
              try {
                  return obj.GetLocalFile();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetLocalFile(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
      /// </summary>
      [DefaultValue("")]
      [Category("GoogleStorage")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(true)]
      [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
      public string LocalHost {
          // Pass-through to the client's local host setting; hidden from serialization, so
          // designer code never sets it.
          get {
              try {
                  return obj.GetLocalHost();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetLocalHost(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// A collection of metadata items.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Description("A collection of metadata items.")]
      [Category("GoogleStorage")]
      [Browsable(false)]
      public S3MetadataList Metadata {
          get {
              try {
                  // New wrapper over the client's metadata on every read; AddMetadata adds items
                  // through a separate client call.
                  return new S3MetadataList(obj.GetMetadata(), false);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// This property holds the OAuth Settings.
      /// </summary>
      [ReadOnly(true)]
      [Description("This property holds the OAuth Settings.")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Category("GoogleStorage")]
      [Browsable(false)]
      public OAuthSettings OAuth {
          get {
              try {
                  // Each read wraps the client's configuration in a new OAuthSettings, or returns
                  // null when the client has none.
                  BlobStorage.ClientConfig config = obj.GetAuthClient();
                  return config != null ? new OAuthSettings(config) : null;
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Always false, so the designer never writes OAuth into generated code, consistent with its
      /// hidden visibility.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeOAuth() {
          return false;
      }

      /// <summary>
      /// The data that was downloaded, or that should be uploaded.
      /// </summary>
      [Description("The data that was downloaded, or that should be uploaded.")]
      [Category("GoogleStorage")]
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public byte[] ObjectDataB {
          get {
              try {
                  // Returns the client's bytes as given, while the setter below copies its input
                  // before storing.
                  return obj.GetObjectData();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  // Clone copies the caller's array before it is stored, so changing that array
                  // after assignment does not alter what was handed to the client; null is passed
                  // through.
                  obj.SetObjectData(value != null ? (byte[])value.Clone() : null);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The data that was downloaded, or that should be uploaded.
      /// </summary>
      [DefaultValue("")]
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Description("The data that was downloaded, or that should be uploaded.")]
      [Category("GoogleStorage")]
      public string ObjectData {
          get {
              try {
                  // Decodes with the charset in effect at read time, so changing the charset
                  // between a download and this read changes the resulting string; ObjectDataB
                  // returns the same bytes undecoded.
                  return BlobStorage.TextEncoding.Decode(obj.GetObjectData(), obj.GetCharset());
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  // Encodes with the charset in effect at assignment, so set the charset first
                  // when it matters.
                  obj.SetObjectData(BlobStorage.TextEncoding.Encode(value, obj.GetCharset()));
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Sets the data to upload from a part of a byte array.
      /// </summary>
      public void SetObjectData(byte[] value, int offset, int length) {
          try {
              // Slice takes length bytes starting at offset; for a 10-byte array, offset 4 and
              // length 3 select bytes 4, 5 and 6. This method does no range checking of its own.
              obj.SetObjectData(BlobStorage.ByteSlicer.Slice(value, offset, length));
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// The delimiter string to use when listing objects.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Description("The delimiter string to use when listing objects.")]
      [Category("GoogleStorage")]
      [DefaultValue("")]
      [Browsable(false)]
      public string ObjectDelimiter {
          // Pass-through to the client's delimiter; an empty string is the default both here and
          // in the designer.
          get {
              try {
                  return obj.GetObjectDelimiter();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetObjectDelimiter(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// A marker indicating what page of objects to return next.
      /// </summary>
      [DefaultValue("")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(false)]
      [Description("A marker indicating what page of objects to return next.")]
      [Category("GoogleStorage")]
      public string ObjectMarker {
          // Pass-through to the client's object marker, kept separate from VersionMarker.
          get {
              try {
                  return obj.GetObjectMarker();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetObjectMarker(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// A prefix used to restrict the results returned when listing objects.
      /// </summary>
      [DefaultValue("")]
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Category("GoogleStorage")]
      [Description("A prefix used to restrict the results returned when listing objects.")]
      public string ObjectPrefix {
          // Pass-through to the client's object prefix; the designer default is an empty string.
          get {
              try {
                  return obj.GetObjectPrefix();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetObjectPrefix(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// A collection of objects.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Browsable(false)]
      [Description("A collection of objects.")]
      [Category("GoogleStorage")]
      public S3ObjectList Objects {
          get {
              try {
                  // New S3ObjectList over the client's objects on every read, with false as the
                  // second argument like Metadata.
                  return new S3ObjectList(obj.GetObjects(), false);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// This property includes other headers as determined by the user (optional).
      /// </summary>
      [DefaultValue("")]
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Category("GoogleStorage")]
      [Description("This property includes other headers as determined by the user (optional).")]
      public string OtherHeaders {
          // Stored on the client as a single string; this file does not split or validate it.
          get {
              try {
                  return obj.GetOtherHeaders();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetOtherHeaders(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Determines if local files are overwritten.
      /// </summary>
      [DefaultValue(false)]
      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Category("GoogleStorage")]
      [Description("Determines if local files are overwritten.")]
      public bool Overwrite {
          // The constructor seeds false here, matching the designer default.
          get {
              try {
                  return obj.GetOverwrite();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetOverwrite(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// This property includes a collection of headers returned from the last request.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Browsable(false)]
      [Description("This property includes a collection of headers returned from the last request.")]
      [Category("GoogleStorage")]
      public HeaderList ParsedHeaders {
          get {
              try {
                  // Each read wraps the client's response headers in a new HeaderList, with true
                  // as the second argument like Buckets.
                  return new HeaderList(obj.GetResponseHeaders(), true);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The Id of the project.
      /// </summary>
      [Browsable(true)]
      [Description("The Id of the project.")]
      [DefaultValue("")]
      [Category("GoogleStorage")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      public string ProjectId {
          // The constructor seeds an empty string, so the value must be assigned before any client
          // call that depends on it.
          get {
              try {
                  return obj.GetProjectId();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetProjectId(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// This property includes a set of properties related to proxy access.
      /// </summary>
      [Browsable(true)]
      [Description("This property includes a set of properties related to proxy access.")]
      [Category("GoogleStorage")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Proxy Proxy {
          get {
              try {
                  // Same wrapping rule as Firewall: a new Proxy per read, or null when the client
                  // has no settings.
                  BlobStorage.ProxySettings settings = obj.GetProxy();
                  return settings != null ? new Proxy(settings) : null;
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  // Unwrap passes the settings object behind the wrapper, and null goes through as
                  // null.
                  obj.SetProxySettings(value != null ? value.Unwrap() : null);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Serialized only when the client reports proxy settings, which is checked by reading Proxy
      /// through this property.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeProxy() {
          return this.Proxy != null;
      }

      /// <summary>
      /// Additional query parameters to be included in the request.
      /// </summary>
      [Browsable(true)]
      [Description("Additional query parameters to be included in the request.")]
      [Category("GoogleStorage")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public QueryParamList QueryParams {
          get {
              try {
                  // New wrapper over the client's query parameters on every read; AddQueryParam
                  // adds entries through a separate client call.
                  return new QueryParamList(obj.GetQueryParams(), false);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The range of bytes to request.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Category("GoogleStorage")]
      [Description("The range of bytes to request.")]
      [DefaultValue("")]
      public string Range {
          // Stored as a string on the client; no parsing or validation happens here.
          get {
              try {
                  return obj.GetRange();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetRange(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The location the component will create buckets in.
      /// </summary>
      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Category("GoogleStorage")]
      [Description("The location the component will create buckets in.")]
      [DefaultValue("us")]
      public string Region {
          // The constructor seeds "us", which matches the DefaultValue attribute so the designer
          // does not serialize it.
          get {
              try {
                  return obj.GetRegion();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetRegion(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
      /// </summary>
      [Browsable(true)]
      [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
      [Category("GoogleStorage")]
      [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Certificate SSLAcceptServerCert {
          get {
              try {
                  // Wrapped in a new Certificate on every read, or null when the client holds no
                  // certificate.
                  BlobStorage.CertificateHandle cert = obj.GetSSLAcceptServerCert();
                  return cert != null ? new Certificate(cert) : null;
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Serialized only when a certificate is set, checked by reading the property itself.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLAcceptServerCert() {
          return SSLAcceptServerCert != null;
      }

      /// <summary>
      /// The certificate to be used during SSL negotiation.
      /// </summary>
      [Browsable(true)]
      [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
      [Category("GoogleStorage")]
      [Description("The certificate to be used during SSL negotiation.")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public Certificate SSLCert {
          get {
              try {
                  BlobStorage.CertificateHandle cert = obj.GetSSLCert();
                  return cert != null ? new Certificate(cert) : null;
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          // The setter goes through the client's ISslCertificateSettings interface, while the
          // getter calls GetSSLCert on the client directly; both reach the same object.
          set {
              try {
                  ((BlobStorage.ISslCertificateSettings)obj).SetSSLCert(value != null ? value.Unwrap() : null);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLCert() {
          return SSLCert != null;
      }

      /// <summary>
      /// This specifies the SSL/TLS implementation to use.
      /// </summary>
      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Category("GoogleStorage")]
      [Description("This specifies the SSL/TLS implementation to use.")]
      [DefaultValue(GooglestorageSSLProviders.sslpAutomatic)]
      public GooglestorageSSLProviders SSLProvider {
          // Same int round-trip as AccessPolicy; the constructor seeds 0, which must stay in step
          // with the sslpAutomatic designer default.
          get {
              try {
                  return (GooglestorageSSLProviders)obj.GetSSLProvider();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetSSLProvider((int)value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The server certificate for the last established connection.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Browsable(true)]
      [Category("GoogleStorage")]
      [Description("The server certificate for the last established connection.")]
      [ReadOnly(true)]
      public Certificate SSLServerCert {
          // Read-only: the certificate comes from the client, which is why
          // ShouldSerializeSSLServerCert always returns false.
          get {
              try {
                  BlobStorage.CertificateHandle cert = obj.GetSSLServerCert();
                  return cert != null ? new Certificate(cert) : null;
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Always false, so the read-only server certificate is never written into designer code.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLServerCert() {
          return false;
      }

      /// <summary>
      /// The byte offset from which to resume the download.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Category("GoogleStorage")]
      [Description("The byte offset from which to resume the download.")]
      [DefaultValue(0L)]
      public long StartByte {
          // A long offset passed through unchanged; this file does no check against the object
          // size.
          get {
              try {
                  return obj.GetStartByte();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetStartByte(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// A timeout for the component.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Category("GoogleStorage")]
      [Browsable(true)]
      [Description("A timeout for the component.")]
      [DefaultValue(60)]
      public int Timeout {
          get {
              try {
                  // The getter reads through the ITimeoutSettings interface while the setter calls
                  // SetTimeout on the client directly; the constructor seeds 60, matching the
                  // designer default.
                  return ((BlobStorage.ITimeoutSettings)obj).GetTimeout();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetTimeout(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Whether to use SSL/TLS when connecting.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Category("GoogleStorage")]
      [Browsable(false)]
      [Description("Whether to use SSL/TLS when connecting.")]
      [DefaultValue(true)]
      public bool UseSSL {
          // Pass-through to the client; the designer default of true is not seeded by the
          // constructor, so it must match the client's own default.
          get {
              try {
                  return obj.GetUseSSL();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetUseSSL(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Determines which style request to use.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Category("GoogleStorage")]
      [Description("Determines which style request to use.")]
      [DefaultValue(true)]
      public bool UseVirtualHosting {
          // Pass-through to the client; like UseSSL, its true designer default relies on the
          // client's own initial value.
          get {
              try {
                  return obj.GetUseVirtualHosting();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetUseVirtualHosting(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// The object version to make requests against.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Description("The object version to make requests against.")]
      [Browsable(false)]
      [Category("GoogleStorage")]
      [DefaultValue("")]
      public string VersionId {
          // Pass-through to the client's version id; an empty string is the default.
          get {
              try {
                  return obj.GetVersionId();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetVersionId(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// Controls whether versioning is enabled for the currently selected bucket.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(false)]
      [Obsolete("Please use the CheckVersioningEnabled method or the EnableVersioning method or the DisableVersioning method instead.")]
      [Category("GoogleStorage")]
      [Description("Controls whether versioning is enabled for the currently selected bucket.")]
      [DefaultValue(false)]
      public bool VersioningEnabled {
          // Marked obsolete, yet it still reads and writes the client's flag through calls
          // separate from CheckVersioningEnabled, EnableVersioning and DisableVersioning.
          get {
              try {
                  return obj.GetVersioningEnabled();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetVersioningEnabled(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }

      /// <summary>
      /// A marker indicating what page of object versions to return next.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Category("GoogleStorage")]
      [Description("A marker indicating what page of object versions to return next.")]
      [DefaultValue("")]
      public string VersionMarker {
          // Pass-through to the client's version marker, kept separate from ObjectMarker.
          get {
              try {
                  return obj.GetVersionMarker();
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
          set {
              try {
                  obj.SetVersionMarker(value);
              } catch (BlobStorage.MailProtocolException ex) {
                  throw new CloudStorageGooglestorageException(ex);
              }
          }
      }
      #endregion

      #region Methods
      /// <summary>
      /// RTKCheck runs before the try, so a license failure surfaces as whatever
      /// ValidateRuntimeLicense throws rather than being wrapped as
      /// CloudStorageGooglestorageException; every method below follows this order.
      /// </summary>
      public void AddMetadata(string name, string value) {
          RTKCheck();
          try {
              obj.AddMetadataItem(name, value);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Adds one parameter on the client; the QueryParams property shows the resulting list.
      /// </summary>
      public void AddQueryParam(string name, string value) {
          RTKCheck();
          try {
              obj.AddQueryParameter(name, value);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Calls RefreshAccessToken on the client, exactly as CalcAuthorization does, so the two
      /// methods have the same effect here.
      /// </summary>
      public void Authorize() {
          RTKCheck();
          try {
              obj.RefreshAccessToken();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Returns the client's answer directly; client errors still surface as
      /// CloudStorageGooglestorageException rather than as false.
      /// </summary>
      public bool BucketExists() {
          RTKCheck();
          try {
              return obj.BucketExists();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Same client call as Authorize, so either name refreshes the token the Authorization
      /// property exposes.
      /// </summary>
      public void CalcAuthorization() {
          RTKCheck();
          try {
              obj.RefreshAccessToken();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Returns the client's answer and leaves the obsolete VersioningEnabled property to its own
      /// separate client calls.
      /// </summary>
      public bool CheckVersioningEnabled() {
          RTKCheck();
          try {
              return obj.CheckVersioningEnabled();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Only the target name is passed; any source objects must already be known to the client.
      /// </summary>
      public void ComposeObjects(string composedObjectName) {
          RTKCheck();
          try {
              obj.ComposeObjects(composedObjectName);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Four keys are answered locally before RTKCheck, so they work without a validated runtime
      /// key; for example "MajorVersion" returns at once. Every other string goes to the client's
      /// ApplyConfig after the license checks.
      /// </summary>
      public string Config(string configurationString) {
          if (configurationString == "NodeID") return BlobStorage.NodeIdentity.GetNodeId();
          else if (configurationString == "BuildInfo") return "22.0.8669";
          else if (configurationString == "MajorVersion") return "22";
          else if (configurationString == "LicenseInfo") return BlobStorage.LicenseKeyHelper.GetLicenseInfo(48, typeof(Googlestorage), rtk, "");
          // Matches after trimming leading whitespace and ignoring case, and only for assignments:
          // " usefipscompliantapi=true" triggers CheckFipsLicense, while "UseFIPSCompliantAPI"
          // with no '=' gives IndexOf -1 and skips it. A null string skips this and reaches
          // ApplyConfig.
          if (configurationString != null && configurationString.TrimStart().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
              BlobStorage.LicenseKeyHelper.CheckFipsLicense(rtk);
          }
          // Runs after the FIPS check, so a failing FIPS license is reported before the general
          // runtime key is validated.
          RTKCheck();
          try {
              return obj.ApplyConfig(configurationString);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// The destination bucket is passed as an argument rather than stored, so the Bucket property
      /// keeps its value after the copy.
      /// </summary>
      public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
          RTKCheck();
          try {
              obj.CopyObjectTo(srcObjectName, destBucket, destObjectName);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Takes no name, so the client works from the bucket it already holds, which in this file is
      /// set only through Bucket.
      /// </summary>
      public void CreateBucket() {
          RTKCheck();
          try {
              obj.CreateBucket();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// The object name is passed per call, unlike the bucket, which comes from the client's
      /// stored state.
      /// </summary>
      public void CreateObject(string objectName) {
          RTKCheck();
          try {
              obj.CreateObject(objectName);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Takes no name, so the bucket affected is the one held by the client; set Bucket first.
      /// </summary>
      public void DeleteBucket() {
          RTKCheck();
          try {
              obj.DeleteBucket();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// The object name is passed per call; the bucket comes from the client's stored state.
      /// </summary>
      public void DeleteObject(string objectName) {
          RTKCheck();
          try {
              obj.DeleteObject(objectName);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// One of the three replacements for the obsolete VersioningEnabled setter, each a single
      /// client call.
      /// </summary>
      public void DisableVersioning() {
          RTKCheck();
          try {
              obj.DisableVersioning();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Forwards to the client's DoEvents under the same license check and error wrapping as every
      /// other method.
      /// </summary>
      public void DoEvents() {
          RTKCheck();
          try {
              obj.DoEvents();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Counterpart of DisableVersioning, again a single client call.
      /// </summary>
      public void EnableVersioning() {
          RTKCheck();
          try {
              obj.EnableVersioning();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Returns the client's string directly; client errors become
      /// CloudStorageGooglestorageException.
      /// </summary>
      public string GetBucketLocation() {
          RTKCheck();
          try {
              return obj.GetBucketLocation();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Only the name is passed; where the data ends up depends on client state such as LocalFile,
      /// ObjectDataB or a download stream set earlier.
      /// </summary>
      public void GetObject(string objectName) {
          RTKCheck();
          try {
              obj.GetObject(objectName);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Takes only the name and returns nothing, so any retrieved information comes back through
      /// client state or events.
      /// </summary>
      public void GetObjectInfo(string objectName) {
          RTKCheck();
          try {
              obj.GetObjectInfo(objectName);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Maps to the client's Cancel, so the public name differs from the call it makes.
      /// </summary>
      public void Interrupt() {
          RTKCheck();
          try {
              obj.Cancel();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Returns nothing; results come back through client state and events rather than a return
      /// value.
      /// </summary>
      public void ListBuckets() {
          RTKCheck();
          try {
              obj.ListBuckets();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Returns nothing; the client's current object settings, such as prefix, delimiter and
      /// marker, are whatever the properties last stored.
      /// </summary>
      public void ListObjects() {
          RTKCheck();
          try {
              obj.ListObjects();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Same shape as ListObjects, using the client's separate version listing call.
      /// </summary>
      public void ListVersions() {
          RTKCheck();
          try {
              obj.ListVersions();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Forwards to the client's Reset; this component keeps its own fields such as rtk and
      /// invoker, which the call does not touch.
      /// </summary>
      public void Reset() {
          RTKCheck();
          try {
              obj.Reset();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Forwards to the client's ResetHeaders, separate from the full Reset above.
      /// </summary>
      public void ResetHeaders() {
          RTKCheck();
          try {
              obj.ResetHeaders();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// The method, name and body strings go to the client unchanged; no HTTP method validation
      /// happens here.
      /// </summary>
      public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
          RTKCheck();
          try {
              obj.SendCustom(httpMethod, objectName, requestBody);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Requires a Stream that also implements BlobStorage.IStreamAdapter; any other stream makes
      /// the cast throw InvalidCastException, which the catch does not wrap.
      /// </summary>
      public void SetDownloadStream(Stream downloadStream) {
          RTKCheck();
          try {
              obj.SetObjectDownloadStream((BlobStorage.IStreamAdapter)downloadStream);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Same cast rule as SetDownloadStream, applied to the upload side.
      /// </summary>
      public void SetUploadStream(Stream uploadStream) {
          RTKCheck();
          try {
              obj.SetObjectUploadStream((BlobStorage.IStreamAdapter)uploadStream);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// Takes no arguments, so the ACL change applies to the bucket and policy held by the client,
      /// as set through Bucket and AccessPolicy.
      /// </summary>
      public void UpdateBucketACL() {
          RTKCheck();
          try {
              obj.UpdateBucketACL();
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }

      /// <summary>
      /// The object name is passed per call, while the policy applied comes from the client state
      /// set through AccessPolicy.
      /// </summary>
      public void UpdateObjectACL(string objectName) {
          RTKCheck();
          try {
              obj.UpdateObjectACL(objectName);
          } catch (BlobStorage.MailProtocolException ex) {
              throw new CloudStorageGooglestorageException(ex);
          }
      }
      #endregion
	}
  #region Googlestorage class GooglestorageExtraValues
  /// <summary>
  /// Named in Googlestorage's LicenseProvider attribute, so LicenseManager.Validate in the
  /// constructor obtains its license through GetLicense here.
  /// </summary>
  public class GooglestorageExtraValues : System.ComponentModel.LicenseProvider {
    /// <summary>
    /// Passes the same constant 48 that RuntimeLicense, RTKCheck and Config hand to the license
    /// helpers, so both licensing routes refer to the same identifier.
    /// </summary>
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions) {
      return BlobStorage.LicenseKeyHelper.GetComponentLicense(context, type, instance, 48);
    }
  }
  #endregion
}
