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
    }
}
