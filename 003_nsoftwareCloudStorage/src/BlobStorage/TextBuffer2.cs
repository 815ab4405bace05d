using nsoftware.CloudStorage;
using BlobStorage;

namespace BlobStorage {
internal sealed class TextBuffer2 {
  private string buffer = "";  // string buffer

  // get string length
  public int Length() {
    return buffer.Length;
  }  // Length()

  // clear string buffer
  public int Clear() {
    buffer = "";
    return 0;
  }  // Clear()

  // get string buffer
  public string GetText() {
    return buffer;
  }

  // get string buffer
  public string GetValue() {
    return buffer;
  }  // GetValue()

  // get string buffer
  public string GetContent() {
    return buffer;
  }  // GetContent()

  // set string buffer
  public int SetText(string value) {
    buffer = (value == null) ? "" : value;
    return 0;
  }  // SetText(string)

  // copy string buffer from another buffer
  public int CopyFrom(TextBuffer2 source) {
    buffer = source.GetContent();
    return 0;
  }  // CopyFrom(TextBuffer2)

  // append string to string buffer
  public int Append(string value) {
    buffer += value;
    return 0;
  }  // Append(string)

  // Googledrive (DriveClient): x() the length, U() the text, Kp(extension) appends the extension
  public int x() {
    return buffer.Length;
  }

  public string U() {
    return buffer;
  }

  public void Kp(string extension) {
    buffer += extension;
  }

  public TextBuffer2() {
  }

}  // TextBuffer2
}  // namespace BlobStorage
