using ExchangeAuthentication.Utilities;
using Microsoft.Graph.Models;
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
using System.Security.Cryptography.X509Certificates;

namespace ExchangeAuthentication.Certificate
{
    public class CertificateManager
    {
        // Genera un certificato autofirmato, lo salva in un PFX e ne restituisce la chiave pubblica
        public static KeyCredential CreateKeyCredential()
        {
            string subject = "CN=" + CommandLine.Parameters.Name;
            string path = CommandLine.Parameters.CertificatePath;
            if (path == "")
            {
                path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Utility.ini.path)), CommandLine.Parameters.Name + ".pfx");
            }

            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair keyPair = keyGenerator.GenerateKeyPair();

            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            generator.SetIssuerDN(new X509Name(subject));
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(2));
            generator.SetPublicKey(keyPair.Public);
            var bcCertificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private, random));

            var store = new Pkcs12StoreBuilder()
                .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .Build();
            var certificateEntry = new X509CertificateEntry(bcCertificate);
            store.SetCertificateEntry(subject, certificateEntry);
            store.SetKeyEntry(subject, new AsymmetricKeyEntry(keyPair.Private), new[] { certificateEntry });
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                store.Save(stream, CommandLine.Parameters.CertificatePassword.ToCharArray(), random);
            }

            var certificate = new X509Certificate2(bcCertificate.GetEncoded());
            Utility.log("INFO\tCertificato " + certificate.Thumbprint + " generato in " + path);
            return _CreateKeyCredential(certificate);
        }

        // Legge il certificato da un PFX esistente
        public static KeyCredential CreateKeyCredentialFromCertificate(string certificatePath, string certificatePassword)
        {
            var certificate = new X509Certificate2(certificatePath, certificatePassword);
            Utility.log("INFO\tCertificato " + certificate.Thumbprint + " letto da " + certificatePath);
            return _CreateKeyCredential(certificate);
        }

        private static KeyCredential _CreateKeyCredential(X509Certificate2 certificate)
        {
            return new KeyCredential
            {
                Type = "AsymmetricX509Cert",
                Usage = "Verify",
                Key = certificate.GetRawCertData(),
                DisplayName = certificate.Subject,
                StartDateTime = certificate.NotBefore.ToUniversalTime(),
                EndDateTime = certificate.NotAfter.ToUniversalTime(),
            };
        }
    }
}
