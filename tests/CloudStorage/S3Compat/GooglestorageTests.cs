using BackEnd.Tests.CloudStorage.S3;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.S3Compat
{
  // Googlestorage's jobs on its engine S3ClientBase (Googlestorage has no multipart methods).
  public class GooglestorageTests : FullNameJobs
  {
    public GooglestorageTests(S3Server server) : base(server)
    {
    }

    protected override string Prefix { get { return "google-"; } }

    protected override bool HasMultipart { get { return false; } }

    // As Googlestorage's constructor, then Region (moto's), Config("AccessKey=..."), Config("SecretKey=...")
    // (the HMAC keys), Config("URL=..."), UseVirtualHosting = false and Bucket.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngine(string bucket)
    {
      S3ClientBase obj = new S3ClientBase(sink, new object());
      obj.SetText("CloudStorage"); ((ProviderBase)obj).SetTag("8669"); obj.SetAccessPolicy(0); obj.SetAccessToken(""); obj.SetBucket(""); obj.SetEncryptionAlgorithm(0); obj.SetFollowRedirects(0); obj.SetLocalFile(""); obj.SetOverwrite(false); obj.SetProjectId(""); obj.SetRegion("us"); obj.SetSSLProvider(0); obj.SetTimeout(60);
      obj.SetRegion("us-east-1"); // moto_server takes the region of the signature as the bucket's, and knows only AWS regions
      obj.ApplyConfig("AccessKey=" + S3Server.AccessKey);
      obj.ApplyConfig("SecretKey=" + S3Server.SecretKey);
      obj.ApplyConfig("URL=" + server.Url);
      obj.SetUseVirtualHosting(false);
      obj.SetBucket(bucket);
      return obj;
    }

    internal override void CopyObject(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string src, string destBucket, string dest) { obj.CopyObjectTo(src, destBucket, dest); }
  }
}
