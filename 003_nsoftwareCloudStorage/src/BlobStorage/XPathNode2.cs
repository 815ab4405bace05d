/*
 * Models an element tree for path lookups. Each node keeps its children as a doubly linked sibling
 * list with first and last pointers, a count, and a list copy that is built on demand and cleared
 * by every insertion. SelectNode takes one location step and strips an optional bracketed
 * predicate and a namespace prefix. It then either picks a matching child or, in rt mode, tests
 * this node itself; when path.T() is true and a node was found, it calls itself on that node with
 * rt false. Prefixes resolve through LookupNamespace up the parent chain, and names are tested
 * through Matches.
 */
using System;

namespace BlobStorage
{
    /// <summary>
    ///  Description: xpath util
    /// </summary>
    internal sealed class XPathNode2 : ConfigBase
    {
        /// <summary>
        /// Parent, Previous and Next link this node into its parent's sibling list; Kid and Tail
        /// point at the first and last child and are null when there are none.
        /// </summary>
        private XPathNode2 Parent, Previous, Next, Kid, Tail;
        internal ObjectList2 Namespaces;
        internal ObjectList2 Attributes;
        /// <summary>
        /// Rebuilt by GetChildren and set to null on every insertion through AppendChild, so it
        /// never lags behind the sibling list.
        /// </summary>
        internal ObjectList2 ChildrenCache;
        internal string Text;
        internal int Line;
        internal int Index;
        internal int Column;
        internal int Weight;
        int NumKids;
        bool NameOnly;
        NameTest Label;

        public XPathNode2()
        {
            Namespaces = new ObjectList2();
            Attributes = new ObjectList2();
            Label = new NameTest();
            NameOnly = true;
            Text = "";
        }

        /// <summary>
        /// The attribute and namespace lists are stored as passed, not copied, so the caller's
        /// later changes show up in this node.
        /// </summary>
        internal XPathNode2(XPathNode2 parent, NameTest lab, ObjectList2 attrs, ObjectList2 nss, int line, int column)
        {
            Parent = parent;
            Label = lab;
            NameOnly = false;
            Attributes = attrs;
            Namespaces = nss;
            Line = line;
            Column = column;
            Text = "";
        }

        public string NodeName()
        {
            return Label.n;
        }

        /// <summary>
        /// Recurses to the root: a node "c" under "b" under root "a" gives "/a/b/c".
        /// </summary>
        public string FullPath()
        {
            string p = "";
            if (Parent != null)
                p = Parent.FullPath();
            return p + "/" + NodeName();
        }

        public XPathNode2 GetParent()
        {
            return Parent;
        }

        public int ChildCount()
        {
            return NumKids;
        }

        /// <summary>
        /// The cached list is returned itself, so callers share it until the next insertion.
        /// </summary>
        public ObjectList2 GetChildren()
        {
            if (ChildrenCache == null)
            {
                ChildrenCache = new ObjectList2(NumKids);
                for (XPathNode2 x = Kid; x != null; x = x.Next)
                    ChildrenCache.Add(x);
            }
            return ChildrenCache;
        }

        /// <summary>
        /// The argument may be a prefix or the namespace value itself; this node's declarations are
        /// checked before its ancestors', and "" means no match up to the root.
        /// </summary>
        public string LookupNamespace(string n)
        {
            for (int i = 0; i < Namespaces.Count; i++)
            {
                NamespaceDeclaration2 ns = (NamespaceDeclaration2)Namespaces[i];
                if (ns.GetPrefix().Equals(n) || ns.GetValue().Equals(n))
                    return ns.GetValue();
            }
            return Parent != null ? Parent.LookupNamespace(n) : "";
        }

