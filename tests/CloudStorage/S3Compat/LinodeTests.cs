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
      obj.SetText("CloudStorage"); ((ProviderBase)obj).SetTag("8669"); obj.P(""); obj.f(0); obj.r(""); obj.hw(0); obj.HN(0); obj.hz(""); obj.MO(false); obj.fK("us-east-1"); obj.fa(""); obj.aE(0); obj.Kv(60);
      return obj;
    }

    // Then AccessKey, SecretKey, Config("URL=..."), UseVirtualHosting = false and Bucket.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngine(string bucket)
    {
      LinodeStorageBase obj = (LinodeStorageBase)NewDefaultEngine();
      obj.P(S3Server.AccessKey);
      obj.fa(S3Server.SecretKey);
      obj.ApplyConfig("URL=" + server.Url);
      obj.fe(false);
      obj.r(bucket);
      return obj;
    }
  }
}
