/*
 * MailException subclass passing its numeric code and message straight to the base constructor,
 * adding nothing else.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage {
  internal sealed class ClientException : MailException {
    public ClientException(int code, String message)
      : base(code, message) {
    }
  }
}
