using System;
using System.Security.Cryptography;

namespace BlobStorage {
// The PKCS#12 key derivation (RFC 7292 appendix B) of the password-based PKCS#12 ciphers: key
// (ID 1) and IV (ID 2) bytes from the password, the salt and an iteration count.
internal sealed class Pkcs12KeyDerivation2 {
  private byte[] salt = ProviderBase.EmptyBytes;
  private string hashName = "SHA1";
  private byte[] password = new byte[2];

  // the salt
  public void f(byte[] value) {
    salt = value ?? ProviderBase.EmptyBytes;
  }

  // the hash algorithm
  public void P(string name) {
    hashName = name;
  }

  // the password, as a BMPString with its two-byte terminator
  public void r(string value) {
    value = value ?? "";
    password = new byte[(value.Length + 1) * 2];
    for (int i = 0; i < value.Length; i++) {
      password[2 * i] = (byte) (value[i] >> 8);
      password[2 * i + 1] = (byte) value[i];
    }
  }

  // key bytes
  public byte[] o(int iterations, int length) {
    return Derive(1, iterations, length);
  }

  // IV bytes
  public byte[] U(int iterations, int length) {
    return Derive(2, iterations, length);
  }

  // ---- the names CertificateBuilder and the key store (EncDec) call
  public void SetSalt(byte[] value) { f(value); }
  public void I(byte[] value) { f(value); }
  public void SetHashAlgorithm(string name) { P(name); }
  public void B(string name) { P(name); }
  public void SetPassword(string value) { r(value); }
  public void c(string value) { r(value); }
  public byte[] DeriveKey(int iterations, int length) { return Derive(1, iterations, length); }
  public byte[] a(int iterations, int length) { return Derive(1, iterations, length); }
  public byte[] DeriveIv(int iterations, int length) { return Derive(2, iterations, length); }
  public byte[] H(int iterations, int length) { return Derive(2, iterations, length); }
  // MAC key bytes (ID 3)
  public byte[] DeriveMacKey(int iterations, int length) { return Derive(3, iterations, length); }

  private byte[] Derive(byte id, int iterations, int length) {
    using (HashAlgorithm hash = HashHelper.CreateHash(hashName)) {
      int u = hash.HashSize / 8;
      int v = u > 32 ? 128 : 64;
      byte[] d = new byte[v];
      for (int i = 0; i < v; i++) {
        d[i] = id;
      }
      byte[] s = Repeat(salt, v);
      byte[] p = Repeat(password, v);
      byte[] input = new byte[s.Length + p.Length];
      Buffer.BlockCopy(s, 0, input, 0, s.Length);
      Buffer.BlockCopy(p, 0, input, s.Length, p.Length);
      byte[] result = new byte[length];
      int produced = 0;
      while (produced < length) {
        hash.Initialize();
        byte[] block = new byte[v + input.Length];
        Buffer.BlockCopy(d, 0, block, 0, v);
        Buffer.BlockCopy(input, 0, block, v, input.Length);
        byte[] a = hash.ComputeHash(block);
        for (int i = 1; i < iterations; i++) {
          a = hash.ComputeHash(a);
        }
        int count = Math.Min(u, length - produced);
        Buffer.BlockCopy(a, 0, result, produced, count);
        produced += count;
        if (produced >= length) {
          break;
        }
        byte[] b = Repeat(a, v);
        for (int j = 0; j < input.Length / v; j++) {
          int carry = 1;
          for (int k = v - 1; k >= 0; k--) {
            carry += input[j * v + k] + b[k];
            input[j * v + k] = (byte) carry;
            carry >>= 8;
          }
        }
      }
      return result;
    }
  }

  // the value repeated to a multiple of length v bytes (empty stays empty)
  private static byte[] Repeat(byte[] value, int v) {
    if (value.Length == 0) {
      return ProviderBase.EmptyBytes;
    }
    int total = v * ((value.Length + v - 1) / v);
    byte[] result = new byte[total];
    for (int i = 0; i < total; i++) {
      result[i] = value[i % value.Length];
    }
    return result;
  }

  // ---- CertificateHelper: the MAC key of a PKCS#12 store, ID 3
  public byte[] P(int iterations, int length) { return DeriveMacKey(iterations, length); }
}
}
