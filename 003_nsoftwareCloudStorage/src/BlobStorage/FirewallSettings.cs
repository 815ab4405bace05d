using System;

namespace BlobStorage {
  internal sealed class FirewallSettings : CloneableBase {
    private bool connected = false;
    private string authorization = "";
    private string host = "";
    private string password = "";
    private int port = 0;
    private int firewallType = 0;
    private string user = "";
    private bool autoDetect = false;
    private string label = "";
    private string note = "";
    private bool verifyCerts = true;
    private bool enabled = false;

    public FirewallSettings() {
    }
    public string GetAuthorization() {
      return authorization;
    }
    public string GetHost() {
      return this.host;
    }
    public string GetPassword() {
      return password;
    }
    public int GetPort() {
      return port;
    }
    public int GetFirewallType() {
      return firewallType;
    }
    public string GetUser() {
      return user;
    }
    public bool IsConnected() {
      return connected;
    }
    public bool GetAutoDetect() {
      return autoDetect;
    }
    public bool GetEnabled() {
      return enabled;
    }
    public string GetLabel2() {
      return label;
    }
    public string GetNote() {
      return note;
    }
    public void SetAuthorization(string value) {
      if (connected) {
        throw new MailException(211, "Cannot change Firewall Authorization while connected.");
      }
      authorization = (value != null) ? value : "";
    }
    public void SetHost(string value) {
      if (connected) {
        throw new MailException(211, "Cannot change Firewall Host while connected.");
      }
      this.host = (value != null) ? value : "";
    }
    public void SetPassword(string value) {
      if (connected) {
        throw new MailException(211, "Cannot change Firewall Password while connected.");
      }
      password = (value != null) ? value : "";
      UpdateAuthorization();
    }
    public void SetPort(int value) {
      if (connected) {
        throw new MailException(211, "Cannot change Firewall Port while connected.");
      }
      port = value;
    }
    public void SetFirewallType(int value) {
      if (connected) {
        throw new MailException(211, "Cannot change Firewall Type while connected.");
      }
      firewallType = value;
      if (port == 0 && value != 0) {
        port = (value == 1) ? 80 : 1080;
      }
    }
    public void SetUser(string value) {
      if (connected) {
        throw new MailException(211, "Cannot change Firewall User while connected.");
      }
      user = (value != null) ? value : "";
      UpdateAuthorization();
    }
    public void SetAutoDetect(bool value) {
      if (connected) {
        throw new MailException(211, "Cannot change Firewall AutoDetect while connected.");
      }
      autoDetect = value;
    }
    public void SetEnabled(bool value) {
      enabled = value;
    }
    public void SetLabel(string value) {
      label = value;
    }
    public void SetNote(string value) {
      note = value;
    }
    private void UpdateAuthorization() {
      if (user.Length == 0 && password.Length == 0) {
        authorization = "";
      } else {
        CryptoStream credCt = new CryptoStream(null, new Object());
        credCt.Q(1);
        credCt.c(65535);
        credCt.n(ByteSlicer.GetDefaultBytes(user + ":" + password));
        try {
          credCt.XE(2);
        } catch (MailException ex) {
        }
        authorization = ByteSlicer.GetDefaultString(credCt.r());
      }
    }
    public bool GetLabel() {
      return verifyCerts;
    }
    public void SetVerifyCerts(bool value) {
      verifyCerts = value;
    }
    new public void SetConnected(bool isConnected) {
      connected = isConnected;
    }

    public  override bool Equals(object obj) {
      if (this == obj) return true;
      if (!(obj is FirewallSettings)) return false;
      FirewallSettings other = (FirewallSettings)obj;
      return authorization.Equals(other.authorization) && host.Equals(other.host) && password.Equals(other.password) && user.Equals(other.user) && 
             label.Equals(other.label) && note.Equals(other.note) && autoDetect == other.autoDetect && port == other.port &&
             firewallType == other.firewallType && verifyCerts == other.verifyCerts;
    }
    public override int GetHashCode() {
      return authorization.GetHashCode() ^ host.GetHashCode() ^ password.GetHashCode() ^ user.GetHashCode() ^ 
             label.GetHashCode() ^ note.GetHashCode() ^ autoDetect.GetHashCode() ^ port.GetHashCode() ^ 
             firewallType.GetHashCode() ^ verifyCerts.GetHashCode();
    }
  }
}
