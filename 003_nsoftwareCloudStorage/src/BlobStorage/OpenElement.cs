/*
 * Records one element the writer has opened but not yet closed: its prefix, local name and
 * namespace, whether text was written inside it, and the namespace declarations it carries, kept
 * in the order they were added. XmlWriterCore pushes one of these for each element it starts. It
 * adds declarations while the start tag is open and searches them to decide which prefixes are
 * already bound.
 */
using System;

namespace BlobStorage
{
    internal sealed class OpenElement
    {
        public string LocalName;
        public string Prefix;
        public string NamespaceUri;
        public bool ContentStarted;
        public OpenElement() : this("", "", "")
        {  // bare bones constructor
        }
        public ObjectList2 Attributes = new ObjectList2();
        // attrs holds the element attrs in their order of declaration        
        public OpenElement(string c, string d, string e)
        {
            LocalName = d;
            NamespaceUri = e;
            this.Prefix = c;
        }

        /// <summary>
        /// Gives "prefix:local" when there is a prefix (for example "a" and "x" give "a:x"),
        /// otherwise the bare local name; this is the text of the end tag.
        /// </summary>
        public string QualifiedName()
        {
            if (this.Prefix.Length > 0)
            {
                return this.Prefix + ":" + LocalName;
            }
            else return LocalName;
      
        }
        public NamespaceDeclaration2 AddAttribute(string c, string d)
        {
            NamespaceDeclaration2 e = new NamespaceDeclaration2(d, c);
            Attributes.Add(e);
            return e;
        }
        /// <summary>
        /// Scans from the newest entry backwards, so if a prefix was added twice the later
        /// declaration is found.
        /// </summary>
        public NamespaceDeclaration2 FindAttribute(string c)
        {
            // returns the declaration with the given prefix, null if not found
            for (int d = Attributes.Count - 1; d >= 0; d--)
            {
                NamespaceDeclaration2 e = (NamespaceDeclaration2)Attributes[d];
                if (e.GetPrefix().Equals(c))
                {
                    return e;
                }
            }
            return null;
        }
    }
}
