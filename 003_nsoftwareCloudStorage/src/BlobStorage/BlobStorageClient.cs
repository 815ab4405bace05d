/*
 * Wraps the blob storage REST interface. Most public operations check their arguments, build the
 * account URL with BuildUrl, and queue query parameters through AddExtraHeader and headers through
 * SetCookie or AddHeaderIfNotEmpty. They then send through SendRequestText, SendRequestRaw or
 * UploadContent. SendRequestRaw merges user query parameters, rebuilds the URL in ComposeUrl,
 * applies user headers and sets an Authorization value from an override, an OAuth token or a
 * shared key signature; CompleteTransfer then clears the per-request state. Responses are parsed
 * from headers or XML into shared lists (blobs, containers, blocks, page ranges, metadata, signed
 * identifiers) and reported through the Fire methods. Large block uploads are cut into fragments,
 * staged as blocks in OnFragmentData and committed by CommitBlockListFromString.
 */
namespace BlobStorage {
using System;
#pragma warning disable 1591
/// <summary>
/// Holds the client settings and the result lists that operations refill. Initialize gives
/// appendedBlockCount, leaseBreakPeriod and maxResults the value -1. For maxResults, -1 means no
/// maxresults parameter is sent. A simpleUploadLimit of -1 turns off splitting uploads into blocks.
/// </summary>
internal class BlobStorageClient: RequestBase, IBlobListEvents, IBaseTransferEvents, ISslEvents {private long appendedBlockCount;private bool autoAddBlocks;private bool encodeBlockIds;private bool includeSnapshots;private bool includeSoftDeleted;private
bool includeUncommittedBlobs;private int leaseBreakPeriod;private bool listWithMetadata;private int maxResults;private bool sendMetadata;private bool sendMetadataOnCopy;private bool sendMetadataOnPutBlockList;private bool sendMetadataOnSnapshot;private
long simpleUploadLimit;private bool storePrefixList;private bool useHttps;private SharedKeySigner signer;private OAuthSettings2 oauth;private ObjectList2 signedIdentifiers=new ObjectList2();private ObjectList2 blobs=new ObjectList2();private
ObjectList2 blocks=new ObjectList2();private ObjectList2 containers=new ObjectList2();private ObjectList2 metadata=new ObjectList2();private ObjectList2 pageRanges=new ObjectList2();private ObjectList2 queryParameters=new ObjectList2();private TextBuffer accessKey=
new TextBuffer();private TextBuffer accountName=new TextBuffer();private TextBuffer apiVersion=new TextBuffer();private ByteBuffer4 contentBytes=new ByteBuffer4();private TextBuffer delimiter=new TextBuffer();private TextBuffer
marker=new TextBuffer();private TextBuffer blockListSeparator=new TextBuffer();private TextBuffer containerName=new TextBuffer();private TextBuffer containerMarker=new TextBuffer();private TextBuffer copyId=new TextBuffer();private TextBuffer copyProgress
=new TextBuffer();private TextBuffer copySourceUrl=new TextBuffer();private TextBuffer copyStatus=new TextBuffer();private TextBuffer copyStatusDescription=new TextBuffer();private TextBuffer endpointSuffix=new TextBuffer();private TextBuffer ifMatch=new
TextBuffer();private TextBuffer leaseId=new TextBuffer();private TextBuffer dateFormat=new TextBuffer();private TextBuffer prefix=new TextBuffer();private StringList2 prefixList=new StringList2();private TextBuffer previousSnapshot=new TextBuffer();
/// <summary>
/// The constructor sets events only when the owner implements IBlobListEvents, so with any other
/// owner the Fire methods drop their events. It creates signer and oauth before Initialize runs,
/// because Initialize calls oauth.ConfigureRequest.
/// </summary>
private TextBuffer sharedAccessSignature=new TextBuffer();private TextBuffer snapshot=new TextBuffer();private TextBuffer authorizationOverride=new TextBuffer();private TextBuffer userHeaders=new TextBuffer();private IBlobListEvents events=null;private
TextBuffer uploadBlobName=new TextBuffer();public BlobStorageClient(object owner,object context):base(owner,context)
{if(owner is IBlobListEvents){events=(IBlobListEvents)owner;}signer=new SharedKeySigner(context);oauth=new OAuthSettings2(null,context,this);oauth.ConfigureRequest("","","");this.Initialize();}
/// <summary>
/// Restores every setting and list to its default; Reset calls this after the base reset.
/// FragmentSize 104857600 is 100 × 1024 × 1024 bytes.
/// </summary>
private void Initialize(){appendedBlockCount=-1L;autoAddBlocks=true;encodeBlockIds=true;((TransferEngine2)this).FragmentSize=104857600;includeSnapshots=false;includeSoftDeleted=false;includeUncommittedBlobs=false;leaseBreakPeriod=-1;
// simpleUploadLimit 268435456 is 256 × 1024 × 1024 bytes. CreateBlob sends block blob content
// larger than this through UploadInBlocks instead of a single upload.
listWithMetadata=false;maxResults=-1;prefixList.Clear();base.IgnoreRange=true;this.sendMetadata=false;sendMetadataOnCopy=false;sendMetadataOnPutBlockList=false;sendMetadataOnSnapshot=false;simpleUploadLimit=268435456L;storePrefixList=false;
// ApplyRequestHeaders sends the API version as x-ms-version on each request, and
// GenerateSharedAccessSignature uses it as sv. The comma is the item separator that
// ParseBlockListString splits on.
useHttps=true;accessKey.Clear();this.signedIdentifiers.Clear();accountName.Clear();apiVersion.SetText("2019-12-12");blobs.Clear();contentBytes.Clear();delimiter.Clear();marker.Clear();blocks.Clear();blockListSeparator.SetText(",");
// SetEndpointSuffix falls back to this same default suffix when it is given blank text.
containerName.Clear();containers.Clear();containerMarker.Clear();this.copyId.Clear();copyProgress.Clear();copySourceUrl.Clear();copyStatus.Clear();this.copyStatusDescription.Clear();dateFormat.Clear();endpointSuffix.SetText(
".core.windows.net");ifMatch.Clear();leaseId.Clear();metadata.Clear();uploadBlobName.Clear();prefix.Clear();this.previousSnapshot.Clear();pageRanges.Clear();queryParameters.Clear();sharedAccessSignature.Clear();snapshot.Clear();
// oauth is reconfigured with empty values, the same call the constructor makes before the first
// Initialize.
authorizationOverride.Clear();userHeaders.Clear();oauth.ConfigureRequest("","","");}
/// <summary>
/// GetSignedIdentifiers returns the live list itself. SetContainerAcl writes it out and
/// GetContainerAcl refills it, so DocumentMetadata entries added to it are what SetContainerAcl
/// sends.
/// </summary>
public string GetAccessKey(){return accessKey.GetText();}public void SetAccessKey(string value){accessKey.SetText(value);}public ObjectList2 GetSignedIdentifiers(){return this.signedIdentifiers;}
/// <summary>
/// BuildUrl throws without an account name. Shared key signing and GenerateSharedAccessSignature
/// pass the account name to the signer along with the access key.
/// </summary>
public string GetAccountName(){return accountName.GetText();}public void SetAccountName(string value){accountName.SetText(value);}public string GetApiVersion(){return apiVersion.GetText();}
/// <summary>
/// The override accessors read and write authorizationOverride. SetAuthorizationHeader passes it to
/// SetAuthorization in place of a token or a shared key signature, and a non-empty value also stops
/// the OAuth auto-refresh in SendRequestRaw.
/// </summary>
public void SetApiVersion(string value){apiVersion.SetText(value);}public string GetOverrideEndpoint(){return authorizationOverride.GetText();}public void SetOverrideEndpoint(string value){authorizationOverride.SetText(value);}
/// <summary>
/// GetBlobItems returns the live blobs list. SetBlobProperties looks up its entry in this list, so
/// values edited on an entry are the ones that get sent. contentBytes is the upload source, and
/// DownloadBlob passes it to ProcessRequestData.
/// </summary>
public ObjectList2 GetBlobItems(){return blobs;}public byte[] GetContentBytes(){return contentBytes.ToArray();}public void SetContentBytes(byte[] value){contentBytes.SetBytes(value);}
/// <summary>
/// marker is the ListBlobs continuation token. ListBlobs overwrites it with NextMarker and clears
/// it after the last page.
/// </summary>
public string GetDelimiter(){return delimiter.GetText();}public void SetDelimiter(string value){delimiter.SetText(value);}public string GetMarker(){return marker.GetText();}public void SetMarker(string value){marker.SetText(value);}
/// <summary>
/// SetContainerName removes every slash, so "/photos/" becomes "photos" and "a/b" becomes "ab"; a
/// container name cannot carry a path.
/// </summary>
public ObjectList2 GetBlockEntries(){return blocks;}public string GetContainerName(){return containerName.GetText();}public void SetContainerName(string value){containerName.SetText(value);containerName.Replace("/","");containerName.Trim();}
/// <summary>
/// The container marker is the ListContainers continuation token. It is kept apart from the blob
/// marker so the two listings page independently.
/// </summary>
public ObjectList2 GetContainerItems(){return containers;}public string GetContainerMarker(){return containerMarker.GetText();}public void SetContainerMarker(string value){containerMarker.SetText(value);}
/// <summary>
/// SetEndpointSuffix trims whitespace, restores the default when nothing is left and strips one
/// trailing slash, so " .example.net/ " becomes ".example.net". BuildUrl places the suffix right
/// after ".blob" with no separator.
/// </summary>
public string GetEndpointSuffix(){return endpointSuffix.GetText();}public void SetEndpointSuffix(string value){endpointSuffix.SetText(value);endpointSuffix.TrimWhitespace();if(endpointSuffix.GetLength()==0){endpointSuffix.SetText(".core.windows.net");}
else if(endpointSuffix.EndsWith("/")){endpointSuffix.Slice(0,endpointSuffix.GetLength()-1);}}public string GetLeaseId(){return leaseId.GetText();}public void SetLeaseId(string value){leaseId.SetText(value);}private int GetMaxResults()
{return maxResults;}private void SetMaxResults(int value){if(!(value==-1||value>=1)||value>5000)throw new MailProtocolException(202,"Valid values for MaxResults are -1 or 1-5000 (inclusive).");
// SetMaxResults, reached through HandleProperty, accepts -1 or 1 to 5000, so 0 and 5001 both
// throw. SetSimpleUploadLimit accepts -1 through 5368709120 (5 × 1024³ bytes); a limit of 0 sends
// every non-empty block blob through UploadInBlocks. The list getters return the live lists rather
// than new ones.
maxResults=value;}public ObjectList2 GetMetadataEntries(){return metadata;}public string GetRequestHeaders(){return userHeaders.GetText();}public void SetRequestHeaders(string value){userHeaders.SetText(value);}public ObjectList2 GetPageRanges(){return pageRanges;
}public string GetPrefix(){return prefix.GetText();}public void SetPrefix(string value){prefix.SetText(value);}public ObjectList2 GetQueryParameters(){return queryParameters;}public string GetRange(){return Range.GetText();
}public void SetRange(string value){Range.SetText(value);}public string GetSharedAccessSignature(){return sharedAccessSignature.GetText();}public long GetSimpleUploadLimit(){return simpleUploadLimit;}public void SetSimpleUploadLimit(long value){if(
value<-1L||value>5368709120L)throw new MailProtocolException(202,"Invalid SimpleUploadLimit value.");simpleUploadLimit=value;}public string GetSnapshot(){return snapshot.GetText();}public
void SetSnapshot(string value){snapshot.SetText(value);}public bool GetStorePrefixList(){return storePrefixList;}public void SetStorePrefixList(bool value){storePrefixList=value;}public bool GetUseHttps(){return useHttps;}public void
SetUseHttps(bool value){useHttps=value;}public ClientConfig GetLastResponse(){return oauth.AccessTokenLifetime();}public override void Reset(){base.Reset();this.Initialize();}
/// <summary>
/// Handles named configuration entries. When IsFlag is true the entry is a read and the current
/// value is returned as text; otherwise the entry's value is stored and the method ends by
/// returning an empty string. Indexed entries such as BlobAccessTier use their qualifier as an
/// index into blobs and throw for any index outside 0 to count - 1. On the SessionState, GetName
/// holds the access tier, GetTitle its change time, GetAuthor the archive status, GetSummary the
/// cache control and GetContact the content language; the last two can also be written.
/// </summary>
protected internal override string HandleProperty(ConfigEntry entry){if(entry.NameEquals("APIVersion")){if(entry.IsFlag())return this.GetApiVersion();SetApiVersion(entry.GetValue());}
else if(entry.NameEquals("AppendedBlockCount")&&entry.IsFlag()){return appendedBlockCount.ToString()??"";}else if(entry.NameEquals("AutoAddBlocks")){if(entry.IsFlag())return autoAddBlocks?"True":"False";autoAddBlocks=entry.AsBool();}
else if(entry.NameEquals("BlobAccessTier")&&entry.IsFlag()){int index=entry.GetQualifierInt();if(index<0||!(index<blobs.Count))throw new MailProtocolException(605,"Invalid index.");return((SessionState)blobs[index]).GetName();}
else if(entry.NameEquals("BlobAccessTierChanged")&&entry.IsFlag()){int index=entry.GetQualifierInt();if(index<0||!(index<blobs.Count))throw new MailProtocolException(605,"Invalid index.");return((SessionState)blobs[index]).GetTitle();}
else if(entry.NameEquals("BlobAccessTierInferred")&&entry.IsFlag()){int index=entry.GetQualifierInt();if(index<0||!(index<blobs.Count))throw new MailProtocolException(605,
"Invalid index.");return((SessionState)blobs[index]).IsInferred()?"True":"False";}else if(entry.NameEquals("BlobArchiveStatus")&&entry.IsFlag()){int index=entry.GetQualifierInt();if(index<
0||!(index<blobs.Count))throw new MailProtocolException(605,"Invalid index.");return((SessionState)blobs[index]).GetAuthor();}else if(entry.NameEquals("BlobCacheControl")){int index=
entry.GetQualifierInt();if(index<0||!(index<blobs.Count))throw new MailProtocolException(605,"Invalid index.");SessionState blob=(SessionState)blobs[index];if(entry.IsFlag())return blob.GetSummary();blob.SetSummary(entry.GetValue());
}else if(entry.NameEquals("BlobContentLanguage")){int index=entry.GetQualifierInt();if(index<0||!(index<blobs.Count))throw new MailProtocolException(605,"Invalid index.");SessionState blob=(
SessionState)blobs[index];if(entry.IsFlag())return blob.GetContact();blob.SetContact(entry.GetValue());}else if(entry.NameEquals("BlobRetentionDaysLeft")&&entry.IsFlag()){int index=entry.GetQualifierInt();if(index<0||!(
index<blobs.Count))throw new MailProtocolException(605,"Invalid index.");return((SessionState)blobs[index]).GetIndex().ToString()??"";}else if(entry.NameEquals("BlobSoftDeleteTime")
&&entry.IsFlag()){int index=entry.GetQualifierInt();if(index<0||!(index<blobs.Count))throw new MailProtocolException(605,"Invalid index.");return((SessionState)blobs[index]).GetComment();}else if(entry.NameEquals(
"BlockListStringSeparator")){if(entry.IsFlag())return blockListSeparator.GetText();blockListSeparator.SetText(entry.GetValue());}else if(entry.NameEquals("CopyId")&&entry.IsFlag()){return this.copyId.GetText();}else
if(entry.NameEquals("CopyProgress")&&entry.IsFlag()){return copyProgress.GetText();}else if(entry.NameEquals("CopyStatus")&&entry.IsFlag()){return copyStatus.GetText();}else if(entry.NameEquals(
"CopySourceURL")){if(entry.IsFlag())return copySourceUrl.GetText();copySourceUrl.SetText(entry.GetValue());}else if(entry.NameEquals("CopyStatusDesc")&&entry.IsFlag()){return this.copyStatusDescription.GetText();}else if(
entry.NameEquals("EncodeBlockIds")){if(entry.IsFlag())return encodeBlockIds?"True":"False";encodeBlockIds=entry.AsBool();}else if(entry.NameEquals("Endpoint")){if(entry.IsFlag())return GetEndpointSuffix();this.SetEndpointSuffix(
entry.GetValue());}else if(entry.NameEquals("IfMatch")){if(entry.IsFlag())return ifMatch.GetText();ifMatch.SetText(entry.GetValue());}else if(entry.NameEquals("IncludeSnapshots")){if(entry.IsFlag())return includeSnapshots?
"True":"False";includeSnapshots=entry.AsBool();}else if(entry.NameEquals("IncludeSoftDeleted")){if(entry.IsFlag())return includeSoftDeleted?"True":"False";includeSoftDeleted=entry.AsBool();}else if(entry.NameEquals(
"IncludeUncommittedBlobs")){if(entry.IsFlag())return includeUncommittedBlobs?"True":"False";includeUncommittedBlobs=entry.AsBool();}else if(entry.NameEquals("LastStringToSign")&&entry.IsFlag()){return
signer.GetLastStringToSign();}else if(entry.NameEquals("LeaseBreakPeriod")&&entry.IsFlag()){return leaseBreakPeriod.ToString()??"";}else if(entry.NameEquals("ListWithMetadata")){if(entry.IsFlag())return
listWithMetadata?"True":"False";listWithMetadata=entry.AsBool();}else if(entry.NameEquals("MaxResults")){if(entry.IsFlag())return this.GetMaxResults().ToString()??"";SetMaxResults(entry.AsInt());}else if(entry.NameEquals(
"PageRangeCleared")&&entry.IsFlag()){int index=entry.GetQualifierInt();if(index<0||!(index<pageRanges.Count))throw new MailProtocolException(605,"Invalid index.");return((ByteRange)pageRanges[index]
).IsEmpty()?"True":"False";}else if(entry.NameEquals("Prefix")&&entry.IsFlag()){int index=entry.GetQualifierInt();if(index<0||!(index<prefixList.GetCount()))throw new MailProtocolException(605,"Invalid index.");
// Prefix and PrefixCount read prefixList, which holds names only when StorePrefixList was on
// during ListBlobs. BlobRetentionDaysLeft reads GetIndex, BlobSoftDeleteTime reads GetComment, and
// PageRangeCleared reports a ByteRange that ParsePageList flagged as a ClearRange.
return prefixList.GetItem(index);}else if(entry.NameEquals("PrefixCount")&&entry.IsFlag()){return prefixList.GetCount().ToString()??"";}else if(entry.NameEquals("PreviousSnapshot")){if(entry.IsFlag())
return this.previousSnapshot.GetText();this.previousSnapshot.SetText(entry.GetValue());}else if(entry.NameEquals("SendMetadata")){if(entry.IsFlag())return this.sendMetadata?"True":"False";this.sendMetadata=entry.AsBool();}else
if(entry.NameEquals("SendMetadataOnCopy")){if(entry.IsFlag())return sendMetadataOnCopy?"True":"False";sendMetadataOnCopy=entry.AsBool();}else if(entry.NameEquals("SendMetadataOnPutBlockList")){
// The SendMetadata flags decide which operations attach the metadata list as x-ms-meta- headers.
// SendMetadata covers CreateBlob, CreateContainer and block uploads; the others cover CopyBlob,
// CommitBlockListFromString and CreateSnapshot in turn.
if(entry.IsFlag())return sendMetadataOnPutBlockList?"True":"False";sendMetadataOnPutBlockList=entry.AsBool();}else if(entry.NameEquals("SendMetadataOnSnapshot")){if(entry.IsFlag())return sendMetadataOnSnapshot?"True":"False";sendMetadataOnSnapshot=
entry.AsBool();}else if(entry.NameEquals("SharedAccessSignature")){if(entry.IsFlag())return sharedAccessSignature.GetText();sharedAccessSignature.SetText(entry.GetValue());}else if(entry.NameEquals("SimpleUploadLimit")){
// SimpleUploadLimit and MaxResults go through their setters, so configuration gets the same range
// checks. A non-empty DateFormat makes FormatDate reformat the Last-Modified values parsed from
// then on.
if(entry.IsFlag())return this.GetSimpleUploadLimit().ToString()??"";SetSimpleUploadLimit(entry.AsLong());}else if(entry.NameEquals("StorePrefixList")){if(entry.IsFlag())return this.GetStorePrefixList()?"True":
"False";this.SetStorePrefixList(entry.AsBool());}else if(entry.NameEquals("DateFormat")){if(entry.IsFlag())return dateFormat.GetText();dateFormat.SetText(entry.GetValue());}else if(oauth!=null&&oauth.IsOAuthSetting(entry)){
// Entries that the OAuth settings recognize go wholly to oauth. LogLevel, unless oauth claims it
// first, is also passed to oauth when set, but the result still comes from the base handler. Any
// other name falls through to the base class.
return oauth.ProcessSetting(entry);}else if(entry.NameEquals("LogLevel")){if(entry.IsFlag())return base.HandleProperty(entry);oauth.ProcessSetting(entry);return base.HandleProperty(entry);}else return base.HandleProperty(entry);return
"";}
/// <summary>
/// Cancels a pending copy. The copy id goes in as the copyid query parameter and the abort action
/// through SetCookie as x-ms-copy-action; the lease id is added only when one is set.
/// </summary>
public void AbortCopyBlob(string blob,string id){RequireContainer();CheckValue(blob,
"DestBlob must be specified when calling this method.",true);this.CheckValuePresent(id,"CopyId must be specified when calling this method.");
// AddExtraHeader queues query parameters, and ComposeUrl writes them into the request URL when the
// request is sent.
TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeader("comp","copy");AddExtraHeader("copyid",id);base.SetCookie("x-ms-copy-action","abort");this.AddHeaderIfNotEmpty("x-ms-lease-id",
leaseId.GetText());SendRequestText(url.GetText(),5,"");}
/// <summary>
/// Adds a block entry for CommitBlockListFromString. The type is kept in the entry's length slot: 0
/// Committed, 1 Uncommitted, 2 Latest, per BlockListTypeName. The id is stored as given, and
/// duplicates become separate entries.
/// </summary>
public void AddBlockEntry(string id,int type){this.CheckValuePresent(id,
"Id must be specified when calling this method.");if(type<0||type>2)throw new MailProtocolException(202,"BlockListType must be 0, 1, or 2.");KeyedSlot
block=new KeyedSlot();block.SetKey(id);block.SetLength(type);blocks.Add((object)block);}
/// <summary>
/// Metadata names work with or without the x-ms-meta- prefix, because AddMetadataHeaders adds it
/// only when it is missing. AddQueryParameter stores into queryParameters, which SendRequestRaw
/// adds to each request's query.
/// </summary>
public void AddMetadataEntry(string name,string value){MetadataEntry entry=new MetadataEntry();entry.SetName(name);entry.SetValue(value);metadata.Add((
object)entry);}public void AddQueryParameter(string name,string value){AddHeaderEntry(queryParameters,name,value,false);}
/// <summary>
/// Appends contentBytes, or the configured upload source, to an append blob. The lease id and
/// If-Match make the append conditional, and UploadContent is called with encryption off.
/// </summary>
public void AppendBlock(string blob){RequireContainer();CheckValue(blob,"AppendBlob must be specified when calling this method.",true);TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeader("comp",
"appendblock");this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());this.UploadContent(url.GetText(),false);}
/// <summary>
/// Calls oauth.Authorize with true, unlike the automatic refresh in SendRequestRaw, which passes
/// false. It then installs the resulting access token as the authorization.
/// </summary>
public void RefreshResponseProcessor(){oauth.Authorize(true);
base.SetAuthorization(oauth.GetAccessToken());}
/// <summary>
/// Clears a run of 512-byte pages. offset must be page aligned and non-negative, and pageCount must
/// be at least 1.
/// </summary>
public void ClearPageRange(string blob,long offset,long pageCount){RequireContainer();CheckValue(blob,"PageBlob must be specified when calling this method.",true);
if(offset<0L||offset%512L!=0L)throw new MailProtocolException(202,"ByteOffset must be greater than or equal to 0, and a multiple of 512.");if(pageCount<1L)
throw new MailProtocolException(202,"PageCount must be greater than or equal to 1.");TextBuffer url=new TextBuffer();long end=offset+pageCount*512L-1L;this.BuildUrl(containerName.GetText(),blob,url);
// The inclusive end byte is offset + pageCount × 512 - 1, so offset 1024 with 2 pages sends
// bytes=1024-2047.
AddExtraHeader("comp","page");base.SetCookie("x-ms-page-write","clear");ScratchBuffer.Format("bytes=%lld-%lld",new object[]{offset,end});base.SetCookie("x-ms-range",ScratchBuffer.GetText());
this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());SendRequestText(url.GetText(),5,"");}
/// <summary>
/// Starts a server-side copy to destBlob. Without CopySourceURL the source is sourceBlob in the
/// current container: its URL is always built with https, useHttps is restored in a finally block,
/// and the snapshot parameter is added when Snapshot is set. With CopySourceURL that URL is sent as
/// is, and only a destination container is needed. Returns the copy id when the reported status is
/// pending, otherwise an empty string.
/// </summary>
public string CopyBlob(string sourceBlob,string destBlob,string destContainer){if(
copySourceUrl.GetLength()==0){RequireContainer();CheckValue(sourceBlob,
"SrcBlob must be specified when calling this method.",true);}else if(containerName.GetLength()==0&&((ProviderBase)this).GetLength(destContainer)==0)throw new MailProtocolException(202,
"The destination container must be specified using the Container property or DestContainer when CopySourceURL is set.");CheckValue(destBlob,
"DestBlob must be specified when calling this method.",true);TextBuffer url=new TextBuffer();if(copySourceUrl.GetLength()>0){base.SetCookie("x-ms-copy-source",copySourceUrl.GetText());
}else {bool savedUseHttps=useHttps;useHttps=true;try {this.BuildUrl(containerName.GetText(),sourceBlob,url);}finally {useHttps=savedUseHttps;}if(snapshot.GetLength()>0){url.Append(url.IndexOf('?')==-1?"?snapshot=":"&snapshot=");url.AppendEncoded(snapshot.GetText());}
// A non-empty destContainer takes priority over the Container property. BuildUrl overwrites url
// with the destination; the source is already stored in x-ms-copy-source. Without Overwrite,
// If-None-Match: * makes the request conditional on the destination not existing.
base.SetCookie("x-ms-copy-source",url.GetText());}ScratchBuffer.SetText(((ProviderBase)this).GetLength(destContainer)>0?destContainer:containerName.GetText());ScratchBuffer.Trim();this.BuildUrl(ScratchBuffer.GetText(),destBlob,url);this.AddHeaderIfNotEmpty("x-ms-lease-id",
leaseId.GetText());if(sendMetadataOnCopy){this.AddMetadataHeaders(metadata);}if(!Overwrite){base.SetCookie("If-None-Match","*");}else {this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());}SendRequestText(url.GetText(),5,"");ReadCopyHeaders();return
copyStatus.EqualsIgnoreCase("pending")?this.copyId.GetText():"";}
/// <summary>
/// Creates a blob of type 0 (BlockBlob), 1 (PageBlob) or 2 (AppendBlob), as named by BlobTypeName.
/// Page and append blobs are created empty; only block blobs carry content.
/// </summary>
public void CreateBlob(string blob,int blobType,long pageBlobSize){RequireContainer();CheckValue(blob,
"Blob must be specified when calling this method.",true);if(blobType<0||blobType>2)throw new MailProtocolException(202,"BlobType must be 0, 1, or 2.");
// A page blob size must be a non-negative multiple of 512. With SimpleUploadLimit at -1 a block
// blob always goes up in one request, so content over 5368709120 bytes (5 GiB) is rejected before
// anything is sent.
if(blobType==1&&(pageBlobSize<0L||pageBlobSize%512L!=0L))throw new MailProtocolException(202,
"When creating a page blob, PageBlobSize must be greater than or equal to 0, and a multiple of 512.");long size=0L;TextBuffer url;if(blobType==0)
{ValidateLocalFileReadable();size=GetContentLength(contentBytes);if(simpleUploadLimit==-1L&&size>5368709120L){TextBuffer message=new TextBuffer();message.SetText("When performing a direct upload,  upload data size cannot be greater than ");
// A non-zero StartByte means an interrupted block upload is resumed: UploadInBlocks continues from
// that byte and no create request is made. Otherwise content larger than a limit other than -1 is
// first created with an empty-body request and then staged through UploadInBlocks. With the 256
// MiB default, 300 MiB goes up in blocks, while 100 MiB goes in a single UploadContent call that
// may encrypt.
message.AppendLong(5L);message.Append(" GB.");throw new MailProtocolException(202,message.GetText());}if(StartByte>0L){this.UploadInBlocks(blob,size);return;}}url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);this.BlobTypeName(blobType,
ScratchBuffer);base.SetCookie("x-ms-blob-type",ScratchBuffer.GetText());this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());if(blobType==1){AddRequestHeaderLong("x-ms-blob-content-length",pageBlobSize);}if(this.sendMetadata)
{this.AddMetadataHeaders(metadata);}if(!Overwrite){base.SetCookie("If-None-Match","*");}else {this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());}if(blobType==0){if(size>simpleUploadLimit&&!(simpleUploadLimit==-1L)){SendRequestText(url.GetText(),
5,"");this.UploadInBlocks(blob,size);}else {this.UploadContent(url.GetText(),true);}}else {SendRequestText(url.GetText(),5,"");}}
/// <summary>
/// Creates the container named by Container; restype=container makes the URL address the container
/// itself. Metadata is attached only when SendMetadata is on.
/// </summary>
public void CreateContainer(){RequireContainer();TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),
"",url);AddExtraHeader("restype","container");if(this.sendMetadata){this.AddMetadataHeaders(metadata);}SendRequestText(url.GetText(),5,"");}
/// <summary>
/// Snapshots the blob and returns the snapshot id from the x-ms-snapshot response header. Metadata
/// is sent only when SendMetadataOnSnapshot is on.
/// </summary>
public string CreateSnapshot(string blob){RequireContainer();CheckValue(blob,
"Blob must be specified when calling this method.",true);TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeader("comp","snapshot");this.AddHeaderIfNotEmpty(
"x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());if(sendMetadataOnSnapshot){this.AddMetadataHeaders(metadata);}SendRequestText(url.GetText(),5,"");return GetHeaderValue("x-ms-snapshot");}
/// <summary>
/// Deletes the blob, or only the snapshot named by Snapshot. deleteAction is checked only when no
/// snapshot is set: 0 sends no x-ms-delete-snapshots header, 1 sends only, and 2 sends include.
/// </summary>
public void DeleteBlob(string blob,int deleteAction){RequireContainer();CheckValue(blob,
"Blob must be specified when calling this method.",true);if(snapshot.GetLength()==0&&(deleteAction<0||deleteAction>2))throw new MailProtocolException(202,
"DeleteAction must be 0, 1, or 2.");TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());
// When Snapshot is set, deleteAction is ignored and the snapshot query parameter picks what is
// deleted.
if(snapshot.GetLength()>0){AddExtraHeader("snapshot",snapshot.GetText());}else if(!(deleteAction<1)){base.SetCookie("x-ms-delete-snapshots",deleteAction==1?"only":"include");}SendRequestText(url.GetText(),6,"");
}
/// <summary>
/// Deletes the container named by Container. The lease id and If-Match conditions are added only
/// when they are set.
/// </summary>
public void DeleteContainer(){RequireContainer();TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),"",url);AddExtraHeader("restype","container");this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty(
"If-Match",ifMatch.GetText());SendRequestText(url.GetText(),6,"");}
/// <summary>
/// Downloads the blob, or the snapshot named by Snapshot. BuildRangeHeader turns the range settings
/// into x-ms-range. RestartTransfer runs in finally even when the request fails, and
/// ProcessRequestData runs only after a send that did not throw.
/// </summary>
public void DownloadBlob(string blob){RequireContainer();CheckValue(blob,
"Blob must be specified when calling this method.",true);TextBuffer url=new TextBuffer();TextBuffer range=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeaderIfValid("snapshot",
snapshot.GetText());this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());BuildRangeHeader(range);this.AddHeaderIfNotEmpty("x-ms-range",range.GetText());try {ResumeDownloadIfNeeded(true);Download(true);this.SendRequestBytes(
url.GetText(),1,"",false);}finally {this.RestartTransfer();}ProcessRequestData(contentBytes,true);}
/// <summary>
/// Reads a blob's properties from the response headers. It replaces blobs with that single entry
/// and metadata with the x-ms-meta- headers. The lease id is sent only when no snapshot is set, and
/// appendedBlockCount comes from x-ms-blob-committed-block-count. One blob event fires, followed by
/// one metadata event per entry.
/// </summary>
public void GetBlobProperties(string blob){RequireContainer();CheckValue(blob,
"Blob must be specified when calling this method.",true);this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());if(snapshot.GetLength()==0){this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());
}SessionState properties=new SessionState();FetchBlobProperties(blob,snapshot.GetText(),properties);ReadCopyHeaders();appendedBlockCount=this.ParseLong(GetHeaderValue("x-ms-blob-committed-block-count"));blobs.Clear();blobs.Add((object)properties);metadata.Clear();ParseMetadataHeaders(
metadata);FireBlobList(properties.GetToken(),properties.GetNotes(),properties.GetRetries(),properties.GetLabel(),properties.GetPosition(),properties.GetLanguage(),properties.GetVersion(),properties.GetCode(),properties.GetFormat(),properties.IsReady(),properties.IsPaused(),properties.GetPriority());MetadataEntry entry=null;for(
int i=0;i<metadata.Count;i++){entry=(MetadataEntry)metadata[i];FireMetadataList(containerName.GetText(),properties.GetToken(),properties.GetLabel(),entry.GetName(),entry.GetValue());}}
/// <summary>
/// Reads the container ACL. The XML body refills signedIdentifiers, and the return value is the
/// public access level: 2 for container, 1 for blob, otherwise 0.
/// </summary>
public int GetContainerAcl(){RequireContainer();TextBuffer url=
new TextBuffer();this.BuildUrl(containerName.GetText(),"",url);AddExtraHeader("restype","container");AddExtraHeader("comp","acl");this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());SendRequestText(url.GetText(),1,"");this.signedIdentifiers.Clear();
ParseSignedIdentifiers();return this.ParsePublicAccess(GetHeaderValue("x-ms-blob-public-access"));}
/// <summary>
/// Reads container properties from the response headers and replaces containers with one
/// RecordFlags entry and metadata with the parsed headers. It then fires the container event and
/// one metadata event per entry, with empty blob and snapshot values.
/// </summary>
public void GetContainerProperties(){RequireContainer();TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),"",url);AddExtraHeader("restype","container");
this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());SendRequestText(url.GetText(),3,"");RecordFlags container=new RecordFlags();this.ParseContainerProperties(containerName.GetText(),container);containers.Clear();metadata.Clear();containers.Add((object)container);ParseMetadataHeaders(
metadata);FireContainerList(container.GetTarget(),container.GetSource(),container.GetLabel(),container.IsLocked(),container.GetPriority());MetadataEntry entry=null;for(int i=0;i<metadata.Count;i++){entry=(MetadataEntry)metadata[i];FireMetadataList(
container.GetTarget(),"","",entry.GetName(),entry.GetValue());}}
/// <summary>
/// Builds a signed access URL locally; no request is sent. Account and access key are required.
/// Permissions and expiry may be left out only when queryParameters holds a non-empty si value.
/// </summary>
public string GenerateSharedAccessSignature(string blob,string permissions,string startTime,string expiryTime){RequireContainer();this.CheckValuePresent(accountName.GetText(),
"The Account property must be set before calling this method.");this.CheckValuePresent(accessKey.GetText(),
"The AccessKey property must be set before calling this method.");int index=this.IndexOfHeader(queryParameters,"si");if(index<0||((ProviderBase)this).GetLength(((TextPair)queryParameters[index])
.GetValue())==0){this.CheckValuePresent(permissions,
"Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");this.CheckValuePresent(expiryTime,
"ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");}ScratchBuffer.Clear();try {
// sr is bs for a blob snapshot, b for a blob and c for the container, and the signed resource is
// "container/blob" or just the container. AddQueryParameters(true) adds the user's parameters
// without repeating names already queued. The signer writes sig into ScratchBuffer, and ComposeUrl
// then overwrites ScratchBuffer with the full URL that is returned.
TextBuffer resource=new TextBuffer();AddExtraHeader("sv",apiVersion.GetText());AddExtraHeaderIfValid("sp",permissions);AddExtraHeaderIfValid("st",startTime);AddExtraHeaderIfValid("se",expiryTime);if(((ProviderBase)this).GetLength(blob)>0){if(snapshot.GetLength()>0){AddExtraHeader("snapshot",
snapshot.GetText());AddExtraHeader("sr","bs");}else {AddExtraHeader("sr","b");}}else {AddExtraHeader("sr","c");}resource.SetText(containerName.GetText());if(((ProviderBase)this).GetLength(blob)>0){resource.AppendChar('/');resource.Append(blob);}this.AddQueryParameters(
true);signer.SetCredentials(accountName.GetText(),accessKey.GetText());signer.SignSas("blob",resource.GetText(),ExtraHeaders,ScratchBuffer);AddExtraHeader("sig",ScratchBuffer.GetText());this.BuildUrl(containerName.GetText(),blob,resource);ComposeUrl(resource.GetText(),ScratchBuffer);}finally {CompleteTransfer();
}return ScratchBuffer.GetText();}
/// <summary>
/// Always throws; no request is made.
/// </summary>
public void ReservedMethod(string blob,string value){throw new MailProtocolException(601,
"This method is not implemented; it is reserved for future use.");}
/// <summary>
/// Runs a lease action on the blob given by name, or on the container when name is empty: 0
/// acquire, 1 renew, 2 change, 3 release, 4 break. Renew, change and release need LeaseId, and
/// change also needs the proposed id. Acquire takes a duration of -1 or 15 to 60 seconds; break
/// takes -1 or 0 to 60.
/// </summary>
public void ManageLease(string name,int leaseAction,string proposedLeaseId,int duration){if(leaseAction<0||
leaseAction>4)throw new MailProtocolException(202,"LeaseAction must be 0, 1, 2, 3, or 4.");if(leaseAction>=1&&leaseAction<=3&&leaseId.GetLength()==0)throw new MailProtocolException(202,
"The LeaseId property must be set before calling this method with a LeaseAction of 1, 2, or 3.");if(leaseAction==2&&((ProviderBase)this).GetLength(proposedLeaseId)==
0)throw new MailProtocolException(202,"When LeaseAction is 2, NewLeaseId must be specified.");if(leaseAction==0&&duration!=-1&&(duration<15||duration>60))throw new MailProtocolException(
202,"When LeaseAction is 0, Duration must be -1 (infinite), or a number of seconds in the range 15 to 60.");if(leaseAction==4&&duration!=-1
&&(duration<0||duration>60))throw new MailProtocolException(202,
"When LeaseAction is 4, Duration must be -1 (unspecified), or a number of seconds in the range 0 to 60.");TextBuffer url=new TextBuffer();
// If-Match is sent only for blob leases. Container leases get restype=container instead.
this.BuildUrl(containerName.GetText(),name,url);AddExtraHeader("comp","lease");this.LeaseActionName(leaseAction,ScratchBuffer);base.SetCookie("x-ms-lease-action",ScratchBuffer.GetText());if(((ProviderBase)this).GetLength(name)==0){AddExtraHeader("restype",
"container");}else {this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());}if(leaseAction>=1&&!(leaseAction>3)){base.SetCookie("x-ms-lease-id",leaseId.GetText());}if(leaseAction==0||leaseAction==2){this.AddHeaderIfNotEmpty(
"x-ms-proposed-lease-id",proposedLeaseId);}if(leaseAction==0){AddRequestHeaderInt("x-ms-lease-duration",duration);}if(leaseAction==4&&!(duration==-1)){AddRequestHeaderInt("x-ms-lease-break-period",duration);}
// Afterward leaseId tracks the lease: acquire and renew copy x-ms-lease-id from the response,
// change stores the proposed id, release clears it and break leaves it alone. leaseBreakPeriod
// holds the parsed x-ms-lease-time after a break and -1 after any other action, so a break
// answered with 30 stores 30.
SendRequestText(url.GetText(),5,"");if(!(leaseAction>1)){leaseId.SetText(GetHeaderValue("x-ms-lease-id"));}else if(leaseAction==2){leaseId.SetText(proposedLeaseId);}else if(leaseAction==3){leaseId.Clear();}leaseBreakPeriod=leaseAction==4?((ProviderBase)this).ParseInt(
GetHeaderValue("x-ms-lease-time")):-1;}
/// <summary>
/// Lists one page of blobs. marker, prefix and delimiter are sent when non-empty, and maxresults
/// only when maxResults is positive.
/// </summary>
public void ListBlobs(){RequireContainer();TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),"",url);AddExtraHeader("restype","container");AddExtraHeader("comp","list");
// The include flags are joined with commas, so soft-deleted plus metadata gives
// include=deleted,metadata. blobs is kept only when AccumulatePages is on and a marker continues
// an earlier page, and prefixList only when StorePrefixList is on and a marker is set. After
// parsing, marker holds NextMarker or is cleared, so callers repeat the call until GetMarker is
// empty.
AddExtraHeaderIfValid("marker",marker.GetText());AddExtraHeaderIfValid("prefix",prefix.GetText());AddExtraHeaderIfValid("delimiter",delimiter.GetText());this.AddExtraHeaderIf((maxResults>0),"maxresults",maxResults);StringList2 include=new StringList2();if(includeSoftDeleted){include.Add(
"deleted");}if(listWithMetadata){include.Add("metadata");}if(includeSnapshots){include.Add("snapshots");}if(includeUncommittedBlobs){include.Add("uncommittedblobs");}this.JoinValues(include,",",ScratchBuffer);AddExtraHeaderIfValid(
"include",ScratchBuffer.GetText());SendRequestText(url.GetText(),1,"");if(!AccumulatePages||marker.GetLength()==0){blobs.Clear();}if(!storePrefixList||marker.GetLength()==0)prefixList.Clear();ParseBlobList();if(!this.TryGetXText(
"/EnumerationResults/NextMarker",marker)){marker.Clear();}}
/// <summary>
/// Requests the blob's block list. The blocklisttype value is committed, uncommitted or all for
/// types 0, 1 or 2; when Snapshot is set, a snapshot parameter replaces it and the type is not
/// checked. ParseBlockList then refills blocks from the response.
/// </summary>
public void CommitBlockList(string blob,int blockListType){RequireContainer();CheckValue(blob,
"BlockBlob must be specified when calling this method.",true);if(snapshot.GetLength()==0&&(blockListType<0||blockListType>2))throw new MailProtocolException(202,
"BlockListType must be 0, 1, or 2.");TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeader("comp","blocklist");this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText()
);if(snapshot.GetLength()>0){AddExtraHeader("snapshot",snapshot.GetText());}else {this.BlockListTypeName(blockListType,true,ScratchBuffer);AddExtraHeader("blocklisttype",ScratchBuffer.GetText());}SendRequestText(url.GetText(),1,"");ParseBlockList();}
/// <summary>
/// Lists one page of containers for the account; the URL has no container path. containerMarker
/// drives paging the same way marker does in ListBlobs, and include=metadata is sent only with
/// ListWithMetadata.
/// </summary>
public void ListContainers(){TextBuffer url=new TextBuffer();this.BuildUrl("","",url);AddExtraHeader("comp","list");AddExtraHeaderIfValid("marker",containerMarker.GetText());AddExtraHeaderIfValid("prefix",prefix.GetText());this.AddExtraHeaderIf((maxResults>0),
"maxresults",maxResults);AddExtraHeaderStringIf(listWithMetadata,"include","metadata");SendRequestText(url.GetText(),1,"");if(!AccumulatePages||containerMarker.GetLength()==0){containers.Clear();}ParseContainerList();if(!this.TryGetXText(
"/EnumerationResults/NextMarker",containerMarker)){containerMarker.Clear();}}
/// <summary>
/// Lists the page ranges of a page blob, adding snapshot and prevsnapshot when they are set. A
/// non-empty Range gets a bytes= prefix, so "0-1023" is sent as x-ms-range: bytes=0-1023.
/// </summary>
public void ListPageRanges(string blob){RequireContainer();CheckValue(blob,
"PageBlob must be specified when calling this method.",true);TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeader("comp","pagelist");AddExtraHeaderIfValid("snapshot",
snapshot.GetText());AddExtraHeaderIfValid("prevsnapshot",this.previousSnapshot.GetText());this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());if(Range.GetLength()>0){ScratchBuffer.SetText("bytes=");
// ParsePageList replaces pageRanges with the entries from the response.
ScratchBuffer.Append(Range.GetText());this.AddHeaderIfNotEmpty("x-ms-range",ScratchBuffer.GetText());}SendRequestText(url.GetText(),1,"");ParsePageList();}
/// <summary>
/// Uploads contentBytes or the upload source as one block. The returned text is the block id as
/// sent, which is Base64 encoded when EncodeBlockIds is on. With AutoAddBlocks, the raw id is added
/// to blocks as type 1.
/// </summary>
public string StageBlock(string blob,string blockId){RequireContainer();CheckValue(blob,
"BlockBlob must be specified when calling this method.",true);this.CheckValuePresent(blockId,
"BlockId must be specified when calling this method.");PutBlock(blob,blockId,ScratchBuffer,(ByteBuffer4)null);return ScratchBuffer.GetText();}
/// <summary>
/// Commits a block list. A non-empty blockList string replaces blocks through ParseBlockListString;
/// an empty one commits the blocks already collected. The blob's current properties are fetched
/// first so that its ETag, content headers and metadata are resent with the commit. Logging is
/// forced on for the call and switched off in finally.
/// </summary>
public void CommitBlockListFromString(string blob,string blockList)
{RequireContainer();CheckValue(blob,
"BlockBlob must be specified when calling this method.",true);try {if(!LogEnabled){LogEnabled=true;ClearLogBuffers();}TextBuffer savedHeaders=new TextBuffer();SessionState properties=new SessionState();
// User headers are set aside for the property fetch and restored afterward. Any exception from the
// fetch is ignored, so a failed fetch, such as for a blob that does not exist yet, leaves the
// properties empty and the commit continues. An existing blob whose type is not 0 is then
// rejected.
ObjectList2 existingMetadata=new ObjectList2();this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());savedHeaders.CopyFrom(userHeaders);userHeaders.Clear();TextBuffer url;KeyedSlot block;TextBuffer elementName;try {FetchBlobProperties(blob,"",properties);ParseMetadataHeaders(existingMetadata);}catch(System.Exception
){}userHeaders.CopyFrom(savedHeaders);if(((ProviderBase)this).GetLength(properties.GetToken())>0&&properties.GetRetries()!=0){throw new MailProtocolException(604,"The specified blob is not a block blob.");}ParseBlockListString(blockList
);url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeader("comp","blocklist");this.AddHeaderIfNotEmpty("If-Match",((ProviderBase)this).GetLength(properties.GetFormat())>0?properties.GetFormat():ifMatch.GetText());this.AddMetadataHeaders(
sendMetadataOnPutBlockList?metadata:existingMetadata);if(properties.IsPaused()){this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());}if(!userHeaders.Contains("x-ms-blob-")){this.AddHeaderIfNotEmpty("x-ms-blob-cache-control",properties.GetSummary());
// If-Match prefers the fetched ETag over IfMatch. Content headers are copied only when the user
// headers contain no x-ms-blob- text, so user-supplied ones are not sent twice. The body lists
// each block under a Committed, Uncommitted or Latest element. With EncodeBlockIds on, the id
// written is the entry's CopyTo output rather than the stored key.
this.AddHeaderIfNotEmpty("x-ms-blob-content-disposition",properties.GetDescription());this.AddHeaderIfNotEmpty("x-ms-blob-content-encoding",properties.GetOwner());this.AddHeaderIfNotEmpty("x-ms-blob-content-language"
,properties.GetContact());this.AddHeaderIfNotEmpty("x-ms-blob-content-md5",properties.GetRegion());this.AddHeaderIfNotEmpty("x-ms-blob-content-type",properties.GetLanguage());}StartXmlBody();BodyWriter.StartElement("BlockList","");elementName=
new TextBuffer();for(int i=0;i<blocks.Count;i++){block=(KeyedSlot)blocks[i];this.BlockListTypeName(block.GetLength(),false,elementName);if(encodeBlockIds){block.CopyTo(ScratchBuffer);this.WriteElement(elementName.GetText(),ScratchBuffer.GetText());}else
{this.WriteElement(elementName.GetText(),block.GetKey());}}BodyWriter.EndElement();BodyWriter.EndDocument();SendRequestText(url.GetText(),5,BodyWriter.GetText());}finally {LogEnabled=false;CompleteTransfer();}}
/// <summary>
/// Writes contentBytes, or the upload source, into a page blob at a non-negative offset that is a
/// multiple of 512. The range runs from offset to offset + size - 1, so 1024 bytes at offset 512
/// gives bytes=512-1535.
/// </summary>
public void WritePageRange(string blob,long offset){RequireContainer();CheckValue(blob,
"PageBlob must be specified when calling this method.",true);if(offset<0L||offset%512L!=0L)throw new MailProtocolException(202,
"WriteOffset must be greater than or equal to 0, and a multiple of 512.");ValidateLocalFileReadable();long size=GetContentLength(contentBytes);TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),
blob,url);AddExtraHeader("comp","page");base.SetCookie("x-ms-page-write","update");ScratchBuffer.Format("bytes=%lld-%lld",new object[]{offset,offset+size-1L});base.SetCookie(
"x-ms-range",ScratchBuffer.GetText());this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());this.UploadContent(url.GetText(),false);}
/// <summary>
/// Sends a caller-chosen request to the account, the container or a blob. The lease id and If-Match
/// are added when set, and the snapshot parameter only when a blob is named. Only the five method
/// codes checked below are accepted. The response data goes to ProcessRequestData, and any response
/// text goes to OnResponseReceived.
/// </summary>
public void ExecuteRequest(string httpMethod,string blob,string body){if(containerName.GetLength()==0&&((ProviderBase)this).GetLength(blob)>0)throw new MailProtocolException(202,
"The Container property must be set if Blob is non-empty.");int method=ParseHttpMethod(httpMethod,1);if(method!=1&&method!=2&&method!=3&&method!=5&&method!=6)
throw new MailProtocolException(202,"HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);if(((ProviderBase)this).GetLength(
blob)>0){AddExtraHeaderIfValid("snapshot",snapshot.GetText());}this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());BeginTransferCore(false,-1L,false);this.SendRequestBytes(url.GetText(),method,
body,false);ProcessRequestData(contentBytes,false);if(this.HasResponse()){TextBuffer response=new TextBuffer();GetResponseText(response);this.OnResponseReceived(response);}}
/// <summary>
/// Replaces the container ACL. publicAccess 0 sends no x-ms-blob-public-access header, 1 sends blob
/// and 2 sends container. The body lists signedIdentifiers.
/// </summary>
public void SetContainerAcl(int publicAccess){RequireContainer();if(publicAccess<0||publicAccess>2)throw new MailProtocolException(
202,"PublicAccess must be 0, 1, or 2.");TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),"",url);AddExtraHeader("restype","container");AddExtraHeader("comp","acl");this.AddHeaderIfNotEmpty(
"x-ms-lease-id",leaseId.GetText());if(publicAccess>0){base.SetCookie("x-ms-blob-public-access",publicAccess==1?"blob":"container");}StartXmlBody();BodyWriter.StartElement("SignedIdentifiers","");
// Each DocumentMetadata entry maps Author to Id, Summary to Start, Title to Expiry and Category to
// Permission. ParseSignedIdentifiers uses the same mapping when reading, so a list loaded by
// GetContainerAcl can be written back.
DocumentMetadata identifier;int i=0;for(;i<this.signedIdentifiers.Count;i++){identifier=(DocumentMetadata)this.signedIdentifiers[i];BodyWriter.StartElement("SignedIdentifier","");this.WriteElement("Id",identifier.GetAuthor());BodyWriter.StartElement(
"AccessPolicy","");this.WriteElement("Start",identifier.GetSummary());this.WriteElement("Expiry",identifier.GetTitle());this.WriteElement("Permission",identifier.GetCategory());BodyWriter.EndElement();BodyWriter.EndElement();}BodyWriter.EndElement();BodyWriter.EndDocument();SendRequestText(url.GetText(),
5,BodyWriter.GetText());}
/// <summary>
/// Restores a soft-deleted blob through comp=undelete and sends no lease or condition headers.
/// </summary>
public void UndeleteBlob(string blob){RequireContainer();CheckValue(blob,
"Blob must be specified when calling this method.",true);TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeader("comp","undelete");SendRequestText(url.GetText(),
5,"");}
/// <summary>
/// Sends the content headers of the matching non-snapshot entry in blobs, so that entry must first
/// be loaded by ListBlobs or GetBlobProperties. If no entry matches, the method throws.
/// </summary>
public void SetBlobProperties(string blob){RequireContainer();CheckValue(blob,
"Blob must be specified when calling this method.",true);SessionState properties=this.FindBlob(blob);TextBuffer url;if(properties==null){TextBuffer message=new TextBuffer();message.SetText(
"Could not find an item in the Blob");message.Append("s collection property");message.Append(" with the specified blob name.");throw new MailProtocolException(604,
message.GetText());}url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeader("comp","properties");this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());
// Only non-empty property values become headers.
this.AddHeaderIfNotEmpty("x-ms-blob-cache-control",properties.GetSummary());this.AddHeaderIfNotEmpty("x-ms-blob-content-disposition",properties.GetDescription());this.AddHeaderIfNotEmpty("x-ms-blob-content-encoding",properties.GetOwner
());this.AddHeaderIfNotEmpty("x-ms-blob-content-language",properties.GetContact());this.AddHeaderIfNotEmpty("x-ms-blob-content-md5",properties.GetRegion());this.AddHeaderIfNotEmpty("x-ms-blob-content-type",
properties.GetLanguage());SendRequestText(url.GetText(),5,"");}
/// <summary>
/// Sends the metadata list to the blob, or to the container when blob is empty, in which case
/// restype=container is added. The whole metadata list is sent.
/// </summary>
public void SetBlobMetadata(string blob){RequireContainer();TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeaderStringIf(((ProviderBase)this).GetLength(blob)==0,"restype",
"container");AddExtraHeader("comp","metadata");this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddMetadataHeaders(metadata);SendRequestText(url.GetText(),5,"");}
/// <summary>
/// Resizes a page blob or changes its sequence number. newSize -1 leaves the size alone; any other
/// value must be a non-negative multiple of 512. sequenceAction 0 sends no action, 1 increment, 2
/// update and 3 max, and only 2 and 3 carry newSequenceNumber.
/// </summary>
public void SetPageBlobProperties(string blob,long newSize,
int sequenceAction,long newSequenceNumber){RequireContainer();CheckValue(blob,
"PageBlob must be specified when calling this method.",true);if(newSize!=-1L&&(newSize<0L||newSize%512L!=0L))throw new MailProtocolException(202,
"NewSize must be -1, or a value that is greater than or equal to 0 and a multiple of 512.");if(sequenceAction<0||sequenceAction>3)throw new MailProtocolException(202,
"SequenceNumAction must be 0, 1, 2, or 3.");if(sequenceAction>=2&&newSequenceNumber<0L)throw new MailProtocolException(202,
"When SequenceNumAction is 2 or 3, NewSequenceNum must be a value in the range 0 to 2^63 - 1.");TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),
blob,url);AddExtraHeader("comp","properties");this.AddHeaderIfNotEmpty("x-ms-lease-id",leaseId.GetText());this.AddHeaderIfNotEmpty("If-Match",ifMatch.GetText());if(!(newSize==-1L)){AddRequestHeaderLong(
"x-ms-blob-content-length",newSize);}if(sequenceAction!=0){this.SequenceActionName(sequenceAction,ScratchBuffer);base.SetCookie("x-ms-sequence-number-action",ScratchBuffer.GetText());if(!(sequenceAction<2)){AddRequestHeaderLong(
"x-ms-blob-sequence-number",newSequenceNumber);}}SendRequestText(url.GetText(),5,"");}
/// <summary>
/// Turns the metadata list into headers, adding the x-ms-meta- prefix only when it is missing:
/// "color" becomes x-ms-meta-color, while "x-ms-meta-size" is kept as is.
/// </summary>
private void AddMetadataHeaders(ObjectList2 entries){MetadataEntry entry;TextBuffer name=new TextBuffer();for(int i=0;i<entries.Count;i++)
{entry=(MetadataEntry)entries[i];name.SetText(entry.GetName());if(!name.StartsWith("x-ms-meta-")){name.SetText("x-ms-meta-");name.Append(entry.GetName());}base.SetCookie(name.GetText(),entry.GetValue());}}
private void BuildUrl(string container,string blob,TextBuffer url){if(accountName.GetLength()==0)throw new MailProtocolException(603,"Account must be set.");url.SetText(useHttps?"https://":"http://");url.Append(
accountName.GetText());url.Append(".blob");url.Append(endpointSuffix.GetText());url.AppendChar('/');if(((ProviderBase)this).GetLength(container)>0){url.Append(container);if(((ProviderBase)this).GetLength(blob)>0){url.AppendChar('/');SharedKeySigner.AppendEncodedPath(blob,
url);}}AppendSharedAccessSignature(url);}
/// <summary>
/// Turns "C:id", "U:id" and "L:id" items, split on the separator, into block entries of type 0, 1
/// and 2, so "C:aaa,U:bbb" yields aaa committed and bbb uncommitted. An empty string leaves blocks
/// untouched. Otherwise blocks is cleared, and a malformed item throws after the items before it
/// were added.
/// </summary>
private void ParseBlockListString(string blockList){if(((ProviderBase)this).GetLength(blockList)==0)return;StringList2 items=new StringList2();SplitValuesInto(blockList,blockListSeparator.GetText(),items,false,false,true);
if(items.GetCount()==0)throw new MailProtocolException(202,"Malformed block list string.");blocks.Clear();for(int i=0;i<items.GetCount();i++){string item=items.GetItem(i);int
type;if(this.ComparePrefix("C:",item,2)==0)type=0;else if(this.ComparePrefix("U:",item,2)==0)type=1;else if(this.ComparePrefix("L:",item,2)==0)type=2;else throw new MailProtocolException(
202,"Malformed block list string; each item must begin with \"C:\", \"U:\", or \"L:\".");if(!(((ProviderBase)this).GetLength(item)>2))throw new
MailProtocolException(202,"Malformed block string; each item must include a block Id.");AddBlockEntry(ByteSlicer.SubstringFrom(item,2),type);}}
/// <summary>
/// Returns the first blob entry that has no snapshot label and whose name matches exactly, or null.
/// Snapshot entries loaded by ListBlobs are skipped.
/// </summary>
private SessionState FindBlob(string name){for(int
i=0;i<blobs.Count;i++){SessionState blob=(SessionState)blobs[i];if(((ProviderBase)this).GetLength(blob.GetLabel())==0&&((ProviderBase)this).CompareOrdinal(name,blob.GetToken())==0)return blob;}return
null;}
/// <summary>
/// Returns the raw value when no DateFormat is set or the value is empty. Otherwise it parses the
/// value with the given pattern and reformats it with DateFormat.
/// </summary>
private string FormatDate(string value,string pattern,TextBuffer format){if(format.GetLength()==0||value.Length==0)return value;else {Clock2 date=new Clock2(value,pattern);return
date.Format(format.GetText());}}
/// <summary>
/// Sends a properties request for the blob, or for its snapshot, and fills properties from the
/// response headers. Callers add lease and condition headers before calling.
/// </summary>
protected internal void FetchBlobProperties(string blob,string snapshotId,SessionState properties){TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url);AddExtraHeaderIfValid(
"snapshot",snapshotId);SendRequestText(url.GetText(),3,"");ParseBlobHeaders(blob,snapshotId,properties);}
/// <summary>
/// AppendBlob maps to 2 and PageBlob to 1; any other text, including an empty one, counts as a
/// block blob (0).
/// </summary>
private int ParseBlobType(string value){if(((ProviderBase)this).CompareOrdinal(value,"AppendBlob")==0){return 2;}else if(((
ProviderBase)this).CompareOrdinal(value,"PageBlob")==0){return 1;}else return 0;}
/// <summary>
/// Gives the x-ms-blob-type text for a type code; any type other than 1 or 2 becomes BlockBlob.
/// </summary>
private void BlobTypeName(int type,TextBuffer output){switch(type){case 2:output.SetText("AppendBlob");break
;case 1:output.SetText("PageBlob");break;default:output.SetText("BlockBlob");break;}}
/// <summary>
/// forQuery picks the lowercase blocklisttype query value (committed, uncommitted, all) or the
/// element name written in a commit body (Committed, Uncommitted, Latest).
/// </summary>
private void BlockListTypeName(int type,bool forQuery,TextBuffer output){switch(type){case 2:output.SetText(
forQuery?"all":"Latest");break;case 1:output.SetText(forQuery?"uncommitted":"Uncommitted");break;default:output.SetText(forQuery?"committed":"Committed");break;}
}
/// <summary>
/// Any value outside 1 to 4 maps to acquire.
/// </summary>
private void LeaseActionName(int action,TextBuffer output){switch(action){case 4:output.SetText("break");break;case 3:output.SetText("release");break;case 2:output.SetText("change");break
;case 1:output.SetText("renew");break;default:output.SetText("acquire");break;}}
/// <summary>
/// Maps lease state text to a number: broken 4, breaking 3, expired 2, leased 1, anything else 0.
/// </summary>
private int ParseLeaseState(string value){if(((ProviderBase)this).CompareOrdinal(value,"broken")==0)return 4;
else if(((ProviderBase)this).CompareOrdinal(value,"breaking")==0)return 3;else if(((ProviderBase)this).CompareOrdinal(value,"expired")==0)return 2;else if(((ProviderBase)this).CompareOrdinal(value,"leased"
)==0)return 1;else return 0;}
/// <summary>
/// container maps to 2 and blob to 1; anything else, including a missing header, maps to 0.
/// </summary>
private int ParsePublicAccess(string value){if(((ProviderBase)this).CompareOrdinal(value,"container")==0)return 2;else if(((ProviderBase)this).CompareOrdinal(value,
"blob")==0)return 1;else return 0;}
/// <summary>
/// Action 0 leaves the output empty; SetPageBlobProperties sends no header in that case.
/// </summary>
private void SequenceActionName(int action,TextBuffer output){switch(action){case 3:output.SetText("max");break;case 2:output.SetText("update");
break;case 1:output.SetText("increment");break;default:output.Clear();break;}}
/// <summary>
/// Walks each SignedIdentifier child using 1-based XPath indexes. It reads Id plus the optional
/// Expiry, Permission and Start into a new DocumentMetadata and appends it to signedIdentifiers.
/// Without a SignedIdentifiers element, nothing is added.
/// </summary>
private void ParseSignedIdentifiers(){if(base.HasXPath("/SignedIdentifiers")){for(int count=
this.GetXChildCount(),i=1;!(i>count);i++){DocumentMetadata identifier=new DocumentMetadata();this.SetXPath("/SignedIdentifiers",i,"/Id");identifier.SetAuthor(base.GetXText());if(HasXPath(
"/SignedIdentifiers",i,"/AccessPolicy/Expiry")){identifier.SetTitle(base.GetXText());}if(HasXPath("/SignedIdentifiers",i,"/AccessPolicy/Permission"
)){identifier.SetCategory(base.GetXText());}if(HasXPath("/SignedIdentifiers",i,"/AccessPolicy/Start")){identifier.SetSummary(base.GetXText());}this.signedIdentifiers.Add((object)identifier);}}}
/// <summary>
/// Refills a SessionState from the response headers. Token is the blob name, Notes the container,
/// Label the snapshot id and Retries the blob type. Position is the content length, Language the
/// content type, Version the creation time, Code the formatted Last-Modified and Format the ETag.
/// Paused tells whether the lease is locked, Closed whether it is infinite, and Priority holds the
/// lease state.
/// </summary>
private void ParseBlobHeaders(string blob,string snapshotId,SessionState properties){properties.Reset();properties.SetName(GetHeaderValue("x-ms-access-tier"));properties.SetTitle(GetHeaderValue("x-ms-access-tier-change-time"));properties.SetInferred(this.CompareIgnoreCase(
"true",GetHeaderValue("x-ms-access-tier-inferred"))==0);properties.SetAuthor(GetHeaderValue("x-ms-archive-status"));properties.SetSummary(GetHeaderValue("Cache-Control"));properties.SetNotes(containerName.GetText());properties.SetDescription(GetHeaderValue(
"Content-Disposition"));properties.SetOwner(GetHeaderValue("Content-Encoding"));properties.SetContact(GetHeaderValue("Content-Language"));properties.SetPosition(this.ParseLong(GetHeaderValue("Content-Length")));properties.SetRegion(
GetHeaderValue("Content-MD5"));properties.SetLanguage(GetHeaderValue("Content-Type"));properties.SetVersion(GetHeaderValue("x-ms-creation-time"));properties.SetFormat(GetHeaderValue("ETag"));properties.SetPaused(this.CompareIgnoreCase("locked",GetHeaderValue(
"x-ms-lease-status"))==0);properties.SetClosed(this.CompareIgnoreCase("infinite",GetHeaderValue("x-ms-lease-duration"))==0);properties.SetPriority(this.ParseLeaseState(GetHeaderValue("x-ms-lease-state")));properties.SetCode(
FormatDate(GetHeaderValue("Last-Modified"),"ddd, dd MMM yyyy HH':'mm':'ss 'GMT'",dateFormat));properties.SetToken(blob);properties.SetLabel(snapshotId);properties.SetRetries(this.ParseBlobType(GetHeaderValue("x-ms-blob-type")));
// The sequence number goes into Timestamp only for page blobs (type 1).
if(properties.GetRetries()==1){properties.SetTimestamp(this.ParseLong(GetHeaderValue("x-ms-blob-sequence-number")));}}
/// <summary>
/// Parses a list response. Each Blob child becomes a SessionState added to blobs, using
/// ParseBlobHeaders' mapping plus Index for retention days, Ready for deleted and Comment for the
/// deletion time, and fires a blob event. Each BlobPrefix child fires a prefix event and is stored
/// when StorePrefixList is on. The container name comes from the ContainerName attribute and falls
/// back to the Container property.
/// </summary>
private void ParseBlobList(){TextBuffer container=new TextBuffer();if(!this.TryGetAttribute(
"/EnumerationResults","ContainerName",container)){container.CopyFrom(containerName);}base.SetXPath("/EnumerationResults/Blobs");int count=this.GetXChildCount();TextBuffer path=new TextBuffer();for(
int i=1;!(i>count);i++){this.SelectChild("/EnumerationResults/Blobs",i);if(((ProviderBase)this).CompareOrdinal("Blob",base.GetXElement())==0){path.SetText(GetXPath());SessionState blob=new SessionState
();blob.SetNotes(container.GetText());if(HasChildXPath(path.GetText(),"/Properties/AccessTier")){blob.SetName(base.GetXText());}if(HasChildXPath(path.GetText(),"/Properties/AccessTierChangeTime")){blob.SetTitle(
base.GetXText());}if(HasChildXPath(path.GetText(),"/Properties/AccessTierInferred")){blob.SetInferred(GetXBool());}if(HasChildXPath(path.GetText(),"/Properties/ArchiveStatus")){blob.SetAuthor(base.GetXText());
}if(HasChildXPath(path.GetText(),"/Properties/Cache-Control")){blob.SetSummary(base.GetXText());}if(HasChildXPath(path.GetText(),"/Properties/Content-Disposition")){blob.SetDescription(base.GetXText());}
// Only elements present in the response are copied, so missing ones keep the values of a new
// SessionState.
if(HasChildXPath(path.GetText(),"/Properties/Content-Encoding")){blob.SetOwner(base.GetXText());}if(HasChildXPath(path.GetText(),"/Properties/Content-Language")){blob.SetContact(base.GetXText());}if(
HasChildXPath(path.GetText(),"/Properties/Content-Length")){blob.SetPosition(GetXLong());}if(HasChildXPath(path.GetText(),"/Properties/Content-MD5")){blob.SetRegion(base.GetXText());}if(HasChildXPath(path.GetText(),
"/Properties/Content-Type")){blob.SetLanguage(base.GetXText());}if(HasChildXPath(path.GetText(),"/Properties/Creation-Time")){blob.SetVersion(base.GetXText());}if(HasChildXPath(path.GetText(),
"/Properties/Etag")){blob.SetFormat(base.GetXText());}if(HasChildXPath(path.GetText(),"/Properties/LeaseStatus")){blob.SetPaused(((ProviderBase)this).CompareOrdinal("locked",base.GetXText())==0);}
// Metadata events fire only with ListWithMetadata, and entries named x-ms-invalid-name are
// skipped. path is pointed at the Metadata element for the inner loop and reset from the next Blob
// child on the following pass.
if(HasChildXPath(path.GetText(),"/Properties/LeaseDuration")){blob.SetClosed(((ProviderBase)this).CompareOrdinal("infinite",base.GetXText())==0);}if(HasChildXPath(path.GetText(),"/Properties/LeaseState"
)){blob.SetPriority(this.ParseLeaseState(base.GetXText()));}if(HasChildXPath(path.GetText(),"/Properties/RemainingRetentionDays")){blob.SetIndex(GetXInt());}if(HasChildXPath(path.GetText(),
"/Properties/Last-Modified")){blob.SetCode(FormatDate(base.GetXText(),"ddd, dd MMM yyyy HH':'mm':'ss 'GMT'",dateFormat));}if(HasChildXPath(path.GetText(),"/Name")){blob.SetToken(
base.GetXText());}if(HasChildXPath(path.GetText(),"/Properties/x-ms-blob-sequence-number")){blob.SetTimestamp(GetXLong());}if(HasChildXPath(path.GetText(),"/Snapshot")){blob.SetLabel(base.GetXText());
}if(HasChildXPath(path.GetText(),"/Deleted")){blob.SetReady(GetXBool());}if(HasChildXPath(path.GetText(),"/Properties/DeletedTime")){blob.SetComment(base.GetXText());}if(HasChildXPath(path.GetText(),
"/Properties/BlobType")){blob.SetRetries(this.ParseBlobType(base.GetXText()));}blobs.Add((object)blob);FireBlobList(blob.GetToken(),blob.GetNotes(),blob.GetRetries(),blob.GetLabel(),blob.GetPosition(),
blob.GetLanguage(),blob.GetVersion(),blob.GetCode(),blob.GetFormat(),blob.IsReady(),blob.IsPaused(),blob.GetPriority());if(listWithMetadata&&HasChildXPath(path.GetText(),"/Metadata")&&this.GetXChildCount()>0){path.SetText(GetXPath());int entries=this.GetXChildCount(
);int j=1;while(!(j>entries)){this.SelectChild(path.GetText(),j);if(((ProviderBase)this).CompareOrdinal("x-ms-invalid-name",base.GetXElement())!=0){FireMetadataList(blob.GetNotes(),
blob.GetToken(),blob.GetLabel(),base.GetXElement(),base.GetXText());}j++;}}}else if(((ProviderBase)this).CompareOrdinal("BlobPrefix",base.GetXElement())==0){this.SetXPath(
"/EnumerationResults/Blobs",i,"/Name");if(storePrefixList){prefixList.Add(base.GetXText());}FirePrefixList(base.GetXText());}}}
/// <summary>
/// Rebuilds blocks from a block list response, committed entries first with type 0, then
/// uncommitted ones with type 1.
/// </summary>
private void ParseBlockList(){blocks.Clear();
ParseBlocks("/BlockList/CommittedBlocks",0);ParseBlocks("/BlockList/UncommittedBlocks",1);}
/// <summary>
/// With EncodeBlockIds on, each Name is Base64 decoded back to the raw id, matching what
/// AddBlockEntry stores. Size goes into the slot, and a block event fires for each entry.
/// </summary>
private void ParseBlocks(string path,int type){if(base.HasXPath(path))
{for(int count=this.GetXChildCount(),i=1;!(i>count);i++){KeyedSlot block=new KeyedSlot();this.SetXPath(path,i,"/Name");if(encodeBlockIds){ScratchBuffer.SetText(base.GetXText());ScratchBuffer.DecodeBase64();block.SetKey(ScratchBuffer.GetText())
;}else {block.SetKey(base.GetXText());}this.SetXPath(path,i,"/Size");block.SetSlot(GetXInt());block.SetLength(type);blocks.Add((object)block);FireBlockList(block.GetKey(),block.GetLength(),block.GetSlot());
}}}
/// <summary>
/// Refills a RecordFlags from the container response headers. Label is the ETag, Enabled the
/// immutability policy flag, Visible the legal hold, Locked the lease lock and Hidden an infinite
/// lease. Priority holds the lease state, Source the formatted Last-Modified, Target the name and
/// Level the public access.
/// </summary>
private void ParseContainerProperties(string name,RecordFlags container){container.Reset();container.SetLabel(GetHeaderValue("ETag"));container.SetEnabled(this.CompareIgnoreCase("true",GetHeaderValue("x-ms-has-immutability-policy"))==0);container.SetVisible(
this.CompareIgnoreCase("true",GetHeaderValue("x-ms-has-legal-hold"))==0);container.SetLocked(this.CompareIgnoreCase("locked",GetHeaderValue("x-ms-lease-status"))==0);container.SetHidden(this.CompareIgnoreCase("infinite",GetHeaderValue(
"x-ms-lease-duration"))==0);container.SetPriority(this.ParseLeaseState(GetHeaderValue("x-ms-lease-state")));container.SetSource(FormatDate(GetHeaderValue("Last-Modified"),
"ddd, dd MMM yyyy HH':'mm':'ss 'GMT'",dateFormat));container.SetTarget(name);container.SetLevel(this.ParsePublicAccess(GetHeaderValue("x-ms-blob-public-access")));}
/// <summary>
/// Applies the mapping of ParseContainerProperties to each Containers child in a list response.
/// Each entry is added to containers and fires a container event. With ListWithMetadata, its
/// metadata fires events too, except entries named x-ms-invalid-name.
/// </summary>
private void ParseContainerList(){base.SetXPath(
"/EnumerationResults/Containers");int count=this.GetXChildCount();TextBuffer path=new TextBuffer();for(int i=1;!(i>count);i++){this.SelectChild("/EnumerationResults/Containers",
i);path.SetText(GetXPath());RecordFlags container=new RecordFlags();if(HasChildXPath(path.GetText(),"/Properties/Etag")){container.SetLabel(base.GetXText());}if(HasChildXPath(path.GetText(),
"/Properties/HasImmutabilityPolicy")){container.SetEnabled(GetXBool());}if(HasChildXPath(path.GetText(),"/Properties/HasLegalHold")){container.SetVisible(GetXBool());}if(HasChildXPath(path.GetText(),
"/Properties/LeaseStatus")){container.SetLocked(((ProviderBase)this).CompareOrdinal("locked",base.GetXText())==0);}if(HasChildXPath(path.GetText(),"/Properties/LeaseDuration")){container.SetHidden(((
ProviderBase)this).CompareOrdinal("infinite",base.GetXText())==0);}if(HasChildXPath(path.GetText(),"/Properties/LeaseState")){container.SetPriority(this.ParseLeaseState(base.GetXText()));}if(HasChildXPath(path.GetText(),
"/Properties/Last-Modified")){container.SetSource(FormatDate(base.GetXText(),"ddd, dd MMM yyyy HH':'mm':'ss 'GMT'",dateFormat));}if(HasChildXPath(path.GetText(),"/Name")){container.SetTarget(base.GetXText()
);}if(HasChildXPath(path.GetText(),"/Properties/PublicAccess")){container.SetLevel(this.ParsePublicAccess(base.GetXText()));}containers.Add((object)container);FireContainerList(container.GetTarget(),container.GetSource(),
container.GetLabel(),container.IsLocked(),container.GetPriority());if(listWithMetadata&&HasChildXPath(path.GetText(),"/Metadata")&&this.GetXChildCount()>0){path.SetText(GetXPath());int entries=this.GetXChildCount();int j=1;while(!(j>entries)){this.SelectChild(path
.GetText(),j);if(((ProviderBase)this).CompareOrdinal("x-ms-invalid-name",base.GetXElement())!=0){FireMetadataList(container.GetTarget(),"","",base.GetXElement(),base.GetXText());}j++;
}}}}
/// <summary>
/// Stores the copy id, progress, status and description from the last response. CopyBlob uses the
/// status to choose its return value.
/// </summary>
private void ReadCopyHeaders(){this.copyId.SetText(GetHeaderValue("x-ms-copy-id"));copyProgress.SetText(GetHeaderValue("x-ms-copy-progress"));copyStatus.SetText(GetHeaderValue("x-ms-copy-status"));this.copyStatusDescription.SetText(
GetHeaderValue("x-ms-copy-status-description"));}
/// <summary>
/// Collects x-ms-meta- response headers into entries with the 10-character prefix removed, so
/// x-ms-meta-color: red becomes color = red. entries is appended to, not cleared.
/// </summary>
private void ParseMetadataHeaders(ObjectList2 entries){TextBuffer name=new TextBuffer();ObjectList2 headers=GetResponseHeaders();for(int i=0;i<headers.Count;i++)
{HeaderEntry header=(HeaderEntry)headers[i];name.SetText(header.GetName());if(name.StartsWith("x-ms-meta-")){name.RemoveFirst(10);MetadataEntry entry=new MetadataEntry();entry.SetName(name.GetText());entry.SetValue(header.GetValue());entries.Add((object)
entry);}}}
/// <summary>
/// Replaces pageRanges with the PageList children. A ClearRange child is flagged Empty, and Start
/// and End are read from the response.
/// </summary>
private void ParsePageList(){pageRanges.Clear();base.SetXPath("/PageList");for(int count=this.GetXChildCount(),i=1;!(i>count);i++){ByteRange range=new ByteRange();this.SelectChild(
"/PageList",i);range.SetEmpty(((ProviderBase)this).CompareOrdinal("ClearRange",base.GetXElement())==0);this.SetXPath("/PageList",i,"/Start");range.SetStart(GetXLong());this.SetXPath("/PageList",
i,"/End");range.SetEnd(GetXLong());pageRanges.Add((object)range);}}
/// <summary>
/// Stages one block. When EncodeBlockIds is on, the id is Base64 encoded into encodedId. Given data
/// is sent directly, while null data falls back to UploadContent. With AutoAddBlocks, the raw id is
/// recorded as a type 1 entry for a later commit.
/// </summary>
private void PutBlock(string blob,string blockId,TextBuffer encodedId,ByteBuffer4 data){TextBuffer url=new TextBuffer();this.BuildUrl(containerName.GetText(),blob,url
);AddExtraHeader("comp","block");encodedId.Clear();if(encodeBlockIds){encodedId.EncodeBase64(blockId,((ProviderBase)this).GetLength(blockId));}else {encodedId.SetText(blockId);}AddExtraHeader("blockid",encodedId.GetText());this.AddHeaderIfNotEmpty("x-ms-lease-id",
leaseId.GetText());if(data!=null){SendRequestRaw(url.GetText(),5,data.ToArray(),data.GetLength(),false);}else {this.UploadContent(url.GetText(),false);}if(autoAddBlocks){AddBlockEntry(blockId,1);}}
/// <summary>
/// Uploads contentBytes or the upload source in one request. When encryption is allowed, there is
/// data and IsEncryptionRequired says so, the data is transformed into a temporary file whose
/// length becomes the upload size. TryTransferFile then decides between sending the bytes directly
/// and a request whose size is given to the signer. Progress is ended and the temporary file
/// deleted even on failure.
/// </summary>
private void UploadContent(string url,bool
allowEncryption){ValidateLocalFileReadable();TextBuffer tempFile=new TextBuffer();bool encrypted=false;long size=GetContentLength(contentBytes);if(allowEncryption&&(size>0L||UploadStream!=null)&&this.IsEncryptionRequired()){WriteLocalFileName(tempFile);this.TransformData(tempFile.GetText(),true,
contentBytes,UploadStream);encrypted=true;size=GetFileLength(tempFile.GetText());}bool sendBytes=TryTransferFile(tempFile.GetText());try {BeginFragmentProgress(size);if(sendBytes){SendRequestRaw(url,5,contentBytes.ToArray(),contentBytes.GetLength(),false);}else {signer.SetContentLength(size);SendRequestText(url,5,
"");}}finally {this.EndProgress();if(encrypted)DeleteFileQuietly(tempFile.GetText());}}
/// <summary>
/// Uploads content as staged blocks and commits them. A StartByte of 0 starts a new block list,
/// while a larger StartByte resumes and keeps the earlier blocks; when StartByte already reaches
/// size, only the commit runs. uploadBlobName tells OnFragmentData which blob the fragments belong
/// to. SendMetadata is copied into sendMetadataOnPutBlockList for the commit and restored in
/// finally. StartByte returns to 0 only after a successful commit.
/// </summary>
private void UploadInBlocks(string blob,long size){TextBuffer tempFile=new TextBuffer();bool encrypted=false;bool savedSendMetadata=sendMetadataOnPutBlockList;try
{LogEnabled=true;ClearLogBuffers();if(StartByte<size){if(StartByte==0L){blocks.Clear();}if((size>0L||UploadStream!=null)&&this.IsEncryptionRequired()){WriteLocalFileName(tempFile);this.TransformData(tempFile.GetText(),true,contentBytes,UploadStream);encrypted=true
;size=GetFileLength(tempFile.GetText());}uploadBlobName.SetText(blob);this.RunFragmentedTransfer(size,contentBytes,tempFile.GetText());}sendMetadataOnPutBlockList=this.sendMetadata;CommitBlockListFromString(blob,"");StartByte=0L;}finally {sendMetadataOnPutBlockList=savedSendMetadata;LogEnabled=false;uploadBlobName.Clear();if(encrypted)DeleteFileQuietly(tempFile.GetText());
CompleteTransfer();}}
/// <summary>
/// Throws unless the Container property is non-empty.
/// </summary>
private void RequireContainer(){if(containerName.GetLength()==0)throw new MailProtocolException(604,
"The Container property must be set before calling this method.");}
/// <summary>
/// Handles one fragment of an upload. It forces AutoAddBlocks and EncodeBlockIds on so the fragment
/// becomes an encoded, recorded block whose id is written by WriteDate. It advances StartByte by
/// the fragment length so an interrupted upload can resume, then restores both flags.
/// </summary>
protected internal override void OnFragmentData(ByteBuffer4 data,long offset){bool savedAutoAdd=
autoAddBlocks;bool savedEncode=encodeBlockIds;autoAddBlocks=encodeBlockIds=true;try {TextBuffer blockId=new TextBuffer();this.WriteDate(blockId);PutBlock(uploadBlobName.GetText(),blockId.GetText(),ScratchBuffer,data);StartByte+=data.GetLength();}finally {autoAddBlocks=savedAutoAdd;encodeBlockIds=savedEncode;}}
/// <summary>
/// Queues the user query parameters. With skipExisting, names already in ExtraHeaders are left out
/// so the generated signature fields stay; otherwise every parameter is added, repeated names
/// included.
/// </summary>
private void AddQueryParameters(bool skipExisting){int i=0;while(i<queryParameters.Count){TextPair parameter=(TextPair)queryParameters[i];if(skipExisting&&this.ContainsHeader(ExtraHeaders,parameter.GetName())){}else AddExtraHeader(parameter.GetName(),parameter.GetValue());i++;}}
/// <summary>
/// Appends the SharedAccessSignature after dropping everything up to and including its first '?',
/// joining with '?' or '&amp;' as needed. So "?sv=x&amp;sig=y" on a URL without a query gives
/// ...?sv=x&amp;sig=y.
/// </summary>
private void AppendSharedAccessSignature(TextBuffer url){if(((ProviderBase)this).GetLength(this.GetSharedAccessSignature())>0){TextBuffer signature=new TextBuffer();signature.SetText(this.GetSharedAccessSignature());int index=signature.IndexOf('?');if(index>-1){signature.RemoveFirst(index+1);
}index=url.IndexOf('?');if(index==-1){url.Append("?");}else {url.Append("&");}url.Append(signature.GetText());}}
/// <summary>
/// Rebuilds url from source. Existing query pairs are moved into ExtraHeaders with their values
/// URL-decoded, then the query is written again from ExtraHeaders with encoded names and values.
/// "a=1&amp;b=&amp;c" gives a=1, plus b and c with empty values; a pair that starts with '=' and
/// has a value is dropped.
/// </summary>
private void ComposeUrl(string source,TextBuffer url){url.SetText(source);url.Normalize();int index=url
.IndexOf('?');if(index>-1){StringList2 pairs=new StringList2();SplitValues(url.Substring(index+1),"&",pairs);url.Slice(0,index);TextBuffer name=new TextBuffer();TextBuffer value=new TextBuffer();int i=0;while(i<
pairs.GetCount()){name.SetText(pairs.GetItem(i));int equals=name.IndexOf('=');if(equals<0||!(equals<name.GetLength()-1)){value.Clear();if(equals>0)name.Slice(0,equals);}else if(equals>0){value.SetText(name.Substring(equals+1));value.UrlDecode();name.Slice(0,equals
);}else {i++;continue;}AddExtraHeader(name.GetText(),value.GetText());i++;}}for(int j=0;j<ExtraHeaders.Count;j++){TextPair parameter=(TextPair)ExtraHeaders[j];url.AppendChar(j>0?'&':'?');url.AppendEncoded(
parameter.GetName());url.AppendChar('=');url.AppendEncoded(parameter.GetValue());}}
/// <summary>
/// Sends x-ms-version, then parses the RequestHeaders text into header entries. Each line with a
/// colon starts a header whose value after the colon is trimmed. A line without a colon is added to
/// the previous header after a space, so "X-A: 1" followed by " 2" gives X-A: 1 2; such a line
/// before any header is ignored.
/// </summary>
private void ApplyRequestHeaders(){TextBuffer line=new TextBuffer();base.SetCookie("x-ms-version",apiVersion.GetText());LineReader2 reader=new LineReader2();HeaderLine header=
null;reader.Load(userHeaders.GetText(),"\r\n");reader.SetSkipEmpty(true);while(reader.MoveNext()){line.SetText(reader.GetCurrent());int colon=line.IndexOf(':');if(!(colon<0)){header=new HeaderLine();header.SetNameAt(line.GetText(),colon);line.SkipChars(
colon+1);line.TrimWhitespace();header.SetValue(line.GetText());base.RequestHeaders.Add((object)header);}else if(header!=null){line.TrimWhitespace();header.AppendValue(" ");header.AppendValue(line.GetText());}}}
/// <summary>
/// Picks the Authorization value in this order: the override value, then a non-empty OAuth access
/// token, then a shared key signature. The signature is computed from the account, key, method,
/// final URL, query parameters and request headers.
/// </summary>
private void SetAuthorizationHeader(int method,
string url){if(authorizationOverride.GetLength()==0){if(((ProviderBase)this).GetLength(oauth.GetAccessToken())>0){base.SetAuthorization(oauth.GetAccessToken());}else {TextBuffer action=new TextBuffer();TextBuffer signature=new TextBuffer();this.WriteHttpAction(method,action);
signer.SetCredentials(accountName.GetText(),accessKey.GetText());signer.Sign(action.GetText(),url,ExtraHeaders,base.RequestHeaders,signature);base.SetAuthorization(signature.GetText());}}else {base.SetAuthorization(authorizationOverride.GetText());}}
/// <summary>
/// Writes RequestHeaders out as "Name: value" lines ending in CRLF for SetOtherHeaders. It runs
/// after SetAuthorizationHeader, which signs the same list.
/// </summary>
private void ApplyOtherHeaders(){TextBuffer headers=new TextBuffer()
;TextPair header=null;for(int i=0;i<base.RequestHeaders.Count;i++){header=(TextPair)base.RequestHeaders[i];headers.Append(header.GetName());headers.Append(": ");headers.Append(header.GetValue());headers.Append("\r\n");}base.SetOtherHeaders(
headers.GetText());}
/// <summary>
/// Sends one request; a negative length means the whole array. OAuth is refreshed first only when
/// it is ready, auto-refresh is on and neither an override nor an access key is set. The final URL
/// and headers are built before SetAuthorizationHeader because the shared key signer reads them.
/// The finally block clears the logs unless logging is on, logs the transfer and calls
/// CompleteTransfer even when the request throws.
/// </summary>
protected internal override void SendRequestRaw(string url,int method,byte[] data,int length,bool flag){if(length<0)length=data.Length;if(oauth.IsRequestReady()&&oauth.IsAutoRefresh(
)&&authorizationOverride.GetLength()==0&&accessKey.GetLength()==0){oauth.Authorize(false);base.SetAuthorization(oauth.GetAccessToken());}try {TextBuffer requestUrl=new TextBuffer();AddQueryParameters(false);ComposeUrl(url,requestUrl);ApplyRequestHeaders();if(length>0){signer.SetContentLength((long)length);
}this.SetAuthorizationHeader(method,requestUrl.GetText());ApplyOtherHeaders();base.SetUrl(requestUrl.GetText());this.AppendPostData(data,0,length);PerformRequest(method,flag);}finally {if(!LogEnabled)ClearLogBuffers();this.LogTransferDetails();CompleteTransfer();}}
/// <summary>
/// Clears the authorization, content type, other headers and range after the base cleanup, so none
/// of them carries into the next request.
/// </summary>
protected internal override void CompleteTransfer(){base.CompleteTransfer();base.SetAuthorization("");base.SetContentType("");base.SetOtherHeaders("");base.SetRange("");}
/// <summary>
/// Turns an x-ms-error-code response header into an exception: 603 when the message mentions
/// AuthenticationFailed, otherwise 600. If formatting throws before anything is written, no
/// exception is raised here.
/// </summary>
protected internal override void OnHeadResponse(){
string code=GetHeaderValue("x-ms-error-code");if(!(((ProviderBase)this).GetLength(code)>0))return;TextBuffer message=new TextBuffer();try {message.Format("Server Error [%s]: ",new object[]{
code});message.Append(ParseStatusDescription(GetStatusLine()));}catch(System.Exception){}if(message.GetLength()>0){if(message.Contains("AuthenticationFailed")){throw new MailProtocolException(603,message.GetText());}throw
new MailProtocolException(600,message.GetText());}}
/// <summary>
/// Parses an XML error body into "Server Error [code]" with optional message, Reason, HeaderName
/// and QueryParameterName parts. It then throws 603 for AuthenticationFailed and 600 otherwise; if
/// the body cannot be parsed, it returns without throwing.
/// </summary>
protected internal override void OnResponseError(TextBuffer response){TextBuffer message=new TextBuffer();ResetParser();try {ResponseParser.SetInput(response.GetText());ResponseParser.Parse();base.SetXPath(
"/Error/Code");message.Format("Server Error [%s]",new object[]{base.GetXText()});if(base.HasXPath("/Error/Message")){message.Append(": ");message.Append(base.GetXText());}if(
base.HasXPath("/Error/Reason")){message.Append(" (Reason: ");message.Append(base.GetXText());message.AppendChar(')');}if(base.HasXPath("/Error/HeaderName")){message.Append(" (HeaderName: ");
message.Append(base.GetXText());message.AppendChar(')');}if(base.HasXPath("/Error/QueryParameterName")){message.Append(" (QueryParameterName: ");message.Append(base.GetXText());message.AppendChar(')');}
}catch(System.Exception){return;}if(message.Contains("AuthenticationFailed")){throw new MailProtocolException(603,message.GetText());}throw new MailProtocolException(600,message.GetText());}
/// <summary>
/// The Fire methods pass events on to the owner's IBlobListEvents handler and do nothing when the
/// owner does not implement it.
/// </summary>
public void FireBlobList(string name,string container,int blobType,string snapshotId,long contentLength,string contentType,string createdTime,string modifiedTime,string etag,bool deleted,bool leaseLocked,int leaseState)
{if(events!=null){events.FireBlobList(name,container,blobType,snapshotId,contentLength,contentType,createdTime,modifiedTime,etag,deleted,leaseLocked,leaseState);}}
public void FireBlockList(string id,int type,int size)
{if(events!=null){events.FireBlockList(id,type,size);}}
public void FireContainerList(string name,string modifiedTime,string etag,bool leaseLocked,int leaseState){if(
events!=null){events.FireContainerList(name,modifiedTime,etag,leaseLocked,leaseState);}}
public override void FireFragmentComplete(int fragment,int total, bool[] interrupt){if(events!=
null){events.FireFragmentComplete(fragment,total,interrupt);}}
/// <summary>
/// Container-level callers pass empty blob and snapshot values.
/// </summary>
public void FireMetadataList(string container,string blob,string snapshotId,string name,string value){if(
events!=null){events.FireMetadataList(container,blob,snapshotId,name,value);}}
public void FirePrefixList(string name){if(events!=null){events.FirePrefixList(name);
}}}
#pragma warning restore 1591
}
