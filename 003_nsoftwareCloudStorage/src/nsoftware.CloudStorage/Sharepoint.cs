using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;

namespace nsoftware.CloudStorage{

	///<summary>
	///The Sharepoint component allows you to upload and download files as well as manage files on your Sharepoint account.
	///</summary>
	///<remarks>
	///<para> To get started with the component, it's necessary to have an access token to your Sharepoint account.  The 
	///Sharepoint component provides <b>CalcAuthorization()</b>, which calculates
/// a OAuth authorization token for you based on the credentials provided, which can be used for subsequent requests.  The
/// <b>CalcAuthorization</b> method requires that you pass in your <b>Authorization</b> property, which should include the API Key
/// and/or Secret indicated by your service provider. You should also pass in the username and password associated with your 
/// Sharepoint account. Alternatively, the authorization token can be retrieved independently by logging in
/// as usual through a browser, and getting the Token that is appended to the URL at the end of the process. If this method is used,
/// the OAuth token will need to be supplied by submitting it to the <b>Authorization</b> property prior to making any requests to the server. </para>
	///</remarks>
	///<remarks>
	///<para> Making requests to the Sharepoint server is performed by setting the appropriate properties and then invoking the corresponding methods.</para>
///<para> Sending a file to Sharepoint can be done using the <b>UploadFile()</b> method, where the <b>LocalFile</b> property holds the location of the
/// file to be uploaded and the <b>RemotePath</b> is the destination path for where the file should reside on Sharepoint. To Download a
/// file from Sharepoint users can use the <b>DownloadFile()</b> method where <b>RemotePath</b> is the path of the resource to be downloaded and
/// <b>LocalFile</b> is the location of where the file should be stored locally. Sharepoint also provides access to resource metadata via the
/// <b>GetResourceInfo()</b> method. The information is stored on the <b>Resources</b> collection. Additionally, users can modify the metadata
/// corresponding to a given resource using the <b>UpdateResource()</b> method.</para>
///<para> Users can browse documents in their Sharepoint account using the <b>ListResources()</b> method. The documents and any subfolders will appear within
/// the resource property in the <b>Resources</b> collection. Users can navigate into a folder using the <b>RemotePath</b> property and can also search
/// for particular documents using the <b>Search()</b> method in combination with the <b>SearchMarker</b> property.</para>
///<para> The <b>Sharepoint</b> component is a client-side technology outlined by the <<a href='https://docs.microsoft.com/en-us/graph/api/resources/sharepoint'>Sharepoint API</a>>
/// specification. Please refer to this documentation for additional behavioral considerations.</para>
/// </remarks>
/// <example>
/// <para><b>Authenticate</b></para>
/// <para>To authenticate with Sharepoint users must obtain an authorization token using the <b>CalcAuthorization</b> method. 
/// Any details regarding the authorization can be found in the <b>CalcAuthorization</b> docs.</para>
/// <para><code> 
///  sharepointClient.Authorization = API_KEY;
///  sharepointClient.Environment.Username = USERNAME;
///  sharepointClient.Environment.Password = PASSWORD;
///  sharepointClient.CalcAuthorization();
/// </code></para>
/// 
/// <para><b>Upload a local file</b></para>
/// <para>To upload a file to a Sharepoint account users may use the <b>UploadFile</b> method. The <b>LocalFile</b> should be set to the path of the 
/// local file that is being uploaded. The <b>RemotePath</b> should be set to the path where the file will live on
/// the Sharepoint account.</para>
/// <para><code> 
///  sharepointClient.LocalFile = "..\\test.txt";
///  sharepointClient.RemotePath = "test.txt";
///  sharepointClient.UploadFile();
/// </code></para>
/// 
/// <para><b>Download a file</b></para>
/// <para>To download a file use the <b>DownloadFile</b> method. The <b>LocalFile</b> should be set to the location you want the file to be saved on the local machine, 
/// and <b>RemotePath</b> should specify the path to the file to be downloaded.</para>
/// <para><code> 
///  sharepointClient.RemotePath = "test.txt";
///  sharepointClient.LocalFile = "..\\..\\test.txt";
///  sharepointClient.DownloadFile();
/// </code></para>
/// 
/// <para><b>List items in a given Sharepoint account</b></para>
/// <para>To get the resources from the Sharepoint account use the <b>ListResources</b> method. If a user wishes to get resources contained within a particular 
/// path they may do so by setting the <b>RemotePath</b> propert(ies) to that path.</para>
/// <para><code> 
///  sharepointClient.RemotePath = "\"/test.txt\"";
///  sharepointClient.ListResources();
/// </code></para>
/// 
/// <para><b>Search</b></para>
/// <para>To conduct a search on a given account, use the <b>Search</b> method. This method takes a query parameter which can be any 
/// alphanumeric string. The result will be stored in the <b>Resources.Resource</b> collection. If additional search results are available
/// the user can iterate through them using the <b>SearchMarker</b> property.</para>
/// <para><code> 
///  sharepointClient.Search("test");
/// </code></para>
/// 
/// <para><b>Update the object containing properties related to a Resource</b></para>
/// <para>To modify the properties associated with a given item, use the <b>UpdateResource</b> method. These properties include things like 
/// name and description which are stored within the <b>Resources.Resource</b> collection. The <b>RemotePath</b> property must be set to the 
/// path corresponding to the item you wish to modify.</para>
/// <para><code> 
///  sharepointClient.RemotePath = "/test.txt";
///  sharepointClient.UpdateResource();
/// </code></para>
/// 
/// <para><b>Get information about a Resource</b></para>
/// <para>To get resource metadata regarding a given item (including timestamps, resource type, etc.) simply invoke the <b>GetResourceInfo</b>
/// method. The resulting metadata will be stored in the corresponding item within the<b>Resources.Resource</b> collection. The <b>RemotePath</b>
/// property must be set to the path corresponding to the item you wish to get information about.</para>
/// <para><code> 
///  sharepointClient.RemotePath = "/test.txt";
///  sharepointClient.GetResourceInfo();
/// </code></para>
/// 
/// <para><b>Copying a Resource</b></para>
/// <para>To copy an item in Sharepoint use the <b>CopyResource</b> method. This method takes a <b>parentId</b> parameter corresponding to the Id
/// of the item you wish to copy. The Id of newly created resource is held by <b>CopiedResourceId</b> and copy progress is held by <b>CopyPercentDone</b>.</para>
/// <pre>   sharepointClient1.CopyResource("ID_OF_ITEM_BEING_COPIED")</pre>
/// 
/// <para><b>Moving a Resource</b></para>
/// <para>To move an item in Sharepoint, use the <b>MoveResource</b> method. This method takes the <b>RemotePath</b> of the item you wish to move as well as the
/// Id of the new parent folder as parameters. The Id of the newly created resource is held within <b>resourceId</b>.</para>
/// <pre>   sharepointClient1.MoveResource("NEW_PARENT_ID");</pre>
 /// </example>
///
	[LicenseProviderAttribute(typeof(nsoftware.CloudStorage.SharepointExtraValues))]
	[DefaultEvent("OnTransfer")]
	public class Sharepoint : System.ComponentModel.Component, BlobStorage.ISiteListEventsV2 , BlobStorage.IBaseTransferEvents , BlobStorage.ISslEvents { 

