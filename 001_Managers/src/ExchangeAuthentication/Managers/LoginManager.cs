/*
 * Gets user access tokens with MSAL, either by device code flow or interactively for a given
 * tenant and application. GetTokenFromAzureADD clears the authentication fields in the INI status,
 * then writes the user code and verification URL there once the code is issued. It also starts a
 * five-second timer that keeps stamping a LastWrite time. The timer is stopped and success is
 * recorded only after sign-in completes; on failure the result is written as false and the
 * exception is rethrown.
 */
using ExchangeAuthentication.Utilities;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace ExchangeAuthentication.Managers
{
    public class LoginManager
    {
        // Device Code Flow authentication
        private static readonly string generalClientID = "04b07795-8ddb-461a-bbee-02f9e1bf7b46";

        public static async Task<string> GetTokenFromAzureADD()
        {
            try
            {

                // Clears the fields first so a code or URL from an earlier run is never read as
                // current.
                IniFileBuilder.Authentication_DeviceCode = "";
                IniFileBuilder.Authentication_Url = "";
                IniFileBuilder.Authentication_Result = false;
                IniFileBuilder.Write();

                Utility.log("1");
                IPublicClientApplication publicClientApp = _CreatePubliClientApplication();
                Utility.log("2");
                IniFileBuilder.Status_Step = Messages.AuthWithDeviceCode;
                IniFileBuilder.Write();
                Utility.log("3");
                Utility.log("INFO\t" + IniFileBuilder.Status_Step);
                Utility.log("4");
                // The timer is created disabled and auto-resetting. After the callback starts it,
                // it writes the current UTC time as 14 digits, year through seconds, every five
                // seconds.
                System.Timers.Timer lastWriteTimer = new System.Timers.Timer(5000);
                lastWriteTimer.AutoReset = true;
                lastWriteTimer.Enabled = false;

                lastWriteTimer.Elapsed += (s, e)=> {
                    Utility.ini.IniWriteValue("STATUS", "LastWrite", DateTime.UtcNow.ToString("yyyyMMddHHmmss") );
                };
                Utility.log("5");

                Console.WriteLine("STATUS INI =  " + Utility.ini.path);
                Console.WriteLine("LOG = " + CommandLine.Parameters.Logfilename);
                Utility.log("6");
                // An empty scope list is passed. The callback runs when the code is issued: it
                // writes DeviceCode directly into the INI file and through IniFileBuilder, then
                // starts the timer before the user has signed in.
                AuthenticationResult result = await publicClientApp.AcquireTokenWithDeviceCode(new string[] { }, (deviceCodeResult) =>
                {
                    Utility.log("7");
                    IniFileBuilder.Authentication_DeviceCode = deviceCodeResult.UserCode;
                    Utility.log("8 " + deviceCodeResult.UserCode);
                    Utility.ini.IniWriteValue("AUTHENTICATION", "DeviceCode", deviceCodeResult.UserCode);
                    IniFileBuilder.Authentication_Url = deviceCodeResult.VerificationUrl;
                    Utility.log("9");

                    Utility.log("10");
                    IniFileBuilder.Write();
                    lastWriteTimer.Start();
                    Utility.log("11");
                    return Task.FromResult(0);
                }).ExecuteAsync();
                Utility.log("INFO\tAutenticazione riuscita.");

                lastWriteTimer.Stop();
                IniFileBuilder.Authentication_Result = true;
                IniFileBuilder.Write();
                return result.AccessToken;
            }
            catch (Exception ex)
            {
                Utility.log("ERROR\tAutenticazione non riuscita:");
                Utility.log(Utility.GetCompleteExceptionMessage(ex));
                IniFileBuilder.Authentication_Result = false;
                IniFileBuilder.Write();
                throw;
            }
        }

        private static IPublicClientApplication _CreatePubliClientApplication()
        {
            // Uses the authority from the command line. Instance discovery is disabled, so that
            // authority is used as given.
            return PublicClientApplicationBuilder
                .Create(generalClientID)
                .WithAuthority(CommandLine.Parameters.Authority).WithInstanceDiscovery(false)
                .WithDefaultRedirectUri()
                .Build();
        }

        /// <summary>
        /// Blocks until an interactive sign-in for user.read completes. It uses the given
        /// application and tenant, with a localhost redirect URI.
        /// </summary>
        public static string GetAccessToken(string tenantId, string appId)
        {
            AuthenticationResult result = _CreatePublicClientApplication(tenantId, appId)
            .AcquireTokenInteractive(new string[] { "user.read" })
            .ExecuteAsync()
            .GetAwaiter()
            .GetResult();
            return result.AccessToken;
        }

        protected static IPublicClientApplication _CreatePublicClientApplication(string tenantId, string appId)
        {
            return PublicClientApplicationBuilder
                                .Create(appId)
                                .WithRedirectUri("http://localhost")
                                .WithTenantId(tenantId)
                                .Build();
        }
    }
}
