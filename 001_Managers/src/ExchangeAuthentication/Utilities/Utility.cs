using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using ZenneTo;

namespace ExchangeAuthentication.Utilities
{
    public class Utility
    {
        public static IniFile ini;
        public static string token = "";

        // HttpClient per Microsoft Graph: token della sessione e ConsistencyLevel richiesto da $search
        public static HttpClient GetHttpClient()
        {
            var httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(CommandLine.Parameters.GraphUrl);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            httpClient.DefaultRequestHeaders.Add("ConsistencyLevel", "eventual");
            return httpClient;
        }

        public static void log(string msg)
        {
            string message = DateTime.Now.ToString("dd-MM-yyyy H:mm:ss") + " " + msg;
            try
            {
                StreamWriter sw = new StreamWriter(CommandLine.Parameters.Logfilename, true);
                sw.WriteLine(message);
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        public static string GetCompleteExceptionMessage(Exception ex)
        {
            string message = ex.Message;
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                message += " -> " + ex.Message;
            }
            return message;
        }
    }
}
