using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Xml
{
	// The XML and JSON readers/writers as their engines use them: TextProcessor (the XML engine) with its
	// parser XmlChars and writer AsyncXmlWriter; XmlChars on its own as the SOAP exchanges of HttpClientSession
	// read a response; XmlWriterCore, the synchronous writer; ContentWriter, the Glacier response parser;
	// StreamProcessor (the JSON engine of ElementAccessor) reading and writing JSON.
	public class XmlReaderWriterTests
	{
		internal sealed class Events : IDirectoryOperations
		{
			public readonly List<string> Seen = new List<string>();
			public void RaiseComment(string text) { Seen.Add("comment:" + text); }
			public void RaiseNotice(string text) { }
			public void RaiseDocType(string name, string publicId, string systemId, bool internalSubset) { Seen.Add("doctype:" + name); }
			public void RaiseProcessingInstruction(string text) { Seen.Add("pi:" + text); }
			public void RaiseError(int errorCode, string description) { Seen.Add("error:" + errorCode); }
			public void RaiseElement(string name, string[] attributes) { Seen.Add("start:" + name + "(" + string.Join(",", attributes) + ")"); }
			public void RaiseEntity(string name) { Seen.Add("entity:" + name); }
			public void RaiseEndElement(string name) { Seen.Add("end:" + name); }
			public void RaiseCData(string text) { Seen.Add("cdata:" + text); }
			public void RaiseWarning(string code, string description) { Seen.Add("warning:" + code); }
			public void RaiseXmlDeclaration(string version, string encoding, string standalone, bool present) { Seen.Add("decl:" + version + "/" + encoding); }
			public void RaiseAttribute(string name, string value) { Seen.Add("attr:" + name + "=" + value); }
			public void RaiseCharacters(string text) { Seen.Add("text:" + text); }
		}

		private const string Document =
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
			"<!-- listing -->\r\n" +
			"<r:List xmlns:r=\"http://example.com/ns/\" kind=\"files\">\r\n" +
			"  <r:Item id=\"1\">a &amp; b</r:Item>\r\n" +
			"  <r:Item id=\"2\"><![CDATA[<raw>]]></r:Item>\r\n" +
			"  <Empty/>\r\n" +
			"</r:List>";

		[Fact]
		public async Task TextProcessorParsesEventsTreeAndXPath()
		{
			Events events = new Events();
			TextProcessor engine = new TextProcessor(events, new object());
			// fed in small pieces, as ReadInputAsync gives a file
			engine.SetContent(Document);
			await engine.ReadInputAsync();

			Assert.Equal(new[] {
				"decl:1.0/utf-8", "comment: listing ", "start:r:List(xmlns:r,kind)",
				"start:r:Item(id)", "text:a & b", "end:r:Item",
				"start:r:Item(id)", "cdata:<raw>", "end:r:Item",
				"start:Empty()", "end:Empty", "end:r:List" }, events.Seen.ToArray());

			engine.SetIncludeElementPrefix("/List");
			Assert.Equal(3, engine.GetCount());
			Assert.Equal("http://example.com/ns/", engine.GetFireAttributeEvent());
			Assert.Equal("files", await engine.ResolveStringAsync("kind"));
			engine.SetIncludeElementPrefix("/List/Item[2]");
			Assert.Equal("/r:List/r:Item", engine.GetIgnoreBadAttributePrefixes());
			Assert.Equal("2", await engine.ResolveStringAsync("id"));
			Assert.True(await engine.TryLoadAsync("/List/Item[@id='1']"));
			Assert.False(await engine.TryLoadAsync("/List/Missing"));
			Assert.True(await engine.TryLoadAsync("/List/Empty"));

			// the tree saved to a file and loaded again (XmlDocumentLoader) walks the same
			string file = System.IO.Path.GetTempFileName();
			try
			{
				await engine.SaveAsync(file);
				TextProcessor loaded = new TextProcessor(new Events(), new object());
				await loaded.LoadFragmentAsync(file);
				loaded.SetIncludeElementPrefix("/List/Item[@id='2']");
				Assert.Equal("2", await loaded.ResolveStringAsync("id"));
				Assert.Equal("http://example.com/ns/", loaded.GetFireAttributeEvent());
				loaded.SetIncludeElementPrefix("/List");
				Assert.Equal(3, loaded.GetCount());
			}
			finally
			{
				System.IO.File.Delete(file);
			}
		}

		[Fact]
		public async Task TextProcessorWritesNamespacesEscapesAndEmptyElements()
		{
			TextProcessor engine = new TextProcessor(new Events(), new object());
			await engine.WriteToFileAsync("a:Root", "urn:a");
			await engine.LoadWithOptionsAsync("size", "", "1 < 2");
			await engine.ProcessAsync("a:Child", "urn:a", "x & y");
			await engine.WriteToFileAsync("Empty", "");
			await engine.FlushAsync();
			await engine.ClearOutputFlagAsync();
			string xml = engine.GetPreserveWhitespace();
			Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n" +
				"<a:Root size=\"1 &lt; 2\" xmlns:a=\"urn:a\">\r\n\t<a:Child>x &amp; y</a:Child>\r\n\t<Empty />\r\n</a:Root>", xml);

			// what was written reads back
			XmlChars reader = new XmlChars(null, new object());
			await reader.ParseAsync(xml);
			reader.SetXPath("/Root/Child");
			Assert.Equal("x & y", reader.GetXText());
			Assert.Equal("urn:a", ((NamespaceDeclaration)reader.GetXNamespaces()[0]).GetUri());
		}

		[Fact]
		public async Task XPathAttributePredicateWithoutValueMatchesAnyValue()
		{
			// XmlChars' tree (XPathNode) and ContentWriter's, the Glacier response parser (XPathNode2)
			XmlChars reader = new XmlChars(null, new object());
			await reader.ParseAsync("<a><b>1</b><b x=\"v\">2</b><b x=\"\">3</b></a>");
			reader.SetXPath("/a/b[@x]");
			Assert.Equal("2", reader.GetXText());
			reader.SetXPath("/a/b[@x='']");
			Assert.Equal("3", reader.GetXText());
			Assert.False(reader.HasXPath("/a/b[@y]"));

			ContentWriter glacier = new ContentWriter(null, new object());
			glacier.SetBuildDom(true);
			glacier.Parse("<a><b>1</b><b x=\"v\">2</b><b x=\"\">3</b></a>");
			glacier.SetXPath("/a/b[@x]");
			Assert.Equal("2", glacier.GetNodeText());
			glacier.SetXPath("/a/b[@x='']");
			Assert.Equal("3", glacier.GetNodeText());
			Assert.False(glacier.HasXPath("/a/b[@y]"));
		}

		[Fact]
		public void XmlAttributeEqualsItsQualifiedText()
		{
			XmlAttribute mapping = new XmlAttribute("v", "p");
			Assert.True(mapping.Equals("p:v"));
			Assert.True(mapping.Equals("v"));
			Assert.False(mapping.Equals("q:v"));
		}

		[Fact]
		public async Task XmlWritersReportAFileTheyCannotFinish()
		{
			// /dev/full takes the file but fails the bytes flushed when it is closed
			XmlWriterCore writer = new XmlWriterCore(null, new object());
			writer.SetOutputFile("/dev/full");
			writer.WriteElement("a", "", "x");
			Assert.Throws<MailProtocolException>(() => writer.FinishWriting());

			TextProcessor engine = new TextProcessor(new Events(), new object());
			await engine.SetOutputTargetAsync(new FileSink("/dev/full"));
			await engine.ProcessAsync("a", "", "x");
			await Assert.ThrowsAsync<MailException>(() => engine.ClearOutputFlagAsync());
		}

		[Fact]
		public async Task XmlCharsReportsMalformedDocuments()
		{
			XmlChars reader = new XmlChars(null, new object());
			await Assert.ThrowsAsync<MailException>(() => reader.ParseAsync("<a><b></a>"));
			await Assert.ThrowsAsync<MailException>(() => reader.ParseAsync("<a><b>"));
			await Assert.ThrowsAsync<MailException>(() => reader.ParseAsync("<a x=1/>"));
			await reader.ParseAsync("<a><b>t</b></a>");
			Assert.Throws<MailException>(() => reader.SetXPath("/a/c"));
		}

		[Fact]
		public async Task StreamProcessorReadsAndWritesJsonAsElementAccessorDoes()
		{
			StreamProcessor cursor = new StreamProcessor(null, new object());
			cursor.Reset();
			cursor.SetStreamingEnabled(true);
			cursor.SetSourceText("{\"name\":\"a\\\"b\",\"items\":[{\"id\":1},{\"id\":2,\"ok\":true}],\"none\":null}");
			await cursor.ReadInputAsync();
			cursor.SetPendingError("/json");
			Assert.Equal(3, cursor.GetIndentLevel());
			Assert.True(await cursor.IsMatchAsync("name"));
			Assert.Equal("a\"b", cursor.GetErrorMessage());
			cursor.SetPendingError("/json/items/[2]/ok");
			Assert.Equal("true", cursor.GetErrorMessage());
			Assert.Equal("/json/items/[2]/ok", cursor.GetLastToken());
			Assert.False(await cursor.CheckErrorAsync("/json/items/[3]"));
			cursor.SetPendingError("/json/none");
			Assert.Equal("null", cursor.GetErrorMessage());

			StreamProcessor builder = new StreamProcessor(null, new object());
			await builder.WriteOpenBraceAsync();
			await builder.WritePairAsync("name", "x/y", 2);
			await builder.WritePropertyAsync("list");
			await builder.WriteOpenBracketAsync();
			await builder.WriteTokenAsync("5", 3);
			await builder.WriteTokenAsync("TRUE", 4);
			await builder.WriteCloseBracketAsync();
			await builder.WriteCloseBraceAsync();
			Assert.Equal("{\"name\":\"x\\/y\",\"list\":[5,true]}", builder.GetOutput());
			await Assert.ThrowsAsync<MailException>(() => builder.WriteOpenBraceAsync());
		}
	}
}
