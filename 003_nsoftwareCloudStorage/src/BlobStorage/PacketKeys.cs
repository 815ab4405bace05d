/*
 * Derives and applies packet protection keys from a traffic secret. FromSecret expands the secret
 * through HkdfExpandLabel with the labels quic key, quic iv and quic hp. It then builds two
 * objects: a header-mask encryptor keyed by HeaderKey, and a CipherNames instance keyed by Key for
 * payload sealing. UpdateKeys derives the next generation from the secret but reuses the previous
 * header key and transform. PacketNumber is set from outside through
 * TlsHandler.SetKeyPacketNumber.
 */
namespace BlobStorage
{  
  /// <summary>
  /// Quic upper keys state class.
  /// </summary>
  internal sealed class PacketKeys 
  {
    // member variables
    public byte[] Secret = ProviderBase.EmptyBytes;

    public byte[] Key = ProviderBase.EmptyBytes;

    public byte[] Iv = ProviderBase.EmptyBytes;

    public byte[] HeaderKey = ProviderBase.EmptyBytes;

    /// <summary>
    /// Stays -1 until a packet number is assigned for this key set.
    /// </summary>
    public long PacketNumber = - 1;

    private System.Security.Cryptography.ICryptoTransform transform = null;

    private CipherNames cipher = null;

    /// <summary>
    /// Instances come only from FromSecret or UpdateKeys, so cipher and transform are set before
    /// use.
    /// </summary>
    private PacketKeys() 
    {
    }

    public byte[] ComputeHeaderMask(byte[] data) 
    {
      // For suite 0x1303, values taken from the sample configure the ChaCha20 transform together
      // with HeaderKey. Five zero bytes then replace data, so the mask is 5 bytes; for AES the
      // sample itself is encrypted.
      if (cipher.Ip() == 0x1303)
      {
        if (ProviderBase.UseFipsCompliantApi)
          throw new MailProtocolException("ChaCha is not supported in FIPS compliance mode.");

        long ctr = ByteSlicer.J(data, 0, 4, true);
        byte[] nonce = ByteSlicer.T(data, 4, 12);
        ((ChaCha20Cipher)this.transform).x(this.HeaderKey, nonce, ctr);
        data = new byte[5];
      }

      return transform.TransformFinalBlock(data, 0, data.Length);
    }

    public byte[] SealPayloadWithTag(byte[] data, byte[] nonce, byte[] aad, byte[] tag) 
    {
      cipher.I(aad, nonce, tag);
      return cipher.vM(data);
    }

    public byte[] SealPayload(byte[] data, byte[] nonce, byte[] aad) 
    {
      cipher.I(aad, nonce, null);
      return cipher.vh(data);
    }

    public static PacketKeys FromSecret(byte[] secret, CipherNames cipherConf) 
    {
      PacketKeys keys = new PacketKeys();
      // defaults apply to the initial keys
      int hash_len = (cipherConf == null) ? 16 : cipherConf.Q();
      int ciper_id = (cipherConf == null) ? 3 : cipherConf.pZ();
      int iv_len = (cipherConf == null) ? 12 : cipherConf.o();
      keys.Secret = secret;
      keys.Key = HkdfExpandLabel(ciper_id, secret, "quic key", hash_len);
      keys.Iv = HkdfExpandLabel(ciper_id, secret, "quic iv", iv_len);
      keys.HeaderKey = HkdfExpandLabel(ciper_id, secret, "quic hp", hash_len);
      int cipher = (cipherConf == null) ? 0x1301 : cipherConf.Ip();
      if (cipher == 0x1301 || cipher == 0x1302)
      {
        System.Security.Cryptography.SymmetricAlgorithm aes = HashHelper.a("AES");
        aes.Mode = System.Security.Cryptography.CipherMode.ECB;
        aes.KeySize = hash_len * 8;
        aes.Key = keys.HeaderKey;
        keys.transform = aes.CreateEncryptor();
        keys.cipher = ((hash_len == 16) ? CreateAes128Cipher() : CreateAes256Cipher());
        keys.cipher.a(keys.Key, ProviderBase.EmptyBytes);
        return keys;
      }
      else if (cipher == 0x1303)
      {
        System.Security.Cryptography.SymmetricAlgorithm chacha = HashHelper.a("chacha20");
        chacha.KeySize = hash_len * 8;
        chacha.Key = keys.HeaderKey;
        keys.transform = chacha.CreateEncryptor();
        keys.cipher = CreateChaCha20Cipher();
        keys.cipher.a(keys.Key, ProviderBase.EmptyBytes);
        return keys;
      }
      else
      {
        // This branch is reached only with a non-null cipherConf, because null maps to 0x1301.
        throw new MailProtocolException(202, "Unsupported cipher: " + cipherConf.It());
      }
    }

    public static PacketKeys UpdateKeys(PacketKeys preKeys) 
    {
      // The new secret has the same length as the old one and is expanded with the label quic ku.
      // It is passed to FromSecret with the previous suite, so the cipher stays the same.
      byte[] secret = HkdfExpandLabel(preKeys.cipher.pZ(), preKeys.Secret, "quic ku", preKeys.Secret.Length);
      PacketKeys keys = PacketKeys.FromSecret(secret, preKeys.cipher);
      // This replaces the header key and transform that FromSecret just built with the ones
      // carried over from preKeys.
      keys.HeaderKey = ByteSlicer.H(preKeys.HeaderKey);
      keys.transform = preKeys.transform;
      return keys;
    }

    public static byte[] HkdfExpandLabel(int cipher, byte[] inSecret, string type, int hashLength) 
    {
      return CipherNames.x(cipher, inSecret, ByteSlicer.Tx(type), ProviderBase.EmptyBytes, hashLength, HostNameMatcher.aH);
    }

    public static CipherNames CreateAes128Cipher() 
    {
      CipherNames v = new CipherNames("TLS_AES_128_GCM_SHA256", 0x1301, 0, 3, "AES-GCM", 128, 1, 0, 0x304);
      v.vp(true);
      return v;
    }

    public static CipherNames CreateAes256Cipher() 
    {
      CipherNames v = new CipherNames("TLS_AES_256_GCM_SHA384", 0x1302, 0, 4, "AES-GCM", 256, 1, 0, 0x304);
      v.vp(true);
      return v;
    }

    public static CipherNames CreateChaCha20Cipher() 
    {
      CipherNames v = new CipherNames("TLS_CHACHA20_POLY1305_SHA256 ", 0x1303, 0, 3, "CHACHA20-POLY1305", 256, 1, 0, 0x304);
      v.vp(false);
      return v;
    }
  }
}
