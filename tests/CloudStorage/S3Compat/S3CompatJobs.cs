using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BackEnd.Tests.CloudStorage.S3;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.S3Compat
{
  // The jobs of the S3-compatible components (Wasabi, Linode, Digitalocean, Ibmstorage, Googlestorage), each on its
  // own engine over EngineBase, set up as the component's constructor and property setters set it up and pointed
  // at moto_server (S3Server) by the component's Config("URL=..."). Each component's test class names its engine
  // and the engine calls its public methods make (the short names, or the full names FullNameJobs uses).
  public abstract class S3CompatJobs : IClassFixture<S3Server>
  {
    protected readonly S3Server server;
    internal readonly Sink sink = new Sink();

    protected S3CompatJobs(S3Server server)
    {
      this.server = server;
    }

    // Each test class's buckets start with its own prefix.
    protected abstract string Prefix { get; }

    // A new engine as the component's constructor sets it up, then AccessKey, SecretKey, Config("URL=..."),
    // UseVirtualHosting = false and Bucket.
    internal abstract EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngine(string bucket);

    protected virtual bool HasMultipart { get { return true; } }

    // A new engine set up as the component's constructor sets it up (its default region and provider).
    internal abstract EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewDefaultEngine();

    // The URL of bucket "bkt", object "a b/c.txt" at the component's own service endpoint for its default region.
    protected abstract string DefaultObjectUrl { get; }

    // The component's public methods, as they call the engine.
    internal virtual void CreateBucket(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj) { obj.CreateBucket(); }
    internal virtual void ListBuckets(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj) { obj.ListBuckets(); }
    internal virtual void SetObjectData(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, byte[] data) { obj.SetObjectData(data); }
    internal virtual byte[] GetObjectData(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj) { return obj.GetObjectData(); }
    internal virtual void CreateObject(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { obj.CreateObject(name); }
    internal virtual string StartMultipartUpload(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { return obj.StartMultipartUpload(name); }
    internal virtual void UploadPart(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name, int number, string uploadId) { obj.UploadPart(name, number, uploadId); }
    internal virtual void CompleteMultipartUpload(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name, string uploadId) { obj.CompleteMultipartUpload(name, uploadId); }
    internal virtual void SetObjectPrefix(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string prefix) { obj.SetObjectPrefix(prefix); }
    internal virtual void ListObjects(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj) { obj.ListObjects(); }
    internal virtual void SetLocalFile(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string file) { obj.SetLocalFile(file); }
    internal virtual void GetObject(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { obj.GetObject(name); }
    internal virtual void CopyObject(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string src, string destBucket, string dest) { obj.CopyObject(src, destBucket, dest); }
    internal virtual void DeleteObject(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { obj.DeleteObject(name); }
    internal virtual void AddMetadata(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name, string value) { obj.AddMetadata(name, value); }
    internal virtual void GetObjectInfo(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { obj.GetObjectInfo(name); }

    internal EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewBucket(string bucket)
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewEngine(Prefix + bucket);
      CreateBucket(obj);
      return obj;
    }

    internal void Put(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name, string text)
    {
      SetObjectData(obj, Encoding.UTF8.GetBytes(text));
      CreateObject(obj, name);
    }

    [Fact]
    public void CreatesABucket()
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewBucket("created");
      ListBuckets(obj);
      Assert.Contains(Prefix + "created", sink.Buckets);
    }

    [Fact]
    public void UploadsAnObjectAndAMultipartObject()
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewBucket("upload");
      Put(obj, "small.txt", "small object");
      long expected = 12;
      if (HasMultipart)
      {
        string uploadId = StartMultipartUpload(obj, "big.bin");
        SetObjectData(obj, new byte[5 * 1024 * 1024]);
        UploadPart(obj, "big.bin", 1, uploadId);
        SetObjectData(obj, Encoding.UTF8.GetBytes("last part"));
        UploadPart(obj, "big.bin", 2, uploadId);
        CompleteMultipartUpload(obj, "big.bin", uploadId);
        expected = 5 * 1024 * 1024 + 9;
      }
      else
      {
        Put(obj, "big.bin", "not multipart");
        expected = 13;
      }
      ListObjects(obj);
      Assert.Equal(new[] { "big.bin:" + expected, "small.txt:12" }, sink.Objects.ToArray());
    }

    [Fact]
    public void ListsObjectsByPrefix()
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewBucket("list");
      Put(obj, "docs/a.txt", "a");
      Put(obj, "docs/b.txt", "bb");
      Put(obj, "other/c.txt", "ccc");
      SetObjectPrefix(obj, "docs/");
      ListObjects(obj);
      Assert.Equal(new[] { "docs/a.txt:1", "docs/b.txt:2" }, sink.Objects.ToArray());
    }

    [Fact]
    public void DownloadsAnObjectToAFile()
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewBucket("download");
      Put(obj, "data.txt", "0123456789abcdef");
      string file = Path.Combine(Path.GetTempPath(), "s3compat-" + Guid.NewGuid().ToString("N"));
      try
      {
        SetObjectData(obj, null);
        SetLocalFile(obj, file);
        GetObject(obj, "data.txt");
        Assert.Equal("0123456789abcdef", File.ReadAllText(file));
      }
      finally
      {
        File.Delete(file);
      }
    }

    [Fact]
    public void CopiesAnObjectToAnotherBucket()
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewBucket("copy-source");
      NewBucket("copy-target");
      Put(obj, "source.txt", "copied text");
      CopyObject(obj, "source.txt", Prefix + "copy-target", "copy.txt");
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> target = NewEngine(Prefix + "copy-target");
      GetObject(target, "copy.txt");
      Assert.Equal("copied text", Encoding.UTF8.GetString(GetObjectData(target)));
    }

    [Fact]
    public void DeletesAnObject()
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewBucket("delete");
      Put(obj, "gone.txt", "deleted");
      Put(obj, "kept.txt", "kept");
      DeleteObject(obj, "gone.txt");
      ListObjects(obj);
      Assert.Equal(new[] { "kept.txt:4" }, sink.Objects.ToArray());
    }

    [Fact]
    public void ReadsMetadata()
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewBucket("meta");
      AddMetadata(obj, "owner", "backup");
      Put(obj, "meta.txt", "with metadata");
      GetObjectInfo(NewEngineFor(obj), "meta.txt");
      Assert.Equal("backup", sink.Metadata["owner"]);
      Assert.Equal(new[] { "meta.txt:13" }, sink.Objects.ToArray());
    }

    private EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngineFor(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj)
    {
      return NewEngine(obj.GetBucket());
    }

    [Fact]
    public void BuildsTheServiceEndpointOfItsDefaultRegionUnlessTheUrlSettingIsSet()
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewDefaultEngine();
      TextBuffer url = new TextBuffer();
      obj.BuildRequestUrl("bkt", "a b/c.txt", url);
      Assert.Equal(DefaultObjectUrl, url.n());
      obj.ApplyConfig("URL=" + server.Url);
      obj.BuildRequestUrl("bkt", "a b/c.txt", url);
      Assert.Equal(server.Url.Replace("http://", "http://bkt.") + "/a%20b/c.txt", url.n());
    }

    [Fact]
    public void MissingBucketEndsInTheEnginesError()
    {
      EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj = NewEngine(Prefix + "missing");
      MailProtocolException e = Assert.Throws<MailProtocolException>(() => ListObjects(obj));
      Assert.Equal(600, e.GetErrorCode());
      Assert.StartsWith("NoSuchBucket:", e.Message);
    }
  }

  // Wasabi and Googlestorage call their engines by the full names.
  public abstract class FullNameJobs : S3CompatJobs
  {
    protected FullNameJobs(S3Server server) : base(server)
    {
    }

    internal override void CreateBucket(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj) { obj.CreateBucket(); }
    internal override void ListBuckets(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj) { obj.ListBuckets(); }
    internal override void SetObjectData(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, byte[] data) { obj.SetObjectData(data); }
    internal override byte[] GetObjectData(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj) { return obj.GetObjectData(); }
    internal override void CreateObject(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { obj.CreateObject(name); }
    internal override string StartMultipartUpload(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { return obj.StartMultipartUpload(name); }
    internal override void UploadPart(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name, int number, string uploadId) { obj.UploadPart(name, number, uploadId); }
    internal override void CompleteMultipartUpload(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name, string uploadId) { obj.CompleteMultipartUpload(name, uploadId); }
    internal override void SetObjectPrefix(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string prefix) { obj.SetObjectPrefix(prefix); }
    internal override void ListObjects(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj) { obj.ListObjects(); }
    internal override void SetLocalFile(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string file) { obj.SetLocalFile(file); }
    internal override void GetObject(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { obj.GetObject(name); }
    internal override void DeleteObject(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { obj.DeleteObject(name); }
    internal override void AddMetadata(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name, string value) { obj.AddMetadata(name, value); }
    internal override void GetObjectInfo(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string name) { obj.GetObjectInfo(name); }
  }

  // The component the engine reports to: every S3-compatible component's event interface.
  internal sealed class Sink : IWasabiEvents, IStorageComponent, IDigitaloceanEvents, IIbmstorageEvents, IGooglestorageEvents
  {
    public List<string> Buckets = new List<string>();
    public List<string> Objects = new List<string>();
    public Dictionary<string, string> Metadata = new Dictionary<string, string>();
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { }
    public void FirePartList(int partNumber, string objectName, string lastModified, long size, string eTag, string ownerId, string ownerName) { }
    public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) { Buckets.Add(bucketName); }
    public void FireMetadataList(string name, string value) { Metadata[name] = value; }
    public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string eTag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) { Objects.Add(objectName + ":" + size); }
    public void FirePrefixList(string bucketName, string prefix) { }
    public void FireEndTransfer(int direction) { }
    public void FireError(int errorCode, string description) { }
    public void FireHeader(string field, string value) { }
    public void FireLog(int logLevel, string message, string logType) { }
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { }
    public void FireStartTransfer(int direction) { }
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
    public void FireSSLStatus(string message) { }
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
  }
}
