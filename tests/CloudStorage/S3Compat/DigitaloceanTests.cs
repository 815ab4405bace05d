using BackEnd.Tests.CloudStorage.S3;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.S3Compat
{
  // Digitalocean's jobs on its engine WasabiFileSystem.
  public class DigitaloceanTests : S3CompatJobs
  {
    public DigitaloceanTests(S3Server server) : base(server)
    {
    }

    protected override string DefaultObjectUrl { get { return "https://bkt.nyc3.digitaloceanspaces.com/a%20b/c.txt"; } }

    protected override string Prefix { get { return "do-"; } }

    // As Digitalocean's constructor sets the engine up.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewDefaultEngine()
    {
      WasabiFileSystem obj = new WasabiFileSystem(sink, new object());
      obj.SetText("CloudStorage"); ((ProviderBase)obj).SetTag("8669"); obj.SetAccessKey(""); obj.SetAccessPolicy(0); obj.SetBucket(""); obj.SetEncryptionAlgorithm(0); obj.SetFollowRedirects(0); obj.SetLocalFile(""); obj.SetOverwrite(false); obj.SetRegion("nyc3"); obj.SetSecretKey(""); obj.SetSslProvider(0); obj.SetTimeout(60);
      return obj;
    }

    // Then Region (moto's), AccessKey, SecretKey, Config("URL=..."), UseVirtualHosting = false and Bucket.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngine(string bucket)
    {
      WasabiFileSystem obj = (WasabiFileSystem)NewDefaultEngine();
      obj.SetRegion("us-east-1"); // moto_server takes the region of the signature as the bucket's, and knows only AWS regions
      obj.SetAccessKey(S3Server.AccessKey);
      obj.SetSecretKey(S3Server.SecretKey);
      obj.ApplyConfig("URL=" + server.Url);
      obj.SetUseVirtualHosting(false);
      obj.SetBucket(bucket);
      return obj;
    }
  }
}
