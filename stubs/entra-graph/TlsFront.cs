// Stand-in for the HTTPS endpoint of Entra ID / Microsoft Graph: TLS on 127.0.0.1 with a self-signed
// certificate made at start, relaying each connection to the plain HttpListener of this stand-in.
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace EntraGraph
{
    public class TlsFront
    {
        private readonly TcpListener listener;
        private readonly int innerPort;
        public readonly X509Certificate2 Certificate;
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public TlsFront(int port, int innerPort)
        {
            this.innerPort = innerPort;
            Certificate = MakeCertificate();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public void Start()
        {
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Relay(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Relay(TcpClient client)
        {
            try
            {
                using (client)
                using (var tls = new SslStream(client.GetStream()))
                using (var inner = new TcpClient("127.0.0.1", innerPort))
                {
                    tls.AuthenticateAsServer(Certificate, false, SslProtocols.Tls12, false);
                    var plain = inner.GetStream();
                    var back = new Thread(() => { try { plain.CopyTo(tls); } catch { } try { client.Close(); } catch { } }) { IsBackground = true };
                    back.Start();
                    try { tls.CopyTo(plain); } catch { }
                    inner.Close();
                    back.Join(1000);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("tls: " + e.Message);
            }
        }

        private static X509Certificate2 MakeCertificate()
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            var keyPair = keyGenerator.GenerateKeyPair();
            var name = new X509Name("CN=127.0.0.1");
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(keyPair.Public);
            generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new[]
            {
                new GeneralName(GeneralName.IPAddress, "127.0.0.1"),
                new GeneralName(GeneralName.DnsName, "127.0.0.1"),
            }));
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private, random));

            var store = new Pkcs12StoreBuilder()
                .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .Build();
            var entry = new X509CertificateEntry(certificate);
            store.SetKeyEntry("stand-in", new AsymmetricKeyEntry(keyPair.Private), new[] { entry });
            using (var stream = new MemoryStream())
            {
                store.Save(stream, "stand-in".ToCharArray(), random);
                return new X509Certificate2(stream.ToArray(), "stand-in", X509KeyStorageFlags.Exportable);
            }
        }
    }
}
