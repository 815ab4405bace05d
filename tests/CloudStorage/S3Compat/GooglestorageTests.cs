using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BackEnd.Tests.CloudStorage.Hadoopdfs;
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

    protected override string DefaultObjectUrl { get { return "https://bkt.storage.googleapis.com/a%20b/c.txt"; } }

    protected override string Prefix { get { return "google-"; } }

    protected override bool HasMultipart { get { return false; } }

    // As Googlestorage's constructor sets the engine up.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewDefaultEngine()
    {
      S3ClientBase obj = new S3ClientBase(sink, new object());
      obj.SetText("CloudStorage"); ((ProviderBase)obj).SetTag("8669"); obj.SetAccessPolicy(0); obj.SetAccessToken(""); obj.SetBucket(""); obj.SetEncryptionAlgorithm(0); obj.SetFollowRedirects(0); obj.SetLocalFile(""); obj.SetOverwrite(false); obj.SetProjectId(""); obj.SetRegion("us"); obj.SetSSLProvider(0); obj.SetTimeout(60);
      return obj;
    }

    // Then Region (moto's), Config("AccessKey=..."), Config("SecretKey=...") (the HMAC keys), Config("URL=..."), UseVirtualHosting = false and Bucket.
    internal override EngineBase<CredentialArgs, TransferArgs, ObjectArgs> NewEngine(string bucket)
    {
      S3ClientBase obj = (S3ClientBase)NewDefaultEngine();
      obj.SetRegion("us-east-1"); // moto_server takes the region of the signature as the bucket's, and knows only AWS regions
      obj.ApplyConfig("AccessKey=" + S3Server.AccessKey);
      obj.ApplyConfig("SecretKey=" + S3Server.SecretKey);
      obj.ApplyConfig("URL=" + server.Url);
      obj.SetUseVirtualHosting(false);
      obj.SetBucket(bucket);
      return obj;
    }

    internal override void CopyObject(EngineBase<CredentialArgs, TransferArgs, ObjectArgs> obj, string src, string destBucket, string dest) { obj.CopyObjectTo(src, destBucket, dest); }

    // OAuth: with a client id in the OAuth settings (GetAuthClient, as the OAuth property sets them) the engine
    // gets its token from the token server (client credentials, the OAuth stand-in stubs/cloud-apis OAuthApi)
    // before its first request, and sends it as the Bearer authorization instead of a signature.
    [Fact]
    public void AuthorizesThroughOAuthBeforeItsFirstRequest()
    {
      using (CloudApisServer oauth = new CloudApisServer("OAuthApi", folder => File.WriteAllText(Path.Combine(folder, "clients.txt"), "gcs-backup gcs-secret\n")))
      {
        S3ClientBase obj = (S3ClientBase)NewEngine(Prefix + "oauth");
        obj.GetAuthClient().SetDeviceName("gcs-backup");
        obj.GetAuthClient().SetSessionKey("gcs-secret");
        obj.GetAuthClient().SetReadTimeout(3);
        obj.GetAuthClient().SetLocale(oauth.BaseUrl + "token");
        obj.CreateBucket();
        string token = obj.GetAuthClient().GetServerAddress();
        Assert.NotEqual("", token);
        Assert.Equal("Bearer " + token, obj.GetAuthorization());
        ListBuckets(obj);
        Assert.Contains(Prefix + "oauth", sink.Buckets);

        S3ClientBase wrong = (S3ClientBase)NewEngine(Prefix + "oauth-refused");
        wrong.GetAuthClient().SetDeviceName("gcs-backup");
        wrong.GetAuthClient().SetSessionKey("not-the-secret");
        wrong.GetAuthClient().SetReadTimeout(3);
        wrong.GetAuthClient().SetLocale(oauth.BaseUrl + "token");
        Assert.Throws<MailProtocolException>(() => wrong.CreateBucket());
      }
    }

    // With ProjectId and an OAuth token (Authorization), ListBuckets and CreateBucket reach the server with
    // x-goog-project-id beside the Bearer authorization (a listener on 127.0.0.1 records what arrived).
    [Fact]
    public void SendsTheProjectIdOnListBucketsAndCreateBucket()
    {
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      List<string> seen = new List<string>();
      using (HttpListener listener = new HttpListener())
      {
        listener.Prefixes.Add(url + "/");
        listener.Start();
        Thread serve = new Thread(() =>
        {
          try
          {
            while (true)
            {
              HttpListenerContext context = listener.GetContext();
              lock (seen) seen.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["x-goog-project-id"] + " " + context.Request.Headers["Authorization"]);
              context.Response.ContentLength64 = 0;
              context.Response.Close();
            }
          }
          catch (Exception)
          {
          }
        });
        serve.IsBackground = true;
        serve.Start();
        S3ClientBase obj = (S3ClientBase)NewDefaultEngine();
        obj.SetProjectId("backup-project");   // ProjectId
        obj.SetAccessToken("ya29.token");      // Authorization
        obj.ApplyConfig("URL=" + url);
        obj.SetUseVirtualHosting(false);
        obj.SetBucket(Prefix + "project");
        ListBuckets(obj);
        CreateBucket(obj);
        lock (seen) Assert.Equal(new[] { "GET / backup-project Bearer ya29.token", "PUT /google-project/ backup-project Bearer ya29.token" }, seen.ToArray());
      }
    }
  }
}
