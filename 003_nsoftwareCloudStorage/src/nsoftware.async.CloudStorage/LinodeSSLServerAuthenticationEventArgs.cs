/*
 * Carries a server certificate's details to an event handler as read-only values, and lets the
 * handler write back one Accept flag.
 */
using System;
using BlobStorage;

namespace nsoftware.@async.CloudStorage {
public class LinodeSSLServerAuthenticationEventArgs : EventArgs {

  internal string Charset = null;
  public byte[] CertEncodedB {
    get {
            return _CertEncodedB;
    }
  }
  internal byte[] _CertEncodedB = null;
  public String CertEncoded {
    get {
            // Computed on every read from CertEncodedB and Charset through TextConverter.J, so
            // nothing is cached.
            return TextConverter.J(CertEncodedB, Charset);
    }
  }

  public String CertSubject {
    get {
            return _CertSubject;
    }
  }
  internal String _CertSubject = null;

  public String CertIssuer {
    get {
            return _CertIssuer;
    }
  }
  internal String _CertIssuer = null;

  public String Status {
    get {
            return _Status;
    }
  }
  internal String _Status = null;

  /// <summary>
  /// This is the only writable property, and it stays false unless a handler sets it.
  /// </summary>
  public bool Accept {
    get {
            return _Accept;
    }
      set {
      _Accept = value;
    }
  }
  internal bool _Accept = false;

}

}
