/*
 * Builds the Microsoft Graph application object for this tool from the command-line parameters,
 * and merges a newly built object into an existing registration.
 * CreateApplicationWithCommandLineParameters makes a single-tenant public client with a localhost
 * redirect URI. It attaches one key credential from _GetCertificate when certificates are
 * requested, and takes its API permissions from PermissionsManager. SetOldApplication copies the
 * name, at most one new key and the permissions onto an existing application. All three methods
 * call IniFileBuilder.Write on entry.
 */
using ExchangeAuthentication.Certificate;
using ExchangeAuthentication.Utilities;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace ExchangeAuthentication.Managers
{
    class ApplicationManager
    {

        public readonly Dictionary<string, bool> services = new Dictionary<string, bool>()
        {
            { "Exchange Online", true },
            { "SharePoint Online and OneDrive for Business", true },
            { "Microsoft Teams", true }
        };

        public static Microsoft.Graph.Models.Application CreateApplicationWithCommandLineParameters()
        {
            IniFileBuilder.Write();

            var application = new Microsoft.Graph.Models.Application()
            {
                DisplayName = CommandLine.Parameters.Name,
                IsFallbackPublicClient = true,
                PublicClient = new PublicClientApplication
                {
                    RedirectUris = new List<string>
                    {
                        "http://localhost/",
                    },
                },
                SignInAudience = "AzureADMyOrg",
            };

            if (CommandLine.Parameters.AddCertificate)
            {
                // Only one credential is added. GenerateCertificate is compared with the string
                // "true", so any other text, such as "True", counts as false.
                application.KeyCredentials = new List<KeyCredential>()
                {
                    _GetCertificate( CommandLine.Parameters.GenerateCertificate == "true", CommandLine.Parameters.CertificatePath, CommandLine.Parameters.CertificatePassword )
                };
            }
            application.RequiredResourceAccess = PermissionsManager.GetAPIPermissions();
            return application;
        }

        private static KeyCredential _GetCertificate(bool generateCertificate, string certificatePath, string certificatePassword)
        {
            IniFileBuilder.Write();
            // An existing certificate file is used only when the path and password are both
            // non-empty and generation was not requested. For example, path "c.pfx" with an empty
            // password falls through to a newly generated credential.
            if ( (certificatePath != "" && certificatePassword != "") && (!generateCertificate)  )
            {
                return CertificateManager.CreateKeyCredentialFromCertificate(certificatePath, certificatePassword);
            }
            return CertificateManager.CreateKeyCredential();
        }
        
        public void SetOldApplication(ref Microsoft.Graph.Models.Application oldApp, Microsoft.Graph.Models.Application newApp)
        {
            IniFileBuilder.Write();
            if (!oldApp.DisplayName.Equals(newApp.DisplayName))
            {
                oldApp.DisplayName = newApp.DisplayName;
            }
            if (oldApp.KeyCredentials == null)
            {
                oldApp.KeyCredentials = new List<KeyCredential>();
            }
            // Only the first new credential is considered. It is appended when no existing
            // credential has the same Key, so running this twice with the same certificate adds it
            // once, and keys already on the old application are kept.
            if ( newApp.KeyCredentials != null && newApp.KeyCredentials.Any() && ( !oldApp.KeyCredentials.Any() || oldApp.KeyCredentials.All(k => k.Key != newApp.KeyCredentials[0].Key)))
            {
                oldApp.KeyCredentials.Add(newApp.KeyCredentials[0]);
            }
            // Permissions are replaced wholesale rather than merged, so any access present only on
            // the old application is dropped.
            oldApp.RequiredResourceAccess = newApp.RequiredResourceAccess;
        }
    }
}