        /// <summary>
        /// With rt false the step is resolved against this node's children; with rt true this node
        /// itself is tested and returned if it passes. Null means nothing qualified.
        /// </summary>
        public XPathNode2 SelectNode(LocationStep path, bool rt)
        {
            XPathNode2 n = null;
            String e = path.e();

            if (e.Equals("."))
                n = this;
            else if (e.Equals(".."))
                n = Parent;
            else
            {
                int ii = 0;
                int jj = 0;
                String bs = "";
                // A step such as "item[2]" is split into e = "item" and bs = "2".
                if ((ii = e.IndexOf("[", StringComparison.Ordinal)) > -1)
                {
                    jj = e.IndexOf("]", ii, StringComparison.Ordinal);
                    bs = ByteSlicer.Slice(e, ii + 1, jj).Trim();
                    e = ByteSlicer.Slice(e, 0, ii).Trim();
                }

                // "ns:item" becomes the resolved namespace value plus "/" plus "item"; an unknown
                // prefix returns null.
                if ((ii = e.IndexOf(":", StringComparison.Ordinal)) > -1)
                {
                    String pre = LookupNamespace(ByteSlicer.Slice(e, 0, ii).Trim());
                    if (pre.Length == 0)
                        return null;
                    if (!pre.EndsWith("/", StringComparison.Ordinal))
                        pre += "/";
                    e = pre + ByteSlicer.SubstringFrom(e, ii + 1).Trim();
                }

                if (rt && e.Length > 0 && !Matches(e))
                    return null;

                // Predicates are evaluated only when there are children or this node is under
                // test; otherwise a bracketed step selects nothing.
                if (bs.Length > 0 && (Kid != null || rt))
                {
                    if (IsNumeric(bs))
                    {
                        ii = ParseNumber(bs);
                        // When this node is under test, only position 1 passes, with or without
                        // children.
                        if (Kid == null && rt)
                        {
                            if (ii != 1)
                                return null;
                        }
                        else
                        {
                            // Positions are 1-based and checked against the total child count, not
                            // the count of matching children.
                            if (ii < 1 || ii > NumKids)
                                return null;

                            if (!rt)
                            {
                                // With no name left, as in "[3]", the third child is taken
                                // straight from the child list.
                                if (e.Length == 0)
                                    n = (XPathNode2)GetChildren()[ii - 1];
                                else
                                {
                                    // Only children matching the name are counted: for "item[2]"
                                    // the walk stops at the second "item" child, and n ends null
                                    // if there are fewer.
                                    n = Kid;
                                    for (; n != null; n = n.Next)
                                    {
                                        if (n.Matches(e))
                                            ii--;
                                        if (ii == 0)
                                            break;
                                    }
                                }
                            }
                            else if (ii != 1)
                                return null;
                        }
                    }
                    else if (bs.StartsWith("@", StringComparison.Ordinal))
                    {
                        // va stays null for "[@id]", so HasAttribute accepts any value.
                        String na = ""; String va = null;
                        // For "@id='7'", '=' sits at 3, so na is "id", ii becomes 4 and jj 6;
                        // quotes matching the last character are skipped from both ends, leaving
                        // ii and jj at 5, and va is "7".
                        if ((ii = bs.IndexOf("=", 1, StringComparison.Ordinal)) > 1)
                        {
                            na = ByteSlicer.Slice(bs, 1, ii).Trim();
                            ii++;
                            jj = bs.Length - 1;
                            char c = bs[jj];
                            if (c == '"' || c == '\'')
                                while (ii < jj && bs[ii] == c)
                                    ii++;
                            c = bs[jj];
                            if (c == '"' || c == '\'')
                                while (jj >= ii && bs[jj] == c)
                                    jj--;
                            va = ByteSlicer.Slice(bs, ii, jj + 1).Trim();
                        }
                        else
                            na = ByteSlicer.SubstringFrom(bs, 1).Trim();

                        // Picks the first child matching both the name and the attribute test.
                        if (!rt)
                        {
                            n = Kid;
                            for (; n != null; n = n.Next)
                                if (n.Matches(e) && n.HasAttribute(na, va))
                                    break;
                        }
                        else if (!HasAttribute(na, va))
                            return null;
                    }
                    else if (bs.StartsWith("last()", StringComparison.Ordinal))
                    {
                        // "last()" picks the last matching child; "last()-2" skips two matches
                        // walking back from Tail, giving the third-to-last. An empty offset counts
                        // as 0, and a non-numeric one yields null.
                        jj = 0;
                        if ((ii = bs.IndexOf("-", StringComparison.Ordinal)) > -1)
                        {
                            String nn = ByteSlicer.SubstringFrom(bs, ii + 1).Trim();
                            if (IsNumeric(nn))
                                jj = ParseNumber(nn);
                            else
                                return null;
                        }

                        n = Tail;
                        for (; n != null; n = n.Previous)
                        {
                            if (n.Matches(e))
                            {
                                if (jj == 0)
                                    break;
                                jj--;
                            }
                        }
                    }
                    else
                        return null;
                }
                else if (!rt)
                {
                    // Without a predicate, the first child whose name matches is taken.
                    n = Kid;
                    for (; n != null; n = n.Next)
                    {
                        if (n.Matches(e))
                            break;
                    }
                }
            }

            // In rt mode the result is this node whenever no earlier check rejected it, even after
            // a last() walk.
            if (rt)
                n = this;

            // The same step is then applied to the chosen node with rt false, selecting among its
            // children.
            if (path.T() && n != null)
                return n.SelectNode(path, false);

            return n;
        }

