/*
 * Builds JSON text one token at a time and also wraps a JsonDocument parser, so one object both
 * writes and reads JSON. All Write* calls go through WriteToken, which checks the token against
 * the ScopeStack state in verifyAction, adds commas and optional pretty-print padding, sends the
 * text through WriteOutput to a stream or the OutputData buffer, and then updates the state. Once
 * the outermost value is complete, the output is flushed and may be closed. In that done state
 * every token is rejected until Reset clears the scopes. Reading goes through Process, which feeds
 * the document from a file, a stream or the Data string; the XPath getters then query it.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;
using BlobStorage;

namespace BlobStorage
{
	internal sealed class JsonTextWriter : ITimeoutSettings, IWriterSink
	{
		private JsonDocument document;
		private bool OutOpened;
		private IWriterListener listener;
		private string Data = "";
		private StringBuilder OutputData = new StringBuilder();
		private string InputFile = "";
		private string OutputFile = "";
		/// <summary>
		/// True when the stream is to be closed when work ends: always for a file opened by this
		/// class, otherwise copied from CloseInputStreamAfterProcess or
		/// CloseOutputStreamAfterProcess.
		/// </summary>
		private bool closeInputStream = false;
		private bool closeOutputStream = false;
		private IStreamAdapter InputFileStream = null;
		private IStreamAdapter OutputFileStream = null;
		/// <summary>
		/// Closing rules for streams supplied by the caller; ApplyConfig entries of the same names
		/// read and change them.
		/// </summary>
		private bool CloseInputStreamAfterProcess = true;
		private bool CloseOutputStreamAfterProcess = true;
		/// <summary>
		/// Adds two-space indentation and CRLF line breaks in WriteToken.
		/// </summary>
		private bool PrettyPrint = false;
		private string CheckPath = "";
		private bool EscapeForwardSlashes = true;
		/// <summary>
		/// Passed to JsonDocument.EscapeString for every property name and string value; the
		/// Escape8BitASCII and EscapeForwardSlashes config entries set them.
		/// </summary>
		private bool Escape8BitActive = true;
		private bool EscapeForwardSlashesActive = true;
		/// <summary>
		/// Open objects and arrays of the JSON being written, each with a state (0 start, 1 object,
		/// 2 after a property name, 3 array, 4 done) and an item count that decides commas.
		/// </summary>
		private ScopeStack statestack = new ScopeStack();
		/// <summary>
		/// XPaths pushed by SaveState and popped by RestoreState, last in, first out.
		/// </summary>
		private System.Collections.Generic.Stack<string> savedPaths = new System.Collections.Generic.Stack<string>();
		private int outputFormat = 0;

		// Constructor
		public JsonTextWriter(object owner, object sync) : base(sync)
		{
			if (owner is IWriterListener)
			{
				listener = (IWriterListener)owner;
			}
			// Created before Reset runs, because Reset calls document.Reset.
			document = new JsonDocument(this, SyncRoot);
			Base64Util.Kv("UTF-8");
			try
			{
				// A MailProtocolException from this first Reset is swallowed, so construction
				// still succeeds.
				Reset();
			}
			catch (MailProtocolException)
			{
			}
		}

		// Methods
		public bool GetBuildDom()
		{
			return document.GetBuildDom();
		}
		public void SetBuildDom(bool value)
		{
			document.SetBuildDom(value);
		}
		public void SetInput(string value)
		{
			Data = value;
		}
		public string GetOutputData()
		{
			return OutputData.ToString();
		}
		public ObjectList2 GetXChildren()
		{
			return document.GetChildren();
		}

		public int GetXChildCount()
		{
			return document.GetChildCount();
		}

		public string GetXElement()
		{
			return document.GetElementName();
		}

		public JsonItem GetCurrentNode()
		{
			return document.CurrentItem;
		}

		public string GetXParent()
		{
			return document.GetParentXPath();
		}

		public string GetXSubTree()
		{
			return document.GetJson();
		}

		public void SetXPath(string value)
		{
			document.SetXPath(value);
		}

		public string GetXPath()
		{
			return document.GetXPath();
		}

		public string GetXText()
		{
			return document.GetXText();
		}

		public int GetStringProcessingOptions()
		{
			return document.GetStringProcessingOptions();
		}

		public bool GetShowXText()
		{
			return document.GetShowComplexText();
		}

		public void SetStringProcessingOptions(int value)
		{
			document.SetStringProcessingOptions(value);
		}

		public void SetShowXText(bool value)
		{
			document.SetShowComplexText(value);
		}

		public void Reset()
		{
			// Clears output text, file names and the scope stack back to state 0, so a new
			// document can be written after a finished one; InputFileStream and OutputFileStream
			// are left as they are.
			CheckPath = "";
			Data = "";
			OutputData = new StringBuilder();
			InputFile = "";
			OutputFile = "";
			OutOpened = false;
			EscapeForwardSlashes = true;
			closeInputStream = false;
			closeOutputStream = false;
			document.Reset();
			statestack.ClearScopes();
		}

		public void Process()
		{
			// Checked before any input is read; the combination is rejected with error 202.
			if (document.GetInputFormat() != 0 && GetBuildDom())
				throw new MailProtocolException(202, "When InputFormat is not SINGLE(0), BuildDOM should be set to false.");

			// A stream or an input file name takes priority over the Data string.
			if (InputFileStream != null || GetLength(InputFile) > 0)
			{
				try
				{
					document.Reset();
					if (GetLength(InputFile) > 0)
					{
						InputFileStream = new FileReader(InputFile);
						// A file opened here is always closed at the end; a caller's stream is
						// closed only when CloseInputStreamAfterProcess is true.
						closeInputStream = true;
					}
					else
						closeInputStream = CloseInputStreamAfterProcess;

					TextReader reader = PlatformUtil.CreateStreamReader(InputFileStream, Base64Util.n());
					char[] buffer = new char[131072];
					int n = 0;
					// Reads blocks of up to 131072 chars and passes each block's first n chars to
					// the document; a Read that returns 0 ends the input.
					while ((n = reader.Read(buffer, 0, buffer.Length)) > 0) // stops when n = 0
					{
						document.AppendInput(buffer, 0, n);
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new MailProtocolException(305, "Can't read file \"" + InputFile + "\": " + MailProtocolException.DescribeError(ex));
				}
				finally
				{
					// Close errors are ignored and the reference is dropped, so a later Process
					// with no new stream and no InputFile uses Data.
					if (closeInputStream && InputFileStream != null)
					{
						try
						{
							InputFileStream.CloseAdapter();
						}
						catch (System.IO.IOException)
						{
						}
						InputFileStream = null;
					}
				}
			}
			else // DEFAULT Mode - when Data is used
			{
				document.SetInput(Data);
			}

			// When CheckPath is set and found, the document moves to it and Process ends by
			// throwing code 0 with that element's text as the message.
			if (CheckPath.Length > 0)
			{
				if (document.HasXPath(CheckPath))
				{
					document.SetXPath(CheckPath);
					throw new MailProtocolException(0, document.GetXText());
				}
			}
		}

		public void WriteStartObject()
		{
			WriteToken("{", 0);
		}
		public void WriteEndObject()
		{
			WriteToken("}", 1);
		}
		public void WriteStartArray()
		{
			WriteToken("[", 2);
		}
		public void WriteEndArray()
		{
			WriteToken("]", 3);
		}
		public void WritePropertyName(string value)
		{
			WriteToken(value, 4);
		}

		public void WriteValue(string value, int type)
		{
			// value type -> token type
			int _value = 9; // default NONE

			// Maps the caller's value type to a token type: 2 string, 3 number, 4 boolean, 5 null;
			// 0, 1, 6 and any other number give NONE, which writes the text unchanged.
			switch (type)
			{
				case 0:
					_value = 9; // 9 = NONE
					break;
				case 1:
					_value = 9; // 9 = NONE
					break;
				case 2:
					_value = 5; // 5 = STRING
					break;
				case 3:
					_value = 6; // 6 = NUMBER
					break;
				case 4:
					_value = 7; // 7 = BOOLEAN
					// Normalized first, so " True " reaches WriteToken as "true" and passes its
					// check.
					value = value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
					break;
				case 5:
					_value = 8; // 8 = NULL
					break;
				case 6:
					_value = 9; // 9 = NONE
					break;
			}

			WriteToken(value, _value);
		}
		public void WriteProperty(string propertyName, string value, int type)
		{
			WritePropertyName(propertyName);
			WriteValue(value, type);
		}
		public void WriteRaw(string value)
		{
			// Type 6 means token NONE: no quotes or escaping, but commas, padding and state
			// changes still apply.
			WriteValue(value, 6);
		}

		public bool XPathExists(string pattern)
		{
			return document.HasXPath(pattern);
		}
		public bool TrySetXPath(string pattern)
		{
			return document.TrySetXPath(pattern);
		}

		// remember the current XPath (RestoreState goes back to it)
		public bool SaveState()
		{
			// Always returns true; the result is meant to be passed back to RestoreState.
			savedPaths.Push(document.GetXPath());
			return true;
		}

		public void RestoreState(bool saved)
		{
			// Does nothing when saved is false or the stack is empty, so the current XPath stays.
			if (saved && savedPaths.Count > 0) document.SetXPath(savedPaths.Pop());
		}

		// the output format of the written JSON (kept for the OutputFormat setting)
		public void SetOutputFormat(int format)
		{
			outputFormat = format;
		}

		// properties' get & let

		protected internal override string ApplyConfig(ConfigEntry entry)
		{
			// Each entry works in one of two modes: when IsFlag() is true the current value is
			// returned as text and nothing changes; otherwise the value is applied and "" is
			// returned.
			if (entry.NameEquals("CacheContent"))
			{
				if (entry.IsFlag()) return document.GetCacheContent().ToString() ?? "";
				document.SetCacheContent(entry.AsBool());
			}
			else if (entry.NameEquals("ReturnRawString"))
			{
				// The inverse of the document's UnescapeStrings: ReturnRawString true turns
				// unescaping off.
				if (entry.IsFlag()) return (!document.GetUnescapeStrings()).ToString() ?? "";
				document.SetUnescapeStrings(!entry.AsBool());
			}
			else if (entry.NameEquals("IgnoreExtraChars"))
			{
				if (entry.IsFlag()) return document.GetIgnoreExtraChars().ToString() ?? "";
				document.SetIgnoreExtraChars(entry.AsBool());
			}
			else if (entry.NameEquals("FireEventsOnBrackets"))
			{
				if (entry.IsFlag()) return document.GetFireEventsOnBrackets().ToString() ?? "";
				document.SetFireEventsOnBrackets(entry.AsBool());
			}
			else if (entry.NameEquals("XPathZeroBased"))
			{
				if (entry.IsFlag()) return document.GetZeroBased().ToString() ?? "";
				document.SetZeroBased(entry.AsBool());
			}
			else if (entry.NameEquals("TrackNameStackIndexes"))
			{
				if (entry.IsFlag()) return document.GetTrackNameStackIndexes().ToString() ?? "";
				document.SetTrackNameStackIndexes(entry.AsBool());
			}
			else if (entry.NameEquals("FireEndElementBeforeStackUpdate"))
			{
				if (entry.IsFlag()) return document.GetFireEndElementBeforeStackUpdate().ToString() ?? "";
				document.SetFireEndElementBeforeStackUpdate(entry.AsBool());
			}
			else if (entry.NameEquals("StringProcessingOptions"))
			{
				if (entry.IsFlag()) return GetStringProcessingOptions().ToString() ?? "";
				SetStringProcessingOptions(entry.AsInt());
			}
			else if (entry.NameEquals("XpathNotation"))
			{
				if (entry.IsFlag()) return document.GetXPathNotation().ToString() ?? "";
				document.SetXPathNotation(entry.AsInt());
			}
			else if (entry.NameEquals("CloseInputStreamAfterProcess"))
			{
				if (entry.IsFlag()) return CloseInputStreamAfterProcess.ToString() ?? "";
				CloseInputStreamAfterProcess = entry.AsBool();
			}
			else if (entry.NameEquals("CloseOutputStreamAfterProcess"))
			{
				if (entry.IsFlag()) return CloseOutputStreamAfterProcess.ToString() ?? "";
				CloseOutputStreamAfterProcess = entry.AsBool();
			}
			else if (entry.NameEquals("Escape8BitASCII"))
			{
				if (entry.IsFlag()) return Escape8BitActive.ToString() ?? "";
				Escape8BitActive = entry.AsBool();
			}
			else if (entry.NameEquals("ShowXTextForComplexElement"))
			{
				if (entry.IsFlag()) return document.GetShowComplexText().ToString() ?? "";
				document.SetShowComplexText(entry.AsBool());
			}
			else if (entry.NameEquals("RecordStartDelimiter"))
			{
				if (entry.IsFlag()) return document.GetRecordStartDelimiter();
				document.SetRecordStartDelimiter(entry.GetRawValue());
			}
			else if (entry.NameEquals("RecordEndDelimiter"))
			{
				if (entry.IsFlag()) return document.m();
				document.vb(entry.GetRawValue());
			}
			else if (entry.NameEquals("InputFormat"))
			{
				if (entry.IsFlag()) return document.GetInputFormat().ToString() ?? "";
				document.SetInputFormat(entry.AsInt());
			}
			else if (entry.NameEquals("PrettyPrint"))
			{
				if (entry.IsFlag()) return PrettyPrint.ToString() ?? "";
				PrettyPrint = entry.AsBool();
			}
			else if (entry.NameEquals("EscapeForwardSlashes"))
			{
				if (entry.IsFlag()) return EscapeForwardSlashesActive.ToString() ?? "";
				EscapeForwardSlashesActive = entry.AsBool();
			}
			else if (entry.NameEquals("ElementXPath") && entry.IsFlag())
			{
				// Read only: a non-flag ElementXPath entry falls through to the base class.
				return document.GetXPath();
			}
			else if (entry.NameEquals("FireEventsForXML"))
			{
				if (entry.IsFlag()) return document.GetFireEventsForXml().ToString() ?? "";
				// Setting FireEventsForXML also sets FireEventsOnBrackets to the same value, but
				// reading it reports only the XML flag.
				document.SetFireEventsOnBrackets(entry.AsBool());
				document.SetFireEventsForXml(entry.AsBool());
			}
			else
			{
				return base.ApplyConfig(entry);
			}
			return "";
		}
		// lifetime methods

		public override void DisposeCore(bool Q)
		{
			// The document is disposed before the base cleanup runs.
			if (document != null) document.Dispose();
			base.DisposeCore(Q);
		}
		// events from base

		public override void FireError(int ErrorCode, string Description)
		{
			// With no listener the error is dropped, so only an owner that implements
			// IWriterListener sees these reports.
			if (listener != null)
			{
				listener.M(ErrorCode, Description);
			}
		}
		// events from the document

		public void vO(string DataFormat)
		{
			// This and the later event members pass to the listener only when the constructor's
			// owner was an IWriterListener; otherwise they do nothing.
			if (listener != null)
			{
				listener.n(DataFormat);
			}
		}

		public void vg(string delimiter)
		{
			if (listener != null)
			{
				listener.P(delimiter);
			}
		}

		public void vb(string delimiter)
		{
			if (listener != null)
			{
				listener.g(delimiter);
			}
		}

		public void vC(string XML)
		{
			if (listener != null)
			{
				listener.s(XML);
			}
		}

		public void tM(string fragment)
		{
			if (listener != null)
			{
				listener.R(fragment);
			}
		}

		public void vq()
		{
			if (listener != null)
			{
				listener.C();
			}
		}

		public void vp()
		{
			if (listener != null)
			{
				listener.X();
			}
		}

		// COMPOSER METHODS

		private void WriteToken(string value, int type) // types: BEGIN_OBJECT, END_OBJECT, BEGIN_ARRAY, END_ARRAY, PROPERTY, STRING_VALUE, NUMBER_VALUE, BOOLEAN, NULL, NONE
		{
			// Types 5 to 9 (string, number, boolean, null, none) count as values.
			bool isValueType = (type >= 5) && (type <= 9);

			int prevState = statestack.CurrentState();
			// Throws before anything is written, so a rejected token leaves output and state
			// unchanged.
			verifyAction(prevState, type);

			// The first token of each document opens the output.
			if (prevState == 0) OpenOutput();   // 0 = start

			// Example: after StartObject, Property "a", Value 1, the object's count is 1, so
			// Property "b" gets a comma and the text is {"a":1,"b":. In an array, any value or
			// nested begin after the first item also gets one.
			bool appendComma = (((prevState == 1) && (type == 4) && (statestack.CountInScope() > 0))
				|| ((prevState == 3) && (isValueType || (type == 0) || (type == 2)) && (statestack.CountInScope() > 0)));

			if (appendComma) WriteOutput(",");

			// Alter value as per its type
			switch (type)
			{
				case 0: // BEGIN_OBJECT
					// A nested container counts as one item of its parent, so its next sibling
					// gets a comma; the parent is counted before the new scope is pushed.
					if (statestack.HasScope()) statestack.Increment();
					statestack.Push(0);	// object scope
					statestack.SetState(1);	// CONTEXT_OBJECT = 1
					break;
				case 1: // END_OBJECT
					// Popping the last open scope makes the stack report state 4 (done).
					statestack.Pop();
					break;
				case 2: // BEGIN_ARRAY
					if (statestack.HasScope()) statestack.Increment();
					// Unlike an object, no SetState call here; the array scope's state is whatever
					// the WriterScope created by Push holds.
					statestack.Push(1);	// array scope
					break;
				case 3: // END_ARRAY
					statestack.Pop();
					break;
				case 4: // PROPERTY
					// Property names and string values are escaped with the two escape flags and
					// then quoted.
					value = "\"" + JsonDocument.EscapeString(value, Escape8BitActive, EscapeForwardSlashesActive) + "\":";
					break;
				case 5: // STRING_VALUE
					value = "\"" + JsonDocument.EscapeString(value, Escape8BitActive, EscapeForwardSlashesActive) + "\"";
					break;
				case 6: // NUMBER_VALUE
					value = JsonDocument.FormatNumber(value);
					break;
				case 7: // BOOLEAN
					// Exact match only; text reaching this point through WriteValue has already
					// been lowercased and trimmed.
					if (!(value.Equals("true") || value.Equals("false")))
						throw new MailProtocolException(10232, "Bool values must be either 'true' or 'false'.");
					break;
				case 8: // NULL
					value = "null";
					break;
				case 9: // NONE
					break;
			}
			// Pad as necessary
			if (PrettyPrint)
			{
				// Pad before
				if (!(prevState == 2))
				{ // a value that follows a property name is not indented
					// The indent is two spaces per open scope. For a begin token the new scope is
					// already pushed, so one is taken off; for an end token it is already popped.
					// Example: a property inside one object gets two spaces, and that object's
					// closing } gets none. A CRLF goes before every token except the document's
					// first and a value that follows its property name.
					String indent = "";
					int num_parents = statestack.Depth();

					// Don't count type BEGIN_OBJECT, BEGIN_ARRAY
					if (type == 0 || type == 2)
						num_parents--;

					for (int k = 0; k < num_parents; k++)
						indent += "  ";

					value = indent + value;
				}
				else
				{
					value = " " + value; // a spacer between the property name and its value
				}

				// Line break before
				if (!((prevState == 0) || (prevState == 2)))
					value = "\r\n" + value;
			}
			// Write any values
			WriteOutput(value);

			// Change state as per value type
			if (isValueType || (type == 1) || (type == 3)) // value type, END_OBJECT, END_ARRAY
			{
				// A finished value or container with no scope left ends the document (state 4);
				// inside an object it completes the pending property, so the scope returns to
				// state 1.
				if (!statestack.HasScope())
				{
					statestack.SetState(4);	// CONTEXT_DONE = 4
				}
				else
				{
					if (statestack.CurrentState() == 2) // CONTEXT_PROPERTY
						statestack.SetState(1);// CONTEXT_OBJECT
				}
			}

			// A property name leaves the scope waiting for its value.
			if (type == 4)
				statestack.SetState(2);	// CONTEXT_PROPERTY = 2

			// Values are counted in the current scope; containers were counted when they were
			// opened.
			if (statestack.HasScope() & isValueType)
				statestack.Increment();

			// Reaching state 4 flushes and may close the output, e.g. after a lone top-level value
			// or the final EndObject or EndArray.
			if (statestack.CurrentState() == 4)
				closeDataDone();

		}

		#region 'Verify the following action is not illegal

		// Types: BEGIN_OBJECT, END_OBJECT, BEGIN_ARRAY, END_ARRAY, PROPERTY, STRING_VALUE, NUMBER_VALUE
		private void verifyAction(int prevState, int type)
		{
			// Allowed per state: start takes anything but an end or a property; object takes only
			// a property or EndObject; after a property, a value or a begin; array takes anything
			// but EndObject or a property; done takes nothing.
			switch (prevState)
			{
				case 0: // start
					if ((type == 1) || (type == 3) || (type == 4))	// END_OBJECT, END_ARRAY, PROPERTY
						throw new MailProtocolException(10232, "Invalid Action: EndObject, EndArray and Property operations are not permitted in the current state.");
					break;
				case 1: // 1 = CONTEXT_OBJECT
					if (!((type == 4) || (type == 1)))				// PROPERTY, END_OBJECT
						throw new MailProtocolException(10232, "Invalid Action: Only properties may be written in the current state.");
					break;
				case 2: // CONTEXT_PROPERTY
					if ((type == 1) || (type == 3) || (type == 4))	// END_OBJECT, END_ARRAY, PROPERTY
						throw new MailProtocolException(10232, "Invalid Action: EndObject, EndArray and Property operations are not allowed in the current state.");
					break;
				case 3: // CONTEXT_ARRAY
					if ((type == 1) || (type == 4))				// END_OBJECT, PROPERTY
						throw new MailProtocolException(10232, "Invalid Action: EndObject and Property operations are not allowed in the current state.");
					break;
				case 4: // CONTEXT_DONE
					throw new MailProtocolException(10232, "Invalid Action: Data cannot be written in the current state.");
			}
		}
		#endregion

		#region 'Open the output (file or stream)

		private void OpenOutput()
		{
			// With OutputFile set, a file stream is opened and marked for closing; with only a
			// caller's stream, CloseOutputStreamAfterProcess decides; with neither, OutputData is
			// emptied so it holds only the new document.
			if (OutputFileStream != null || GetLength(OutputFile) > 0)
			{
				try
				{
					if (GetLength(OutputFile) > 0)
					{
						OutputFileStream = new FileBackedStream(OutputFile);
						closeOutputStream = true;
					}
					else
					{
						closeOutputStream = CloseOutputStreamAfterProcess;
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new MailProtocolException(305, "Cannot write file \"" + OutputFile + "\": " + MailProtocolException.DescribeError(ex));
				}
			}
			else
			{
				OutputData.Length = 0;
			}
		}
		#endregion

		#region 'Write data to output

		private void WriteOutput(string Data)
		{
			// Every fragment, including commas and padding, is reported through tM before it is
			// stored.
			tM(Data);
			if (OutputFileStream != null)
			{
				try
				{
					// Each fragment is converted with ByteSlicer.GetCharsetBytes and written to
					// the stream at once.
					byte[] outbuf = ByteSlicer.GetCharsetBytes(Data, Base64Util.e());
					OutputFileStream.Write(outbuf, 0, outbuf.Length);
				}
				catch (System.IO.IOException ex)
				{
					throw new MailProtocolException(305, "Cannot write file \"" + OutputFile + "\": " + MailProtocolException.DescribeError(ex));
				}
			}
			else
			{
				OutputData.Append(Data);
			}
		}
		#endregion

		#region 'Clean up the output

		private void closeDataDone()
		{
			// Flush and close errors are ignored; once closed, the reference is cleared, so the
			// next document goes to OutputData unless an output file or stream is set.
			if (OutputFileStream != null)
			{
				try
				{
					OutputFileStream.FlushFinal(); // Flush
				}
				catch (System.IO.IOException)
				{
				}
			}
			if ((closeOutputStream) && (OutputFileStream != null))
			{
				try
				{
					OutputFileStream.CloseAdapter(); // Close
				}
				catch (System.IO.IOException)
				{
				}
				OutputFileStream = null;
			}
		}

		#endregion
	
		#region Backblazeb2 (StorageClient) calls these under other names

		/// <summary>
		/// These aliases only delegate, so they have the same state checks and exceptions as the
		/// Write* and Process members.
		/// </summary>
		public void StartObject()
		{
			WriteStartObject();
		}

		public void EndObject()
		{
			WriteEndObject();
		}

		public void StartArray()
		{
			WriteStartArray();
		}

		public void EndArray()
		{
			WriteEndArray();
		}

		public void WriteName(string value)
		{
			WritePropertyName(value);
		}

		public string GetJson()
		{
			return GetOutputData();
		}

		public void SetPath(string value)
		{
			SetXPath(value);
		}

		public void Parse()
		{
			// Can throw like Process, including the code-0 exception when CheckPath matches.
			Process();
		}

		#endregion

		#region Dropbox (FileSystemCore) names of the writer and reader members

		public void StartProperty(string name)
		{
			WritePropertyName(name);
		}

		public string ToJson()
		{
			return GetOutputData();
		}

		public void Load(string value)
		{
			SetInput(value);
		}

		public void SelectPath(string value)
		{
			SetXPath(value);
		}

		#endregion

		#region ShareFile (ShareFileClient) names of the writer and reader members

		public string GetOutput()
		{
			return GetOutputData();
		}

		public string GetValue()
		{
			return GetXText();
		}

		#endregion
	}
}
