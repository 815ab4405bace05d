/*
 * Builds outgoing JSON through one stream processor and reads a parsed response through another,
 * exposing the parsed side as X-prefixed options. Builder is written by the Append, Add and Send
 * helpers, while Cursor is loaded in HandleSuccess and navigated by a path string.
 * HandleOptionAsync sends key-only queries to read accessors, and a valued XPath entry to SetPath.
 * Both processors are reset to streaming with a depth limit of 3 at construction and after each
 * RunSessionAsync.
 */
using System.Threading.Tasks;
using System;
using BlobStorage;
#pragma warning disable 1998


namespace BlobStorage {
	/// <summary>
	/// JSONElement object
	/// </summary>
	internal abstract class ElementAccessor : TransferEngine { 

		protected internal StreamProcessor Builder;
		/// <summary>
		/// Holds the parsed response; the read accessors below report the element at its current
		/// path, which SetPath moves.
		/// </summary>
		protected internal StreamProcessor Cursor;

		/// <summary>
		/// Scratch buffer shared by HasPendingData, ConnectAsync and GetEcdheCurves, so these calls
		/// must not overlap.
		/// </summary>
		private TextBuffer3 valueBuffer = new TextBuffer3();
		public ElementAccessor(object owner, object context) : base(owner, context) { 

		 
			Builder = new StreamProcessor(owner, context);
			Cursor = new StreamProcessor(owner, context);
			ResetParsers();
		}                                                                             

		/// <summary>
		/// Resets both processors and the scratch buffer; the constructor and RunSessionAsync rely
		/// on this, so no parse state carries into a new session.
		/// </summary>
		private void ResetParsers()  {                  
			ConfigureBuilder();
			GetSupportedGroups();
			valueBuffer.L();
		}


		public ObjectList ResetState3() {
			return Cursor.GetEvents(); }
		/// <summary>
		/// Despite the name, this returns Cursor.GetIndentLevel(), which HandleOptionAsync reports
		/// as XChildCount and uses as the upper bound for child indexes.
		/// </summary>
		public int GetTimeout() {
			return Cursor.GetIndentLevel();
		}

		public string GetThreadCulture() {
			return Cursor.GetTimeout(); }

		public string GetRecordFileName() {
			return Cursor.GetRecordFileName();
		}

		public string TryReceive() {
			return Cursor.GetLastToken(); }

		public void SetPath(string path) {
			Cursor.SetPendingError(path); }
		public string GetEncryptionAlgorithm() {
			return Cursor.ResetState3(); }
		public string FinishAsync() {
			return Cursor.GetErrorMessage(); }

		/// <summary>
		/// Resetting happens only after the base session has completed.
		/// </summary>
		public override async Task RunSessionAsync() { 	     
			await base.RunSessionAsync();
			ResetParsers(); 
		} 

		
		/// <summary>
		/// Only XPath accepts a value; a valued entry for any other X key returns an empty string
		/// and is ignored. For XChildName and XChildXText the index must fall in [0, count): with 3
		/// children, index 3 returns "". Unmatched keys go to the base class.
		/// </summary>
		protected internal override async Task<String> HandleOptionAsync(ConfigEntry2 entry) {           		
			String result = "";
			int nameIndex;
			int textIndex;

			if (entry.MatchesKey("XChildCount")) { 				 
				if (entry.IsKeyOnly()) {
					result = GetTimeout().ToString();
				}               
			} else if (entry.MatchesKey("XChildName")) { 				 
				if (entry.IsKeyOnly()) {
					nameIndex = entry.ParsedIndex();
					if (nameIndex >= 0 && nameIndex < GetTimeout()) {
						result = ((XmlTreeNode)ResetState3()[nameIndex]).r();
					}
				}				
			} else if (entry.MatchesKey("XChildXText")) { 				 
				if (entry.IsKeyOnly()) {
					textIndex = entry.ParsedIndex();
					if (textIndex >= 0 && textIndex < GetTimeout()) {
						result = ((XmlTreeNode)ResetState3()[textIndex]).pp();                  
					}
				}
			} else if (entry.MatchesKey("XElement")) { 				 
				if (entry.IsKeyOnly()) {
					result = GetThreadCulture();                  
				}
			} else if (entry.MatchesKey("XParent")) { 				 
				if (entry.IsKeyOnly()) {
					result = GetRecordFileName();                  
				}
			} else if (entry.MatchesKey("XPath")) { 				 
				if (entry.IsKeyOnly()) {
					result = TryReceive();
				} else {
					SetPath(entry.RawValue());
				}
			} else if (entry.MatchesKey("XSubTree")) { 				 
				if (entry.IsKeyOnly()) {
					result = GetEncryptionAlgorithm();                  
				}
			} else if (entry.MatchesKey("XText")) { 				 
				if (entry.IsKeyOnly()) {
					result = FinishAsync();                  
				}
			} else { 
		       
								result = await base.HandleOptionAsync(entry);           
			} 			 
			return result;

		} 

		protected internal bool HasPendingData() {
			valueBuffer.m(pF()); 
			return (valueBuffer.Tn("application/json"));
		}

		/// <summary>
		/// Cursor is reset first, so an earlier response cannot remain. When H is nonzero, the text
		/// is parsed and the path is set to "/json", the root that later X options read from.
		/// </summary>
		protected internal override async Task HandleSuccess(TextBuffer3 response) {
			GetSupportedGroups();
			if (response.H() != 0) {				
				Cursor.SetSourceText(response.T());
				await Cursor.ReadInputAsync();
				Cursor.SetPendingError("/json");
			}
		}

