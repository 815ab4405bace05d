using System.Collections.Generic;

namespace BlobStorage
{
  /// <summary>
  /// The XML reader's namespace scopes: one level for each open element, holding the declarations made on it.
  /// </summary>
  internal sealed class XmlNamespaceScopes
  {
    private List<List<NamespaceDeclaration2>> scopes = new List<List<NamespaceDeclaration2>>();

    // forget every scope
    public void Clear()
    {
      this.scopes.Clear();
    }

    // open the scope of an element
    public void PushScope()
    {
      this.scopes.Add(null);
    }

    // declare in the current scope
    public void Declare(NamespaceDeclaration2 declaration)
    {
      if (this.scopes.Count == 0)
      {
        this.scopes.Add(null);
      }
      int last = this.scopes.Count - 1;
      if (this.scopes[last] == null)
      {
        this.scopes[last] = new List<NamespaceDeclaration2>();
      }
      this.scopes[last].Add(declaration);
    }

    // the declarations of the current scope (null when none)
    public IList<NamespaceDeclaration2> CurrentDeclarations()
    {
      return this.scopes.Count == 0 ? null : this.scopes[this.scopes.Count - 1];
    }

    // close the scope of an element
    public void PopScope()
    {
      if (this.scopes.Count > 0)
      {
        this.scopes.RemoveAt(this.scopes.Count - 1);
      }
    }

    // the innermost declaration of prefix (the default namespace for ""), null when none
    public NamespaceDeclaration2 Find(string prefix)
    {
      for (int i = this.scopes.Count - 1; i >= 0; i--)
      {
        List<NamespaceDeclaration2> scope = this.scopes[i];
        if (scope == null)
        {
          continue;
        }
        for (int j = scope.Count - 1; j >= 0; j--)
        {
          if (scope[j].GetPrefix().Equals(prefix))
          {
            return scope[j];
          }
        }
      }
      return null;
    }
  }
}
