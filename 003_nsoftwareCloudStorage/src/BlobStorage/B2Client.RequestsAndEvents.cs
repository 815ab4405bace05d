/*
 * Builds request URLs, converts header text to and from the RequestHeaders list, resets
 * per-session state, forwards listing and transfer events, and reads or writes client settings by
 * key. BuildRequestUrl passes queryParams and any query already in the path through
 * SetExtraHeader, then rebuilds the query from ExtraHeaders. ParseHeaders fills RequestHeaders
 * from headerText, and SerializeHeaders turns that list back into CRLF lines. ResetSession2
 * empties both lists only when clearOnReset is set. GetSettingAsync treats a key-only option as a
 * read and a key with a value as a write.
 */
using System.Text;
using BlobStorage;

namespace BlobStorage {
    internal partial class B2Client : ElementAccessor, IFileListEventsV2, IBaseTransferEvents, ISslEvents {

        private void BuildRequestUrl(string path, TextBuffer3 url) {
url.m(path);
url.y();
int queryStart;

// Stored parameters go to SetExtraHeader first, so they precede pairs parsed from the path in the
// rebuilt query.
for (int i = 0; i < queryParams.Count; i++) {
ErrorBase param = (ErrorBase)queryParams[i];
SetExtraHeader(param.P(), param.r());
}

queryStart = url.TE('?');
// The path's own query is cut off here and re-added below through ExtraHeaders, which stops it
// from appearing twice.
if (queryStart > -1) {
StringList parts = new StringList();
this.SplitInto(url.Th(queryStart + 1), "&", parts);
url.L(0, queryStart);
TextBuffer3 name = new TextBuffer3();
TextBuffer3 value = new TextBuffer3();
int index = 0;
while (index < parts.GetCount()) {
name.m(parts.GetString(index));
int separator = name.TE('=');
// A piece with no '=' or with '=' as its last character gets an empty value. For example, "y" and
// "y=" both give name y and value "".
if (separator < 0 || !(separator < name.H() - 1)) {
value.L();
if (separator > 0) name.L(0, separator);
}
else if (separator > 0) {
value.m(name.Th(separator + 1));
name.L(0, separator);
}
else {
// A piece whose '=' is at index 0 but is not its last character, such as "=5", is skipped.
index++;
continue;
}
SetExtraHeader(name.T(), value.T());
index++;
}
}

for (int i = 0; i < ExtraHeaders.Count; i++) {
ErrorBase header = (ErrorBase)ExtraHeaders[i];
// The first pair opens with '?' and later pairs with '&', so the query is rebuilt from the whole
// ExtraHeaders list, e.g. ?x=1&y=.
url.W(i > 0 ? '&' : '?');
url.TF(header.P());
url.W('=');
url.TF(header.r());
}
}

        protected internal void ParseHeaders() {
TextBuffer3 line = new TextBuffer3();
ValueSplitter splitter = new ValueSplitter();
ErrorBase header = null;
splitter.I(headerText.T(), "\r\n");
splitter.a(true);

// A line with a colon, even at index 0, starts a new RequestHeaders entry. A line without one goes
// to the latest entry after a single space, and such lines are dropped until an entry exists.
while (splitter.P()) {
line.m(splitter.T());
int colon = line.TE(':');
if (!(colon < 0)) {
header = new ErrorBase();
header.T(line.T(), colon);
line.TW(colon + 1);
line.r();
header.V(line.T());
RequestHeaders.Add(header);
}
else if (header != null) {
line.r();
header.D(" ");
header.D(line.T());
}
}
}

        private void SerializeHeaders() {
TextBuffer3 text = new TextBuffer3();
ErrorBase header = null;

for (int i = 0; i < RequestHeaders.Count; i++) {
header = (ErrorBase)RequestHeaders[i];
// Each entry becomes one line: P(), ": ", r(), then CRLF.
text.a(header.P());
text.a(": ");
text.a(header.r());
text.a("\r\n");
}

base.cD(text.T());
}

        protected internal override void ResetSession2() {
// Setting authStage to 0 means the next request goes through authorization again.
authStage = 0;

if (clearOnReset) {
RequestHeaders.Clear();
queryParams.Clear();
}
else {
base.ResetSession2();
}

X = "";
fuu = "";
base.bE("");
z = "";
base.cD("");
f = "";
}

        public void FireAppKeyList(string keyId, string keyName, string capabilities, string bucketId, string namePrefix, long expirationTime) {
 // Events are dropped silently when no eventSink is attached; the other Fire methods below follow
 // the same pattern.
 if (eventSink != null) eventSink.FireAppKeyList(keyId, keyName, capabilities, bucketId, namePrefix, expirationTime);

}

        public void FireBucketList(string bucketName, string bucketId, string bucketType, long revision) {
 if (eventSink != null) eventSink.FireBucketList(bucketName, bucketId, bucketType, revision);

}

