using BackEnd.Tests.CloudStorage.S3;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.S3Compat
{
  // Linode's jobs on its engine LinodeStorageBase.
  public class LinodeTests : S3CompatJobs
  {
    public LinodeTests(S3Server server) : base(server)
    {
    }

    protected override string DefaultObjectUrl { get { return "https://bkt.us-east-1.linodeobjects.com/a%20b/c.txt"; } }

    protected override string Prefix { get { return "linode-"; } }

    // As Linode's constructor sets the engine up.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewDefaultEngine()
    {
      LinodeStorageBase obj = new LinodeStorageBase(sink, new object());
      obj.SetText("CloudStorage"); ((ProviderBase)obj).SetTag("8669"); obj.SetAccessKey(""); obj.SetAccessPolicy(0); obj.SetBucket(""); obj.SetEncryptionAlgorithm(0); obj.SetFollowRedirects(0); obj.SetLocalFile(""); obj.SetOverwrite(false); obj.SetRegion("us-east-1"); obj.SetSecretKey(""); obj.SetSslProvider(0); obj.SetTimeout(60);
      return obj;
    }

    // Then AccessKey, SecretKey, Config("URL=..."), UseVirtualHosting = false and Bucket.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngine(string bucket)
    {
      LinodeStorageBase obj = (LinodeStorageBase)NewDefaultEngine();
      obj.SetAccessKey(S3Server.AccessKey);
      obj.SetSecretKey(S3Server.SecretKey);
      obj.ApplyConfig("URL=" + server.Url);
      obj.SetUseVirtualHosting(false);
      obj.SetBucket(bucket);
      return obj;
    }
  }
}
