/*
 * Keeps a document's title, author, category and summary, each in its own TextBuffer, behind get
 * and set pairs. Both constructors run ResetFields before any value is set, and Clone builds a new
 * instance from the current values.
 */
using BlobStorage;

namespace BlobStorage {
internal sealed class DocumentMetadata {
  private TextBuffer title = new TextBuffer();
  private TextBuffer author = new TextBuffer();
  private TextBuffer category = new TextBuffer();
  private TextBuffer summary = new TextBuffer();

  public DocumentMetadata() {
    ResetFields();
  }

  /// <summary>
  /// Parameters run author, category, summary, title, not the order the fields are declared in.
  /// </summary>
  public DocumentMetadata(
    string author,
    string category,
    string summary,
    string title
  ) {
    ResetFields();
    SetAuthor(author);
    SetCategory(category);
    SetSummary(summary);
    SetTitle(title);
  }

  public void ResetFields() {
    this.title.o();
    this.author.o();
    this.category.o();
    this.summary.o();
  }

  public string GetTitle() { return this.title.n(); }
  public void SetTitle(string value) { this.title.k(value); }

  public string GetAuthor() { return this.author.n(); }
  public void SetAuthor(string value) { this.author.k(value); }

  public string GetCategory() { return this.category.n(); }
  public void SetCategory(string value) { this.category.k(value); }

  public string GetSummary() { return this.summary.n(); }
  public void SetSummary(string value) { this.summary.k(value); }

  public object Clone() {
    // Arguments must match the constructor's parameter order, or values land in the wrong fields.
    return new DocumentMetadata(GetAuthor(), GetCategory(), GetSummary(), GetTitle());
  }
}}
