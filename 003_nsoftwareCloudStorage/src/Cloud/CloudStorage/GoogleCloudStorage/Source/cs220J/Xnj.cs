/*
 * Holds an element's local name, prefix, namespace and qualified name, and tests a given name
 * against each form of it.
 */
using System;

namespace cs220J
{
    internal sealed class ElementName
    {
        public String LocalName;
        public String Prefix;
        public String Namespace;
        public String QualifiedName;

        public ElementName() { LocalName = ""; this.Prefix = ""; Namespace = ""; QualifiedName = ""; }
        public ElementName(String name) { LocalName = name; this.Prefix = ""; Namespace = ""; QualifiedName = name; }
        public ElementName(String prefix, String localName, String ns, String qualifiedName) { LocalName = localName; this.Prefix = prefix; Namespace = ns; QualifiedName = qualifiedName; }

        public String GetExpandedName() { String name = LocalName; if (Namespace.Length > 0 && !Namespace.EndsWith("/", StringComparison.Ordinal)) { name = "/" + name; } name = Namespace + name; return name; }
        /// <summary>
        /// Tries the qualified name first, then the local name, then the expanded name, returning
        /// true on the first XOV.oN hit.
        /// </summary>
        public bool Matches(String name) { if ((XOV.oN(QualifiedName, name)) || (XOV.oN(LocalName, name))) { return true; } if (XOV.oN(name, GetExpandedName())) { return true; } return false; }
    }
}
