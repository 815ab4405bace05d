using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BlobStorage {
// One DER element (tag, content, children of a constructed one), read from and written to its
// encoding; the certificate store's PKCS#8, PKCS#12 and X.509 structures are made of these.
internal sealed class DerValue {
  public int Tag;
  public byte[] Content = ProviderBase.EmptyBytes;
  public List<DerValue> Items = new List<DerValue>();

  public DerValue(int tag, byte[] content) {
    Tag = tag;
    Content = content ?? ProviderBase.EmptyBytes;
  }

  public DerValue(int tag, params DerValue[] items) {
    Tag = tag;
    Items.AddRange(items);
  }

  public bool IsConstructed {
    get { return (Tag & 0x20) != 0; }
  }

  public DerValue this[int index] {
    get { return Items[index]; }
  }

  public int Count {
    get { return Items.Count; }
  }

  // reads the element at the start of data
  public static DerValue Decode(byte[] data) {
    int offset = 0;
    DerValue value = Read(data, ref offset, data.Length);
    return value;
  }

  // true when data is exactly one well-formed DER element
  public static bool IsValid(byte[] data) {
    try {
      if (data == null || data.Length < 2) {
        return false;
      }
      int offset = 0;
      Read(data, ref offset, data.Length);
      return offset == data.Length;
    } catch (Exception) {
      return false;
    }
  }

  private static DerValue Read(byte[] data, ref int offset, int end) {
    if (offset + 2 > end) {
      throw new FormatException("ASN.1 data is truncated.");
    }
    int tag = data[offset++];
    int length = data[offset++];
    if ((length & 0x80) != 0) {
      int count = length & 0x7F;
      if (count == 0 || count > 4) {
        throw new FormatException("Unsupported ASN.1 length.");
      }
      length = 0;
      for (int i = 0; i < count; i++) {
        length = (length << 8) | data[offset++];
      }
    }
    if (length < 0 || offset + length > end) {
      throw new FormatException("ASN.1 data is truncated.");
    }
    byte[] content = new byte[length];
    Buffer.BlockCopy(data, offset, content, 0, length);
    DerValue value = new DerValue(tag, content);
    if ((tag & 0x20) != 0) {
      int inner = offset;
      while (inner < offset + length) {
        value.Items.Add(Read(data, ref inner, offset + length));
      }
    }
    offset += length;
    return value;
  }

  public byte[] Encode() {
    byte[] body = Content;
    // a constructed element made from its content bytes keeps them
    if (IsConstructed && Items.Count > 0) {
      MemoryStream items = new MemoryStream();
      foreach (DerValue item in Items) {
        byte[] encoded = item.Encode();
        items.Write(encoded, 0, encoded.Length);
      }
      body = items.ToArray();
    }
    MemoryStream output = new MemoryStream();
    output.WriteByte((byte) Tag);
    if (body.Length < 0x80) {
      output.WriteByte((byte) body.Length);
    } else {
      int bytes = body.Length > 0xFFFFFF ? 4 : body.Length > 0xFFFF ? 3 : body.Length > 0xFF ? 2 : 1;
      output.WriteByte((byte) (0x80 | bytes));
      for (int i = bytes - 1; i >= 0; i--) {
        output.WriteByte((byte) (body.Length >> (8 * i)));
      }
    }
    output.Write(body, 0, body.Length);
    return output.ToArray();
  }

  // ---- typed values
  public static DerValue Sequence(params DerValue[] items) {
    return new DerValue(0x30, items);
  }

  public static DerValue Integer(byte[] unsignedBigEndian) {
    int start = 0;
    while (start < unsignedBigEndian.Length - 1 && unsignedBigEndian[start] == 0) {
      start++;
    }
    int length = unsignedBigEndian.Length - start;
    bool pad = length == 0 || (unsignedBigEndian[start] & 0x80) != 0;
    byte[] content = new byte[length + (pad ? 1 : 0)];
    Buffer.BlockCopy(unsignedBigEndian, start, content, pad ? 1 : 0, length);
    return new DerValue(0x02, content);
  }

  public static DerValue Integer(long value) {
    List<byte> bytes = new List<byte>();
    do {
      bytes.Insert(0, (byte) value);
      value >>= 8;
    } while (value != 0 && value != -1);
    if (value == 0 && (bytes[0] & 0x80) != 0) {
      bytes.Insert(0, 0);
    }
    return new DerValue(0x02, bytes.ToArray());
  }

  public static DerValue OctetString(byte[] data) {
    return new DerValue(0x04, data);
  }

  public static DerValue Null() {
    return new DerValue(0x05, ProviderBase.EmptyBytes);
  }

  public static DerValue Oid(string oid) {
    string[] parts = oid.Split('.');
    MemoryStream output = new MemoryStream();
    output.WriteByte((byte) (int.Parse(parts[0]) * 40 + int.Parse(parts[1])));
    for (int i = 2; i < parts.Length; i++) {
      long part = long.Parse(parts[i]);
      List<byte> bytes = new List<byte>();
      bytes.Add((byte) (part & 0x7F));
      for (part >>= 7; part > 0; part >>= 7) {
        bytes.Insert(0, (byte) (0x80 | (part & 0x7F)));
      }
      output.Write(bytes.ToArray(), 0, bytes.Count);
    }
    return new DerValue(0x06, output.ToArray());
  }

  // unsigned big-endian value of an INTEGER
  public byte[] UnsignedValue() {
    int start = 0;
    while (start < Content.Length - 1 && Content[start] == 0) {
      start++;
    }
    byte[] result = new byte[Content.Length - start];
    Buffer.BlockCopy(Content, start, result, 0, result.Length);
    return result;
  }

  public int IntValue() {
    long value = (Content.Length > 0 && (Content[0] & 0x80) != 0) ? -1 : 0;
    foreach (byte b in Content) {
      value = (value << 8) | b;
    }
    return (int) value;
  }

  public string OidValue() {
    StringBuilder text = new StringBuilder();
    if (Content.Length == 0) {
      return "";
    }
    text.Append(Content[0] / 40).Append('.').Append(Content[0] % 40);
    long part = 0;
    for (int i = 1; i < Content.Length; i++) {
      part = (part << 7) | (long) (Content[i] & 0x7F);
      if ((Content[i] & 0x80) == 0) {
        text.Append('.').Append(part);
        part = 0;
      }
    }
    return text.ToString();
  }
}
}
