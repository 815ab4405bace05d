using System.Text;

namespace BlobStorage
{
  /// <summary>
  /// The text the XML reader gathers for a value or an entity.
  /// </summary>
  internal sealed class TextBuilder2
  {
    private StringBuilder text;

    public TextBuilder2()
    {
      this.text = new StringBuilder();
    }

    public TextBuilder2(int capacity)
    {
      this.text = new StringBuilder(capacity);
    }

    public void Append(char c)
    {
      this.text.Append(c);
    }

    public void Append(string s)
    {
      this.text.Append(s);
    }

    // set the length (0 empties it)
    public void SetLength(int length)
    {
      this.text.Length = length;
    }

    public string GetText()
    {
      return this.text.ToString();
    }

    public int GetLength()
    {
      return this.text.Length;
    }
  }
}
