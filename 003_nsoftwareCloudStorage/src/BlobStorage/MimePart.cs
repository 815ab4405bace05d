using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace BlobStorage
{
  // One part of a MIME message as MimeReader reads and writes it: its headers (content type and its
  // parameters, disposition, transfer encoding), where it lies in the message it was read from, and its
  // content (bytes, a file, or a stream). A part read from a message is decoded by the reader when its
  // content is asked for.
  internal sealed class MimePart
  {
    private static string[] EncodingNames = new string[] { "7bit", "quoted-printable", "base64", "8bit", "binary", "uuencode" };

    private MimeReader reader;
    private bool loaded;
    private ObjectList headers = new ObjectList();
    private ObjectList extraHeaders = new ObjectList();
    private string contentType = "";
    private string contentTypeParams = "";
    private string boundary = "";
    private string charset = "";
    private string name = "";
    private string disposition = "";
    private string dispositionParams = "";
    private string fileName = "";
    private string transferEncoding = "";
    private int encodingIndex = -1;
    private string contentFile = "";
    private BodyStream contentStream = null;

    // the content (decoded bytes; for the root part the message, or the name of its file)
    public byte[] gza = Defaults.bbw;
    // where the content starts in the message read, and its length
    public long K = -1L;
    public long gze = -1L;
    // where the part (headers included) starts in the message read, and its length
    public long gzf = -1L;
    public long gzg = -1L;

    public MimePart(bool loaded, MimeReader reader)
    {
      this.loaded = loaded;
      this.reader = reader;
    }

    // --- headers ---

    // take the headers read: the standard ones set the part's fields
    public void T(ObjectList list, bool processStandardHeaders, bool ignoreMimeVersionHeader)
    {
      headers.Clear();
      extraHeaders.Clear();
      for (int i = 0; i < list.Count; i++)
      {
        NameValueEntry header = (NameValueEntry)list[i];
        if (processStandardHeaders)
        {
          if (header.Matches("Content-Type"))
            H(header.GetValue());
          else if (header.Matches("Content-Disposition"))
            ParseDisposition(header.GetValue());
          else if (header.Matches("Content-Transfer-Encoding"))
            SetTransferEncoding(header.GetValue());
          else if (!header.Matches("MIME-Version") || !ignoreMimeVersionHeader)
            extraHeaders.Add(header);
        }
      }
      for (int i = 0; i < list.Count; i++)
        headers.Add(list[i]);
    }

    // the headers: those read, or those built from the part's fields
    public ObjectList tt()
    {
      if (headers.Count == 0)
        BuildHeaders();
      return headers;
    }

    // the header block as text
    public string tq()
    {
      ObjectList list = tt();
      string text = "";
      for (int i = 0; i < list.Count; i++)
      {
        NameValueEntry header = (NameValueEntry)list[i];
        text += header.GetName() + ": " + header.GetValue() + "\r\n";
      }
      return text;
    }

    private void BuildHeaders()
    {
      headers.Clear();
      if (disposition.Length > 0)
      {
        string value = disposition;
        string parameters = BuildDispositionParams();
        if (parameters.Length > 0)
          value += "; " + parameters;
        headers.Add(new NameValueEntry("Content-Disposition", value));
      }
      if (contentType.Length > 0)
      {
        string value = contentType;
        string parameters = BuildContentTypeParams();
        if (parameters.Length > 0)
          value += "; " + parameters;
        headers.Add(new NameValueEntry("Content-Type", value));
      }
      if (transferEncoding.Length > 0)
        headers.Add(new NameValueEntry("Content-Transfer-Encoding", transferEncoding));
      for (int i = 0; i < extraHeaders.Count; i++)
        headers.Add(extraHeaders[i]);
    }

    // set the content type ("type/subtype; parameters")
    public void H(string value)
    {
      int index = value.IndexOf(';');
      contentTypeParams = "";
      if (index > 0)
      {
        contentType = value.Substring(0, index).Trim();
        ObjectList parameters = HeaderParameter.ParseHeader(value.Substring(index + 1));
        for (int i = 0; i < parameters.Count; i++)
        {
          HeaderParameter parameter = (HeaderParameter)parameters[i];
          if (parameter.NameMatches("boundary"))
            boundary = parameter.GetValue().Replace("\r\n", "");
          else if (parameter.NameMatches("name"))
            name = HeaderParser.UnfoldLines(parameter.GetValue());
          else
          {
            if (parameter.NameMatches("charset"))
              charset = parameter.GetValue();
            contentTypeParams += (contentTypeParams.Length > 0 ? "; " : "") + parameter;
          }
        }
      }
      else
        contentType = value.Trim();
      headers.Clear();
    }

    private void ParseDisposition(string value)
    {
      int index = value.IndexOf(';');
      dispositionParams = "";
      if (index <= 0)
      {
        disposition = value.Trim();
        return;
      }
      disposition = value.Substring(0, index).Trim();
      ObjectList parameters = HeaderParameter.ParseHeader(value.Substring(index + 1));
      for (int i = 0; i < parameters.Count; i++)
      {
        HeaderParameter parameter = (HeaderParameter)parameters[i];
        if (parameter.NameMatches("filename"))
          fileName = HeaderParser.UnfoldLines(parameter.GetValue());
        else if (parameter.NameMatches("name"))
          name = HeaderParser.UnfoldLines(parameter.GetValue());
        else
          dispositionParams += (dispositionParams.Length > 0 ? "; " : "") + parameter;
      }
    }

    private void SetTransferEncoding(string value)
    {
      transferEncoding = value.Trim();
      encodingIndex = -1;
      if (StringUtil.Xd("x-uuencode", transferEncoding) || StringUtil.Xd("x-uue", transferEncoding))
        encodingIndex = 5;
      else
      {
        for (int i = 0; i < EncodingNames.Length; i++)
        {
          if (StringUtil.Xd(EncodingNames[i], transferEncoding))
          {
            encodingIndex = i;
            break;
          }
        }
      }
    }

    private string BuildContentTypeParams()
    {
      string result = "";
      if (boundary.Length > 0)
        result = (reader != null && reader.GetDontQuoteBoundary()) ? "boundary=" + boundary : "boundary=\"" + boundary + "\"";
      if (name.Length > 0)
        result += (result.Length > 0 ? "; " : "") + "name=\"" + name + "\"";
      if (contentTypeParams.Length > 0)
        result += (result.Length > 0 ? "; " : "") + contentTypeParams;
      return result;
    }

    private string BuildDispositionParams()
    {
      string result = "";
      if (name.Length > 0)
        result = "name=\"" + name + "\"";
      if (fileName.Length > 0)
        result += (result.Length > 0 ? "; " : "") + "filename=\"" + fileName + "\"";
      if (dispositionParams.Length > 0)
        result += (result.Length > 0 ? "; " : "") + dispositionParams;
      return result;
    }

    // the content type (without parameters)
    public string y()
    {
      return contentType;
    }

    // the boundary of a multipart content type
    public string U()
    {
      return boundary;
    }

    public void n(string value)
    {
      boundary = value ?? "";
      headers.Clear();
    }

    // the charset of the content type
    public string qE()
    {
      return charset;
    }

    public void XG(string value)
    {
      charset = value ?? "";
    }

    // the transfer encoding: 0 7bit, 1 quoted-printable, 2 base64, 3 8bit, 4 binary, 5 uuencode
    public int r()
    {
      return encodingIndex;
    }

    // --- content ---

    // the stream the content is read from when the part is written
    public BodyStream tF()
    {
      return contentStream;
    }

    // the file the part's content was decoded to
    public void XE(string path)
    {
      contentFile = path ?? "";
    }

    // the file holding the content (a part read from a message is decoded to a temporary file first)
    public string tj()
    {
      if (!loaded && reader != null)
      {
        reader.DecodePart(this, true);
        loaded = true;
      }
      return contentFile;
    }

    public async Task<string> td()
    {
      if (!loaded && reader != null)
      {
        await reader.DecodePartAsync(this, true);
        loaded = true;
      }
      return contentFile;
    }

    // the decoded content
    public async Task<byte[]> tv()
    {
      if (!loaded && reader != null)
      {
        await reader.DecodePartAsync(this, false);
        loaded = true;
      }
      if (contentFile.Length > 0 && gza.Length == 0)
        return File.ReadAllBytes(contentFile);
      return gza;
    }

    // write the decoded content to output
    public async Task Xw(BodyStream output)
    {
      byte[] data = await tv();
      await output.T(data, 0, data.Length);
    }

    // the length of the content as it will be written
    public int th()
    {
      if (!loaded)
        return (int)gze;
      if (contentStream != null)
      {
        try
        {
          return (int)(contentStream.Length - contentStream.Position);
        }
        catch (Exception)
        {
          return 0;
        }
      }
      if (contentFile.Length > 0)
        return (int)new FileInfo(contentFile).Length;
      if (gza.Length > 0)
        return gza.Length;
      return gze > 0 ? (int)gze : 0;
    }
  }
}
