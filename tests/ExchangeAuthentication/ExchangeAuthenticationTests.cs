using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace BackEnd.Tests.ExchangeAuthentication
{
    // The jobs of ExchangeAuthentication.exe, run as its user does, against the Entra/Graph stand-in.
    public class ExchangeAuthenticationTests
    {
        [Fact]
        public void NewNameWithoutCertificateCreatesTheApplicationAndGrantsItsPermissions()
        {
            using (var standIn = new EntraGraphStandIn())
            {
                Assert.Equal(0, standIn.Run("-Name", "Backup Plain"));

                var application = Assert.Single(standIn.ApplicationsNamed("Backup Plain"));
                Assert.Equal("True", standIn.Ini("AUTHENTICATION", "Result"));
                Assert.Equal("True", standIn.Ini("APPLICATION", "Create"));
                Assert.Equal(application.GetProperty("appId").GetString(), standIn.Ini("APPLICATION", "AppID"));
                Assert.False(application.TryGetProperty("keyCredentials", out var keys) && keys.GetArrayLength() > 0);
                Assert.Equal(3, application.GetProperty("requiredResourceAccess").GetArrayLength());
                Assert.Equal(6, standIn.RoleAssignmentsOf(application.GetProperty("appId").GetString()).Length);
            }
        }

        [Fact]
        public void NewNameWithGeneratedCertificateSavesThePfxAndRegistersItsKey()
        {
            using (var standIn = new EntraGraphStandIn())
            {
                string pfx = Path.Combine(standIn.Dir, "generated.pfx");
                Assert.Equal(0, standIn.Run("-Name", "Backup Generated", "-AddCertificate", "true", "-GenerateCertificate", "true", "-CertificatePath", pfx, "-CertificatePassword", "pw"));

                var application = Assert.Single(standIn.ApplicationsNamed("Backup Generated"));
                Assert.Equal(application.GetProperty("appId").GetString(), standIn.Ini("APPLICATION", "AppID"));
                var key = Assert.Single(application.GetProperty("keyCredentials").EnumerateArray());
                var certificate = new X509Certificate2(pfx, "pw");
                Assert.True(certificate.HasPrivateKey);
                Assert.Equal("CN=Backup Generated", certificate.Subject);
                Assert.Equal(certificate.Subject, key.GetProperty("displayName").GetString());
            }
        }

        [Fact]
        public void NewNameWithPfxRegistersTheKeyOfThatCertificate()
        {
            using (var standIn = new EntraGraphStandIn())
            {
                string pem = Path.Combine(standIn.Dir, "made"), pfx = Path.Combine(standIn.Dir, "made.pfx");
                Shell("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout " + pem + ".key -out " + pem + ".crt -days 30 -subj /CN=MadeByTest");
                Shell("openssl", "pkcs12 -export -in " + pem + ".crt -inkey " + pem + ".key -out " + pfx + " -passout pass:secret -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");

                Assert.Equal(0, standIn.Run("-Name", "Backup Pfx", "-AddCertificate", "true", "-GenerateCertificate", "false", "-CertificatePath", pfx, "-CertificatePassword", "secret"));

                var key = Assert.Single(Assert.Single(standIn.ApplicationsNamed("Backup Pfx")).GetProperty("keyCredentials").EnumerateArray());
                Assert.Equal("CN=MadeByTest", key.GetProperty("displayName").GetString());
                Assert.Equal("True", standIn.Ini("APPLICATION", "Create"));
            }
        }

        [Fact]
        public void SameNameAgainUpdatesTheApplicationInsteadOfCreatingASecond()
        {
            using (var standIn = new EntraGraphStandIn())
            {
                Assert.Equal(0, standIn.Run("-Name", "Backup Twice", "-AddCertificate", "true", "-GenerateCertificate", "true", "-CertificatePath", Path.Combine(standIn.Dir, "first.pfx")));
                string appId = standIn.Ini("APPLICATION", "AppID");

                Assert.Equal(0, standIn.Run("-Name", "Backup Twice", "-AddCertificate", "true", "-GenerateCertificate", "true", "-CertificatePath", Path.Combine(standIn.Dir, "second.pfx")));

                var application = Assert.Single(standIn.ApplicationsNamed("Backup Twice"));
                Assert.Equal(appId, application.GetProperty("appId").GetString());
                Assert.Equal(appId, standIn.Ini("APPLICATION", "AppID"));
                Assert.Equal(2, application.GetProperty("keyCredentials").GetArrayLength());
                Assert.Equal(6, standIn.RoleAssignmentsOf(appId).Length);
                Assert.Contains("aggiornata correttamente", standIn.Log);
            }
        }

        [Fact]
        public void NameWhoseWordsAnotherApplicationHasIsCreatedThenUpdatedWithoutCertificate()
        {
            using (var standIn = new EntraGraphStandIn())
            {
                Assert.Equal(0, standIn.Run("-Name", "Backup Words Old"));
                Assert.Equal(0, standIn.Run("-Name", "Backup Words"));
                string appId = standIn.Ini("APPLICATION", "AppID");

                Assert.Equal(0, standIn.Run("-Name", "Backup Words"));

                Assert.Single(standIn.ApplicationsNamed("Backup Words Old"));
                Assert.Equal(appId, Assert.Single(standIn.ApplicationsNamed("Backup Words")).GetProperty("appId").GetString());
            }
        }

        [Fact]
        public void RefusedSignInLogsErrorsWritesResultFalseAndExitsOne()
        {
            using (var standIn = new EntraGraphStandIn(deny: true))
            {
                Assert.Equal(1, standIn.Run("-Name", "Backup Refused"));

                Assert.Contains("ERROR\tAutenticazione non riuscita:", standIn.Log);
                Assert.Equal("False", standIn.Ini("AUTHENTICATION", "Result"));
                Assert.Equal("", standIn.Ini("APPLICATION", "AppID"));
            }
        }

        private static void Shell(string file, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true });
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}
