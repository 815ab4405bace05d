/*
 * Holds one namespace declaration as a prefix and a value, plus a default flag, and compares
 * itself against plain strings. Equals checks a string against the stored value, while other
 * objects fall back to the base comparison; MatchesValue compares ignoring case.
 */
using System;

namespace BlobStorage
{
    /// <summary>
    ///  Description: xpath util
    /// </summary>
    internal sealed class NamespaceDeclaration2 : ConfigBase
    {
        string Name;
        string Pre;
        bool Default;

        /// <summary>
        /// Both the value and the prefix start empty.
        /// </summary>
        public NamespaceDeclaration2() : this("", "") { }

        public NamespaceDeclaration2(String n, String p)
        {
            Name = n;
            Pre = p;
        }

        public string GetValue()
        {
            return Name;
        }

        public string GetPrefix()
        {
            return Pre;
        }

        public bool IsDefault()
        {
            return Default;
        }

        public void SetDefault(bool ch)
        {
            Default = ch;
        }

        public override bool Equals(object o)
        {
            if (o is String)
            {
                string @out = (String)o;
                // For a string with a colon past position 0, the same prefix is added to both
                // sides before comparing.
                if (@out.IndexOf(":", StringComparison.Ordinal) > 0)
                    return (Pre + ":" + @out).Equals(Pre + ":" + Name);
                else
                    return @out.Equals(Name);
            }
            else
                return base.Equals(o);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            CharBuilder b = new CharBuilder();
            b.hs("");
            // A prefix equal to "xmlns" is left out; any other prefix is written after a colon,
            // followed by the quoted value.
            if (!Pre.Equals("xmlns"))
                b.hs(":" + Pre);
            b.hs("=\"" + Name + "\"");
            return b.r();
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public bool MatchesValue(string s)
        {
            return ByteSlicer.EqualsIgnoreCase(Name, s);
        }
    }
}
