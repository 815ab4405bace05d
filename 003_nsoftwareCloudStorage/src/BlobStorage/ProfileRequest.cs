using System;

namespace BlobStorage {
// The OAuth settings of an async component (its OAuth property), kept for OAuthConnection: the async counterpart of ClientConfig.
internal sealed class ProfileRequest {
	private string address = "";     // access token
	private string newLine = "";     // authorization code
	private string token = "";       // authorization scope
	private string account = "";     // client id
	private string region = "";      // client secret
	private int mode = 0;            // client profile
	private int runtimeName = 0;     // grant type
	private string agent = "";       // refresh token
	private string locale = "";      // return URL
	private string channel = "";     // server authorization URL
	private string signature = "";   // server token URL
	private OAuthConnection owner = null;

	public ProfileRequest(OAuthConnection owner) {
		this.owner = owner;
	}

	public string GetAddress() { return address; }
	public void SetAddress(string value) { address = value; }
	public string GetNewLine() { return newLine; }
	public void SetNewLine(string value) { newLine = value; }
	public string GetToken() { return token; }
	public void SetToken(string value) { token = value; }
	public string GetAccount() { return account; }
	public void SetAccount(string value) { account = value; }
	public string GetRegion() { return region; }
	public void SetRegion(string value) { region = value; }
	public int GetMode() { return mode; }
	public void SetMode(int value) { mode = value; }
	public int GetRuntimeName() { return runtimeName; }
	public void SetRuntimeName(int value) { runtimeName = value; }
	public string GetAgent() { return agent; }
	public void SetAgent(string value) { agent = value; }
	public string GetLocale() { return locale; }
	public void SetLocale(string value) { locale = value; }
	public string GetChannel() { return channel; }
	public void SetChannel(string value) { channel = value; }
	public string GetSignature() { return signature; }
	public void SetSignature(string value) { signature = value; }

	public void Reset() {
		address = "";
		newLine = "";
		token = "";
		account = "";
		region = "";
		mode = 0;
		runtimeName = 0;
		agent = "";
		locale = "";
		channel = "";
		signature = "";
	}
}
}
