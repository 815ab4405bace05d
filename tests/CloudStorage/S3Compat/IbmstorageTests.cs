using BackEnd.Tests.CloudStorage.S3;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.S3Compat
{
  // Ibmstorage's jobs on its engine IbmStorageBase.
  public class IbmstorageTests : S3CompatJobs
  {
    public IbmstorageTests(S3Server server) : base(server)
    {
    }

    protected override string DefaultObjectUrl { get { return "https://bkt.s3.us.cloud-object-storage.appdomain.cloud/a%20b/c.txt"; } }

    protected override string Prefix { get { return "ibm-"; } }

    // As Ibmstorage's constructor sets the engine up.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewDefaultEngine()
    {
      IbmStorageBase obj = new IbmStorageBase(sink, new object());
      obj.SetText("CloudStorage"); obj.SetTag("8669"); obj.SetAccessKey(""); obj.SetAccessPolicy(0); obj.SetBucket(""); obj.SetEncryptionAlgorithm(0); obj.SetFollowRedirects(0); obj.SetLocalFile(""); obj.SetOverwrite(false); obj.SetRegion("us"); obj.SetSecretKey(""); obj.SetSslProvider(0); obj.SetTimeout(60);
      return obj;
    }

    // Then Region (moto's), AccessKey, SecretKey, Config("URL=..."), UseVirtualHosting = false and Bucket.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngine(string bucket)
    {
      IbmStorageBase obj = (IbmStorageBase)NewDefaultEngine();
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
