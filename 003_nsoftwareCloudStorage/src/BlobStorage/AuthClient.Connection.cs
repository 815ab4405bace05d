using System;
using System.Text;

using System.Net;


namespace BlobStorage
{
  internal partial class AuthClient : HttpClientSession {
    internal async System.Threading.Tasks.Task SendRequestAsync(string connectionId, string requestUrl) {
      if (this.OwnerKey != null && !object.ReferenceEquals(ThreadUtil.GetCurrentThread(), this.OwnerKey)) {
        this.RequestLog.Add(connectionId, requestUrl);
        this.WaitForCompletion();
        return;
      }
      string path = requestUrl;
      string queryString = "";
      int index = requestUrl.IndexOf("?", System.StringComparison.Ordinal);
      if (index > 0) {
        path = ByteSlicer.Slice(requestUrl, 0, index);
        queryString = ByteSlicer.SubstringFrom(requestUrl, index + 1);
      }
      bool authorized = false;
      StringList queryParts = new StringList();
      this.SplitInto(queryString, "&", queryParts);
      this.Pairs.Clear();
      StringList pair = new StringList();
      for (int partIndex = 0; partIndex < queryParts.GetCount(); partIndex++) {
        pair.Clear();
        this.SplitInto(queryParts.GetString(partIndex), "=", pair);
        if (pair.GetCount() == 2) {
          pair.InsertAt(1, ByteSlicer.UrlDecode(pair.GetString(1)));
          this.Pairs.Add(new NameValuePair(pair.GetString(0), pair.GetString(1), false));
        }
      }
      if (this.ResponseMode == 4) {
        for (int pairIndex = 0; pairIndex < this.Pairs.Count; pairIndex++) {
          string key = ((NameValuePair)this.Pairs[pairIndex]).Name().ToLower(System.Globalization.CultureInfo.InvariantCulture);
          string value = ((NameValuePair)this.Pairs[pairIndex]).Value();
          if (key.Equals("tenant")) {
            this.Tenant = value;
          } 
          else if (key.Equals("admin_consent")) {
            authorized = StringUtil.Xd(value, "true");
            this.AdminConsent = authorized;
          } 
          else if (key.Equals("error")) {
            this.Error = value;
          } 
          else if (key.Equals("error_description")) {
            this.ErrorDescription = value;
          }
        }
      } 
      else if (this.UsesGrantType(1)) {
        if (!path.Equals("/nsoftwareURLFragmentResolver")) {
          string html = "<!DOCTYPE html>\n<html lang=\"en\">\n    <HEAD>\n      <script>\n          window.onload = function(e) {\n              var url = window.location.href\n              var pos = url.indexOf('#')\n              var para = url.substring(pos + 1)\n              var getUrl = '" + (this.Server.IsVersionSet() ? "https://" : "http://") + this.Server.GetLocalHost() + ":" + this.Server.GetLocalPort() + "/nsoftwareURLFragmentResolver?' + para\n              var http = new(this.XMLHttpRequest || ActiveXObject)('MSXML2.XMLHTTP.3.0');\n              http.open('GET', getUrl, true);\n              http.send(null);\n          }\n      </script>\n    </HEAD>\n    <body><h3 style='color:green;margin:30px'>OAuth Get Authorization Successful!</h3></body>\n</HTML>";
          string headerText = "HTTP/1.1 200 OK\r\nContent-Length: " + html.Length + "\r\nContent-Type: text/html\r\n";
          headerText = headerText + "\r\n" + html;
          await this.Server.SendToConnectionAsync(connectionId, StringUtil.Pd(headerText));
          return;
        }
        path = "/";
        for (int fieldIndex = 0; fieldIndex < this.Pairs.Count; fieldIndex++) {
          string lookupKey = ((NameValuePair)this.Pairs[fieldIndex]).Name().ToLower(System.Globalization.CultureInfo.InvariantCulture);
          string lookupValue = ((NameValuePair)this.Pairs[fieldIndex]).Value();
          if (lookupKey.Equals("access_token")) {
            this.SetAccessToken(lookupValue);
            authorized = true;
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
            authorized = true;
            break;
          }
        }
      }
      bool notFound = false;
      if (path != null && !path.Equals("/")) {
        notFound = true;
      }
      if (this.SuccessPage.Length == 0) {
        this.SuccessPage = await this.BuildResponsePageAsync(this.SuccessTitle, this.SuccessBody);
      }
      if (this.FailurePage.Length == 0) {
        this.FailurePage = await this.BuildResponsePageAsync(this.ErrorTitle, this.ErrorBody);
      }
      string[] headers = new string[] {"Content-Type: text/html\r\n"};
      string[] bodies = new string[] {(authorized ? this.SuccessPage : this.FailurePage)};
      if (notFound) {
        headers[0] = "HTTP/1.1 404 Not Found\r\nConnection: Close\r\n";
        bodies[0] = "Not Found";
      }
      this.cm("Redirecting to the embedded web server with the QueryString: " + queryString);
      this.RaiseReturnUrl(path, queryString, headers, bodies);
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
      await this.Server.SendToConnectionAsync(connectionId, ByteSlicer.GetDefaultBytes(response));
      await this.Server.CloseConnectionAsync(connectionId);
      if (!notFound) {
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
