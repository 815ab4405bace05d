using System;
using System.Text;

using System.Net;


namespace BlobStorage
{
  internal partial class AuthClient : HttpClientSession {
    internal async System.Threading.Tasks.Task SendRequestAsync(string connectionId, string label) {
      if (this.OwnerKey != null && !object.ReferenceEquals(ThreadUtil.GetCurrentThread(), this.OwnerKey)) {
        this.RequestLog.Add(connectionId, label);
        this.WaitForCompletion();
        return;
      }
      string firstText = label;
      string queryString = "";
      int index = label.IndexOf("?", System.StringComparison.Ordinal);
      if (index > 0) {
        firstText = StringUtil.XP(label, 0, index);
        queryString = StringUtil.XU(label, index + 1);
      }
      bool adminConsent = false;
      StringList firstTree = new StringList();
      this.SplitInto(queryString, "&", firstTree);
      this.Pairs.Clear();
      StringList pair = new StringList();
      for (int matchCount = 0; matchCount < firstTree.GetCount(); matchCount++) {
        pair.Clear();
        this.SplitInto(firstTree.GetString(matchCount), "=", pair);
        if (pair.GetCount() == 2) {
          pair.InsertAt(1, ByteSlicer.TT(pair.GetString(1)));
          this.Pairs.Add(new NameValuePair(pair.GetString(0), pair.GetString(1), false));
        }
      }
      if (this.ResponseMode == 4) {
        for (int pairIndex = 0; pairIndex < this.Pairs.Count; pairIndex++) {
          string key = ((NameValuePair)this.Pairs[pairIndex]).Name().ToLower(System.Globalization.CultureInfo.InvariantCulture);
          string textBody = ((NameValuePair)this.Pairs[pairIndex]).Value();
          if (key.Equals("tenant")) {
            this.Tenant = textBody;
          } 
          else if (key.Equals("admin_consent")) {
            adminConsent = StringUtil.Xd(textBody, "true");
            this.AdminConsent = adminConsent;
          } 
          else if (key.Equals("error")) {
            this.Error = textBody;
          } 
          else if (key.Equals("error_description")) {
            this.ErrorDescription = textBody;
          }
        }
      } 
      else if (this.UsesGrantType(1)) {
        if (!firstText.Equals("/nsoftwareURLFragmentResolver")) {
          string html = "<!DOCTYPE html>\n<html lang=\"en\">\n    <HEAD>\n      <script>\n          window.onload = function(e) {\n              var url = window.location.href\n              var pos = url.indexOf('#')\n              var para = url.substring(pos + 1)\n              var getUrl = '" + (this.Server.IsVersionSet() ? "https://" : "http://") + this.Server.GetLocalHost() + ":" + this.Server.GetLocalPort() + "/nsoftwareURLFragmentResolver?' + para\n              var http = new(this.XMLHttpRequest || ActiveXObject)('MSXML2.XMLHTTP.3.0');\n              http.open('GET', getUrl, true);\n              http.send(null);\n          }\n      </script>\n    </HEAD>\n    <body><h3 style='color:green;margin:30px'>OAuth Get Authorization Successful!</h3></body>\n</HTML>";
          string headerText = "HTTP/1.1 200 OK\r\nContent-Length: " + html.Length + "\r\nContent-Type: text/html\r\n";
          headerText = headerText + "\r\n" + html;
          await this.Server.SendToConnectionAsync(connectionId, StringUtil.Pd(headerText));
          return;
        }
        firstText = "/";
        for (int depth = 0; depth < this.Pairs.Count; depth++) {
          string lookupKey = ((NameValuePair)this.Pairs[depth]).Name().ToLower(System.Globalization.CultureInfo.InvariantCulture);
          string lookupValue = ((NameValuePair)this.Pairs[depth]).Value();
          if (lookupKey.Equals("access_token")) {
            this.SetAccessToken(lookupValue);
            adminConsent = true;
          } 
          else if (lookupKey.Equals("refresh_token")) {
            this.SetRefreshToken(lookupValue);
          } 
          else if (lookupKey.Equals("token_type")) {
            this.SetTokenType(lookupValue);
          } 
          else if (lookupKey.Equals("expires_in")) {
            this.SetExpiresIn(lookupValue);
          } 
          else if (lookupKey.Equals("code")) {
            this.SetAuthorizationCode(lookupValue);
          }
        }
      } 
      else {
        for (int codeIndex = 0; codeIndex < this.Pairs.Count; codeIndex++) {
          if (AreEqual(((NameValuePair)this.Pairs[codeIndex]).Name(), "code")) {
            this.authorizationCode = ((NameValuePair)this.Pairs[codeIndex]).Value();
            adminConsent = true;
            break;
          }
        }
      }
      bool hasMatch = false;
      if (firstText != null && !firstText.Equals("/")) {
        hasMatch = true;
      }
      if (this.SuccessPage.Length == 0) {
        this.SuccessPage = await this.BuildResponsePageAsync(this.SuccessTitle, this.SuccessBody);
      }
      if (this.FailurePage.Length == 0) {
        this.FailurePage = await this.BuildResponsePageAsync(this.ErrorTitle, this.ErrorBody);
      }
      string[] headers = new string[] {"Content-Type: text/html\r\n"};
      string[] bodies = new string[] {(adminConsent ? this.SuccessPage : this.FailurePage)};
      if (hasMatch) {
        headers[0] = "HTTP/1.1 404 Not Found\r\nConnection: Close\r\n";
        bodies[0] = "Not Found";
      }
      this.cm("Redirecting to the embedded web server with the QueryString: " + queryString);
      this.RaiseReturnUrl(firstText, queryString, headers, bodies);
      string response = headers[0];
      if (!response.StartsWith("HTTP/", System.StringComparison.Ordinal)) {
        response = "HTTP/1.1 200 OK\r\n" + response;
      }
      if (!response.EndsWith("\r\n", System.StringComparison.Ordinal)) {
        response += "\r\n";
      }
      if (response.IndexOf("Content-Length", System.StringComparison.Ordinal) < 0) {
        response = response + "Content-Length: " + bodies[0].Length + "\r\n";
      }
      response = response + "\r\n" + bodies[0];
      await this.Server.SendToConnectionAsync(connectionId, StringUtil.PA(response));
      await this.Server.CloseConnectionAsync(connectionId);
      if (!hasMatch) {
        this.Server.SetEnabled(false);
        await ((ServerSocketBase)this.Server).GetThreadCulture();
      }
    }

    private async System.Threading.Tasks.Task FireConnectedAsync(int connectionId, string description) {
      if (this.listener != null) {
        this.listener.FireConnected(connectionId, description);
      }
    }

    private async System.Threading.Tasks.Task FireDisconnectedAsync(int connectionId, string description) {
      if (this.listener != null) {
        this.listener.FireDisconnected(connectionId, description);
      }
    }
  }
}
