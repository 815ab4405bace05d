using System;
using System.IO;
using System.Text;
using System.Xml;

namespace BlobStorage
{
	/// <summary>
	/// Writes the XML body of a request, element by element.
	/// </summary>
	internal sealed class XmlBodyWriter
	{
		private StringWriter output = null;
		private XmlWriter writer = null;
		private string text = "";

		public void Start()
		{
			output = new StringWriter();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = false;
			settings.Encoding = Encoding.UTF8;
			writer = XmlWriter.Create(output, settings);
			writer.WriteStartDocument();
			text = "";
		}

		public void StartElement(string name, string ns)
		{
			if (ns != null && ns.Length > 0) writer.WriteStartElement(name, ns);
			else writer.WriteStartElement(name);
		}

		public void WriteText(string value)
		{
			writer.WriteString(value ?? "");
		}

		public void EndElement()
		{
			writer.WriteEndElement();
		}

		public void EndDocument()
		{
			writer.WriteEndDocument();
			writer.Flush();
			text = output.ToString().Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
		}

		public string GetText()
		{
			return text;
		}
	}
}
