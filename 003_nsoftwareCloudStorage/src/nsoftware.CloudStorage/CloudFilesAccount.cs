using System;

namespace nsoftware.CloudStorage {
  // The account settings Cloudfiles signs in to its provider with (its Account property).
  public class CloudFilesAccount {
    private BlobStorage.AuthenticationConfig m_Native = null;
    public CloudFilesAccount() {
      m_Native = new BlobStorage.AuthenticationConfig();
    }

    internal CloudFilesAccount(BlobStorage.AuthenticationConfig native) {
      m_Native = native;
    }

    public CSAuthMechanisms AuthMechanism { get { return (CSAuthMechanisms)m_Native.GetAuthMechanism(); } set { m_Native.SetAuthMechanism((int)value); } }
    public string AuthUrl { get { return m_Native.GetAuthUrl(); } set { m_Native.SetAuthUrl(value); } }
    public string ClientId { get { return m_Native.GetClientId(); } set { m_Native.SetClientId(value); } }
    public string ClientSecret { get { return m_Native.GetClientSecret(); } set { m_Native.SetClientSecret(value); } }
    public string LoginHint { get { return m_Native.GetLoginHint(); } set { m_Native.SetLoginHint(value); } }
    public string Password { get { return m_Native.GetPassword(); } set { m_Native.SetPassword(value); } }
    public string RedirectUri { get { return m_Native.GetRedirectUri(); } set { m_Native.SetRedirectUri(value); } }
    public string Scope { get { return m_Native.GetScope(); } set { m_Native.SetScope(value); } }
    public string TokenUrl { get { return m_Native.GetTokenUrl(); } set { m_Native.SetTokenUrl(value); } }
    public string Username { get { return m_Native.GetUsername(); } set { m_Native.SetUsername(value); } }

    internal BlobStorage.AuthenticationConfig Unwrap() {
      return m_Native;
    }
  }
}
