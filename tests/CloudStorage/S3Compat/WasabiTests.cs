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

    protected override string Prefix { get { return "wasabi-"; } }

    // As Wasabi's constructor, then AccessKey, SecretKey, Config("URL=..."), UseVirtualHosting = false and Bucket.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngine(string bucket)
    {
      S3ComplianceBase m_obj = new S3ComplianceBase(sink, new object());
      m_obj.SetText("CloudStorage"); m_obj.SetTag("8669"); m_obj.SetAccessKey(""); m_obj.SetAccessPolicy(0); m_obj.SetBucket(""); m_obj.SetEncryptionAlgorithm(0); m_obj.SetFollowRedirects(0); m_obj.SetLocalFile(""); m_obj.SetOverwrite(false); m_obj.SetRegion("us-east-1"); m_obj.SetSecretKey(""); m_obj.SetSslProvider(0); m_obj.SetTimeout(60);
      m_obj.SetAccessKey(S3Server.AccessKey);
      m_obj.SetSecretKey(S3Server.SecretKey);
      m_obj.ApplyConfig("URL=" + server.Url);
      m_obj.SetUseVirtualHosting(false);
      m_obj.SetBucket(bucket);
      return m_obj;
    }
  }
}
