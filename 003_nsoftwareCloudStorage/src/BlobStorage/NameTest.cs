using System;

namespace BlobStorage
{
    /// <summary>
    ///  Description: the name of an XML element or attribute (prefix, local name, namespace URI, qualified name)
    ///  and the test of an XPath step against it
    /// </summary>
    internal sealed class NameTest
    {
        // prefix
        internal string X;
        // namespace URI
        internal string qct;
        // local name
        internal string v;
        // qualified name as written
        internal string n;

        public NameTest() : this("", "", "", "") { }

        public NameTest(String name) : this("", name, "", name) { }

        public NameTest(String prefix, String localName, String uri, String qualifiedName)
        {
            X = prefix;
            v = localName;
            qct = uri;
            n = qualifiedName;
        }

        // whether an XPath step names this: its qualified name, its local name, or namespace URI/local name
        public bool B(String step)
        {
            if (step.Equals(n) || step.Equals(v))
                return true;
            if (qct.Length == 0)
                return false;
            String uri = qct.EndsWith("/", StringComparison.Ordinal) ? qct : qct + "/";
            return step.Equals(uri + v);
        }
    }
}