		private BlobStorage.CoreClient obj;
		private System.ComponentModel.License lob;
		private System.Threading.SynchronizationContext invoker;

		//////
		// default constructor
		//////
		public Sharepoint() 
		: this(null, null) {}
		
		public Sharepoint(string rtk)
		: this(null, rtk) {}
		
		public Sharepoint(IContainer container) 
		: this(container, null) {}

		private bool rtk_pass = false; 
		public Sharepoint(IContainer container, string rtk) { 
			if(container != null) container.Add(this);

			
			try {
				syncObj = new Object();
				this.obj = new BlobStorage.CoreClient(this, this.syncObj);
				obj.SetText("CloudStorage"); ((BlobStorage.ProviderBase)obj).SetTag("8669"); obj.SetAuthorization("");
obj.SetEncryptionAlgorithm(0); obj.SetLocalFile(""); obj.SetOverwrite(false);
obj.SetSiteId(""); obj.SetSSLProvider(0); obj.SetTimeout(60);
 }
			catch(BlobStorage.MailProtocolException)
			{}
			
			if (rtk != null) { 
				this.rtk = rtk;
				RTKCheck();
			}
			else if (((object)GetHttpContext() != null) && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) { 
				lock (typeof(System.ComponentModel.LicenseManager))
				{
					System.ComponentModel.LicenseContext save = System.ComponentModel.LicenseManager.CurrentContext;
					try
					{
						System.ComponentModel.LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext();
						System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.Validate(typeof(Sharepoint), this);
					}
					catch(System.Exception)
					{
					}
					finally 
					{ 
						System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.CurrentContext = save; 
					}
				}
			}
			else 
				lob = System.ComponentModel.LicenseManager.Validate(typeof(Sharepoint), this);
		}

