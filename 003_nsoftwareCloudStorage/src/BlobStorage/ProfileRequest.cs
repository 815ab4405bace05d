using System;

namespace BlobStorage {
// The OAuth settings of an async component (its OAuth property), kept for OAuthConnection: the async counterpart of ClientConfig.
internal sealed class ProfileRequest {
	private string accessToken = "";
	private string authorizationCode = "";
	private string scope = "";
	private string clientId = "";
	private string clientSecret = "";
	private int clientProfile = 0;
	private int grantType = 0;
	private string refreshToken = "";
	private string returnUrl = "";
	private string serverAuthUrl = "";
	private string serverTokenUrl = "";
	private OAuthConnection owner = null;

	public ProfileRequest(OAuthConnection owner) {
		this.owner = owner;
	}

	public string GetAccessToken() { return accessToken; }
	public void SetAccessToken(string value) { accessToken = value; }
	public string GetAuthorizationCode() { return authorizationCode; }
	public void SetAuthorizationCode(string value) { authorizationCode = value; }
	public string GetScope() { return scope; }
	public void SetScope(string value) { scope = value; }
	public string GetClientId() { return clientId; }
	public void SetClientId(string value) { clientId = value; }
	public string GetClientSecret() { return clientSecret; }
	public void SetClientSecret(string value) { clientSecret = value; }
	public int GetClientProfile() { return clientProfile; }
	public void SetClientProfile(int value) { clientProfile = value; }
	public int GetGrantType() { return grantType; }
	public void SetGrantType(int value) { grantType = value; }
	public string GetRefreshToken() { return refreshToken; }
	public void SetRefreshToken(string value) { refreshToken = value; }
	public string GetReturnUrl() { return returnUrl; }
	public void SetReturnUrl(string value) { returnUrl = value; }
	public string GetServerAuthUrl() { return serverAuthUrl; }
	public void SetServerAuthUrl(string value) { serverAuthUrl = value; }
	public string GetServerTokenUrl() { return serverTokenUrl; }
	public void SetServerTokenUrl(string value) { serverTokenUrl = value; }

	public void Reset() {
		accessToken = "";
		authorizationCode = "";
		scope = "";
		clientId = "";
		clientSecret = "";
		clientProfile = 0;
		grantType = 0;
		refreshToken = "";
		returnUrl = "";
		serverAuthUrl = "";
		serverTokenUrl = "";
	}
}
}