        public void FireFileList(string fileName, string fileId, string bucketId, long size, string contentType, long uploadTime, long modifiedTime, string action, string checksum) {
 if (eventSink != null) eventSink.FireFileList(fileName, fileId, bucketId, size, contentType, uploadTime, modifiedTime, action, checksum);

}

        public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
 if (eventSink != null) eventSink.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);

}

        public void FireMetadataList(string fileName, string fileId, string name, string value) {
 if (eventSink != null) eventSink.FireMetadataList(fileName, fileId, name, value);

}

        public void FirePartList(int partNumber, string fileId, long size, long uploadTime, string checksum) {
 if (eventSink != null) eventSink.FirePartList(partNumber, fileId, size, uploadTime, checksum);

}

private System.Threading.Tasks.Task EnsureAuthorizedAsync() { return AuthorizeIfNeededAsync();
 }

// B2's own settings (as the sync engine StorageClient handles them), the others to the base
private async System.Threading.Tasks.Task<string> GetSettingAsync(ConfigEntry2 option) {
// APIURL and URL share apiUrl. A key-only option returns the buffer text, while a key with a value
// overwrites the buffer and returns "".
TextBuffer3 text = option.MatchesKey("APIURL") || option.MatchesKey("URL") ? apiUrl : option.MatchesKey("ClientModifiedTime") ? LastModified : option.MatchesKey("DownloadAuthToken") ? downloadAuthToken : option.MatchesKey("DownloadURL") ? downloadUrl : option.MatchesKey("IfRevision") ? dee : null;
if (text != null) {
if (option.IsKeyOnly()) return text.GetText();
text.Assign(option.Value());
return "";
}
// APIVersion can only be read; setting it falls through to the base handler.
if (option.MatchesKey("APIVersion") && option.IsKeyOnly()) return "v2";
if (option.MatchesKey("ListWithMetadata") || option.MatchesKey("SendMetadataOnCopy")) {
bool listing = option.MatchesKey("ListWithMetadata");
if (option.IsKeyOnly()) return (listing ? listFileInfo : updateMetadata) ? "True" : "False";
if (listing) listFileInfo = option.AsBool(); else updateMetadata = option.AsBool();
return "";
}
if (option.MatchesKey("MaxAppKeyResults") || option.MatchesKey("MaxPartResults") || option.MatchesKey("MaxResults")) {
// MaxPartResults accepts -1 or 1–1000, and the other two keys accept -1 or 1–10000. For example, 0
// or 1500 for MaxPartResults throws error 202.
int most = option.MatchesKey("MaxPartResults") ? 1000 : 10000;
if (option.IsKeyOnly()) return (option.MatchesKey("MaxAppKeyResults") ? pendingCount : most == 1000 ? maxRetries : timeoutMs).ToString();
int value = option.AsInt();
if ((value != -1 && value < 1) || value > most) throw new MailException(202, "Valid values for " + option.Key() + " are -1 or 1-" + most + " (inclusive).");
if (option.MatchesKey("MaxAppKeyResults")) pendingCount = value; else if (most == 1000) maxRetries = value; else timeoutMs = value;
return "";
}
if (option.MatchesKey("ResumableUploadState")) {
// The read joins dem and deo with "<#[|]#>", for example "abc<#[|]#>3". It appends den and del
// only when both are non-empty, and returns "" while deo ≤ 0 or dem is empty.
if (option.IsKeyOnly()) return deo <= 0 || dem.GetLength() == 0 ? "" : dem.GetText() + "<#[|]#>" + deo + (den.GetLength() > 0 && del.GetLength() > 0 ? "<#[|]#>" + den.GetText() + "<#[|]#>" + del.GetText() : "");
StringList values = new StringList();
SplitInto(option.Value(), "<#[|]#>", values);
// The write accepts only the two- or four-part form that the read produces, and the second part
// must be positive.
if ((values.GetCount() != 2 && values.GetCount() != 4) || values.GetInt(1) <= 0) throw new MailException(202, "Invalid ResumableUploadState value.");
dem.Assign(values.GetString(0));
deo = values.GetInt(1);
if (values.GetCount() == 4) { den.Assign(values.GetString(2)); del.Assign(values.GetString(3)); }
return "";
}
if (option.MatchesKey("SimpleUploadLimit")) {
if (option.IsKeyOnly()) return LargeFileThreshold.ToString();
// -1 and any larger value are accepted; anything below -1 throws.
if (option.AsLong() < -1L) throw new MailException(202, "Invalid SimpleUploadLimit value.");
LargeFileThreshold = option.AsLong();
return "";
}
// Keys not matched above go to the base handler.
return await base.HandleOptionAsync(option);
 }

private void SetApplicationKeyId(string value) { X = value;
 }

private void SetApplicationKey(string value) { fuu = value;
 }

private void SetBucketId(string value) { z = value;
 }

private void SetAccountName(string value) { base.bE(value);
 }

    }

}