        public bool Matches(String o)
        {
            // An empty name or "*" matches every node.
            if (o.Length == 0 || o.Equals("*"))
                return true;
            return Label.B(o);
        }

        /// <summary>
        /// An empty string counts as numeric here, and ParseNumber turns it into 0.
        /// </summary>
        private static bool IsNumeric(String o)
        {
            for (int i = 0; i < o.Length; i++)
            {
                if (!char.IsDigit(o[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Digits accumulate left to right, so "42" gives 4 then 42; it is only called on strings
        /// IsNumeric has accepted.
        /// </summary>
        private static int ParseNumber(String o)
        {
            int i = 0;
            for (int j = 0; j < o.Length; j++)
                i = i * 10 + (o[j] - '0');
            return i;
        }

        /// <summary>
        /// A name like "x:id" also requires the attribute's prefix to be "x"; a null val accepts
        /// any value.
        /// </summary>
        public bool HasAttribute(String name, String val)
        {
            String e = "";
            int i = name.IndexOf(":", StringComparison.Ordinal);
            if (i >= 0)
            {
                e = ByteSlicer.Slice(name, 0, i);
                name = ByteSlicer.SubstringFrom(name, i + 1);
            }

            for (int ii = 0; ii < Attributes.Count; ii++)
            {
                Attribute p = (Attribute)Attributes[ii];

                if (e.Length > 0 && !p.GetPrefix().Equals(e))
                    continue;

                if (p.GetName().Equals(name) && (val == null || p.GetValue().Equals(val)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Passing Tail appends at the end, or makes the node the only child when the list is
        /// empty.
        /// </summary>
        public void AppendChild(XPathNode2 p)
        {
            p.Parent = this;
            InsertAfter(Tail, p);
        }

        /// <summary>
        /// NumKids grows on both branches; a null x or an empty list sends y to the front instead.
        /// </summary>
        private void InsertAfter(XPathNode2 x, XPathNode2 y)
        {
            NumKids++;
            if (Kid == null || Tail == null || x == null)
                InsertFirst(y);
            else
            {
                // y is spliced between x and its old successor, and becomes Tail when x was last.
                XPathNode2 z = x.Next;
                x.Next = y;
                y.Previous = x;
                y.Next = z;
                if (z == null)
                    Tail = y;
                ChildrenCache = null;
            }
        }

        private void InsertFirst(XPathNode2 n)
        {
            XPathNode2 x = Kid;
            if (x == null)
            {
                Kid = Tail = n;
                n.Next = null;
                n.Previous = null;
            }
            else
            {
                n.Next = Kid;
                Kid.Previous = n;
                Kid = n;
            }
            ChildrenCache = null;
        }

        /// <summary>
        /// Because it uses Matches, an empty name or "*" returns the first child.
        /// </summary>
        public XPathNode2 FindChild(string val)
        {
            for (XPathNode2 n = Kid; n != null; n = n.Next)
            {
                if (n.Matches(val))
                    return n;
            }
            return null;
        }

        /// <summary>
        /// Follows io links from the first child: 0 or a negative index gives the first child, and
        /// an index past the end gives null.
        /// </summary>
        public XPathNode2 GetChild(int io)
        {
            XPathNode2 n = Kid;
            for (; io-- > 0 && n != null; n = n.Next) ;
            return n;
        }

        public string GetText()
        {
            return Text.ToString();
        }

        public void SetText(string meth)
        {
            Text = meth;
        }

        /// <summary>
        /// MemberwiseClone copies shallowly, so the clone shares its lists and parent and sibling
        /// links with this node.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
