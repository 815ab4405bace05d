/*
 * Builds outgoing JSON through primaryWriter and reads incoming JSON through secondaryWriter, both
 * set to build a DOM with output format 3. Request code calls the Write* helpers on primaryWriter,
 * while OnResponseReceived resets secondaryWriter, parses the response text and leaves its cursor
 * at "/json". The read helpers then move that cursor by XPath and read the text of the node it
 * lands on, so the current path is state shared by every read. HandleProperty exposes the same
 * navigation as named entries, and Reset reconfigures both writers after the base reset.
 */
using System;

namespace BlobStorage
{
	abstract class JsonNodeBase : TransferEngine2
	{
		/// <summary>
		/// Receives request properties and arrays; ConfigurePrimary clears it before each new body.
		/// </summary>
		protected internal JsonTextWriter primaryWriter;

		/// <summary>
		/// Holds the parsed response; its current XPath decides what every getter and read helper
		/// returns.
		/// </summary>
		protected internal JsonTextWriter secondaryWriter;

		/// <summary>
		/// Scratch text reused for the content-type check and number parsing, so its content is
		/// only valid within one call.
		/// </summary>
		private TextBuffer buffer = new TextBuffer();

		public JsonNodeBase(object owner, object context) : base(owner, context)
		{
			primaryWriter = new JsonTextWriter(owner, context);
			secondaryWriter = new JsonTextWriter(owner, context);
			InitializeWriters();
		}

		private void InitializeWriters()
		{
			ConfigurePrimary();
			ConfigureSecondary();
			buffer.Clear();
		}


		public ObjectList2 GetChildren() 
		{ 
			return secondaryWriter.GetXChildren();
		}

		/// <summary>
		/// Returns the child count of the current element; HandleProperty and CopyChildrenTo use it
		/// as the upper bound for child indexes.
		/// </summary>
		public int GetTotalBytes() 
		{ 
			return secondaryWriter.GetXChildCount();
		}

		public string ResetState() 
		{ 
			return secondaryWriter.GetXElement();
		}

		public string GetParentPath() 
		{ 
			return secondaryWriter.GetXParent();
		}

		public string GetXPath() 
		{ 
			return secondaryWriter.GetXPath();
		}

		public void SetAuthorizationValue(string path) 
		{ 
			secondaryWriter.SetXPath(path);
		}

		public string GetBodyMode() 
		{ 
			return secondaryWriter.GetXSubTree();
		}

		public string GetText() 
		{ 
			return secondaryWriter.GetXText();
		}

        public override void Reset()
		{
			base.Reset();
			InitializeWriters();
		}

		/// <summary>
		/// Entries flagged by IsFlag are reads and return the matching cursor value; XPath is the
		/// only entry whose unflagged form writes, moving the cursor to the entry's value. An index
		/// outside the child range falls through to "", so XChildName with qualifier 2 on an
		/// element with two children returns "".
		/// </summary>
		protected internal override string HandleProperty(ConfigEntry entry)
		{
			if (entry.NameEquals("XChildCount"))
			{
				if (entry.IsFlag()) return GetTotalBytes().ToString() ?? "";
			}
			else if (entry.NameEquals("XChildName"))
			{
				if (entry.IsFlag())
				{
					int index = entry.GetQualifierInt();
					if (index >= 0 && index < GetTotalBytes()) return ((JsonItem)this.GetChildren()[index]).GetName();
				}
			}
			else if (entry.NameEquals("XChildXText"))
			{
				if (entry.IsFlag())
				{
					int index = entry.GetQualifierInt();
					if (index >= 0 && index < GetTotalBytes()) return ((JsonItem)this.GetChildren()[index]).GetXText();
				}
			}
			else if (entry.NameEquals("XElement"))
			{
				if (entry.IsFlag()) return ResetState();
			}
			else if (entry.NameEquals("XParent"))
			{
				if (entry.IsFlag()) return this.GetParentPath();
			}
			else if (entry.NameEquals("XPath"))
			{
				if (entry.IsFlag()) return GetXPath();
                this.SetAuthorizationValue(entry.GetValue());
			}
			else if (entry.NameEquals("XSubTree"))
			{
				if (entry.IsFlag()) return GetBodyMode();
			}
			else if (entry.NameEquals("XText"))
			{
				if (entry.IsFlag()) return GetText();
			}
			else return base.HandleProperty(entry);
			return "";
		}


		/// <summary>
		/// Prefix match, so a content type carrying parameters after "application/json" still
		/// counts as JSON.
		/// </summary>
		protected internal bool GetResponseState()
		{
			buffer.SetText(GetReturnedContentType());

			return buffer.StartsWith("application/json");
		}

		protected internal override void OnResponseReceived(TextBuffer response)
		{
			// Resetting before the length check means an empty response leaves no earlier document
			// behind.
			ConfigureSecondary();

			if (response.GetLength() == 0) return;

			secondaryWriter.SetInput(response.GetText());
			secondaryWriter.Process();
			secondaryWriter.SetXPath("/json");
		}

