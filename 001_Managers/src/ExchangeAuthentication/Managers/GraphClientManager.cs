/*
 * Wraps one GraphServiceClient for creating, updating and finding application registrations and
 * for reading the tenant. The constructor shares that client with a PermissionsManager, which
 * grants the requested API permissions after each create or update. CreateApplication records its
 * progress in the INI status through IniFileBuilder, and waits until the new application can be
 * found by name before granting. Lookup failures are handled differently per method: some return
 * null, GetApplicationWithAppID throws, and UpdateApplication lets errors propagate.
 */
using Azure.Core;
using Azure.Identity;
using ExchangeAuthentication.Certificate;
using Microsoft.Graph;
using Microsoft.Graph.Applications;
using ExchangeAuthentication.Utilities;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace ExchangeAuthentication.Managers
{
    public class GraphClientManager
    {
        private GraphServiceClient graphService;
        private PermissionsManager permissionsManager;

        public GraphClientManager()
        {
            // No authentication provider is passed here. Both this class and PermissionsManager
            // send their requests through the HttpClient from Utility.GetHttpClient.
            this.graphService = new GraphServiceClient(Utility.GetHttpClient(), (IAuthenticationProvider)null);
            this.permissionsManager = new PermissionsManager(this.graphService);
        }

        /// <summary>
        /// Builds a separate client that signs in as the application itself with a certificate,
        /// against the "common" tenant in the public cloud. The .default scope requests the
        /// permissions already configured on the application.
        /// </summary>
        private GraphServiceClient _CreateGraphService(string appID, string certificatePath, string certificatePassword)
        {

            var scopes = new[] { "https://graph.microsoft.com/.default" };

            var certificate = new X509Certificate2(certificatePath, certificatePassword);
            var options = new TokenCredentialOptions
            {
                AuthorityHost = AzureAuthorityHosts.AzurePublicCloud
            };

            return new GraphServiceClient(new ClientCertificateCredential("common", appID, certificate, options), scopes);
        }

        public async Task<Microsoft.Graph.Models.Application> CreateApplication(Microsoft.Graph.Models.Application application)
        {
            try
            {
                // The flag is cleared before posting, so a failure at any later step leaves it
                // false in the INI file.
                IniFileBuilder.Application_Create = false;
                application = await this.graphService.Applications.PostAsync(application, null);
                // Polls by name up to 60 times, one second apart, blocking the thread for about a
                // minute at most. If the name never appears, the object returned by PostAsync is
                // kept and the method carries on.
                for (int i =0; i < 60; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                    var found = await GetApplicationWithName(CommandLine.Parameters.Name);
                    if (found != null)
                    {
                        application = found;
                        break;
                    }
                }
                Utility.log("INFO\tApplicazione " + application.DisplayName + " creata correttamente");
                IniFileBuilder.Application_Create = true;
                IniFileBuilder.Application_AppID = application.AppId;
                IniFileBuilder.Write();
                
                // The step is written before granting, so the INI file shows permission setup as
                // the step in progress if AddGrants throws.
                IniFileBuilder.Status_Step = Messages.SetPermissions;
                IniFileBuilder.Write();
                Utility.log("INFO\t" + IniFileBuilder.Status_Step);
                await this.permissionsManager.AddGrants(application.AppId, application.RequiredResourceAccess);
                Utility.log("INFO\tPermessi assegnati correttamente all'applicazione " + application.DisplayName );
                return application;
            } catch (Exception ex)
            {
                // Any failure is logged, marked as not created in the INI file and turned into a
                // null result, so callers must check for null instead of catching.
                Console.WriteLine("ERROR\tApplicazione non creata:" + ex.Message);
                Utility.log("ERROR\tApplicazione non creata:");
                Utility.log(Utility.GetCompleteExceptionMessage(ex));
                IniFileBuilder.Application_Create = false;
                IniFileBuilder.Write();
                return null;
            }
        }

        /// <summary>
        /// Patches by the object Id, not the AppId. It then waits 2.5 seconds before granting
        /// permissions. Unlike CreateApplication, exceptions reach the caller.
        /// </summary>
        public async Task<Microsoft.Graph.Models.Application> UpdateApplication(Microsoft.Graph.Models.Application application)
        {
            await graphService.Applications[application.Id].PatchAsync(application);
            Console.WriteLine("Applicazione aggiornata");
            Thread.Sleep(2500);
            await this.permissionsManager.AddGrants(application.AppId, application.RequiredResourceAccess);
            Console.WriteLine("Permessi dell'applicazione aggiornati");
            return application;
        }

        public async Task<Microsoft.Graph.Models.Application> GetApplicationWithAppID(string appID)
        {
            var application = (await graphService.Applications.GetAsync(requestConfiguration =>
            {
                // The server-side filter narrows the results. The exact comparison below then
                // picks the match, and a missing match raises an exception instead of returning
                // null.
                requestConfiguration.QueryParameters.Filter = "appId eq '" + appID + "'";
            })).Value.FirstOrDefault(a => appID.Equals(a.AppId));
            if (application == null)
            {
                throw new Exception("Non esiste un'applicazione con l'id passato");
            }
            return application;
        }

        public async Task<Microsoft.Graph.Models.Application> GetApplicationWithName(string name)
        {
            try
            {
                var result = (await graphService.Applications.GetAsync(requestConfiguration =>
                {
                    // Search can return partial-word matches, so a search for "Mail" may also
                    // return "Mail Sync". Only an exact DisplayName match is returned, otherwise
                    // null.
                    requestConfiguration.QueryParameters.Search = "\"displayName:" + name + "\"";
                })).Value;
                if (!result.Any())
                    return null;
                return result.FirstOrDefault(a => name.Equals(a.DisplayName));

            }catch (Exception e)
            {
                // Errors return null, the same result as not found, so callers cannot tell the two
                // apart.
                Utility.log(Utility.GetCompleteExceptionMessage(e));
                return null;
            }
            
        }

        public async Task<List<Microsoft.Graph.Models.Application>> GetApplications()
        {
            var apps = (await graphService.Applications.GetAsync()).Value;
            // An empty result is only logged, and the empty list is still returned.
            if (!apps.Any())
            {
                Utility.log("Non esiste alcuna applicazione");
            }
            return apps;
        }

        public async Task<string> GetTenantID(string token)
        {
            try
            {
                // Returns the Id of the first organization. An empty list throws on the index and
                // is caught, so the method returns null in that case too.
                var directoryList = (await graphService.Organization.GetAsync()).Value;
                return directoryList[0].Id;
            }catch(Exception e)
            {
                Utility.log(Utility.GetCompleteExceptionMessage(e));
                return null;
            }
        }

        private async Task<Microsoft.Graph.Models.ServicePrincipal> _CreateServicePrincipal(string appID)
        {
            var servicePrincipal = await this.graphService.ServicePrincipals.PostAsync(new Microsoft.Graph.Models.ServicePrincipal
            {
                AppId = appID
            });
            // Waits five seconds after creating the service principal before returning it.
            System.Threading.Thread.Sleep(5000);
            return servicePrincipal;
        }

        public GraphServiceClient GetGraphServiceClient()
        {
            return this.graphService;
        }
    }
}
