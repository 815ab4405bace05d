namespace BlobStorage {
  internal sealed class NameValueEntry : CloneableBase {
    public NameValueEntry() : this("", "") {}

    private string name = "";
    private string value = "";

    public NameValueEntry(string name, string value) {
      this.name = name;
      this.value = value;
    }
    public void SetName(string newName) {
      this.name = newName;
    }
    public string GetName() {
      return name;
    }
    public void SetValue(string newValue) {
      this.value = newValue;
    }
    public string GetValue() {
      return value;
    }
    public void AppendValue(string text) {
      if (value.Length > 0) {
        value += " ";
      }
      value += text;
    }
    public bool Matches(string otherName) {
      return StringUtil.Xd(otherName, name);
    }
  }
}
