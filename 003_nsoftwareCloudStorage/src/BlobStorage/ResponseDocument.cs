using System;
using System.Xml;

namespace BlobStorage
{
	/// <summary>
	/// The XML response of a request, read by paths: "/A/B" (first B under A), "/A/B[2]" (second B) and "/A/[3]" (third child of A), 1-based.
	/// </summary>
	internal sealed class ResponseDocument
	{
		private string input = "";
		private XmlDocument document = null;
		private XmlElement current = null;
		private string currentPath = "";

		public void SetInput(string text)
		{
			input = text ?? "";
		}

		public void Parse()
		{
			Clear();
			XmlDocument parsed = new XmlDocument();
			parsed.PreserveWhitespace = false;
			try
			{
				parsed.LoadXml(input.TrimStart('\uFEFF', ' ', '\r', '\n', '\t'));
			}
			catch (XmlException e)
			{
				throw new MailProtocolException(2, "Invalid XML response: " + e.Message);
			}
			document = parsed;
		}

		public void Clear()
		{
			document = null;
			current = null;
			currentPath = "";
		}

		public bool IsParsed()
		{
			return document != null;
		}

		// moves to the element at path; false (and no move) when there is none
		public bool Select(string path)
		{
			XmlElement found = Find(path);
			if (found == null) return false;
			current = found;
			currentPath = path;
			return true;
		}

		public string GetPath()
		{
			return currentPath;
		}

		public string GetName()
		{
			return current == null ? "" : current.LocalName;
		}

		public string GetText()
		{
			return current == null ? "" : current.InnerText;
		}

		public int GetChildCount()
		{
			if (current == null) return 0;
			int count = 0;
			foreach (XmlNode node in current.ChildNodes)
			{
				if (node is XmlElement) count++;
			}
			return count;
		}

		public bool TryGetAttribute(string path, string name, TextBuffer value)
		{
			XmlElement found = Find(path);
			if (found == null || !found.HasAttribute(name)) return false;
			value.SetText(found.GetAttribute(name));
			return true;
		}

		private XmlElement Find(string path)
		{
			if (document == null || document.DocumentElement == null || path == null) return null;
			string[] steps = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (steps.Length == 0) return null;
			XmlElement node = null;
			for (int i = 0; i < steps.Length; i++)
			{
				string name = steps[i];
				int index = 1;
				int open = name.IndexOf('[');
				if (open >= 0)
				{
					if (!name.EndsWith("]") || !int.TryParse(name.Substring(open + 1, name.Length - open - 2), out index)) return null;
					name = name.Substring(0, open);
				}
				if (node == null)
				{
					XmlElement root = document.DocumentElement;
					if (name.Length > 0 && root.LocalName != name) return null;
					if (index != 1) return null;
					node = root;
					continue;
				}
				XmlElement next = null;
				int seen = 0;
				foreach (XmlNode child in node.ChildNodes)
				{
					XmlElement element = child as XmlElement;
					if (element == null || (name.Length > 0 && element.LocalName != name)) continue;
					if (++seen == index)
					{
						next = element;
						break;
					}
				}
				if (next == null) return null;
				node = next;
			}
			return node;
		}

		// FileStorageRequest's names of SetInput and Parse
		public void r(string text)
		{
			SetInput(text);
		}

		public void k()
		{
			Parse();
		}
	}
}
