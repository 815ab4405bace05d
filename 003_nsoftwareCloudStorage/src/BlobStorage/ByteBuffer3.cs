using System;

namespace BlobStorage {
internal sealed class ByteBuffer3 {
  private ByteBuffer2 buffer;
  public ByteBuffer3() {
    buffer = new ByteBuffer2();
  }
  
  // Append the string.
  public int AppendString(string text) {
    if (text != null)
      buffer.Append(StringUtil.Pd(text));
    return 0;
  }
  
  // Append the first count bytes of bytes.
  public int AppendBytes(byte[] bytes, int count) {
    if (count > 0)
      buffer.AppendRange(bytes, 0, count);
    return 0;
  }
  
  // Append an integer.
  public int AppendInt(int value) {
    buffer.Append(StringUtil.Pd(value.ToString() ?? ""));
    return 0;
  }
  
  // Set this buffer to the characters in text.
  public int SetText(string text) {
    if (text == null)
      text = "";
    buffer.SetAll(StringUtil.Pd(text));
    return 0;
  }
  
  // Set this buffer to the given bytes.
  public int SetBytes(byte[] bytes) {
    if (bytes == null)
      return Clear();
    buffer.SetAll(bytes);
    return 0;
  }
  
  // Set this buffer to bytes, from zero to count.
  public int WriteBytes(byte[] bytes, int count) {
    return this.WriteRange(bytes, 0, count);
  }
  
  // Set this buffer to count bytes of bytes, starting at offset.
  public int WriteRange(byte[] bytes, int offset, int count) {
    if (bytes == null)
      return Clear();
    if (count >= 0)
      buffer.Assign(bytes, offset, count);
    return 0;
  }
  
  // Append a single byte.
  public int AppendByte(byte value) {
    buffer.AppendByte(value);
    return 0;
  }
  
  // True if text matches.
  public bool EqualsText(string text) {
    if (text == null)
      text = "";
    return GetText().Equals(text);
  }
  
  // Set this buffer to a copy of the bytes of other.
  public int AppendBuffer(ByteBuffer3 other) {
    return this.WriteBytes(other.GetBytes(), other.GetLength());
  }
  
  // Decode this buffer as a string.
  public string GetText() {
    return ByteSlicer.GetDefaultString(buffer.ToArray());
  }
  
  // Return a copy of the exact byte array of this data.
  public byte[] GetBytes() {
    return buffer.ToArray();
  }
  
  // Return the bytes of the underlying buffer.
  public byte[] GetRawBytes() {
    return buffer.GetBuffer();
  }
  
  // Clear this to an empty buffer.
  public int Clear() {
    buffer.Reset();
    return 0;
  }
  
  // The number of bytes in this buffer.
  public int GetLength() {
    return buffer.GetLength();
  }
  
  // Return the bytes from position on (null if that position does not exist).
  public byte[] GetChunk(int position) {
    if (position < 0 || !(position < GetLength()))
      return null;
    return buffer.GetTail(position);
  }
  
  // Get a single byte (return zero past the end).
  public char GetCharAt(int position) {
    if (!(position < buffer.GetLength()))
      return '\x0';
    return (char)buffer.GetByte(position);
  }
  
  // Set the number of bytes, truncating or padding with zero bytes.
  public void SetLength(int length) {
    if (buffer.GetLength() == length) {
    } else if (buffer.GetLength() > length) {
      buffer.TruncateAt(length);
    } else {
      buffer.Append(new byte[length - buffer.GetLength()]);
    }
  }
  
  // Remove count bytes from the start of this buffer.
  public int Truncate(int count) {
    if (count > buffer.GetLength())
      count = buffer.GetLength();
    buffer.SetAll(buffer.GetTail(count));
    return 0;
  }
  
  public int AppendTextEncoded(string text) {
    buffer.Append(ByteSlicer.GetDefaultBytes(text));
    return 0;
  }
  
  public override bool Equals(object obj) {
    if (obj is string) {
      return EqualsText((string)(obj));
    } else {
      return base.Equals(obj);
    }
    
  }
  
  public override int GetHashCode() {
    return base.GetHashCode();
  }
  
  public override string ToString() {
    return GetText();
  }
}
}
