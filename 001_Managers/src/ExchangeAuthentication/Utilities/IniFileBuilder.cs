namespace ExchangeAuthentication.Utilities
{
    public class IniFileBuilder
    {
        public static string Status_Step = "";
        public static string Authentication_DeviceCode = "";
        public static string Authentication_Url = "";
        public static bool Authentication_Result = false;
        public static bool Application_Create = false;
        public static string Application_AppID = "";

        // Scrive lo stato corrente nel file INI letto dal front end
        public static void Write()
        {
            Utility.ini.IniWriteValue("STATUS", "Step", Status_Step);
            Utility.ini.IniWriteValue("AUTHENTICATION", "DeviceCode", Authentication_DeviceCode);
            Utility.ini.IniWriteValue("AUTHENTICATION", "Url", Authentication_Url);
            Utility.ini.IniWriteValue("AUTHENTICATION", "Result", Authentication_Result.ToString());
            Utility.ini.IniWriteValue("APPLICATION", "Create", Application_Create.ToString());
            Utility.ini.IniWriteValue("APPLICATION", "AppID", Application_AppID);
        }
    }
}
