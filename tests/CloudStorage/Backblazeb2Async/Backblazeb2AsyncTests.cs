using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BlobStorage;
using BackEnd.Tests.CloudStorage.Backblazeb2;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Backblazeb2Async
{
	// The async Backblazeb2's jobs, behind the licence check: its engine B2Client, set up as the component's
	// constructor and setters do, against the B2 stand-in (stubs/cloud-apis B2Api). The fixed authorization address
	// is reached through the stand-in's proxy (an HTTP CONNECT tunnel, the Firewall setting), whose certificate the
	// test accepts; the API address the stand-in answers with, plain HTTP on 127.0.0.1, is in ProxyExceptionsList.
	public class Backblazeb2AsyncTests : IFileListEventsV2, IClassFixture<B2StandIn>
	{
		readonly B2StandIn standIn;
		readonly List<string> files = new List<string>();
		Action onHeader, onTransfer;

		public Backblazeb2AsyncTests(B2StandIn standIn)
		{
			this.standIn = standIn;
		}

		B2Client NewEngine(string keyId, string key)
		{
			// as Backblazeb2's constructor sets it up
			var engine = new B2Client(this, new object());
			engine.SetApplicationKeyIdValue("");
			engine.SetApplicationKeyValue("");
			engine.SetRetryCount((int)nsoftware.CloudStorage.Backblazeb2EncryptionAlgorithms.eaAES);
			((TransferEngine)engine).SetLocalFilePath("");
			engine.SetOverwrite(false);
			engine.SetSslProvider((int)nsoftware.CloudStorage.Backblazeb2SSLProviders.sslpAutomatic);
			engine.SetTimeout(30);
			// as its Firewall, ApplicationKeyId and ApplicationKey setters do
			FirewallSettings firewall = new FirewallSettings();
			firewall.SetFirewallType(1);
			firewall.SetHost("127.0.0.1");
			firewall.SetPort(standIn.ProxyPort);
			engine.SetProxySettings(firewall);
			engine.SetApplicationKeyIdValue(keyId);
			engine.SetApplicationKeyValue(key);
			return engine;
		}

		// the API address the stand-in answers with (127.0.0.1) is not reached through the tunnel
		async Task<B2Client> Authorized(string keyId, string key)
		{
			B2Client b2 = NewEngine(keyId, key);
			await b2.ConfigAsync("ProxyExceptionsList=127.0.0.1");
			await b2.AuthorizeAsync();
			return b2;
		}

		// the async component as its user wires it (its key, Firewall and event wiring); Config, Authorize, CreateBucket and
		// ListBuckets, behind its licence check, run on its engine (its obj field)
		[Fact]
		public async Task Component_AuthorizesCreatesAndListsBuckets()
		{
			var component = new nsoftware.@async.CloudStorage.Backblazeb2();
			var listed = new List<string>();
			component.OnBucketList += (sender, e) => listed.Add(e.Name + "/" + e.Id);
			component.OnSSLServerAuthentication += (sender, e) => e.Accept = e.Accept || IsStandInCertificate(e.CertEncodedB);
			component.ApplicationKeyId = standIn.KeyId;
			component.ApplicationKey = standIn.Key;
			FirewallSettings firewall = new FirewallSettings();
			firewall.SetFirewallType(1);
			firewall.SetHost("127.0.0.1");
			firewall.SetPort(standIn.ProxyPort);
			component.Firewall = new nsoftware.@async.CloudStorage.Firewall(firewall);
			var obj = (B2Client)typeof(nsoftware.@async.CloudStorage.Backblazeb2).GetField("obj", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(component);
			await obj.ConfigAsync("ProxyExceptionsList=127.0.0.1");

			await obj.AuthorizeAsync();
			string bucketId = await obj.CreateBucketAsync("component-bucket", "allPublic");
			await obj.ListBucketsAsync();

			Assert.Contains("component-bucket/" + bucketId, listed);
			Assert.Equal(standIn.KeyId, component.ApplicationKeyId);
		}

		// the component's methods that check the runtime key refuse without one; its engine uploads as they wire it
		[Fact]
		public async Task Upload_IsRefusedByTheComponentWithoutAKey_AndListedThroughItsEngine()
		{
			var component = new nsoftware.@async.CloudStorage.Backblazeb2();
			await Assert.ThrowsAsync<LicenseException>(() => component.UploadFile("bucket", "name", CancellationToken.None));

			B2Client b2 = await Authorized(standIn.KeyId, standIn.Key);
			string bucketId = await b2.CreateBucketAsync("async-bucket", "");
			b2.SetFileData(Encoding.ASCII.GetBytes("hello from the async engine"));
			string fileId = await b2.UploadFile(bucketId, "dir/hello.txt");
			Assert.False(string.IsNullOrEmpty(fileId));

			await b2.ListFilesAsync(bucketId);
			Assert.Equal(new[] { "dir/hello.txt/" + fileId + "/27" }, files.ToArray());
		}

		// the server's error answer is read into the engine's error: an unknown key is "unauthorized" (603)
		[Fact]
		public async Task Authorize_WithAWrongKey_IsUnauthorized()
		{
			B2Client b2 = NewEngine(standIn.KeyId, "wrong");
			MailException e = await Assert.ThrowsAsync<MailException>(() => b2.AuthorizeAsync());
			Assert.Equal(603, e.GetCode());
			Assert.Contains("Server Error [unauthorized]", e.GetMessage());
		}

		// B2's own settings through Config: MaxResults limits a listing; DownloadURL and DownloadAuthToken let an engine
		// without keys download by name
		[Fact]
		public async Task Config_HandlesB2Settings()
		{
			B2Client b2 = await Authorized(standIn.KeyId, standIn.Key);
			string bucketId = await b2.CreateBucketAsync("settings-bucket", "allPrivate");
			foreach (string name in new[] { "a.txt", "b.txt" })
			{
				b2.SetFileData(Encoding.ASCII.GetBytes("content of " + name));
				await b2.UploadFile(bucketId, name);
			}
			Assert.Equal("-1", await b2.ConfigAsync("MaxResults"));
			await b2.ConfigAsync("MaxResults=1");
			await b2.ListFilesAsync(bucketId);
			Assert.Single(files);
			Assert.Equal("b.txt", b2.GetFileMarker());
			string downloadUrl = await b2.ConfigAsync("DownloadURL");
			Assert.StartsWith("http://127.0.0.1:", downloadUrl);
			string token = await b2.GetDownloadAuthorizationAsync(bucketId, "b", 60);

			B2Client reader = NewEngine("", "");
			await reader.ConfigAsync("ProxyExceptionsList=127.0.0.1");
			await reader.ConfigAsync("DownloadURL=" + downloadUrl);
			await reader.ConfigAsync("DownloadAuthToken=" + token);
			Assert.Equal(token, await reader.ConfigAsync("DownloadAuthToken"));
			await reader.DownloadFileByNameAsync("settings-bucket", "b.txt");
			Assert.Equal("content of b.txt", Encoding.ASCII.GetString(reader.GetFileData()));
		}

		// SetUploadStream / SetDownloadStream: a caller's streams, wrapped by the component in a StreamAdapter
		[Fact]
		public async Task UploadsFromAndDownloadsToCallersStreams()
		{
			B2Client b2 = await Authorized(standIn.KeyId, standIn.Key);
			string bucketId = await b2.CreateBucketAsync("stream-bucket", "allPrivate");
			await b2.SetUploadStreamAsync(new StreamAdapter(new System.IO.MemoryStream(Encoding.ASCII.GetBytes("from a caller's stream"))));
			string fileId = await b2.UploadFile(bucketId, "s.txt");
			await b2.SetUploadStreamAsync(null);

			var target = new System.IO.MemoryStream();
			await b2.SetFileStreamAsync(new StreamAdapter(target));
			await b2.DownloadFileByIdAsync(fileId);
			Assert.Equal("from a caller's stream", Encoding.ASCII.GetString(target.ToArray()));
		}

		// a download's error answer goes to the engine's error, not to LocalFile or the caller's stream: a name that the
		// download authorization does not cover is "unauthorized" (603), a missing name is the server's error (600)
		[Fact]
		public async Task FailedDownload_GivesTheServersError_AndLeavesTheTargetAlone()
		{
			B2Client b2 = await Authorized(standIn.KeyId, standIn.Key);
			string bucketId = await b2.CreateBucketAsync("error-bucket", "allPrivate");
			b2.SetFileData(Encoding.ASCII.GetBytes("private content"));
			await b2.UploadFile(bucketId, "private/p.txt");
			B2Client reader = NewEngine("", "");
			await reader.ConfigAsync("ProxyExceptionsList=127.0.0.1");
			await reader.ConfigAsync("DownloadURL=" + await b2.ConfigAsync("DownloadURL"));
			await reader.ConfigAsync("DownloadAuthToken=" + await b2.GetDownloadAuthorizationAsync(bucketId, "public/", 60));
			string path = System.IO.Path.Combine(standIn.Folder, "p.out");
			System.IO.File.WriteAllText(path, "kept");
			((TransferEngine)reader).SetLocalFilePath(path);
			reader.SetOverwrite(true);
			MailException e = await Assert.ThrowsAsync<MailException>(() => reader.DownloadFileByNameAsync("error-bucket", "private/p.txt"));
			Assert.Equal("603 Server Error [unauthorized]: The download authorization does not cover private/p.txt.", e.GetCode() + " " + e.GetMessage());
			Assert.Equal("kept", System.IO.File.ReadAllText(path));

			var target = new System.IO.MemoryStream();
			await b2.SetFileStreamAsync(new StreamAdapter(target));
			e = await Assert.ThrowsAsync<MailException>(() => b2.DownloadFileByNameAsync("error-bucket", "private/missing.txt"));
			Assert.Equal(600, e.GetCode());
			Assert.Contains("File not present", e.GetMessage());
			Assert.Empty(target.ToArray());
		}

		// UsePlatformHTTPClient: the requests go through the platform's HttpWebRequest; both async components upload, list
		// and download to LocalFile and to a caller's stream through it, and an error answer is kept from the stream (B2 once
		// authorized: the platform client does not ask SSLServerAuthentication about the stand-in's certificate; the
		// Googledrive's engine against its stand-in)
		[Fact]
		public async Task PlatformHttpClient_UploadsListsAndDownloads()
		{
			string path = System.IO.Path.Combine(standIn.Folder, "platform.out");
			B2Client b2 = await Authorized(standIn.KeyId, standIn.Key);
			await b2.ConfigAsync("UsePlatformHTTPClient=true");
			string bucketId = await b2.CreateBucketAsync("platform-bucket", "allPrivate");
			b2.SetFileData(Encoding.ASCII.GetBytes("through the platform client"));
			string fileId = await b2.UploadFile(bucketId, "p.txt");
			await b2.ListFilesAsync(bucketId);
			Assert.Equal(new[] { "p.txt/" + fileId + "/27" }, files.ToArray());
			((TransferEngine)b2).SetLocalFilePath(path);
			await b2.DownloadFileByIdAsync(fileId);
			Assert.Equal("through the platform client", System.IO.File.ReadAllText(path));
			((TransferEngine)b2).SetLocalFilePath("");
			var target = new System.IO.MemoryStream();
			await b2.SetFileStreamAsync(new StreamAdapter(target));
			await b2.DownloadFileByIdAsync(fileId);
			Assert.Equal("through the platform client", Encoding.ASCII.GetString(target.ToArray()));
			target = new System.IO.MemoryStream();
			await b2.SetFileStreamAsync(new StreamAdapter(target));
			MailException missing = await Assert.ThrowsAsync<MailException>(() => b2.DownloadFileByNameAsync("platform-bucket", "missing.txt"));
			Assert.Equal("600 Server Error [not_found]: File not present: missing.txt", missing.GetCode() + " " + missing.GetMessage());
			Assert.Empty(target.ToArray());

			using (var server = new BackEnd.Tests.CloudStorage.Googledrive.DriveApisServer("GoogleDriveApi"))
			{
				var drive = new nsoftware.@async.CloudStorage.Googledrive();
				var listed = new List<string>();
				drive.OnResourceList += (sender, e) => listed.Add(e.Id + "/" + e.Name);
				var obj = (DriveFileService)typeof(nsoftware.@async.CloudStorage.Googledrive).GetField("obj", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(drive);
				await obj.ConfigureAsync("URL=" + server.BaseUrl);
				await obj.ConfigureAsync("UsePlatformHTTPClient=true");
				drive.Authorization = "Bearer " + server.Token;
				obj.SetFileBytes(Encoding.ASCII.GetBytes("through the platform client"));
				string id = await obj.CopyFileAsync("d.txt", "text/plain");
				obj.SetFileBytes(new byte[0]);
				await obj.ListResources();
				Assert.Contains(id + "/d.txt", listed);
				path = System.IO.Path.Combine(server.DataFolder, "platform.out");
				obj.SetLocalFilePath(path);
				await obj.DownloadResource(id, "");
				Assert.Equal("through the platform client", System.IO.File.ReadAllText(path));
				obj.SetLocalFilePath("");
				target = new System.IO.MemoryStream();
				await obj.SetFileStreamAsync(new StreamAdapter(target));
				await obj.DownloadResource(id, "");
				Assert.Equal("through the platform client", Encoding.ASCII.GetString(target.ToArray()));
			}
		}

		static byte[] Pattern(int length)
		{
			byte[] data = new byte[length];
			for (int i = 0; i < length; i++) data[i] = (byte)(i % 251 + 1);
			return data;
		}

		// a 1 MB file downloads whole, into FileData and into LocalFile
		[Fact]
		public async Task DownloadsALargeFileWhole()
		{
			B2Client b2 = await Authorized(standIn.KeyId, standIn.Key);
			string bucketId = await b2.CreateBucketAsync("large-bucket", "allPrivate");
			byte[] data = Pattern(1000000);
			b2.SetFileData(data);
			string fileId = await b2.UploadFile(bucketId, "big.bin");
			b2.SetFileData(new byte[0]);

			await b2.DownloadFileByIdAsync(fileId);
			Assert.Equal(data, b2.GetFileData());
			string path = System.IO.Path.Combine(standIn.Folder, "big.out");
			((TransferEngine)b2).SetLocalFilePath(path);
			await b2.DownloadFileByIdAsync(fileId);
			Assert.Equal(data, System.IO.File.ReadAllBytes(path));
		}

		// an Interrupt in the response's headers or in its body ends that download with 301, and the next call works
		[Fact]
		public async Task InterruptedDownload_LeavesTheNextCallWorking()
		{
			B2Client b2 = await Authorized(standIn.KeyId, standIn.Key);
			string bucketId = await b2.CreateBucketAsync("interrupt-bucket", "allPrivate");
			b2.SetFileData(Pattern(1000000));
			string fileId = await b2.UploadFile(bucketId, "i.bin");
			b2.SetFileData(new byte[0]);
			Action interrupt = () => b2.InterruptSessionAsync().GetAwaiter().GetResult();
			for (int phase = 0; phase < 2; phase++)
			{
				onHeader = phase == 0 ? interrupt : null;
				onTransfer = phase == 1 ? interrupt : null;
				MailException e = await Assert.ThrowsAsync<MailException>(() => b2.DownloadFileByIdAsync(fileId));
				Assert.Equal(301, e.GetCode());
				onHeader = onTransfer = null;
				files.Clear();
				await b2.ListFilesAsync(bucketId);
				Assert.Equal(new[] { "i.bin/" + fileId + "/1000000" }, files.ToArray());
			}
		}

		public void FireAppKeyList(string id, string name, string capabilities, string bucketId, string namePrefix, long expiration) { }
		public void FireBucketList(string id, string name, string bucketType, long revision) { }
		public void FireFileList(string id, string name, string bucketId, long size, string contentType, long uploadTimestamp, long partCount, string checksum, string action) { files.Add(name + "/" + id + "/" + size); }
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { }
		public void FireMetadataList(string name, string value, string resourceId, string resourceName) { }
		public void FirePartList(int partNumber, string fileId, long size, long uploadTimestamp, string checksum) { }
		public void FireEndTransfer(int direction) { }
		public void FireError(int errorCode, string description) { }
		public void FireHeader(string field, string value) { onHeader?.Invoke(); }
		public void FireLog(int logLevel, string message, string logType) { }
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { }
		public void FireStartTransfer(int direction) { }
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { onTransfer?.Invoke(); }
		public void FireSSLStatus(string message) { }
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			accept[0] = accept[0] || IsStandInCertificate(certEncoded);
		}

		// the async engine hands the certificate over PEM-encoded
		bool IsStandInCertificate(byte[] certEncoded)
		{
			byte[] der = new System.Security.Cryptography.X509Certificates.X509Certificate2(certEncoded).RawData;
			return StructuralComparisons.StructuralEqualityComparer.Equals(der, standIn.Certificate);
		}
	}
}
