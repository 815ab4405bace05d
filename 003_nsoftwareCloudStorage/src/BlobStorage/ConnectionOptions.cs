/*
 * Stores settings for a connection: a host, credentials, a domain and other text values, plus an
 * integer authentication mechanism. Each text value sits in its own buffer object, read through
 * the same call in every getter and written through the same call in every setter. Reset returns
 * the object to its starting state, and Clone gives a copy with its own buffers.
 */
using System;

namespace BlobStorage {
  internal sealed class ConnectionOptions : ICloneable{

    private TextBuffer3 host = new TextBuffer3();
    private TextBuffer3 userName = new TextBuffer3();
    private TextBuffer3 password = new TextBuffer3();
    private TextBuffer3 domain = new TextBuffer3();
    
    /// <summary>
    /// Starts at 0. Reset puts it back to 0, and SetAuthMechanism accepts only 0 through 5.
    /// </summary>
    private int authMechanism = 0;

    private TextBuffer3 realm = new TextBuffer3();
    private TextBuffer3 workstation = new TextBuffer3();
    private TextBuffer3 clientName = new TextBuffer3();
    private TextBuffer3 proxyServer = new TextBuffer3();
    private TextBuffer3 applicationName = new TextBuffer3();

    /// <summary>
    /// The mechanism goes back to 0, and every text buffer gets the same L call in place, so no
    /// buffer object is replaced.
    /// </summary>
    public void Reset() {
      host.L();
      userName.L();
      password.L();
      domain.L();
      authMechanism = 0;
      realm.L();
      workstation.L();
      clientName.L();
      proxyServer.L();
      applicationName.L();
    }

    public String GetHost() {
      return host.T();
    }
    public void SetHost(String c) {
      host.m(c);
    }

    public String GetUserName() {
      return userName.T();
    }
    public void SetUserName(String c) {
      userName.m(c);
    }

    public String GetPassword() {
      return password.T();
    }
    public void SetPassword(String c) {
      password.m(c);
    }

    public String GetDomain() {
      return domain.T();
    }
    public void SetDomain(String c) {
      domain.m(c);
    }

    public int GetAuthMechanism() {
      return authMechanism;
    }
    public void SetAuthMechanism(int c) {
      // The range check runs before the assignment, so a rejected value such as 6 or -1 leaves the
      // previous mechanism unchanged and raises MailException code 202.
      if (c < 0 || c > 5) throw new MailException(202, "Invalid AuthMechanism, must be 0, 1, 2, 3, 4, or 5.");
      authMechanism = c;
    }

    public String GetRealm() {
      return realm.T();
    }
    public void SetRealm(String c) {
      realm.m(c);
    }

    public String GetWorkstation() {
      return workstation.T();
    }
    public void SetWorkstation(String c) {
      workstation.m(c);
    }

    public String GetClientName() {
      return clientName.T();
    }
    public void SetClientName(String c) {
      clientName.m(c);
    }

    public String GetProxyServer() {
      return proxyServer.T();
    }
    public void SetProxyServer(String c) {
      proxyServer.m(c);
    }

    public String GetApplicationName() {
      return applicationName.T();
    }
    public void SetApplicationName(String c) {
      applicationName.m(c);
    }

    public object Clone() {
      // MemberwiseClone copies the int by value but copies the buffer references as they are. The
      // lines below replace each reference so the copy and the original share no buffer object.
      ConnectionOptions copy = (ConnectionOptions)MemberwiseClone();
      copy.host = CopyBuffer(host);
      copy.userName = CopyBuffer(userName);
      copy.password = CopyBuffer(password);
      copy.domain = CopyBuffer(domain);
      copy.realm = CopyBuffer(realm);
      copy.workstation = CopyBuffer(workstation);
      copy.clientName = CopyBuffer(clientName);
      copy.proxyServer = CopyBuffer(proxyServer);
      copy.applicationName = CopyBuffer(applicationName);
      return copy;
    }

    /// <summary>
    /// Fills a new buffer with the source's value through the same read and write pair the getters
    /// and setters use.
    /// </summary>
    private static TextBuffer3 CopyBuffer(TextBuffer3 source) {
      TextBuffer3 result = new TextBuffer3();
      result.m(source.T());
      return result;
    }
  }
}
