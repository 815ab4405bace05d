using System.Text;
using BackEnd.Tests.CloudStorage.Hadoopdfs;
using BackEnd.Tests.CloudStorage.S3;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.S3Compat
{
  // Wasabi's jobs on its engine S3ComplianceBase.
  public class WasabiTests : FullNameJobs
  {
    public WasabiTests(S3Server server) : base(server)
    {
    }

    protected override string DefaultObjectUrl { get { return "https://bkt.s3.us-east-1.wasabisys.com/a%20b/c.txt"; } }

    protected override string Prefix { get { return "wasabi-"; } }

    // As Wasabi's constructor sets the engine up.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewDefaultEngine()
    {
      S3ComplianceBase m_obj = new S3ComplianceBase(sink, new object());
      m_obj.SetText("CloudStorage"); m_obj.SetTag("8669"); m_obj.SetAccessKey(""); m_obj.SetAccessPolicy(0); m_obj.SetBucket(""); m_obj.SetEncryptionAlgorithm(0); m_obj.SetFollowRedirects(0); m_obj.SetLocalFile(""); m_obj.SetOverwrite(false); m_obj.SetRegion("us-east-1"); m_obj.SetSecretKey(""); m_obj.SetSslProvider(0); m_obj.SetTimeout(60);
      return m_obj;
    }

    // Then AccessKey, SecretKey, Config("URL=..."), UseVirtualHosting = false and Bucket.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngine(string bucket)
    {
      S3ComplianceBase m_obj = (S3ComplianceBase)NewDefaultEngine();
      m_obj.SetAccessKey(S3Server.AccessKey);
      m_obj.SetSecretKey(S3Server.SecretKey);
      m_obj.ApplyConfig("URL=" + server.Url);
      m_obj.SetUseVirtualHosting(false);
      m_obj.SetBucket(bucket);
      return m_obj;
    }

    // Wasabi's own requests (compliance, rename, compose) against the Wasabi stand-in (stubs/cloud-apis WasabiApi),
    // which Config("URL=...") points the engine at.
    private S3ComplianceBase NewWasabiEngine(CloudApisServer wasabi, string bucket)
    {
      S3ComplianceBase m_obj = (S3ComplianceBase)NewEngine(bucket);
      m_obj.ApplyConfig("URL=" + wasabi.BaseUrl);
      m_obj.CreateBucket();
      return m_obj;
    }

    // UpdateCompliance and GetCompliance with the compliance settings set and read through the component's
    // BucketCompliance and ObjectCompliance properties (IsLocked and Hash are filled from the server's answer).
    [Fact]
    public void UpdatesAndGetsBucketAndObjectCompliance()
    {
      using (CloudApisServer wasabi = new CloudApisServer("WasabiApi"))
      {
        S3ComplianceBase m_obj = NewWasabiEngine(wasabi, "compliance");
        nsoftware.CloudStorage.WasabiBucketCompliance bucket = new nsoftware.CloudStorage.WasabiBucketCompliance(m_obj.GetBucketCompliance());   // BucketCompliance
        bucket.Status = "enabled";
        bucket.RetentionDays = 30;
        bucket.ConditionalHold = "false";
        bucket.DeleteAfterRetention = "true";
        m_obj.WriteCompliance("");
        m_obj.SetObjectData(Encoding.UTF8.GetBytes("kept"));
        m_obj.CreateObject("held.txt");
        nsoftware.CloudStorage.WasabiObjectCompliance item = new nsoftware.CloudStorage.WasabiObjectCompliance(m_obj.GetObjectCompliance());   // ObjectCompliance
        item.LegalHold = "true";
        item.RetentionTime = "2030-01-01T00:00:00Z";
        m_obj.WriteCompliance("held.txt");

        S3ComplianceBase other = (S3ComplianceBase)NewEngine("compliance");
        other.ApplyConfig("URL=" + wasabi.BaseUrl);
        other.ParseCompliance("");
        bucket = new nsoftware.CloudStorage.WasabiBucketCompliance(other.GetBucketCompliance());
        Assert.Equal("enabled", bucket.Status);
        Assert.Equal(30, bucket.RetentionDays);
        Assert.Equal("true", bucket.DeleteAfterRetention);
        Assert.Equal("false", bucket.IsLocked);
        other.ParseCompliance("held.txt");
        item = new nsoftware.CloudStorage.WasabiObjectCompliance(other.GetObjectCompliance());
        Assert.Equal("true", item.LegalHold);
        Assert.Equal("2030-01-01T00:00:00Z", item.RetentionTime);
        Assert.Equal("79f076abdd19a752db7267bfff2f9022161d120dea919fdaca2ffdfc24ca8c96", item.Hash);   // SHA-256 of "kept"
      }
    }

    [Fact]
    public void RenamesAnObjectAndKeepsAnExistingTargetWhenOverwriteOnRenameIsOff()
    {
      using (CloudApisServer wasabi = new CloudApisServer("WasabiApi"))
      {
        S3ComplianceBase m_obj = NewWasabiEngine(wasabi, "rename");
        Put(m_obj, "old.txt", "renamed");
        Put(m_obj, "taken.txt", "kept");
        m_obj.CopyObjectWithoutPrefix("old.txt", "new.txt");
        m_obj.GetObject("new.txt");
        Assert.Equal("renamed", Encoding.UTF8.GetString(m_obj.GetObjectData()));
        Assert.Throws<MailProtocolException>(() => m_obj.GetObject("old.txt"));

        m_obj.ApplyConfig("OverwriteOnRename=false");
        MailProtocolException e = Assert.Throws<MailProtocolException>(() => m_obj.CopyObjectWithoutPrefix("new.txt", "taken.txt"));
        Assert.StartsWith("ObjectExists:", e.Message);
        m_obj.GetObject("taken.txt");
        Assert.Equal("kept", Encoding.UTF8.GetString(m_obj.GetObjectData()));
      }
    }

    // RenameBucket after another request (here GetBucketCompliance's GET ?compliance) sends its own MOVE of the
    // bucket, without the earlier request's query.
    [Fact]
    public void RenamesABucketAfterAnotherRequest()
    {
      using (CloudApisServer wasabi = new CloudApisServer("WasabiApi"))
      {
        S3ComplianceBase m_obj = NewWasabiEngine(wasabi, "before-rename");
        Put(m_obj, "inside.txt", "moved with its bucket");
        m_obj.ParseCompliance("");
        m_obj.CopyObject("before-rename", "after-rename");
        m_obj.SetBucket("after-rename");
        m_obj.GetObject("inside.txt");
        Assert.Equal("moved with its bucket", Encoding.UTF8.GetString(m_obj.GetObjectData()));
        m_obj.SetBucket("before-rename");
        Assert.StartsWith("NoSuchBucket:", Assert.Throws<MailProtocolException>(() => m_obj.GetObject("inside.txt")).Message);
      }
    }

    [Fact]
    public void ComposesAnObjectFromTheObjectsInParts()
    {
      using (CloudApisServer wasabi = new CloudApisServer("WasabiApi"))
      {
        S3ComplianceBase m_obj = NewWasabiEngine(wasabi, "compose");
        Put(m_obj, "part-b", "world");
        Put(m_obj, "part-a", "hello ");
        foreach (string[] item in new[] { new[] { "2", "part-b" }, new[] { "1", "part-a" } })
        {
          ObjectArgs part = new ObjectArgs();
          part.SetPartNumber(int.Parse(item[0]));
          part.SetObjectName(item[1]);
          m_obj.GetParts().Add(part);
        }
        m_obj.ComposeObjects("whole.txt");
        m_obj.GetObject("whole.txt");
        Assert.Equal("hello world", Encoding.UTF8.GetString(m_obj.GetObjectData()));
      }
    }
  }
}
