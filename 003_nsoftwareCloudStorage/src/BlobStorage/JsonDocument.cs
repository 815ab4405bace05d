using System;
using System.Globalization;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// The JSON parser of JsonTextWriter: parses the input into a tree of JsonItem and moves over it by
	/// XPath ("/json/name/[2]/other", "..", "[last]"), giving the element, its children, text and subtree.
	/// </summary>
	internal sealed class JsonDocument : IDisposable
	{
		private object owner;
		private object syncRoot;
		private StringBuilder input = new StringBuilder();
		private bool parsed = true;
		private JsonItem root;
		private JsonItem current;

		private bool buildDom = true;
		private int stringProcessingOptions = 0;
		private bool showComplexText = false;
		private int inputFormat = 0;
		private bool cacheContent = true;
		private bool unescapeStrings = true;
		private bool ignoreExtraChars = false;
		private bool fireEventsOnBrackets = false;
		private bool zeroBased = false;
		private bool trackNameStackIndexes = false;
		private bool fireEndElementBeforeStackUpdate = false;
		private int xpathNotation = 0;
		private string recordStartDelimiter = "";
		private string recordEndDelimiter = "";
		private bool fireEventsForXml = false;

		public JsonDocument(object owner, object syncRoot)
		{
			this.owner = owner;
			this.syncRoot = syncRoot;
		}

		// ---- options

		public bool GetBuildDom() { return buildDom; }
		public void SetBuildDom(bool value) { buildDom = value; }
		public int GetStringProcessingOptions() { return stringProcessingOptions; }
		public void SetStringProcessingOptions(int value) { stringProcessingOptions = value; }
		public bool GetShowComplexText() { return showComplexText; }
		public void SetShowComplexText(bool value) { showComplexText = value; }
		public int GetInputFormat() { return inputFormat; }
		public void SetInputFormat(int value) { inputFormat = value; }
		public bool GetCacheContent() { return cacheContent; }
		public void SetCacheContent(bool value) { cacheContent = value; }
		public bool GetUnescapeStrings() { return unescapeStrings; }
		public void SetUnescapeStrings(bool value) { unescapeStrings = value; }
		public bool GetIgnoreExtraChars() { return ignoreExtraChars; }
		public void SetIgnoreExtraChars(bool value) { ignoreExtraChars = value; }
		public bool GetFireEventsOnBrackets() { return fireEventsOnBrackets; }
		public void SetFireEventsOnBrackets(bool value) { fireEventsOnBrackets = value; }
		public bool GetZeroBased() { return zeroBased; }
		public void SetZeroBased(bool value) { zeroBased = value; }
		public bool GetTrackNameStackIndexes() { return trackNameStackIndexes; }
		public void SetTrackNameStackIndexes(bool value) { trackNameStackIndexes = value; }
		public bool GetFireEndElementBeforeStackUpdate() { return fireEndElementBeforeStackUpdate; }
		public void SetFireEndElementBeforeStackUpdate(bool value) { fireEndElementBeforeStackUpdate = value; }
		public int GetXPathNotation() { return xpathNotation; }
		public void SetXPathNotation(int value) { xpathNotation = value; }
		public string GetRecordStartDelimiter() { return recordStartDelimiter; }
		public void SetRecordStartDelimiter(string value) { recordStartDelimiter = value ?? ""; }
		public string m() { return recordEndDelimiter; }
		public void vb(string value) { recordEndDelimiter = value ?? ""; }
		public bool GetFireEventsForXml() { return fireEventsForXml; }
		public void SetFireEventsForXml(bool value) { fireEventsForXml = value; }

		// ---- input

		// forget the document
		public void Reset()
		{
			input.Length = 0;
			parsed = true;
			root = null;
			current = null;
		}

		// more input text (parsed when the document is first looked at)
		public void AppendInput(char[] buffer, int offset, int count)
		{
			input.Append(buffer, offset, count);
			parsed = false;
		}

		// the whole input text, parsed now
		public void SetInput(string data)
		{
			Reset();
			input.Append(data ?? "");
			parsed = false;
			Parse();
		}

		private void Parse()
		{
			if (parsed) return;
			parsed = true;
			string text = input.ToString();
			int position = 0;
			SkipSpace(text, ref position);
			if (position >= text.Length) throw new MailProtocolException(10201, "No JSON data to parse.");
			root = ParseValue(text, ref position, "json", null);
			SkipSpace(text, ref position);
			if (position < text.Length && !ignoreExtraChars) throw Error("Extra characters after the JSON data", position);
			current = root;
			if (!cacheContent) input.Length = 0;
		}

		private static MailProtocolException Error(string what, int position)
		{
			return new MailProtocolException(10202, "Invalid JSON: " + what + " at offset " + position + ".");
		}

		private static void SkipSpace(string text, ref int position)
		{
			while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
		}

		private JsonItem ParseValue(string text, ref int position, string name, JsonItem parent)
		{
			SkipSpace(text, ref position);
			if (position >= text.Length) throw Error("Unexpected end", position);
			char c = text[position];
			JsonItem item;
			if (c == '{')
			{
				item = new JsonItem(name, JsonItem.KindObject, parent);
				position++;
				SkipSpace(text, ref position);
				if (position < text.Length && text[position] == '}')
				{
					position++;
					return item;
				}
				while (true)
				{
					SkipSpace(text, ref position);
					if (position >= text.Length || text[position] != '"') throw Error("Expected a property name", position);
					string key = ParseString(text, ref position, true);
					SkipSpace(text, ref position);
					if (position >= text.Length || text[position] != ':') throw Error("Expected ':'", position);
					position++;
					item.Children.Add(ParseValue(text, ref position, key, item));
					SkipSpace(text, ref position);
					if (position < text.Length && text[position] == ',')
					{
						position++;
						continue;
					}
					if (position < text.Length && text[position] == '}')
					{
						position++;
						return item;
					}
					throw Error("Expected ',' or '}'", position);
				}
			}
			if (c == '[')
			{
				item = new JsonItem(name, JsonItem.KindArray, parent);
				position++;
				SkipSpace(text, ref position);
				if (position < text.Length && text[position] == ']')
				{
					position++;
					return item;
				}
				while (true)
				{
					item.Children.Add(ParseValue(text, ref position, "", item));
					SkipSpace(text, ref position);
					if (position < text.Length && text[position] == ',')
					{
						position++;
						continue;
					}
					if (position < text.Length && text[position] == ']')
					{
						position++;
						return item;
					}
					throw Error("Expected ',' or ']'", position);
				}
			}
			if (c == '"')
			{
				item = new JsonItem(name, JsonItem.KindString, parent);
				item.Value = ParseString(text, ref position, unescapeStrings);
				return item;
			}
			int start = position;
			while (position < text.Length && text[position] != ',' && text[position] != '}' && text[position] != ']' && !char.IsWhiteSpace(text[position])) position++;
			string word = text.Substring(start, position - start);
			if (word == "true" || word == "false") item = new JsonItem(name, JsonItem.KindBool, parent);
			else if (word == "null") item = new JsonItem(name, JsonItem.KindNull, parent);
			else
			{
				double number;
				if (!double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) throw Error("Unexpected '" + word + "'", start);
				item = new JsonItem(name, JsonItem.KindNumber, parent);
			}
			item.Value = word;
			return item;
		}

		private static string ParseString(string text, ref int position, bool unescape)
		{
			int start = position;
			position++;
			StringBuilder value = new StringBuilder();
			while (true)
			{
				if (position >= text.Length) throw Error("Unterminated string", start);
				char c = text[position++];
				if (c == '"') break;
				if (c != '\\')
				{
					value.Append(c);
					continue;
				}
				if (position >= text.Length) throw Error("Unterminated string", start);
				char e = text[position++];
				switch (e)
				{
					case 'b': value.Append('\b'); break;
					case 'f': value.Append('\f'); break;
					case 'n': value.Append('\n'); break;
					case 'r': value.Append('\r'); break;
					case 't': value.Append('\t'); break;
					case 'u':
						if (position + 4 > text.Length) throw Error("Bad \\u escape", position);
						value.Append((char)Convert.ToInt32(text.Substring(position, 4), 16));
						position += 4;
						break;
					default: value.Append(e); break;
				}
			}
			return unescape ? value.ToString() : text.Substring(start + 1, position - start - 2);
		}

		// ---- navigation

		private JsonItem Current()
		{
			Parse();
			if (current == null) throw new MailProtocolException(10201, "No JSON document has been parsed.");
			return current;
		}

		// the element at path, or null
		private JsonItem Find(string path)
		{
			Parse();
			if (root == null || path == null) return null;
			if (path == "/") return root;
			JsonItem node = path.StartsWith("/") ? null : current;
			foreach (string step in path.Split('/'))
			{
				if (step.Length == 0) continue;
				if (node == null)
				{
					if (step != root.Name) return null;
					node = root;
					continue;
				}
				if (step == ".") continue;
				if (step == "..")
				{
					node = node.Parent;
					if (node == null) return null;
					continue;
				}
				string name = step;
				int index = 0;
				bool last = false;
				int bracket = step.IndexOf('[');
				if (bracket >= 0 && step.EndsWith("]"))
				{
					string inner = step.Substring(bracket + 1, step.Length - bracket - 2).Trim();
					name = step.Substring(0, bracket);
					if (inner == "last") last = true;
					else if (!int.TryParse(inner, out index)) return null;
					else if (!zeroBased) index--;
					if (index < 0 && !last) return null;
					// "name[i]": the i-th item of the array named name (as GlacierRequest.ReadArray reads "/json/Events[i]/")
					for (int i = 0; i < node.Children.Count && name.Length > 0; i++)
						if (((JsonItem)node.Children[i]).Name == name && ((JsonItem)node.Children[i]).Kind == JsonItem.KindArray) { node = (JsonItem)node.Children[i]; name = ""; }
				}
				JsonItem found = null;
				int seen = 0;
				JsonItem lastMatch = null;
				for (int i = 0; i < node.Children.Count; i++)
				{
					JsonItem child = (JsonItem)node.Children[i];
					if (name.Length > 0 && child.Name != name) continue;
					if (bracket < 0)
					{
						found = child;
						break;
					}
					lastMatch = child;
					if (!last && seen == index)
					{
						found = child;
						break;
					}
					seen++;
				}
				if (last) found = lastMatch;
				if (found == null) return null;
				node = found;
			}
			return node;
		}

		private string PathOf(JsonItem node)
		{
			if (node == null) return "";
			if (node.Parent == null) return "/" + node.Name;
			JsonItem parent = node.Parent;
			if (parent.Kind == JsonItem.KindArray)
			{
				int index = 0;
				for (int i = 0; i < parent.Children.Count; i++) if (parent.Children[i] == node) index = i;
				return PathOf(parent) + "/[" + (zeroBased ? index : index + 1) + "]";
			}
			return PathOf(parent) + "/" + node.Name;
		}

		// move to path; an error when there is no such element
		public void SetXPath(string path)
		{
			JsonItem found = Find(path);
			if (found == null) throw new MailProtocolException(10201, "XPath not found: " + path);
			current = found;
		}

		// move to path when it exists
		public bool TrySetXPath(string path)
		{
			JsonItem found = Find(path);
			if (found == null) return false;
			current = found;
			return true;
		}

		// whether path exists
		public bool HasXPath(string path)
		{
			return Find(path) != null;
		}

		public JsonItem CurrentItem
		{
			get { return Current(); }
		}

		// the current path, the element path and the parent's
		public string GetXPath() { return PathOf(Current()); }
		public string GetParentXPath() { return PathOf(Current().Parent); }

		// the current element's name
		public string GetElementName() { return Current().Name; }

		// its text (a value), or the JSON of an object or array when ShowXTextForComplexElement is on
		public string GetXText()
		{
			JsonItem node = Current();
			node.ShowComplexText = showComplexText;
			return node.GetXText();
		}

		// its JSON text
		public string GetJson() { return Current().ToJson(); }

		// its children
		public ObjectList2 GetChildren()
		{
			JsonItem node = Current();
			for (int i = 0; i < node.Children.Count; i++) ((JsonItem)node.Children[i]).ShowComplexText = showComplexText;
			return node.Children;
		}

		public int GetChildCount() { return Current().Children.Count; }

		public void Dispose()
		{
			Reset();
		}

		// ---- output helpers

		// text escaped for a JSON string (non-ASCII as \u escapes when asked, '/' as "\/" when asked)
		public static string EscapeString(string value, bool escape8Bit, bool escapeSlash)
		{
			StringBuilder text = new StringBuilder();
			foreach (char c in value ?? "")
			{
				switch (c)
				{
					case '"': text.Append("\\\""); break;
					case '\\': text.Append("\\\\"); break;
					case '\b': text.Append("\\b"); break;
					case '\f': text.Append("\\f"); break;
					case '\n': text.Append("\\n"); break;
					case '\r': text.Append("\\r"); break;
					case '\t': text.Append("\\t"); break;
					case '/': text.Append(escapeSlash ? "\\/" : "/"); break;
					default:
						if (c < 0x20 || (escape8Bit && c > 0x7E)) text.Append("\\u").Append(((int)c).ToString("x4"));
						else text.Append(c);
						break;
				}
			}
			return text.ToString();
		}

		// a number as JSON writes it; an error when it is not one
		public static string FormatNumber(string value)
		{
			string number = (value ?? "").Trim();
			double parsed;
			if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
				throw new MailProtocolException(10232, "Invalid number: " + value);
			return number;
		}
	
	}
}
