using ExchangeAuthentication.Managers;
using ExchangeAuthentication.Utilities;
using System;
using ZenneTo;

namespace ExchangeAuthentication
{
    public class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                CommandLine.Parse(args);
                Utility.ini = new IniFile(CommandLine.Parameters.Inifilename, true);
                Utility.token = LoginManager.GetTokenFromAzureADD().GetAwaiter().GetResult();
                var application = ApplicationManager.CreateApplicationWithCommandLineParameters();
                var graphClientManager = new GraphClientManager();
                var oldApplication = graphClientManager.GetApplicationWithName(CommandLine.Parameters.Name).GetAwaiter().GetResult();
                if (oldApplication == null)
                {
                    return graphClientManager.CreateApplication(application).GetAwaiter().GetResult() != null ? 0 : 1;
                }
                new ApplicationManager().SetOldApplication(ref oldApplication, application);
                graphClientManager.UpdateApplication(oldApplication).GetAwaiter().GetResult();
                IniFileBuilder.Application_AppID = oldApplication.AppId;
                IniFileBuilder.Write();
                Utility.log("INFO\tApplicazione " + oldApplication.DisplayName + " aggiornata correttamente");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR\t" + ex.Message);
                Utility.log("ERROR\t" + Utility.GetCompleteExceptionMessage(ex));
                return 1;
            }
        }
    }
}
