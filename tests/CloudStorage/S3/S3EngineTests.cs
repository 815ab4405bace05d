using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.S3
{
  // The Amazons3 component's jobs on its engine (ForwardingClient over EngineBase), set up as the component's
  // constructor and property setters set it up, against s3rver on 127.0.0.1 (moto_server).
  public class S3EngineTests : IClassFixture<S3Server>
  {
    private readonly S3Server server;

    public S3EngineTests(S3Server server)
    {
      this.server = server;
    }

    internal sealed class Sink : IAmazons3Events
    {
      public List<string> Buckets = new List<string>();
      public List<string> Objects = new List<string>();
      public List<string> Prefixes = new List<string>();
      public Dictionary<string, string> Metadata = new Dictionary<string, string>();
      public List<string> Fragments = new List<string>();
      public List<string> Progress = new List<string>();
      public List<string> Requests = new List<string>();
      public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { Fragments.Add(fragmentNumber + "/" + fragmentCount); }
      public void FirePartList(int partNumber, string objectName, string lastModified, long size, string eTag, string ownerId, string ownerName) { }
      public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) { Buckets.Add(bucketName); }
      public void FireMetadataList(string name, string value) { Metadata[name] = value; }
      public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string eTag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) { Objects.Add(objectName + ":" + size); }
      public void FirePrefixList(string bucketName, string prefix) { Prefixes.Add(prefix); }
      public void FireEndTransfer(int direction) { }
      public void FireError(int errorCode, string description) { }
      public void FireHeader(string field, string value) { Headers[field] = value; }
      public void FireLog(int logLevel, string message, string logType) { if (logType == "Request") Requests.Add(message); }
      public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { Progress.Add(direction + ":" + bytesTransferred + "/" + totalBytes + ":" + percentDone); }
      public void FireStartTransfer(int direction) { }
      public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
      public void FireSSLStatus(string message) { }
      public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
    }

    // As Amazons3's constructor, then AccessKey, SecretKey, Config("URL=...") and UseVirtualHosting = false.
    private ForwardingClient NewEngine(Sink sink, string bucket)
    {
      ForwardingClient obj = new ForwardingClient(sink, new object());
      obj.SetText("CloudStorage"); obj.SetTag("8669"); obj.SetAccessKey(""); obj.SetAccessPolicy(0); obj.SetBucket(""); obj.SetEncryptionAlgorithm(0); obj.SetFollowRedirects(0); obj.SetLocalFile(""); obj.SetOverwrite(false); obj.SetRegion("us-east-1"); obj.SetSecretKey(""); obj.SetSslProvider(0); obj.SetTimeout(60);
      obj.SetAccessKey(S3Server.AccessKey);
      obj.SetSecretKey(S3Server.SecretKey);
      obj.ApplyConfig("URL=" + server.Url);
      obj.SetUseVirtualHosting(false);
      obj.SetBucket(bucket);
      return obj;
    }

    private ForwardingClient NewBucket(Sink sink, string bucket)
    {
      ForwardingClient obj = NewEngine(sink, bucket);
      obj.CreateBucket();
      return obj;
    }

    private static void Put(ForwardingClient obj, string name, string text)
    {
      obj.SetObjectData(Encoding.UTF8.GetBytes(text));
      obj.CreateObject(name);
    }

    [Fact]
    public void CreatesTwoBucketsAndListsThem()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewEngine(sink, "first-bucket");
      obj.CreateBucket();
      obj.SetBucket("second-bucket");
      obj.CreateBucket();
      obj.ListBuckets();
      Assert.Contains("first-bucket", sink.Buckets);
      Assert.Contains("second-bucket", sink.Buckets);
      Assert.True(obj.GetBuckets().Count >= 2);
      Assert.True(obj.BucketExists());
    }

    [Fact]
    public void UploadsSmallAndMultipartObjectsAndListsThemByPrefix()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "upload-bucket");
      Put(obj, "docs/small.txt", "small object");
      string uploadId = obj.StartMultipartUpload("docs/big.bin");
      string[] parts = { new string('a', 5 * 1024 * 1024), new string('b', 5 * 1024 * 1024), "last part" };
      for (int i = 0; i < parts.Length; i++)
      {
        obj.SetObjectData(Encoding.UTF8.GetBytes(parts[i]));
        obj.UploadPart("docs/big.bin", i + 1, uploadId);
      }
      obj.CompleteMultipartUpload("docs/big.bin", uploadId);
      Put(obj, "other/skip.txt", "not listed");

      obj.SetObjectPrefix("docs/");
      obj.ListObjects();
      Assert.Equal(new[] { "docs/big.bin:" + (10 * 1024 * 1024 + 9), "docs/small.txt:12" }, sink.Objects.ToArray());
      Assert.Equal(2, obj.GetObjects().Count);
    }

    [Fact]
    public void DownloadsWholeObjectAndARange()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "download-bucket");
      Put(obj, "data.txt", "0123456789abcdef");
      string file = Path.Combine(Path.GetTempPath(), "s3-download-" + Guid.NewGuid().ToString("N"));
      try
      {
        obj.SetObjectData(null);
        obj.SetLocalFile(file);
        obj.GetObject("data.txt");
        Assert.Equal("0123456789abcdef", File.ReadAllText(file));
      }
      finally
      {
        File.Delete(file);
      }
      obj.SetLocalFile("");
      obj.SetRange("4-7");
      obj.GetObject("data.txt");
      Assert.Equal("4567", Encoding.UTF8.GetString(obj.GetObjectData()));
    }

    [Fact]
    public void CopiesAndDeletesAnObject()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "copy-bucket");
      NewBucket(new Sink(), "copy-target");
      Put(obj, "source.txt", "copied text");
      obj.CopyObject("source.txt", "copy-target", "copy.txt");
      obj.DeleteObject("source.txt");

      obj.ListObjects();
      Assert.Empty(sink.Objects);
      obj.SetBucket("copy-target");
      obj.GetObject("copy.txt");
      Assert.Equal("copied text", Encoding.UTF8.GetString(obj.GetObjectData()));
    }

    [Fact]
    public void SetsAndReadsMetadata()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "meta-bucket");
      obj.AddMetadata("owner", "backup");
      obj.AddMetadata("kind", "daily");
      obj.SetContentType("text/plain");
      Put(obj, "meta.txt", "with metadata");
      obj.GetMetadata().Clear();

      obj.GetObjectInfo("meta.txt");
      Assert.Equal("backup", sink.Metadata["owner"]);
      Assert.Equal("daily", sink.Metadata["kind"]);
      Assert.Equal(2, obj.GetMetadata().Count);
      Assert.Equal(new[] { "meta.txt:13" }, sink.Objects.ToArray());
    }

    [Fact]
    public void PresignedLinkIsAcceptedByTheServer()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "link-bucket");
      Put(obj, "shared file.txt", "shared by link");
      string link = obj.GetLink("shared file.txt", 300);
      Assert.Contains("X-Amz-Signature=", link);
      using (WebClient client = new WebClient())
      {
        Assert.Equal("shared by link", client.DownloadString(link));
      }
    }

    [Fact]
    public void MissingBucketEndsInTheServersErrorCodeAndMessage()
    {
      ForwardingClient obj = NewEngine(new Sink(), "no-such-bucket");
      MailProtocolException e = Assert.Throws<MailProtocolException>(() => obj.ListObjects());
      Assert.Equal(600, e.GetErrorCode());
      Assert.StartsWith("NoSuchBucket: The specified bucket does not exist", e.Message);
      Assert.False(obj.BucketExists());
    }

    private static ErrorBase Pair(string name, string value)
    {
      ErrorBase pair = new ErrorBase();
      pair.I(name);
      pair.V(value);
      return pair;
    }

    // AWS's published Signature Version 4 examples for S3 (GET Object with a Range header, and its presigned URL),
    // signed through RequestSigner. RequestSigner also signs the Date header it adds, so the header-signed request's
    // canonical form is AWS's example with its date line; the presigned URL's signature is AWS's own.
    [Fact]
    public void SignsAsAwsPublishedExamples()
    {
      ForwardingClient obj = new ForwardingClient(new Sink(), new object());
      obj.SetAccessKey("AKIAIOSFODNN7EXAMPLE");
      obj.SetSecretKey("wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY");
      obj.SetRegion("us-east-1");
      DateTime when = new DateTime(2013, 5, 24, 0, 0, 0, DateTimeKind.Utc);
      string empty = "e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855";
      ObjectList headers = new ObjectList();
      headers.Add(Pair("range", "bytes=0-9"));
      headers.Add(Pair("x-amz-content-sha256", empty));
      string auth = obj.SignRequest(false, "GET", "https://examplebucket.s3.amazonaws.com/test.txt", new ObjectList(), headers, empty, 0, when);
      Assert.Matches("^AWS4-HMAC-SHA256 Credential=AKIAIOSFODNN7EXAMPLE/20130524/us-east-1/s3/aws4_request,SignedHeaders=date;host;range;x-amz-content-sha256;x-amz-date,Signature=[0-9a-f]{64}$", auth);
      RequestSigner signer = new RequestSigner(new object());
      signer.SetCredentials("AKIAIOSFODNN7EXAMPLE", "wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY", "s3");
      signer.SetSigningEpoch(1369353600);
      headers = new ObjectList();
      headers.Add(Pair("range", "bytes=0-9"));
      headers.Add(Pair("x-amz-content-sha256", empty));
      TextBuffer3 direct = new TextBuffer3();
      signer.SignRequest(false, "GET", "us-east-1", "https://examplebucket.s3.amazonaws.com/test.txt", new ObjectList(), headers, empty, direct);
      Assert.Equal(auth, direct.T());
      Assert.Equal("GET\n/test.txt\n\ndate:Fri, 24 May 2013 00:00:00 GMT\nhost:examplebucket.s3.amazonaws.com\nrange:bytes=0-9\nx-amz-content-sha256:" + empty + "\nx-amz-date:20130524T000000Z\n\ndate;host;range;x-amz-content-sha256;x-amz-date\n" + empty, signer.GetCanonicalRequest());

      ObjectList query = new ObjectList();
      obj.SignRequest(true, "GET", "https://examplebucket.s3.amazonaws.com/test.txt", query, new ObjectList(), "UNSIGNED-PAYLOAD", 86400, when);
      Assert.Equal("aeeed9bbccd4d02ee5c0109b86d86835f995330da4c265957d157751f604d404", ((ErrorBase)query[query.Count - 1]).r());
      Assert.ThrowsAny<MailProtocolException>(() => obj.SignRequest(true, "GET", "https://examplebucket.s3.amazonaws.com/test.txt", new ObjectList(), new ObjectList(), "UNSIGNED-PAYLOAD", 604801, when));
    }

    [Fact]
    public void ListingPagesThroughTheObjectMarker()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "page-bucket");
      Put(obj, "a.txt", "a");
      Put(obj, "b.txt", "bb");
      Put(obj, "c/d.txt", "ddd");
      obj.AddQueryParam("max-keys", "1");
      obj.SetObjectDelimiter("/");
      int pages = 0;
      do
      {
        obj.ListObjects();
        pages++;
      }
      while (obj.GetObjectMarker().Length > 0 && pages < 10);
      Assert.True(pages > 1);
      Assert.Equal(new[] { "a.txt:1", "b.txt:2" }, sink.Objects.ToArray());
      Assert.Contains("c/", sink.Prefixes);
      Assert.Equal(2, obj.GetObjects().Count);
    }

    // As S3's constructor, then ServiceProvider, AccessKey, SecretKey and UseVirtualHosting.
    private static ListEventForwarder NewS3Engine(Sink sink, int provider)
    {
      ListEventForwarder obj = new ListEventForwarder(sink, new object());
      obj.SetText("CloudStorage"); ((ProviderBase)obj).SetTag("8669"); obj.SetAccessKey(""); obj.SetAccessPolicy(0); obj.SetBucket(""); obj.SetEncryptionAlgorithm(0); obj.SetFollowRedirects(0); obj.SetLocalFile(""); obj.SetOverwrite(false); obj.SetRegion("us-east-1"); obj.SetSecretKey(""); obj.SetSslProvider(0); obj.SetTimeout(60);
      obj.SetServiceProvider(provider);
      obj.SetAccessKey(S3Server.AccessKey);
      obj.SetSecretKey(S3Server.SecretKey);
      return obj;
    }

    [Fact]
    public void S3ComponentEngineRunsOnACustomProviderUrl()
    {
      Sink sink = new Sink();
      ListEventForwarder obj = NewS3Engine(sink, 255);
      obj.ApplyConfig("URL=" + server.Url);
      obj.SetUseVirtualHosting(false);
      obj.SetBucket("custom-provider-bucket");
      obj.CreateBucket();
      obj.SetObjectData(Encoding.UTF8.GetBytes("via S3"));
      obj.CreateObject("s3.txt");
      obj.ListObjects();
      obj.GetObject("s3.txt");
      Assert.Equal(new[] { "s3.txt:6" }, sink.Objects.ToArray());
      Assert.Equal("via S3", Encoding.UTF8.GetString(obj.GetObjectData()));
    }

    [Fact]
    public void ServiceProviderAndUrlStyleChooseTheRequestUrl()
    {
      ListEventForwarder obj = NewS3Engine(new Sink(), 0);
      TextBuffer url = new TextBuffer();
      obj.BuildRequestUrl("bkt", "a dir/k+1.txt", url);
      Assert.Equal("https://bkt.s3.amazonaws.com/a%20dir/k%2B1.txt", url.n());
      obj.SetRegion("eu-west-1");
      obj.SetUseVirtualHosting(false);
      obj.BuildRequestUrl("bkt", "k", url);
      Assert.Equal("https://s3.eu-west-1.amazonaws.com/bkt/k", url.n());
      obj.SetServiceProvider(3);
      obj.SetUseSsl(false);
      obj.BuildRequestUrl("bkt", "", url);
      Assert.Equal("http://s3.eu-west-1.wasabisys.com/bkt/", url.n());
      obj.SetServiceProvider(9);
      obj.SetUseVirtualHosting(true);
      obj.BuildRequestUrl("bkt", "k", url);
      Assert.Equal("http://bkt.eu-west-1.linodeobjects.com/k", url.n());
      obj.SetServiceProvider(255);
      Assert.Throws<MailProtocolException>(() => obj.BuildRequestUrl("bkt", "k", url));
      Assert.Throws<MailProtocolException>(() => obj.SetServiceProvider(13));
    }

    // Amazons3's own engine (its field obj): the methods its RTKCheck refuses without a runtime key run on it,
    // while the items are written and read through the component's list properties.
    private static ForwardingClient EngineOf(nsoftware.CloudStorage.Amazons3 s3)
    {
      return (ForwardingClient)typeof(nsoftware.CloudStorage.Amazons3).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s3);
    }

    [Fact]
    public void Component_SendsMetadataAddedToItsList_AndReadsTheListingThroughItsItems()
    {
      nsoftware.CloudStorage.Amazons3 s3 = new nsoftware.CloudStorage.Amazons3();
      s3.AccessKey = S3Server.AccessKey;
      s3.SecretKey = S3Server.SecretKey;
      s3.UseVirtualHosting = false;
      s3.Bucket = "component-bucket";
      ForwardingClient obj = EngineOf(s3);
      obj.ApplyConfig("URL=" + server.Url);                       // Config("URL=...")
      obj.CreateBucket();                                                     // CreateBucket
      s3.Metadata.Add(new nsoftware.CloudStorage.S3Metadata("owner", "backup"));
      ((nsoftware.CloudStorage.S3Metadata)s3.Metadata[0].Clone()).Value = "other";  // a clone is a copy: the listed item is sent
      s3.ObjectData = "with metadata";
      obj.CreateObject("meta.txt");                                           // CreateObject
      s3.Metadata.Clear();

      obj.GetObjectInfo("meta.txt");                                           // GetObjectInfo
      Assert.Equal("owner=backup", s3.Metadata[0].Name + "=" + s3.Metadata[0].Value);
      obj.ListObjects();                                                     // ListObjects
      Assert.Equal("meta.txt", s3.Objects[0].ObjectName);
      Assert.Equal(13L, s3.Objects[0].Size);
      obj.ListBuckets();                                                     // ListBuckets
      Assert.Contains(s3.Buckets, b => b.BucketName == "component-bucket");
    }

    // Upload and download progress: the Progress events of a PUT and of a GET run from 0 to 100 over the object's bytes.
    [Fact]
    public void ProgressEventsFollowAnUploadAndADownload()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "progress-bucket");
      byte[] data = new byte[3 * 1024 * 1024 + 5];
      new Random(7).NextBytes(data);
      obj.SetObjectData(data);
      obj.CreateObject("progress.bin");
      Assert.Equal("0:0/" + data.Length + ":0", sink.Progress[0]);
      Assert.Equal("0:" + data.Length + "/" + data.Length + ":100", sink.Progress[sink.Progress.Count - 1]);
      sink.Progress.Clear();
      obj.SetObjectData(null);
      obj.GetObject("progress.bin");
      Assert.Equal("1:0/" + data.Length + ":0", sink.Progress[0]);
      Assert.Equal("1:" + data.Length + "/" + data.Length + ":100", sink.Progress[sink.Progress.Count - 1]);
      Assert.Equal(data, obj.GetObjectData());
    }

    // The base settings SessionToken, StorageClass and UseServerSideEncryption are kept and sent: the token signed in
    // x-amz-security-token, the class and AES256 encryption stored with the object (moto answers them on HEAD).
    [Fact]
    public void SessionTokenStorageClassAndServerSideEncryptionAreSent()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "settings-bucket");
      obj.ApplyConfig("SessionToken=FQoGZXIvYXdzEXAMPLETOKEN");
      obj.ApplyConfig("StorageClass=STANDARD_IA");
      obj.ApplyConfig("UseServerSideEncryption=true");
      Assert.Equal("FQoGZXIvYXdzEXAMPLETOKEN", obj.ApplyConfig("SessionToken"));
      Assert.Equal("STANDARD_IA", obj.ApplyConfig("StorageClass"));
      Assert.Equal("True", obj.ApplyConfig("UseServerSideEncryption"));
      Put(obj, "kept.txt", "stored in a class");
      Assert.Contains("x-amz-security-token: FQoGZXIvYXdzEXAMPLETOKEN", sink.Requests[sink.Requests.Count - 1]);
      Assert.Matches("SignedHeaders=[^,]*x-amz-security-token", sink.Requests[sink.Requests.Count - 1]);
      obj.GetObjectInfo("kept.txt");
      Assert.Equal("STANDARD_IA", sink.Headers["x-amz-storage-class"]);
      Assert.Equal("AES256", sink.Headers["x-amz-server-side-encryption"]);
    }

    // Over SimpleUploadLimit CreateObject uploads FragmentSize parts (FragmentComplete after each) and completes the
    // multipart upload; at or under it, one PUT.
    [Fact]
    public void AnUploadOverTheSimpleUploadLimitGoesInParts()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "limit-bucket");
      Assert.Equal("268435456", obj.ApplyConfig("SimpleUploadLimit"));
      obj.ApplyConfig("SimpleUploadLimit=" + (5 * 1024 * 1024));
      obj.ApplyConfig("FragmentSize=" + (5 * 1024 * 1024));
      byte[] data = new byte[10 * 1024 * 1024 + 1000];
      new Random(3).NextBytes(data);
      string file = Path.Combine(Path.GetTempPath(), "s3-parts-" + Guid.NewGuid().ToString("N"));
      File.WriteAllBytes(file, data);
      try
      {
        obj.SetLocalFile(file);
        obj.CreateObject("parts.bin");
      }
      finally
      {
        File.Delete(file);
      }
      Assert.Equal(new[] { "1/3", "2/3", "3/3" }, sink.Fragments.ToArray());
      Assert.Equal(3, sink.Requests.FindAll(r => r.StartsWith("PUT ") && r.Contains("partNumber=")).Count);
      obj.SetLocalFile("");
      obj.GetObject("parts.bin");
      Assert.Equal(data, obj.GetObjectData());
      Assert.EndsWith("-3\"", sink.Headers["ETag"]);

      sink.Requests.Clear();
      obj.SetObjectData(new byte[5 * 1024 * 1024]);
      obj.CreateObject("one.bin");
      Assert.Single(sink.Requests);
      Assert.Equal(new[] { "1/3", "2/3", "3/3" }, sink.Fragments.ToArray());
    }

    // CreateObject with a LocalFile that does not exist ends in 611 before any request.
    [Fact]
    public void CreateObjectOfAMissingLocalFileEndsIn611()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "missing-file-bucket");
      string file = Path.Combine(Path.GetTempPath(), "s3-missing-" + Guid.NewGuid().ToString("N"));
      obj.SetLocalFile(file);
      sink.Requests.Clear();
      MailProtocolException e = Assert.Throws<MailProtocolException>(() => obj.CreateObject("missing.txt"));
      Assert.Equal(611, e.GetErrorCode());
      Assert.Equal("Cannot open file \"" + file + "\" for reading.", e.Message);
      Assert.Empty(sink.Requests);
    }

    // With EncryptionPassword the object is stored encrypted (the server never holds the plain text) and comes back
    // decrypted into ObjectData and into LocalFile; over SimpleUploadLimit the encrypted data goes in parts.
    [Fact]
    public void EncryptionPasswordEncryptsUploadsAndDecryptsDownloads()
    {
      Sink sink = new Sink();
      ForwardingClient obj = NewBucket(sink, "crypt-bucket");
      obj.SetEncryptionPassword("a secret password");
      byte[] plain = Encoding.UTF8.GetBytes("the plain text of a backup, which the server must not hold");
      obj.SetObjectData(plain);
      obj.CreateObject("secret.txt");
      obj.ApplyConfig("SimpleUploadLimit=" + (5 * 1024 * 1024));
      obj.ApplyConfig("FragmentSize=" + (5 * 1024 * 1024));
      byte[] big = new byte[6 * 1024 * 1024];
      new Random(5).NextBytes(big);
      obj.SetObjectData(big);
      obj.CreateObject("big-secret.bin");
      Assert.Equal(new[] { "1/2", "2/2" }, sink.Fragments.ToArray());

      ForwardingClient plainEngine = NewEngine(new Sink(), "crypt-bucket");
      plainEngine.GetObject("secret.txt");
      byte[] stored = plainEngine.GetObjectData();
      Assert.Equal(0, stored.Length % 16);
      Assert.True(stored.Length > plain.Length);
      Assert.DoesNotContain("plain text", Encoding.UTF8.GetString(stored));

      obj.SetObjectData(null);
      obj.GetObject("secret.txt");
      Assert.Equal(plain, obj.GetObjectData());
      obj.GetObject("big-secret.bin");
      Assert.Equal(big, obj.GetObjectData());
      string file = Path.Combine(Path.GetTempPath(), "s3-decrypted-" + Guid.NewGuid().ToString("N"));
      try
      {
        obj.SetLocalFile(file);
        obj.GetObject("secret.txt");
        Assert.Equal(plain, File.ReadAllBytes(file));
      }
      finally
      {
        File.Delete(file);
      }
    }
  }
}
