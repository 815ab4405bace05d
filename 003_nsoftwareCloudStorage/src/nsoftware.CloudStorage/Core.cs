using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// Text of the byte values the Azureblob component's events carry.
/// </summary>
internal static class Core {
  // the certificate's encoded bytes (base64 text) as a string
  internal static string AToBase64String(byte[] data) {
    return data == null ? null : System.Text.Encoding.ASCII.GetString(data);
  }

  // bytes in the given character set as a string
  internal static string BytesToString(byte[] data, string charset) {
    return data == null ? null : System.Text.Encoding.GetEncoding(charset).GetString(data);
  }
}
}
