using System.Text;
using System.Security;

namespace BlobStorage {
	// Builds the small XML bodies S3ComplianceBase sends (element by element, text escaped).
	internal sealed class XmlBuilder {
		private StringBuilder xml = new StringBuilder();
		private bool indent = true;
		private int depth;
		private string lastValue = "";

		public void SetIndent(bool bool_0) {
			indent = bool_0;
		}

		public void StartElement(string name) {
			WriteIndent();
			xml.Append('<').Append(name).Append('>');
			depth++;
		}

		public void EndElement(string name) {
			depth--;
			WriteIndent();
			xml.Append("</").Append(name).Append('>');
		}

		public void WriteElement(string name, string value) {
			lastValue = value ?? "";
			WriteIndent();
			xml.Append('<').Append(name).Append('>').Append(SecurityElement.Escape(lastValue)).Append("</").Append(name).Append('>');
		}

		public void WriteElementInt(string name, int value) {
			WriteElement(name, value.ToString());
		}

		public bool LastValueEquals(string value) {
			return string.Equals(lastValue, value, System.StringComparison.OrdinalIgnoreCase);
		}

		public string GetXml() {
			return xml.ToString();
		}

		private void WriteIndent() {
			if(!indent) return;
			if(xml.Length > 0) xml.Append("\r\n");
			xml.Append(' ', depth * 2);
		}
	}
}