		internal void ConfigurePrimary()
		{
			primaryWriter.Reset();
			primaryWriter.SetBuildDom(true);
			primaryWriter.SetOutputFormat(3);
		}

		/// <summary>
		/// The property name is written only when non-empty; otherwise the array is written
		/// unnamed. values must not be null here.
		/// </summary>
		internal void WriteArray(string name, StringList2 values, int type)
		{
			if (name != null && ((ProviderBase)this).GetLength(name) > 0)
			{
				primaryWriter.WritePropertyName(name);
			}

			primaryWriter.WriteStartArray();

			for (int i = 0; i < values.GetCount(); i++)
			{
				primaryWriter.WriteValue(values.GetItem(i), type);
			}

			primaryWriter.WriteEndArray();
		}

		internal void WriteArrayOptional(string name, StringList2 values, int type)
		{
			// Writes nothing when the name is null or empty, values is null, or the list has no
			// items.
			if (!(name != null && ((ProviderBase)this).GetLength(name) > 0 && values != null) || values.GetCount() == 0) return;

			this.WriteArray(name, values, type);
		}


		internal void WriteString(string name, string value)
		{
			primaryWriter.WriteProperty(name, value, 2);
		}

		internal void WriteStringWithType(string name, string value, int type)
		{
			// Skips the property entirely when name or value is null or empty.
			if (!(name != null && ((ProviderBase)this).GetLength(name) > 0 && value != null) || !(((ProviderBase)this).GetLength(value) > 0)) return;

			primaryWriter.WriteProperty(name, value, type);
		}

		internal void BuildRequest(string name, bool value)
		{
			primaryWriter.WriteProperty(name, value ? "true" : "false", 4);
		}

		/// <summary>
		/// Int and long values are both written with type code 3.
		/// </summary>
		internal void WriteInt(string name, int value)
		{
			primaryWriter.WriteProperty(name, value.ToString() ?? "", 3);
		}

		internal void WriteLong(string name, long value)
		{
			primaryWriter.WriteProperty(name, value.ToString() ?? "", 3);
		}

		internal void WriteEmpty(string name)
		{
			primaryWriter.WriteProperty(name, "", 5);
		}

		internal void ConfigureSecondary()
		{
			secondaryWriter.Reset();
			secondaryWriter.SetBuildDom(true);
			secondaryWriter.SetOutputFormat(3);
		}

		internal void CopyChildrenTo(StringList2 target)
		{
			// target is cleared first, so on an exception it may hold only part of the children.
			target.Clear();

			// The saved state is restored in finally, so the caller's cursor position survives
			// even if reading a child throws.
			bool state = secondaryWriter.SaveState();

			try
			{
				ObjectList2 children = this.GetChildren();

				for (int count = GetTotalBytes(), i = 0; i < count; i++)
				{
					target.Add(((JsonItem)children[i]).GetXText());
				}
			}
			finally 
			{
				secondaryWriter.RestoreState(state);
			}
		}

		internal bool IsTrueLiteral()
		{
			// Case-insensitive, so "TRUE" also counts.
			return this.CompareIgnoreCase("true", GetText()) == 0;
		}

		internal int ReadInt()
		{
			buffer.SetText(GetText());
			return buffer.ToInt();
		}

		internal long ReadLong()
		{
			buffer.SetText(GetText());
			return buffer.ToLong();
		}

		internal bool IsNullLiteral()
		{
			return this.CompareIgnoreCase("null", GetText()) == 0;
		}

		internal void AppendPath(string path, string suffix)
		{
			this.SetAuthorizationValue(path + suffix);
		}

		internal void AppendIndex(string path, int index)
		{
			AppendIndexed(path, index, "");
		}

		/// <summary>
		/// For example, path "/json/items", index 0 and suffix "/name" move the cursor to
		/// "/json/items/[0]/name".
		/// </summary>
		internal void AppendIndexed(string path, int index, string suffix)
		{
			this.SetAuthorizationValue(path + "/[" + index.ToString() + "]" + suffix);
		}

		internal bool PathExists(string path)
		{
			return secondaryWriter.XPathExists(path);
		}

		internal bool TryReadString(string path, TextBuffer result)
		{
			return this.TryReadValue(path, false, result);
		}

		/// <summary>
		/// When rejectNull is true, a node whose text is the literal null makes this return false.
		/// </summary>
		internal bool TryReadValue(string path, bool rejectNull, TextBuffer result)
		{
			string savedPath = secondaryWriter.GetXPath();

			if (!HasPath(path) || (rejectNull && IsNullLiteral()))
				return false;

			// After HasPath succeeds, the cursor is on path, so this reads that node before the
			// saved path is restored.
			result.SetText(secondaryWriter.GetXText());

			secondaryWriter.SetXPath(savedPath);

			return true;
		}

		/// <summary>
		/// Returns TrySetXPath's result; on success the cursor is moved, which is why TryReadValue
		/// saves and restores the path.
		/// </summary>
		internal bool HasPath(string path)
		{
			return secondaryWriter.TrySetXPath(path);
		}

		internal bool HasPathWithSuffix(string path, string suffix)
		{
			return HasPath(path + suffix);
		}
	}

}