		//////
		// properties
		//////
		[Editor("nsoftware.CloudStorage.AboutSharepointTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[ParenthesizePropertyName(true), DefaultValue("Cloud Storage 2022 - www.nsoftware.example"), Description("Information about the component. Click to visit the product web page.")]
		public string About {
			get { return "Cloud Storage 2022 [Build 8669]"; }
			set { ;}
		}

[DefaultValue(""), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("Runtime license key (derived automatically from the development license)."), Category("SharePoint")]
[Browsable(false)]
public string RuntimeLicense {
	get {
		if (rtk != null && rtk.Length > 0) return rtk; 
		else {
			try {
				int tmpLen = 0;
				rtk = BlobStorage.LicenseKeyHelper.GetRuntimeLicense(86, typeof(Sharepoint), ref tmpLen);
			} catch(System.Exception) {
			}
			return rtk == null ? "" : rtk;
		} 
	}
	set { 
		if ((value != null) && (value.Length > 0)) { 
			rtk = value;
		}
		if (value == "-") rtk = null;
	}
}

string rtk = null;
	private void RTKCheck() {
		if (!rtk_pass) { 
			BlobStorage.LicenseKeyHelper.ValidateRuntimeLicense(86, typeof(Sharepoint), rtk);
			rtk_pass = true;
		}
	}

		//////
		// methods
		//////
		private void MyDispose() {// called when we're actually Disposing.
			if (lob!=null) { lob.Dispose(); lob = null;}
if (obj!=null) obj.Dispose(); 
		}
		protected override void Dispose(bool disposing) {// called by .net when the .net garbage collector reclaims the object.
			try { MyDispose(); }
			finally { base.Dispose(disposing); }
		}

		//////
		// events
		//////
		public delegate void OnDocumentLibraryListHandler(object sender, SharepointDocumentLibraryListEventArgs e);
		[Description("Fires once for each document library returned when listing document libraries.")]
		public event OnDocumentLibraryListHandler OnDocumentLibraryList;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDocumentLibraryList(string id, string name, string description, string ownerId, string ownerName) {
			if(OnDocumentLibraryList != null) {
				SharepointDocumentLibraryListEventArgs e = new SharepointDocumentLibraryListEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Id = id;
				e._Name = name;
				e._Description = description;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnDocumentLibraryList, e);
  			} else
				this.OnDocumentLibraryList(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the DocumentLibraryList event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnEndTransferHandler(object sender, SharepointEndTransferEventArgs e);
		[Description("This event fires when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if(OnEndTransfer != null) {
				SharepointEndTransferEventArgs e = new SharepointEndTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnEndTransfer, e);
  			} else
				this.OnEndTransfer(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnErrorHandler(object sender, SharepointErrorEventArgs e);
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if(OnError != null) {
				SharepointErrorEventArgs e = new SharepointErrorEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnError, e);
  			} else
				this.OnError(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnFragmentCompleteHandler(object sender, SharepointFragmentCompleteEventArgs e);
		[Description("Fires after each fragment of a resumable upload is completed.")]
		public event OnFragmentCompleteHandler OnFragmentComplete;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if(OnFragmentComplete != null) {
				SharepointFragmentCompleteEventArgs e = new SharepointFragmentCompleteEventArgs();
				e.Charset = this.obj.GetCharset();
				e._FragmentNumber = fragmentNumber;
				e._FragmentCount = fragmentCount;
				e._Interrupt = interrupt[0];
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnFragmentComplete, e);
  			} else
				this.OnFragmentComplete(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
				interrupt[0] = e._Interrupt;
			}

		}
		public delegate void OnHeaderHandler(object sender, SharepointHeaderEventArgs e);
		[Description("This event is fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if(OnHeader != null) {
				SharepointHeaderEventArgs e = new SharepointHeaderEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnHeader, e);
  			} else
				this.OnHeader(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnLogHandler(object sender, SharepointLogEventArgs e);
		[Description("This event fires once for each log message.")]
		public event OnLogHandler OnLog;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if(OnLog != null) {
				SharepointLogEventArgs e = new SharepointLogEventArgs();
				e.Charset = this.obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnLog, e);
  			} else
				this.OnLog(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnProgressHandler(object sender, SharepointProgressEventArgs e);
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event OnProgressHandler OnProgress;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if(OnProgress != null) {
				SharepointProgressEventArgs e = new SharepointProgressEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnProgress, e);
  			} else
				this.OnProgress(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnResourceListHandler(object sender, SharepointResourceListEventArgs e);
		[Description("Fires once for each resource returned when listing resources or changes.")]
		public event OnResourceListHandler OnResourceList;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResourceList(string id, string name, string path, int resourceType, string createdTime, string modifiedTime, long size, string ETag, bool deleted) {
			if(OnResourceList != null) {
				SharepointResourceListEventArgs e = new SharepointResourceListEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Id = id;
				e._Name = name;
				e._Path = path;
				e._ResourceType = resourceType;
				e._CreatedTime = createdTime;
				e._ModifiedTime = modifiedTime;
				e._Size = size;
				e._ETag = ETag;
				e._Deleted = deleted;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnResourceList, e);
  			} else
				this.OnResourceList(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the ResourceList event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnSiteListHandler(object sender, SharepointSiteListEventArgs e);
		[Description("Fires once for each site returned when listing sites.")]
		public event OnSiteListHandler OnSiteList;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSiteList(string id, string name, string URL) {
			if(OnSiteList != null) {
				SharepointSiteListEventArgs e = new SharepointSiteListEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Id = id;
				e._Name = name;
				e._URL = URL;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnSiteList, e);
  			} else
				this.OnSiteList(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SiteList event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnSSLServerAuthenticationHandler(object sender, SharepointSSLServerAuthenticationEventArgs e);
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if(OnSSLServerAuthentication != null) {
				SharepointSSLServerAuthenticationEventArgs e = new SharepointSSLServerAuthenticationEventArgs();
				e.Charset = this.obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnSSLServerAuthentication, e);
  			} else
				this.OnSSLServerAuthentication(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
				accept[0] = e._Accept;
			}

		}
		public delegate void OnSSLStatusHandler(object sender, SharepointSSLStatusEventArgs e);
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if(OnSSLStatus != null) {
				SharepointSSLStatusEventArgs e = new SharepointSSLStatusEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Message = message;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnSSLStatus, e);
  			} else
				this.OnSSLStatus(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnStartTransferHandler(object sender, SharepointStartTransferEventArgs e);
		[Description("This event fires when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if(OnStartTransfer != null) {
				SharepointStartTransferEventArgs e = new SharepointStartTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnStartTransfer, e);
  			} else
				this.OnStartTransfer(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
		public delegate void OnTransferHandler(object sender, SharepointTransferEventArgs e);
		[Description("This event is fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if(OnTransfer != null) {
				SharepointTransferEventArgs e = new SharepointTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
  			if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
  			  InvokeEvent(OnTransfer, e);
  			} else
				this.OnTransfer(this, e);
				} catch (System.Exception ex) {
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					ReportEventError(ce);
					this.obj.SetError(ce);
				}
			}

		}
private void ReportEventError(BlobStorage.MailProtocolException ce) {
	if (OnError != null) { 
		SharepointErrorEventArgs e = new SharepointErrorEventArgs();
		e._ErrorCode = ce.GetErrorCode();
		e._Description = ce.GetErrorText();
		OnError(this, e);
	}
}


[Browsable(true), DefaultValue(null), Description("If set to a valid Control, all event calls are synchronized through it.")]
public System.Threading.SynchronizationContext InvokeThrough {
    get { return this.invoker;}
    set { this.invoker = value; }
}

private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
    lock(this.syncObj) {
        bool finished = false;
        System.Exception error = null;
        this.invoker.Post(delegate(object obj) { 
            try {
                onEventDelegate.DynamicInvoke(this, onEventArgs);
            } catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
                finished = true;
            }
        }, null);

        while(!finished) { BlobStorage.PlatformUtil.WaitOnMonitor(syncObj, 10); }
        if (error != null) throw error;
    }
}

		#region Object Model Collections

		private object syncObj;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			get { return this.obj.GetSyncRoot(); }
			set { this.obj.SetSyncRoot(value); }
		}

		#endregion

