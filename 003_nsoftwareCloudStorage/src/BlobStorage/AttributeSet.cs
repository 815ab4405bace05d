/*
 * Holds a named, optionally scoped group of XmlAttribute children: AddChild appends to Children,
 * and FindChild searches from the newest child back, so when two children share a key the one
 * added last wins.
 */
namespace BlobStorage {
    internal sealed class AttributeSet
    {
        public string Name;
        public string Scope;
        public string Description;
        public bool IsEnabled;
        public AttributeSet() : this("", "", "") {}

        public ObjectList Children = new ObjectList();

        public AttributeSet(string scope, string name, string description) {
            this.Name = name;
            Description = description;
            Scope = scope;
        }

        /// <summary>
        /// With an empty Scope the name is returned alone; otherwise, e.g., scope "ds" and name
        /// "Sig" give "ds:Sig".
        /// </summary>
        public string QualifiedName() { if(Scope.Length > 0){ return Scope + ":" + this.Name; } else return this.Name; }

        public XmlAttribute AddChild(string name, string value) {
            XmlAttribute attribute = new XmlAttribute(value, name);
            Children.Add(attribute);
            return attribute;
        }

        /// <summary>
        /// Matches key against each child's GetNewLine() value and returns null when no child
        /// matches.
        /// </summary>
        public XmlAttribute FindChild(string key) {
            for(int index = Children.Count - 1; index >= 0; index-=1){
                XmlAttribute attribute = (XmlAttribute)Children[index];
                if(attribute.GetNewLine().Equals(key))
                    return attribute;
            }
                return null;

        }
    }
}
