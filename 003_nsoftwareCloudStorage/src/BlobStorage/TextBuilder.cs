namespace BlobStorage {
internal sealed class TextBuilder {
  private string text = "";
  public TextBuilder() {
  }
  
  // return the number of characters in this builder.
  public int GetLength() {
    return text.Length;
  }
  
  // Clear this builder to length 0.
  public int Clear() {
    text = "";
    return 0;
  }
  
  public string Snapshot() {
    return text;
  }
  
  public string GetText() {
    return text;
  }
  
  public string GetContent() {
    return text;
  }
  
  public int SetText(string s) {
    // A null argument is stored as empty, so GetLength never dereferences null.
    text = (object)s == null ? "" : s;
    return 0;
  }
  
  // Set this builder's value from the given builder instance.
  public int CopyFrom(TextBuilder other) {
    text = other.GetContent();
    return 0;
  }
  
  // Append the given string to the actual string.
  public int Append(string s) {
    // Appending null leaves the text unchanged, because string concatenation treats null as empty.
    text += s;
    return 0;
  }
}
}
