using System;
namespace BlobStorage
{
    // a node of the JSON document ProcessingEngine builds: its name, its type
    // (0 object, 1 array, 2 string, 3 number, 4 bool, 5 null), its value text and its children
    internal sealed class XmlTreeNode
    {
        internal ProcessingEngine Engine;
        internal XmlTreeNode Parent;
        internal string Name = "" ;
        internal int Type;
        internal string Value = "" ;
        internal ObjectList Children = new ObjectList();
        public XmlTreeNode(ProcessingEngine engine, XmlTreeNode parent, string name, int type, string value)
        {
            Engine = engine;
            Parent = parent;
            Name = name ?? "" ;
            Type = type;
            Value = value ?? "" ;
        }
        // the name of the node
        public string r()
        {
            return Name;
        }
        // the text of the node, as XText gives it
        public string pp()
        {
            return Engine.TextOf(this);
        }
        // the first child (null when none): AuthClient walks a token response's fields with it and o()
        public XmlTreeNode U()
        {
            return Children.Count > 0 ? (XmlTreeNode)Children[0] : null;
        }
        // the next sibling (null after the last)
        public XmlTreeNode o()
        {
            if (Parent == null) return null;
            int index = Parent.Children.IndexOf(this);
            return index + 1 < Parent.Children.Count ? (XmlTreeNode)Parent.Children[index + 1] : null;
        }
    }
}
