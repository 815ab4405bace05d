using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// One node of a parsed JSON document: an object, array or value, with its name in its parent.
	/// </summary>
	internal sealed class JsonItem
	{
		// kinds
		internal const int KindObject = 0, KindArray = 1, KindString = 2, KindNumber = 3, KindBool = 4, KindNull = 5;

		internal string Name = "";
		internal int Kind;
		internal string Value = "";
		internal JsonItem Parent;
		internal ObjectList2 Children = new ObjectList2();
		internal bool ShowComplexText;

		internal JsonItem(string name, int kind, JsonItem parent)
		{
			Name = name ?? "";
			Kind = kind;
			Parent = parent;
		}

		public string GetName()
		{
			return Name;
		}

		public string a()
		{
			return Name;
		}

		public string W()
		{
			return GetXText();
		}

		// first child, or null
		public JsonItem S()
		{
			return Children.Count > 0 ? (JsonItem)Children[0] : null;
		}

		// next sibling, or null
		public JsonItem c()
		{
			if (Parent == null) return null;
			for (int i = 0; i < Parent.Children.Count - 1; i++)
			{
				if (Parent.Children[i] == this) return (JsonItem)Parent.Children[i + 1];
			}
			return null;
		}

		// the value of a string, number, bool or null; the JSON text of an object or array when asked for
		public string GetXText()
		{
			if (Kind == KindObject || Kind == KindArray) return ShowComplexText ? ToJson() : "";
			return Value;
		}

		internal string ToJson()
		{
			StringBuilder text = new StringBuilder();
			Write(text);
			return text.ToString();
		}

		private void Write(StringBuilder text)
		{
			switch (Kind)
			{
				case KindObject:
				case KindArray:
					text.Append(Kind == KindObject ? '{' : '[');
					for (int i = 0; i < Children.Count; i++)
					{
						JsonItem child = (JsonItem)Children[i];
						if (i > 0) text.Append(',');
						if (Kind == KindObject) text.Append('"').Append(JsonDocument.EscapeString(child.Name, false, false)).Append("\":");
						child.Write(text);
					}
					text.Append(Kind == KindObject ? '}' : ']');
					break;
				case KindString:
					text.Append('"').Append(JsonDocument.EscapeString(Value, false, false)).Append('"');
					break;
				default:
					text.Append(Value);
					break;
			}
		}

		// Box (BoxApiClient2): the kind of the node
		public int n()
		{
			return Kind;
		}
	}
}
