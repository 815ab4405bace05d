using System;

namespace ExchangeAuthentication.Utilities
{
    public class CommandLine
    {
        public static CommandLine Parameters = new CommandLine();

        public string Name = "";
        public bool AddCertificate = false;
        public string GenerateCertificate = "false";
        public string CertificatePath = "";
        public string CertificatePassword = "";
        public string Logfilename = "";
        public string Inifilename = "";
        public string Authority = "https://login.microsoftonline.com/common/";
        public string GraphUrl = "https://graph.microsoft.com/v1.0";

        // Legge i parametri nella forma: -Nome valore
        public static void Parse(string[] args)
        {
            Parameters = new CommandLine();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i].TrimStart('-', '/').ToLower())
                {
                    case "name": Parameters.Name = value; break;
                    case "addcertificate": Parameters.AddCertificate = value.ToLower() == "true"; break;
                    case "generatecertificate": Parameters.GenerateCertificate = value.ToLower(); break;
                    case "certificatepath": Parameters.CertificatePath = value; break;
                    case "certificatepassword": Parameters.CertificatePassword = value; break;
                    case "logfilename": Parameters.Logfilename = value; break;
                    case "inifilename": Parameters.Inifilename = value; break;
                    case "authority": Parameters.Authority = value; break;
                    case "graphurl": Parameters.GraphUrl = value; break;
                    default: throw new ArgumentException("Parametro sconosciuto: " + args[i]);
                }
            }
        }
    }
}
