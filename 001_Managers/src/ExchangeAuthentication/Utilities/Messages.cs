namespace ExchangeAuthentication.Utilities
{
    public class Messages
    {
        public static readonly string AuthWithDeviceCode = "Autenticazione con codice dispositivo in corso";
        public static readonly string SetPermissions = "Assegnazione dei permessi all'applicazione in corso";
    }
}