		//////
		// property get/set's/readonlies
		//////
		///<summary>OAuth 2.0 Authorization Token.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> The OAuth 2.0 Authorization Token that needs to be included in API calls. <b>CalcAuthorization</b> can be used to calculate this value.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("OAuth 2.0 Authorization Token."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
public string Authorization {
	get {
		try { return this.obj.GetAuthorization();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetAuthorization(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>A marker indicating what page of changes to return next.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> For use in pagination, this specifies the next page of changes to return.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A marker indicating what page of changes to return next."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string ChangeMarker {
	get {
		try { return ((BlobStorage.OneDriveClient)this.obj).PageToken();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetAuthorizationValue(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>The Id of a newly-copied resource.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> Holds the Id of the newly-created resource after a <b>CopyResource</b> operation has completed.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The Id of a newly-copied resource."), DefaultValue("")]
[ReadOnly(true), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
public string CopiedResourceId {
	get {
		try { return ((BlobStorage.OneDriveClient)this.obj).ResourceId();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>Progress percentage of a copy operation.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> Reports the progress of a resource copy operation.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Progress percentage of a copy operation."), DefaultValue("")]
[ReadOnly(true), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
public string CopyPercentDone {
	get {
		try { return ((BlobStorage.OneDriveClient)this.obj).PercentComplete();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>Status of a copy operation.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> Reports the status of a copy operation.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Status of a copy operation."), DefaultValue("")]
[ReadOnly(true), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
public string CopyStatus {
	get {
		try { return ((BlobStorage.OneDriveClient)this.obj).CopyStatus();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>A collection of document libraries.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property stores information about each document library lookup result. This information includes the
		/// title of the document library as well as the Id.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A collection of document libraries.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(false)]
public SharePointDocumentLibraryList DocumentLibraries {
	get {
		try { return new SharePointDocumentLibraryList(this.obj.GetDocumentLibraries(), true);}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>Selects a document library.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property must be populated for any document library specific request other than listing document libraries. This property will mostly be required
		/// to list site lookups in tandem with the SiteId property.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Selects a document library."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string DocumentLibrary {
	get {
		try { return this.obj.ResetState();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetDocumentLibrary(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>A marker indicating what page of document libraries to return next.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> For use in pagination, this specifies the next page of document libraries to return.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A marker indicating what page of document libraries to return next."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string DocumentLibraryMarker {
	get {
		try { return this.obj.GetDocumentLibraryMarker();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetDocumentLibraryMarker(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>The encryption algorithm.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>Specifies the encryption algorithm used to encrypt the file during uploads. Decryption is done automatically during downloads.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The encryption algorithm.")]
[DefaultValue(SharepointEncryptionAlgorithms.eaAES), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
public SharepointEncryptionAlgorithms EncryptionAlgorithm {
	get {
		try { return (SharepointEncryptionAlgorithms) this.obj.GetEncryptionAlgorithm();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetEncryptionAlgorithm((int) value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>The encryption password.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>Specifies the password to be used for any encryption/decryption.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The encryption password."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string EncryptionPassword {
	get {
		try { return this.obj.GetEncryptionPassword();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetEncryptionPassword(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>A set of properties related to firewall access.</summary>
		/* START PROP DOC */
		/// <remarks>
		/// 	<para>
		/// 		This property defines a firewall. It is used to connect through a firewall with your component.
		/// 	</para>
		/// </remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A set of properties related to firewall access."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
public Firewall Firewall {
	get { 
		try { 
			BlobStorage.FirewallSettings2 o = this.obj.GetFirewall();
			return o != null ? new Firewall(o) : null;}
		catch(BlobStorage.MailProtocolException e){ throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetFirewall(value != null ? value.Unwrap() : null);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeFirewall() { return this.Firewall != null; }

		///<summary>The current status of the component.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>This property shows the status of the component. When this property equals true, the component is idle. When this property equals false, the component is busy.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The current status of the component."), DefaultValue(true)]
[ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(true)]
public bool Idle {
	get {
		try { return this.obj.IsIdle();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>The location of the local file.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>When performing an operation such as a transfer to or from a file, use this property to indicate the location of the local file of interest, including the path.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The location of the local file."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
public string LocalFile {
	get {
		try { return this.obj.GetLocalFileSource();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetLocalFile(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property will specify, for TCP clients, which local interface to bind to. In TCP servers this property controls which interface to listen on. </para>
		///<para> If the machine has multiple IP interfaces, the <b>LocalHost</b> property can be used to control which interface is used for making or receiving connections.
		///In such environments, before a TCP connection is initiated or accepted, this property should be set to the IP address of the preferred local 
		///IP interface.</para>
		///<para> The value can be an IP address or a domain name. If the value is a domain name, the component will find its IP address by performing a lookup.
		///If the lookup fails, an error is returned.</para>
		///<para> If this property is left empty (the default), the operating system will select an IP interface.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(true)]
public string LocalHost {
	get {
		try { return this.obj.GetLocalHost();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetLocalHost(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>A marker indicating what page of changes to return in the future.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> Provides a marker to use when calling List Changes again in the future, to get all changes since the present time.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A marker indicating what page of changes to return in the future."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string NextChangeMarker {
	get {
		try { return this.obj.DeltaLink();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.Head(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}
		///<summary>This property holds the OAuth Settings.</summary>
		/* START PROP DOC */
		/// <remarks>
		/// 	<para>
		///       This property exposes several OAuth settings that are only applicable when using hosted OAuth. This property holds information useful for binding credentials to an instance of the object model while an OAuth request is in progress.
		///    </para>
		/// </remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("This property holds the OAuth Settings."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), ReadOnly(true)]
public OAuthSettings OAuth {
	get { 
		try { 
			BlobStorage.ClientConfig o = this.obj.GetAuthState();
			return o != null ? new OAuthSettings(o) : null;}
		catch(BlobStorage.MailProtocolException e){ throw new CloudStorageSharepointException(e); }
	}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeOAuth() { return false; }

		///<summary>This property includes other headers as determined by the user (optional).</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>This property includes other header fields, as determined by the user (optional). This property is limited to receiving only non-
		///essential headers (see the <b>CustomHeaders</b> property).</para>
		/// </remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("This property includes other headers as determined by the user (optional)."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string OtherHeaders {
	get {
		try { return this.obj.GetOtherHeaders();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetOtherHeaders(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>Whether to overwrite the local or remote file.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> Set this property to true to overwrite existing files.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Whether to overwrite the local or remote file."), DefaultValue(false)]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
public bool Overwrite {
	get {
		try { return this.obj.GetOverwrite();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetOverwrite(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>This property includes a collection of headers returned from the last request.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property is populated with the headers which were last returned from the server. <br/>
		///<br/>
		///This property is useful for examining service-side errors which may occur.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("This property includes a collection of headers returned from the last request."), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(false)]
public HeaderList ParsedHeaders {
	get { 
		try {
			return new HeaderList(this.obj.GetResponseHeaders(), true);}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>This property includes a set of properties related to proxy access.</summary>
		/* START PROP DOC */
		/// <remarks>
		/// 	<para>
		/// 		Provides access to Proxy querying and manipulation.
		/// 	</para>
		/// </remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("This property includes a set of properties related to proxy access."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
public Proxy Proxy {
	get { 
		try { 
			BlobStorage.ProxySettings o = this.obj.GetProxy();
			return o != null ? new Proxy(o) : null;}
		catch(BlobStorage.MailProtocolException e){ throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetProxySettings(value != null ? value.Unwrap() : null);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeProxy() { return this.Proxy != null; }

		///<summary>Additional query parameters to be included in the request.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>Query parameters to be included in the request. Specify parameters as name-value pairs. </para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Additional query parameters to be included in the request."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
public QueryParamList QueryParams {
	get {
		try { return new QueryParamList(this.obj.GetQueryParams(), false);}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>The range of bytes to request.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>Instructs the system to send a range request to the cloud service with the byte range specified. The value of this property must be a comma separated set of hyphen sepearted ranges. Each element of the set must be either a number or two numbers separated by a hyphen indicating the starting and ending offset respectively.</para>
		///<para>Some examples of valid ranges:</para>
		///<para>
		///"100-200"
		///"50-100,200-"
		///"0-500, 600-"
		///"100000-, 200000-"
		///"100-200,100000-"
		///</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The range of bytes to request."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string Range {
	get {
		try { return this.obj.GetRange3();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.Post(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>Selects a remote resource by Id.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property selects an item by its Id. Note that if <b>RemotePath</b> is set as well as this property, then the remote path will be used.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Selects a remote resource by Id."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string RemoteId {
	get {
		try { return this.obj.RemoteId();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetRemoteId(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>Selects a remote resource by path.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>  Selects a remote resource by path. When performing an operation that relates to a specific file or folder on the remote service, this property may be used to specify the remote path of interest.</para>
		///<para>For instance, when performing a normal file download, use this property in conjunction with <b>LocalFile</b> to specify both the local and remote object. You may also set this property prior to making a request to list resources on the account, in which case the property will be used to specify the remote path and will return a collection of resources instead of just one. </para>
		///<para>Below are some examples of valid values for the Remote Path:</para>
		///<para>"/Home/MyFolder/MyFile" pertains to a specific file called "MyFile" in the "MyFolder" folder
		///<br/>"/Home/MyFolder" pertains to a folder "MyFolder" in the "Home" directory
		///<br/>"/Home/" pertains to the "Home" directory
		///<br/>"/" pertains to the root directory of the Drop Box account</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Selects a remote resource by path."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string RemotePath {
	get {
		try { return this.obj.RemotePath();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.Put(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>The data that was downloaded, or that should be uploaded.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property stores the actual data that is downloaded or uploaded. </para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The data that was downloaded, or that should be uploaded.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public byte[] ResourceDataB {
	get {
		try { return this.obj.GetUploadBytes();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetUploadBytes(value != null ? (byte[]) value.Clone() : null);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}
[Category("SharePoint"), Description("The data that was downloaded, or that should be uploaded."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string ResourceData {
	get {
		try { return BlobStorage.TextEncoding.GetString(obj.GetUploadBytes(), this.obj.GetCharset());}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetUploadBytes(BlobStorage.TextEncoding.GetBytes(value, this.obj.GetCharset()));;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}
public void SetResourceData(byte[] value, int offset, int length) {
	 try
	 {
		obj.SetUploadBytes((byte[]) BlobStorage.ByteSlicer.Slice(value, offset, length));
	 }
	 catch (BlobStorage.MailProtocolException ee)
	 {
		throw new CloudStorageSharepointException(ee);
	 }
}
		///<summary>A marker indicating what page of resources to return next.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> For use in pagination, this specifies the next page of resources to return.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A marker indicating what page of resources to return next."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string ResourceMarker {
	get {
		try { return this.obj.ChildrenUrl();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetChildrenUrl(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>A collection of resources.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>This property is populated with information regarding the cloud resources that are
		/// managed by the account. This information includes things like name, id, modification and 
		/// creation timestamps, and the type of resource.</para>
		///<para>This property is always populated when listing resources. It can additionally be 
		/// populated with metadata regarding a resource when calling <b>GetResourceInfo()</b> or when 
		/// uploading a file.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A collection of resources."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(false)]
public SharePointResourceList Resources {
	get {
		try { return new SharePointResourceList(this.obj.Resources(), false);}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>The resumable upload URL.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property stores the current URL fragment that corresponds to the next fragment to be sent to the cloud server.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The resumable upload URL."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string ResumeURL {
	get {
		try { return this.obj.ResumeUrl();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetResumeUrl(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>A marker indicating what page of search results to return next.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> For use in pagination, this specifies the next page of search results to return.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A marker indicating what page of search results to return next."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public string SearchMarker {
	get {
		try { return this.obj.SearchUrl();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetSearchUrl(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>Selects a SharePoint site.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property must be populated when doing site lookups.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Selects a SharePoint site."), DefaultValue("")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
public string SiteId {
	get {
		try { return this.obj.SiteId();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetSiteId(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>A collection of sites.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property stores information about each site lookup result. This information includes the
		/// title of the site, the ID and the url.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A collection of sites."), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(false)]
public SharePointSiteList Sites {
	get {
		try { return new SharePointSiteList(this.obj.GetSites(), true);}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>To validate server certificates and to check their properties, you can set the first few bytes of server certificate in SSLAcceptServerCert. 
		///<br/>If the certificate does not match the supplied certificate, the connection is closed.
		///</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), Browsable(true)]
public Certificate SSLAcceptServerCert {
	get { 
		try { 
			BlobStorage.CertificateHandle o = this.obj.GetSSLAcceptServerCert();
			return o != null ? new Certificate(o) : null;}
		catch(BlobStorage.MailProtocolException e){ throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		///<summary>The certificate to be used during SSL negotiation.</summary>
[Category("SharePoint"), Description("The certificate to be used during SSL negotiation."), Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
public Certificate SSLCert {
	get { 
		try { 
			BlobStorage.CertificateHandle o = this.obj.GetSSLCert();
			return o != null ? new Certificate(o) : null;}
		catch(BlobStorage.MailProtocolException e){ throw new CloudStorageSharepointException(e); }
	}
	set {
		try { ((BlobStorage.ISslCertificateSettings)this.obj).SetSSLCert(value != null ? value.Unwrap() : null);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		///<summary>This specifies the SSL/TLS implementation to use.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property is used to selected one of the two SSL/TLS implementations
		/// available within the component. As of the 2015 edition, users may select either
		/// the native Windows SSL provider, or the cross-platform PurePascal SSL provider.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("This specifies the SSL/TLS implementation to use."), DefaultValue(SharepointSSLProviders.sslpAutomatic), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
public SharepointSSLProviders SSLProvider {
	get {
		try { return (SharepointSSLProviders) this.obj.GetSSLProvider();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetSSLProvider((int) value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>The server certificate for the last established connection.</summary>
[Category("SharePoint"), Description("The server certificate for the last established connection."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), ReadOnly(true), Browsable(true)]
public Certificate SSLServerCert {
	get { 
		try { 
			BlobStorage.CertificateHandle o = this.obj.GetSSLServerCert();
			return o != null ? new Certificate(o) : null;}
		catch(BlobStorage.MailProtocolException e){ throw new CloudStorageSharepointException(e); }
	}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLServerCert() { return false; }

		///<summary>The byte offset from which to start the upload or download.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para>This property is used to specify the position within the file or document to start a resumption operation.</para>
		///<para>In the case of a download, the transfer will start from this position within the file or document.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("The byte offset from which to start the upload or download."), DefaultValue(0L)]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public long StartByte {
	get {
		try { return this.obj.GetStartByte();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetStartByte(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>A timeout for the component.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> The timeout in seconds for the component. Set to 0 for no time-out. In blocking mode, if <b>Timeout</b> seconds elapse
		/// the component fails with an error. In non-blocking mode, the component
		/// will simply return to allow the program to continue. In this case, the component waits until
		/// the operation complete or until <b>Timeout</b> elapses, whichever comes first. No exception
		/// or error is signaled in this case. The default value for the Timeout property is 60 seconds.</para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("A timeout for the component."), DefaultValue(60)]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
public int Timeout {
	get {
		try { return ((BlobStorage.ITimeoutSettings)this.obj).GetTimeout();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetTimeout(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}

		///<summary>Whether to use resumable uploads.</summary>
		/* START PROP DOC */
		/// <remarks>
		///<para> This property is used to specify whether to use a so-called resumable upload for uploading a single file. </para>
		///</remarks>
		/* END PROP DOC */
[Category("SharePoint"), Description("Whether to use resumable uploads."), DefaultValue(false)]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
public bool UseResumableUpload {
	get {
		try { return this.obj.GetDeferRequest();}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
	set {
		try { this.obj.SetDeferRequest(value);;}
		catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
	}
}



		//////
		// methods
		//////

		///<summary>Aborts a resumable upload.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>Performs a resumable upload abort operation on the current file.</para>
		///</remarks>
		/* END METHOD DOC */
public void AbortUpload() {
	RTKCheck();
	try {
		this.obj.ResumeUpload();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Adds a query parameter to the request.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>Calling this method adds a custom query parameter to the request that is about to be sent.</para>
		///<para>The system will append the provided parameter to the HTTP Request this also allows users to 
		/// list changes given a <b>ChangeMarker</b> which can be recieved from a previous listing of changes.
		///</para>
		///</remarks>
		/* END METHOD DOC */
public void AddQueryParam(string name, string value) {
	RTKCheck();
	try {
		this.obj.AddCustomHeader(name, value);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Authorizes the Caller's Sharepoint account for use with the component.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method will present a login window for the user to input the credentials associated with their service provider.
		/// It will return the authorization token, which can be submitted to the <b>Authorization</b> property and used for subsequent 
		/// API requests.</para>
		///<para> This method may also be used to refresh an existing authorization token. Please check with your service provider for any additonal details.</para>
		///</remarks>
		/* END METHOD DOC */
public void Authorize() {
	RTKCheck();
	try {
		this.obj.RefreshAccessToken();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Calculate the authorization token from valid credentials.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method calculates the authorizations token from valid credentials to access resources on Sharepoint. The credentials are provided in the API key and secret
		/// in the <b>Authorization</b> property. The username and password are sourced from the <b>Environment</b> object. The user has the option to either open
		/// a browser window or return a URL to be used by the end user to login to Sharepoint. The <b>Authorization</b> token must be non-empty or
		/// the method will fail. </para>
		///<para> In either case the method returns the authorization token which must be submitted to the
		/// <b>Authorization</b> property and used in all subsequent API requests.</para>
		///</remarks>
		/* END METHOD DOC */
public void CalcAuthorization() {
	RTKCheck();
	try {
		this.obj.RefreshAccessToken();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Set or retrieve the value of a configuration setting.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///
		///<para>An alternative method for setting property values on a configuration-setting-basis.</para>
		///
		///<para>The string <i>configurationString</i> may consist of a property name, a colon, and a property value, thus setting that property; or just a property name, which returns the corresponding property value.</para>
		///
		///<para>Config settings are a relatively uncommon means to set properties, and exist mainly for backward compatibility.</para>
		///
		/// </remarks>
		/* END METHOD DOC */
public string Config(string configurationString) {
	if (configurationString == "NodeID") return BlobStorage.NodeIdentity.GetNodeId();
	if (configurationString == "BuildInfo") return "22.0.8669";
	if (configurationString == "MajorVersion") return "22";
	if (configurationString == "LicenseInfo") return BlobStorage.LicenseKeyHelper.GetLicenseInfo(86, typeof(Sharepoint), rtk, "");
	if ((configurationString != null) && configurationString.TrimStart(new char[0]).StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
		BlobStorage.LicenseKeyHelper.CheckFipsLicense(rtk); 
	}
	RTKCheck();
	try {
		return this.obj.ApplyConfig(configurationString);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Initiates a copy operation on a resource.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method initiates a copy operation on a particular resource. This method is asynchronous, so the user must poll for the completion of the operation in order to determine
		/// when the operation has occurred. This can be done by polling on the <b>CopyStatus</b> property. See the documentation for <b>PollCopyStatus</b> for more detail.</para>
		///</remarks>
		/* END METHOD DOC */
public void CopyResource(string parentId, string newName) {
	RTKCheck();
	try {
		this.obj.SetCookie(parentId, newName);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Creates a folder.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method creates a new folder on Sharepoint. The <b>RemotePath</b> property must be populated with the name of
		/// the folder to be created.</para>
		///</remarks>
		/* END METHOD DOC */
public string CreateFolder(string folderName) {
	RTKCheck();
	try {
		return this.obj.CreateFolder(folderName);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Creates a new sharable link for a resource.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method will create a sharable link for a given item and return the URL for that link.
		/// It's required that <b>RemotePath</b> be set prior to executing this method. </para>
		///</remarks>
		/* END METHOD DOC */
public string CreateLink(bool readOnly) {
	RTKCheck();
	try {
		return this.obj.CreateSharingLink(readOnly);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Deletes a resource.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method can be used to delete files and folders from Sharepoint. <b>RemotePath</b> must be set to the path to be deleted.</para>
		///</remarks>
		/* END METHOD DOC */
public void DeleteResource() {
	RTKCheck();
	try {
		this.obj.DeleteItem();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Downloads a file from the Sharepoint account.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method downloads a file from Sharepoint to a local file specified by <b>LocalFile</b>. <b>RemotePath</b> must 
		/// be set prior to executing this method.</para>
		///</remarks>
		/* END METHOD DOC */
public void DownloadFile() {
	RTKCheck();
	try {
		this.obj.Download();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Gets the latest change marker for subsequent calls to <b>ListChanges()</b>.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method retrieves the currency token from the server and sets it on the <b>NextChangeMarker</b> property. 
		/// This property can then be submitted to <b>ChangeMarker</b> in a subsequent call to <b>ListChanges()</b>. </para>
		///</remarks>
		/* END METHOD DOC */
public void GetCurrentChangeMarker() {
	RTKCheck();
	try {
		this.obj.ResetDeltaToken();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Retrieves information about the selected document library.</summary>
public void GetDocumentLibraryInfo() {
	RTKCheck();
	try {
		this.obj.GetDocumentLibraryInfo();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Retrieves information for a given cloud resource and populates the <b>Resources</b> collection.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method retrieves metadata on a Sharepoint resource and populates the <b>Resource.Resource</b> object within the
		/// <b>Resource</b> collection. </para>
		///<para> give rise to an additional error, where the first error is what
		/// came from the service provider and the second error is because information about the resource could not be retrieved.</para>
		///</remarks>
		/* END METHOD DOC */
public void GetResourceInfo() {
	RTKCheck();
	try {
		this.obj.ListItems();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Interrupts the current method.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method interrupts the current method call.  It is most useful to interrupt methods such as
		/// <b>UploadFile</b>, and <b>ListChanges</b> that perform multiple requests to the server.  After interrupting
		/// <b>UploadFile</b> with <b>Config</b> such as "ContinueNextRequest=1" and submit additional uploads
		/// to complete the entire file upload.</para>
		///</remarks>
		/* END METHOD DOC */
public void Interrupt() {
	RTKCheck();
	try {
		this.obj.Cancel();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Lists resources that have been modified since a specific point in time.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method returns all items in the account that have changed since the last time <b>GetCurrentChangeMarker()</b> was called. This
		///method is often used in tandem with cloud pipe notifications to ensure users are viewing the most accurate available listing. Please refer to
		///the documentation for your service provider for more information about details on cloud pipe notifications.
		///The resources will be stored in the <b>Resources.Resource</b> collection. </para>
		///</remarks>
		/* END METHOD DOC */
public void ListChanges() {
	RTKCheck();
	try {
		this.obj.ReadDelta();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Lists the document libraries in the account.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method allows the user to get the document libraries in your Sharepoint account. Information regarding the document libraries will
		/// be stored in the <b>DocumentLibraries.DocumentLibrary</b> collection if the method returns
		/// successfully.</para>
		///</remarks>
		/* END METHOD DOC */
public void ListDocumentLibraries() {
	RTKCheck();
	try {
		this.obj.CreateLinkScope();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Lists the resources in the account.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method allows the user to get the resources in your Sharepoint account. Information regarding the resource
		/// will be stored in the <b>Resources.Resource</b> collection if the method returns
		/// successfully.</para>
		///</remarks>
		/* END METHOD DOC */
public void ListResources() {
	RTKCheck();
	try {
		this.obj.ListChildren();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Lists the sites in the account.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method allows the user to get the sites under a given SharePoint site Id on your SharePoint account.</para>
		///</remarks>
		/* END METHOD DOC */
public void ListSites() {
	RTKCheck();
	try {
		this.obj.ClientId();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Moves an item to a new parent folder.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method initiates a move operation on a particular resource. This method is peformed synchronously so when the invocation returns the
		/// corresponding resource will have moved. The id of the item will also be available in the <b>Id</b> property within the corresponding <b>Resources.Resource</b> object.</para>
		///</remarks>
		/* END METHOD DOC */
public void MoveResource(string parentId) {
	RTKCheck();
	try {
		this.obj.MoveItem(parentId);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Polls the copy progress of a copy operation.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method polls the server for copy progress and stores it within the <b>CopyPercentDone</b> property. This metohd
		/// will store information about the process within the <b>CopyStatus</b> property which can be checked to determine if the copy is complete.
		/// When the progress is at 100 percent the method may be terminated.</para>
		///</remarks>
		/* END METHOD DOC */
public void PollCopyStatus() {
	RTKCheck();
	try {
		this.obj.CheckCopyStatus();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Polls the current status of a resumable upload.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>Gathers the current status of a resumable upload. This query will populate the resume URL for any uploads that 
		/// are aborted in the middle of their progress. This resume URL can be used in subsequent attempts to resume the uploads
		/// from the accurate part of the file.</para>
		///</remarks>
		/* END METHOD DOC */
public void PollUploadStatus() {
	RTKCheck();
	try {
		this.obj.ContinueUpload();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Resets all user-supplied properties.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>Reset any user defined properties to defaults, except for logging-related properties.</para>
		///<para>Use this method to reset the component to a known state before using it for a different purpose.</para>
		///<para>Note that changes to logging-related properties will take effect immediately in real time, and thus, there is no need to reset them before use again.</para>
		///</remarks>
		/* END METHOD DOC */
public void Reset() {
	RTKCheck();
	try {
		this.obj.Reset();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Searches for resources on the account based on a query term.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method allows the user to search their Sharepoint account. The query
		/// may be going against a specific document library or generic listing of libraries.
		/// When searching within document libraries docS relevant to the search will be stored in the
		/// <b>Resources.Resource</b> collection and when searching for a document library the libraries
		/// will be placed in the <b>DocumentLibraries.DocumentLibrary</b> collection.</para>
		///</remarks>
		/* END METHOD DOC */
public void Search(string query) {
	RTKCheck();
	try {
		this.obj.Search(query);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Sends a custom request to the server.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>Send a custom request to the server.</para>
		///<para>This method constructs a request based on the passed-in parameters and adds all headers set by the user via <b>AddCustomHeader</b>.</para>
		///</remarks>
		/* END METHOD DOC */
public void SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
	RTKCheck();
	try {
		this.obj.SendRequest(httpMethod, requestPath, requestBody);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Provides a .NET Stream object to write incoming data.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method is used to provide a stream for downloading the cloud resource.  Calling this function sets <b>ResourceDataB</b> to an empty string.  When <b>ResourceDataB</b> is set, its contents are written to the stream before more data is received.  If the stream does not support seeking then the maximum length transferred will be 2147483647 bytes (2 GB).  If data is downloaded larger than this the component will throw an exception.</para>
		///</remarks>
		/* END METHOD DOC */
public void SetDownloadStream(System.IO.Stream downloadStream) {
	RTKCheck();
	try {
		this.obj.SetDownloadStream((BlobStorage.IStreamAdapter) downloadStream);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Provides a .NET Stream object for storing uploaded response data.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para>This method is used to provide a stream for uploading the cloud resource.  Calling this function sets <b>ResourceDataB</b> to an empty string.  When <b>ResourceDataB</b> is set, its contents will be uploaded before more data is read from the stream.  If the stream does not support seeking then the maximum length transferred will be 2147483647 bytes (2 GB).  If more data is uploaded than this the component will throw an exception.</para>
		///</remarks>
		/* END METHOD DOC */
public void SetUploadStream(System.IO.Stream uploadStream) {
	RTKCheck();
	try {
		this.obj.SetUploadStream2((BlobStorage.IStreamAdapter) uploadStream);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Updates metadata about a resource.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method modifies the metadata of a Sharepoint resource. The <b>RemotePath</b> property must be set to the key of the resource to modify and the property(ies) to change within <b>Resources.Resource</b> collection.
		///</para>
		///<para> The modifications are then reflected locally through the <b>Resources</b> collection and on the server.</para>
		///</remarks>
		/* END METHOD DOC */
public void UpdateResource() {
	RTKCheck();
	try {
		this.obj.UpdateItem();
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}


		///<summary>Uploads a file to Sharepoint.</summary>
		/* START METHOD DOC */
		/// <remarks>
		///<para> This method uploads a file from the local file specified by <b>LocalFile</b> to a Sharepoint account on the remote path specified by <b>RemotePath</b>. 
		/// Optionally, if the user has a <b>ResumeURL</b>, they may submit that in advance to this method in order to resume a previously failed upload.</para>
		///<para><b>RemotePath</b> must be set prior to executing this method.</para>
		///</remarks>
		/* END METHOD DOC */
public string UploadFile(string fileName) {
	RTKCheck();
	try {
		return this.obj.UploadFile(fileName);
	}
	catch(BlobStorage.MailProtocolException e) { throw new CloudStorageSharepointException(e); }
}



		private static readonly object licenseManagerLock = new object();
		private static object httpCtx = null;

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
	}
}