		internal void ConfigureBuilder() {
			Builder.Reset();
			Builder.SetStreamingEnabled(true);
			Builder.SetMaxDepth(3);
		}

		/// <summary>
		/// The property name is written only when it is non-null and o gives a positive result; the
		/// brackets are always written, even around an empty list.
		/// </summary>
		internal async Task AppendNodesAsync(string name, StringList segments, int depth) //AddChildTreeRelative
		{                      
			if (name != null && Defaults.o(name) > 0) { 
				await Builder.WritePropertyAsync(name);
			}
			await Builder.WriteOpenBracketAsync();       

			for(int k1 = 0; k1 < segments.GetCount(); k1 = k1 + 1) {
				await Builder.WriteTokenAsync(segments.GetString(k1), depth);
			}
			await Builder.WriteCloseBracketAsync();
		}

		internal async Task AppendSegmentsAsync(String name, StringList segments, int depth)
		{
			// Writes nothing at all for a missing name or an empty list, rather than an empty
			// bracket pair.
			if(name != null && Defaults.o(name) > 0 && segments != null && segments.GetCount() != 0) {
				await AppendNodesAsync(name, segments, depth);
			}
		}


		internal async Task SendHeadersAsync(String name, String value) {
			await Builder.WritePairAsync(name, value, 2);
		}


		/// <summary>
		/// Kinds seen in this class are 2 (SendHeadersAsync), 3 (numbers), 4 (booleans) and 5
		/// (OpenPathAsync); this overload skips null or empty names and values.
		/// </summary>
		internal async Task AddPairAsync(String name, String value, int kind) {
			if (name != null && Defaults.o(name) > 0 && value != null && Defaults.o(value) > 0) {
				await Builder.WritePairAsync(name, value, kind);
			}
		}

		internal async Task AddBoolAsync(String name, bool value) {
			await Builder.WritePairAsync(name, (value ? "true" : "false"), 4);
		}


		internal async Task AddIntAsync(String name, int value) {
			await Builder.WritePairAsync(name, value.ToString(), 3);
		}


		internal async Task AddLongAsync(String name, long value) {
			await Builder.WritePairAsync(name, value.ToString(), 3);
		}


		internal async Task OpenPathAsync(String name) {
			await Builder.WritePairAsync(name, "", 5);
		}

		internal void GetSupportedGroups() {
			Cursor.Reset();
			Cursor.SetStreamingEnabled(true);
			Cursor.SetMaxDepth(3);
		}

		internal void WriteChildren(StringList children) {
			children.Clear();
			// The StartTimer result is restored in the finally block, so a failed cast on a node
			// still puts the Cursor setting back.
			bool saved = Cursor.StartTimer();
			try {
				ObjectList nodes = ResetState3();
				for (int count = GetTimeout(), i = 0; i < count; i++) {
					children.AddText(((XmlTreeNode)nodes[i]).pp());
				}
			} finally {
				Cursor.SetUseMasterThread(saved);
			}
		}

		internal bool GetLocalFileName() { 
			// True only when c returns zero for "true" and the text at the current path.
			return c("true", FinishAsync()) == 0;
		}

		internal int ConnectAsync() {
			valueBuffer.m(FinishAsync());                                
			return (valueBuffer.a());
		}

		internal long GetEcdheCurves() {
			valueBuffer.m(FinishAsync());                                
			return (valueBuffer.x());
		}

		internal bool GetUseCustomEventQueue() { 
			return c("null", FinishAsync()) == 0;
		}

		internal void AppendPath(String path, String suffix) {
			SetPath(path + suffix);
		}

		internal void AppendIndex(String path, int index) {
			AppendIndexedPath(path, index, "");
		}

		/// <summary>
		/// Example: path "/json/items", index 2, suffix "/name" gives "/json/items/[2]/name".
		/// </summary>
		internal void AppendIndexedPath(String path, int index, String suffix) {
			SetPath(path + "/[" + index.ToString() + "]" + suffix);
		}

		internal async Task<bool> SetTlsExtensions(String name) {
			return await Cursor.CheckErrorAsync(name);
		}

		internal async Task<bool> ReadValueAsync(String name, TextBuffer3 output)  // output receives the value
		{
			bool found; 

			found = await ReadNodeAsync(name, false, output);

			return found;
		}


		/// <summary>
		/// On success, the path saved before the lookup is restored, so several names can be read
		/// in turn from the same element. With rejectNull set, a value that matches "null" counts
		/// as not found.
		/// </summary>
		internal async Task<bool> ReadNodeAsync(String name, bool rejectNull, TextBuffer3 output)  // output receives the value 
		{
			string savedPath;

			savedPath = Cursor.GetLastToken();
			if (!(await ExtractHeader(name)) || (rejectNull && GetUseCustomEventQueue())) {
				return false;
			} 
			output.m(Cursor.GetErrorMessage());                                
			Cursor.SetPendingError(savedPath);
			return true;
		}


		internal async Task<bool> ExtractHeader(String name) {
			return await Cursor.IsMatchAsync(name);
		}

		internal async Task<bool> ExistsPathAsync(String path, String suffix) {
			return await ExtractHeader(string.Concat(path, suffix));
		}

	} 
} 
