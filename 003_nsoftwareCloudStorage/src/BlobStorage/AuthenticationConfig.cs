/*
 * Holds a set of authentication settings: nine text values, each kept in its own TextBuffer, plus
 * an integer mechanism code. Each text value is read and written through its own getter and setter
 * pair. ResetAll empties all of them at once. Clone returns a copy whose buffers are new objects,
 * so editing the copy's text leaves the original's text unchanged.
 */
using System;

namespace BlobStorage
{
	internal sealed class AuthenticationConfig : ICloneable
	{
		/// <summary>
		/// Clears every text buffer and sets the mechanism back to 0, the same value the int field
		/// has on construction.
		/// </summary>
		public void ResetAll()
		{
			authUrl.Clear(); 
			tokenUrl.Clear(); 
			clientId.Clear(); 
			clientSecret.Clear(); 
			authMechanism = 0; 
			redirectUri.Clear(); 
			scope.Clear(); 
			username.Clear(); 
			password.Clear(); 
			loginHint.Clear();
		}

		public string GetAuthUrl()
		{
			return authUrl.GetText();
		}


		public void SetAuthUrl(string value)
		{
			authUrl.SetText(value);
		}

		public string GetTokenUrl()
		{
			return tokenUrl.GetText();
		}


		public void SetTokenUrl(string value)
		{
			tokenUrl.SetText(value);
		}

		public string GetClientId()
		{
			return clientId.GetText();
		}


		public void SetClientId(string value)
		{
			clientId.SetText(value);
		}

		public string GetClientSecret()
		{
			return clientSecret.GetText();
		}


		public void SetClientSecret(string value)
		{
			clientSecret.SetText(value);
		}

		public int GetAuthMechanism()
		{
			return authMechanism;
		}


		public void SetAuthMechanism(int value)
		{
			// Only 0 through 5 are accepted; for example, 6 or -1 throws error 202 and leaves the
			// stored mechanism unchanged.
			if(value < 0 || value > 5)
					throw new MailProtocolException(202, "Invalid AuthMechanism, must be 0, 1, 2, 3, 4, or 5.");

			authMechanism = value;
		}

		public string GetRedirectUri()
		{
			return redirectUri.GetText();
		}


		public void SetRedirectUri(string value)
		{
			redirectUri.SetText(value);
		}

		public string GetScope()
		{
			return scope.GetText();
		}


		public void SetScope(string value)
		{
			scope.SetText(value);
		}

		public string GetUsername()
		{
			return username.GetText();
		}


		public void SetUsername(string value)
		{
			username.SetText(value);
		}

		public string GetPassword()
		{
			return password.GetText();
		}


		public void SetPassword(string value)
		{
			password.SetText(value);
		}

		public string GetLoginHint()
		{
			return loginHint.GetText();
		}


		public void SetLoginHint(string value)
		{
			loginHint.SetText(value);
		}

		public object Clone()
		{
			// MemberwiseClone copies authMechanism by value but leaves both objects pointing at
			// the same TextBuffer instances, so each buffer field is replaced below.
			var copy = (AuthenticationConfig)MemberwiseClone();
			copy.authUrl = CopyBuffer(authUrl);
			copy.tokenUrl = CopyBuffer(tokenUrl);
			copy.clientId = CopyBuffer(clientId);
			copy.clientSecret = CopyBuffer(clientSecret);
			copy.redirectUri = CopyBuffer(redirectUri);
			copy.scope = CopyBuffer(scope);
			copy.username = CopyBuffer(username);
			copy.password = CopyBuffer(password);
			copy.loginHint = CopyBuffer(loginHint);
			return copy;
		}

		/// <summary>
		/// Builds a new buffer holding the source's current text, read through GetText and stored
		/// through SetText.
		/// </summary>
		private static TextBuffer CopyBuffer(TextBuffer source)
		{
			var buffer = new TextBuffer();
			buffer.SetText(source.GetText());
			return buffer;
		}

		private TextBuffer authUrl = new TextBuffer();
		private TextBuffer tokenUrl = new TextBuffer();
		private TextBuffer clientId = new TextBuffer();
		private TextBuffer clientSecret = new TextBuffer();
		private TextBuffer redirectUri = new TextBuffer();
		private TextBuffer scope = new TextBuffer();
		private TextBuffer username = new TextBuffer();
		private TextBuffer password = new TextBuffer();
		private TextBuffer loginHint = new TextBuffer();

		private int authMechanism;
	}
}
