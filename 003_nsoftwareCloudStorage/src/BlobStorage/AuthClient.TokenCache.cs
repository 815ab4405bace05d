/*
 * Keeps an in-memory OAuth token cache as two parallel lists: one key per entry and four string
 * values per key (token, refresh token, timestamp, expires-in). Entries are mirrored to and from a
 * text file at tokenCacheFile, and a sibling ".lock" file guards every read and write.
 * StoreTokenAsync replaces an entry and can write it out. GetTokenFieldsAsync reloads through
 * PollAsync when the cache is empty. The last methods forward to the server and request helpers.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace BlobStorage
{
    partial class AuthClient : HttpClientSession
    {
    private async Task StoreTokenAsync(string key, string token, string refreshToken, long timestamp, long expiresIn, bool write)
    {
int index;
index = tokenCacheKeys.IndexOf(key);
// Entry i owns values 4i to 4i+3; for example, the key at index 1 owns values 4 to 7. They are
// removed from the highest index down so each removal leaves the remaining target indexes
// unshifted. The replaced entry is then re-added at the end.
if (index >= 0)
{
tokenCacheKeys.RemoveAt(index);
tokenCacheValues.RemoveAt(index * 4 + 3);
tokenCacheValues.RemoveAt(index * 4 + 2);
tokenCacheValues.RemoveAt(index * 4 + 1);
tokenCacheValues.RemoveAt(index * 4);
}

tokenCacheKeys.Add(key);
tokenCacheValues.Add(token);
tokenCacheValues.Add(refreshToken);
// Numbers are stored as strings so all four fields share one string list; GetTokenFieldsAsync
// converts them back with Convert.ToInt64.
tokenCacheValues.Add(System.Convert.ToString(timestamp));
tokenCacheValues.Add(System.Convert.ToString(expiresIn));
// PollAsync passes false here so that loading the file does not immediately rewrite it.
if (write)
await WriteCacheFileAsync(key);
    }

    private async Task WriteCacheFileAsync(string key)
    {
bool locked;
// An empty path turns off file persistence; the entry stays in memory only.
if (tokenCacheFile.Length == 0)
return;
locked = false;
cm("Writing OAuth token information to file '" + tokenCacheFile + "'.");
try
{
int index;
string text;
index = tokenCacheKeys.IndexOf(key);
// The key is placed directly before "OauthToken=" with no separator, followed by the four
// name=value fields joined by CRLF.
text = key + "OauthToken=" + tokenCacheValues[index * 4] + "\r\n" + "OauthRefreshToken=" + tokenCacheValues[index * 4 + 1] + "\r\n" + "OauthTokenTimestamp=" + tokenCacheValues[index * 4 + 2] + "\r\n" + "OauthTokenExpiresIn=" + tokenCacheValues[index * 4 + 3];
await AcquireFileLockAsync(tokenCacheFile);
// The flag tracks lock ownership so the finally block releases the lock only if the write threw,
// never twice after a normal release.
locked = true;
await WriteBytesFileAsync(StringUtil.Pd(text), tokenCacheFile);
await ReleaseFileLockAsync(tokenCacheFile);
locked = false;
text = null;
}
catch (Exception ex)
{
// Every failure here, including lock timeouts, is rethrown as MailException code 304.
throw new MailException(304, "Failed to write OAuth token information to file '" + tokenCacheFile + "'. " + MailException.DescribeError(ex));
}
finally
{
if (locked)
await ReleaseFileLockAsync(tokenCacheFile);
}
    }

    /// <summary>
    /// Any exception while writing is wrapped in a MailException. In the finally block, an
    /// IOException from writer.a is ignored so it cannot replace that earlier exception.
    /// </summary>
    private static async Task WriteBytesFileAsync(byte[] data, string path)
    {
FileWriter writer;
writer = null;
try
{
try
{
FileInfoHelper file;
file = new FileInfoHelper(path);
if (file.e())
file.x();
writer = new FileWriter(path, "w");
await writer.r(data, 0, data.Length);
}
catch (Exception ex)
{
throw new MailException(ex);
}
}
finally
{
if (writer != null)
{
try
{
writer.a();
}
catch (IOException)
{
}
}
}
    }

    private async Task AcquireFileLockAsync(string path)
    {
FileInfoHelper lockFile;
string lockPath;
long deadline;
lockPath = path + ".lock";
// The loop retries until Clock.a() passes a deadline 2000 above its reading at entry, awaiting
// WaitForLockAsync between passes.
deadline = Clock.a() + 2000;
// Only the first failure is recorded, so the exception thrown on timeout reports the earliest
// cause.
string error = null;
while (Clock.a() < deadline)
{
lockFile = new FileInfoHelper(lockPath);
if (!lockFile.e()) {
try
{
if (lockFile.a())
{
cm("Locked file '" + path + "' successfully.");
return;
}
if (error == null)
error = "Lock file '" + path + "' failed.";
}
catch (IOException e)
{
if (error == null)
error = MailException.DescribeError(e);
}

}
else {
// When m() on the existing lock file is more than 2000 behind Clock.a(), x() is attempted, and any
// exception from it is ignored.
if (lockFile.m() < Clock.a() - 2000) {
try
{
lockFile.x();
}
catch (Exception)
{
}

}
}
await WaitForLockAsync();
lockFile = null;
}
if (error == null)
error = "The file '" + path + "' is already locked by another process.";
throw new MailException(0, error);
    }

    private async Task ReleaseFileLockAsync(string path)
    {
FileInfoHelper lockFile;
string lockPath;
long deadline;
lockPath = path + ".lock";
string error;
error = null;
deadline = Clock.a() + 2000;
// Retries x() on the lock file until it returns true, the lock file is found absent, or the same
// 2000 deadline passes. Only a timeout throws, as code 0.
while (Clock.a() < deadline)
{
lockFile = new FileInfoHelper(lockPath);
if (!lockFile.e()) {
return;
}
try
{
if (lockFile.x()) {
cm("Unlocked file '" + path + "' successfully.");
return;
}
}
catch (Exception e)
{
if (error == null)
error = MailException.DescribeError(e);
}
await WaitForLockAsync();
lockFile = null;
}
if (error == null)
error = "Unlocking file '" + path + "' failed.";
throw new MailException(0, error);
    }

    /// <summary>
    /// The arrays act as out parameters: only element 0 is set, and it is left unchanged when no
    /// entry matches GetCacheKey(). A failed load leaves the cache empty, so the next call polls
    /// again.
    /// </summary>
    private async Task GetTokenFieldsAsync(string[] tokens, string[] refreshTokens, long[] timestamps, long[] expiresIns)
    {
if (tokenCacheKeys.Count == 0)
{
await PollAsync();
}
int index;
index = tokenCacheKeys.IndexOf(GetCacheKey());
if (index >= 0)
{
tokens[0] = tokenCacheValues[index * 4];
refreshTokens[0] = tokenCacheValues[index * 4 + 1];
timestamps[0] = System.Convert.ToInt64(tokenCacheValues[index * 4 + 2]);
expiresIns[0] = System.Convert.ToInt64(tokenCacheValues[index * 4 + 3]);
}
    }

    private async Task PollAsync()
    {
bool locked;
FileInfoHelper file;
string grantType;
string clientId;
string clientSecret;
string authUrl;
string tokenUrl;
string scope;
string token;
string refreshToken;
string[] lines;
// Clearing first means the cache afterwards holds at most the one entry read from the file.
tokenCacheKeys.Clear();
tokenCacheValues.Clear();
if (tokenCacheFile.Length == 0)
return;
locked = false;
cm("Reading OAuth token information from file '" + tokenCacheFile + "'.");
try
{
file = new FileInfoHelper(tokenCacheFile);
if (!file.e() || !file.iN())
{
cm("File '" + tokenCacheFile + "' doesn't exist.");
return;
}
await AcquireFileLockAsync(tokenCacheFile);
locked = true;
byte[] bytes;
bytes = CertificateBuilder.Rp(tokenCacheFile);
await ReleaseFileLockAsync(tokenCacheFile);
locked = false;
string content;
content = ByteSlicer.GetDefaultString(bytes);
grantType = "";
clientId = "";
clientSecret = "";
authUrl = "";
tokenUrl = "";
scope = "";
token = "";
refreshToken = "";
string timestamp;
timestamp = "";
string expiresIn;
expiresIn = "";
lines = StringUtil.SplitAt(content, "\r\n", true);
int lineIndex;
lineIndex = 0;
while (lineIndex < lines.Length)
{
string line;
line = lines[lineIndex];
// A line with an empty value gets a trailing space; for example, "OauthRefreshToken=" becomes
// "OauthRefreshToken= ".
if (lines[lineIndex].Length > 0 && line.EndsWith("=", StringComparison.Ordinal))
lines[lineIndex] = line + " ";
string[] parts;
parts = StringUtil.SplitParts(lines[lineIndex], "=", true, true);
// Lines that don't split into exactly two parts are logged and skipped. Unknown names are ignored,
// and a repeated name keeps its last value.
if (parts.Length != 2)
{
cm("Invalid OAuth cache file line " + (lineIndex + 1) + ", ignoring it.");
}

else
{
if (string.Equals(parts[0], "OauthGrantType"))
grantType = parts[1];
if (string.Equals(parts[0], "OauthClientID"))
clientId = parts[1];
if (string.Equals(parts[0], "OauthClientSecret"))
clientSecret = parts[1];
if (string.Equals(parts[0], "OauthServerAuthURL"))
authUrl = parts[1];
if (string.Equals(parts[0], "OauthServerTokenURL"))
tokenUrl = parts[1];
if (string.Equals(parts[0], "OauthAuthorizationScope"))
scope = parts[1];
if (string.Equals(parts[0], "OauthToken"))
token = parts[1];
if (string.Equals(parts[0], "OauthRefreshToken"))
refreshToken = parts[1];
if (string.Equals(parts[0], "OauthTokenTimestamp"))
timestamp = parts[1];
if (string.Equals(parts[0], "OauthTokenExpiresIn"))
expiresIn = parts[1];
}
lineIndex = lineIndex + 1;
}
// Scope may be empty, and either the token or the refresh token alone is enough.
if (grantType.Length == 0)
throw new System.Exception("'OauthGrantType' is missing.");
if (clientId.Length == 0)
throw new System.Exception("'OauthClientID' is missing.");
if (clientSecret.Length == 0)
throw new System.Exception("'OauthClientSecret' is missing.");
if (authUrl.Length == 0)
throw new System.Exception("'OauthServerAuthURL' is missing.");
if (tokenUrl.Length == 0)
throw new System.Exception("'OauthServerTokenURL' is missing.");
if (timestamp.Length == 0)
throw new System.Exception("'OauthTokenTimestamp' is missing.");
if (expiresIn.Length == 0)
throw new System.Exception("'OauthTokenExpiresIn' is missing.");
if (token.Length == 0 && refreshToken.Length == 0)
throw new System.Exception("'OauthToken' and'OauthRefreshToken' is missing.");
string key;
// int.Parse and long.Parse throw on non-numeric text. That exception lands in the catch below like
// the validation errors.
key = BuildCacheKey(int.Parse(grantType), clientId, clientSecret, authUrl, tokenUrl, scope);
await StoreTokenAsync(key, token, refreshToken, long.Parse(timestamp), long.Parse(expiresIn), false);
cm("Loaded OAuth cache file '" + tokenCacheFile + "' successfully.");
}
catch (Exception ex)
{
// Read failures are reported through FireError with code 305 instead of being thrown.
FireError(305, "Failed to read OAuth token information from file '" + tokenCacheFile + "'. " + MailException.DescribeError(ex));
}
finally
{
// Releases the lock if reading the bytes threw between acquire and release.
if (locked)
await ReleaseFileLockAsync(tokenCacheFile);
}
    }

    internal async Task InitializeAsync()
    {
await Server.ConnectAsync(webServerHost, GetWebServerPort());
    }

    internal async Task BeginLoginAsync()
    {
await Server.LoadAsync();
    }

    private async Task StartSessionAsync()
    {
ClearSettings();
SetRequestBody(Defaults.bbw);
await SendRequestAsync(4);
    }

    private async Task FlushAsync()
    {
// The flag is already true while FinishAsync2 runs.
cancelled = true;
await FinishAsync2();
    }

    }
}
