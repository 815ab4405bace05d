using System;

namespace BlobStorage
{
	/// <summary>
	/// Base of the engines that talk XML to their service: reads the XML responses by path and writes XML request bodies.
	/// </summary>
	abstract class RequestBase : TransferEngine2
	{
		protected internal ResponseDocument ResponseParser = new ResponseDocument();
		protected internal XmlBodyWriter BodyWriter = new XmlBodyWriter();

		public RequestBase(object owner, object context) : base(owner, context)
		{
		}

		protected internal override void OnResponseReceived(TextBuffer response)
		{
			ResetParser();
			string text = response.GetText().Trim();
			if (text.Length == 0 || text[0] != '<' && text[0] != '\uFEFF') return;
			ResponseParser.SetInput(text);
			ResponseParser.Parse();
		}

		protected internal void ResetParser()
		{
			ResponseParser.Clear();
		}

		protected internal bool HasResponse()
		{
			byte[] body = GetResponseBody();
			return body != null && body.Length > 0;
		}

		protected internal string ParseStatusDescription(string statusLine)
		{
			// "HTTP/1.1 404 The specified container does not exist."
			string[] parts = (statusLine ?? "").Split(new char[] { ' ' }, 3);
			return parts.Length < 3 ? "" : parts[2].Trim();
		}

		// the component's LocalFile
		public string GetLocalFile()
		{
			return GetLocalFilePath();
		}

		// the component's SetDownloadStream/SetUploadStream
		public void AttachDownloadStream(IStreamAdapter stream)
		{
			SetDownloadStream(stream);
		}

		public void AttachUploadStream(IStreamAdapter stream)
		{
			SetUploadStream2(stream);
		}

		// the Range header of the request (HttpComponent's), overridable by the engines
		public new virtual string GetRange()
		{
			return base.GetRange();
		}

		public new virtual void SetRange(string value)
		{
			base.SetRange(value);
		}

		/******* XML response *******/
		protected internal void SetXPath(string path)
		{
			if (!ResponseParser.Select(path)) throw new MailProtocolException(2, "XPath not found: " + path);
		}

		protected internal void SetXPath(string path, int index, string child)
		{
			SetXPath(ChildPath(path, index, child));
		}

		protected internal bool HasXPath(string path)
		{
			return ResponseParser.Select(path);
		}

		protected internal bool HasXPath(string path, int index, string child)
		{
			return HasXPath(ChildPath(path, index, child));
		}

		protected internal bool HasChildXPath(string path, string child)
		{
			return HasXPath(path + child);
		}

		protected internal void SelectChild(string path, int index)
		{
			SetXPath(ChildPath(path, index, ""));
		}

		protected internal bool TryGetXText(string path, TextBuffer value)
		{
			if (!HasXPath(path)) return false;
			value.SetText(GetXText());
			return true;
		}

		protected internal bool TryGetAttribute(string path, string name, TextBuffer value)
		{
			return ResponseParser.TryGetAttribute(path, name, value);
		}

		protected internal string GetXPath()
		{
			return ResponseParser.GetPath();
		}

		protected internal string GetXElement()
		{
			return ResponseParser.GetName();
		}

		protected internal string GetXText()
		{
			return ResponseParser.GetText();
		}

		protected internal int GetXChildCount()
		{
			return ResponseParser.GetChildCount();
		}

		protected internal bool GetXBool()
		{
			return CompareIgnoreCase("true", GetXText()) == 0;
		}

		protected internal int GetXInt()
		{
			return ParseInt(GetXText());
		}

		protected internal long GetXLong()
		{
			return ParseLong(GetXText());
		}

		private static string ChildPath(string path, int index, string child)
		{
			return path + "/[" + index + "]" + child;
		}

		/******* XML request body *******/
		protected internal void StartXmlBody()
		{
			BodyWriter.Start();
		}

		protected internal void WriteElement(string name, string value)
		{
			BodyWriter.StartElement(name, "");
			BodyWriter.WriteText(value);
			BodyWriter.EndElement();
		}
	}
}
