using ExchangeAuthentication.Utilities;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ExchangeAuthentication.Managers
{
    public class PermissionsManager
    {
        private GraphServiceClient graphService;

        // Permessi applicativi (Role) richiesti per ogni servizio da salvare
        private static readonly Dictionary<string, List<KeyValuePair<string, Guid>>> servicePermissions = new Dictionary<string, List<KeyValuePair<string, Guid>>>()
        {
            { "Exchange Online", new List<KeyValuePair<string, Guid>>()
                {
                    new KeyValuePair<string, Guid>(ServicePrincipalNames.Office365ExchangeOnline, new Guid("dc890d15-9560-4a4c-9b7f-a736ec74ec40")), // full_access_as_app
                    new KeyValuePair<string, Guid>(ServicePrincipalNames.Office365ExchangeOnline, new Guid("dc50a0fb-09a3-484d-be87-e023b12c6440")), // Exchange.ManageAsApp
                }
            },
            { "SharePoint Online and OneDrive for Business", new List<KeyValuePair<string, Guid>>()
                {
                    new KeyValuePair<string, Guid>(ServicePrincipalNames.SharePoint, new Guid("678536fe-1083-478a-9c59-b99265e6b0d3")), // Sites.FullControl.All
                }
            },
            { "Microsoft Teams", new List<KeyValuePair<string, Guid>>()
                {
                    new KeyValuePair<string, Guid>(ServicePrincipalNames.MicrosoftGraph, new Guid("5b567255-7703-4780-807c-7be8301ae99b")), // Group.Read.All
                    new KeyValuePair<string, Guid>(ServicePrincipalNames.MicrosoftGraph, new Guid("df021288-bdef-4463-88db-98f22de89214")), // User.Read.All
                    new KeyValuePair<string, Guid>(ServicePrincipalNames.MicrosoftGraph, new Guid("7b2449af-6ccd-4f4d-9f78-e550c193f0d1")), // ChannelMessage.Read.All
                }
            },
        };

        public PermissionsManager(GraphServiceClient graphService)
        {
            this.graphService = graphService;
        }

        public static List<RequiredResourceAccess> GetAPIPermissions()
        {
            var services = new ApplicationManager().services;
            return servicePermissions
                .Where(s => services.ContainsKey(s.Key) && services[s.Key])
                .SelectMany(s => s.Value)
                .GroupBy(p => p.Key)
                .Select(g => new RequiredResourceAccess
                {
                    ResourceAppId = g.Key,
                    ResourceAccess = g.Select(p => new ResourceAccess { Id = p.Value, Type = "Role" }).ToList(),
                })
                .ToList();
        }

        // Consenso amministrativo: assegna al service principal dell'applicazione i ruoli richiesti
        public async Task AddGrants(string appId, List<RequiredResourceAccess> permissions)
        {
            var servicePrincipal = await _GetServicePrincipal(appId);
            if (servicePrincipal == null)
            {
                servicePrincipal = await this.graphService.ServicePrincipals.PostAsync(new ServicePrincipal { AppId = appId });
                Utility.log("INFO\tService principal dell'applicazione " + appId + " creato");
            }
            var assignments = (await this.graphService.ServicePrincipals[servicePrincipal.Id].AppRoleAssignments.GetAsync()).Value;
            foreach (var permission in permissions)
            {
                var resource = await _GetServicePrincipal(permission.ResourceAppId);
                if (resource == null)
                {
                    throw new Exception("Service principal della risorsa " + permission.ResourceAppId + " non trovato");
                }
                foreach (var access in permission.ResourceAccess.Where(a => a.Type == "Role"))
                {
                    if (assignments.Any(a => a.ResourceId == new Guid(resource.Id) && a.AppRoleId == access.Id))
                        continue;
                    await this.graphService.ServicePrincipals[servicePrincipal.Id].AppRoleAssignments.PostAsync(new AppRoleAssignment
                    {
                        PrincipalId = new Guid(servicePrincipal.Id),
                        ResourceId = new Guid(resource.Id),
                        AppRoleId = access.Id,
                    });
                }
            }
        }

        private async Task<ServicePrincipal> _GetServicePrincipal(string appId)
        {
            var result = (await this.graphService.ServicePrincipals.GetAsync(requestConfiguration =>
            {
                requestConfiguration.QueryParameters.Filter = "appId eq '" + appId + "'";
            })).Value;
            return result.FirstOrDefault();
        }
    }
}
