// HttpClientSession as the owner of its HTTP/2 connection (fvu, its Http2Connection): the bytes the
// connection sends (y, T), the wait for more input (Poll), its log lines, and the response events of its
// stream (1 headers, 2 a body piece, 3 the end), read like the HTTP/1.1 response's status, headers and body.
using System;
using System.Globalization;

namespace BlobStorage
{
	internal partial class HttpClientSession : TransferClient
	{
		internal void y(string text)
		{
			SendCommandAsync(text, 1).GetAwaiter().GetResult();
		}

		internal void T(byte[] data, int offset, int count, int kind)
		{
			l(data, offset, count, kind).GetAwaiter().GetResult();
		}

		internal void Poll()
		{
			WaitForTimeoutAsync().GetAwaiter().GetResult();
		}

		internal void Log(string message, string category)
		{
			tv(message, category);
		}

		internal void LogTrace(string message, string category)
		{
			to(message, category);
		}

		// the request's header pairs (name, value, name, value...) as the HEADERS frame's list, without the
		// connection-specific headers HTTP/2 forbids
		internal static ObjectList2 Http2Headers(ObjectList pairs)
		{
			ObjectList2 headers = new ObjectList2();
			for (int index = 0; index + 1 < pairs.Count; index += 2)
			{
				if (!Http2HeadersFrame.IsConnectionHeader((string)pairs[index], (string)pairs[index + 1]))
				{
					headers.Add(new HeaderEntry((string)pairs[index], (string)pairs[index + 1]));
				}
			}
			return headers;
		}

		internal void OnHttp2Event(int eventId, object eventData)
		{
			if (eventId == 1)
			{
				ObjectList2 headers = (ObjectList2)eventData;
				string status = null;
				foreach (HeaderEntry header in headers)
				{
					if (header.a().Equals(":status")) status = header.T();
				}
				if (status != null)
				{
					if (status.StartsWith("1", StringComparison.Ordinal)) return;
					fvd = "HTTP/2.0 " + status;
					fue = 0;
					fuf = 0;
					fud = 0;
					g = 0;
					fwf.B();
					FireStatusLine(GetServerCertificate(), int.Parse(status, CultureInfo.InvariantCulture), "");
					tv("Status Line: " + fvd, "Info");
				}
				foreach (HeaderEntry header in headers)
				{
					if (header.a().StartsWith(":", StringComparison.Ordinal)) continue;
					fwe.m(ByteSlicer.GetCharsetBytes(header.a() + ": " + header.T() + "\r\n", bcj.k()));
					tM(header.a(), header.T());
				}
				if (status != null && fuc != 3 && !status.Equals("204") && !status.Equals("304"))
				{
					chunks[1].K = g == 1 ? fud : 0;
					if (localStream == null) GetRecordFileName();
					b = GetTimeout() && status.StartsWith("2", StringComparison.Ordinal) ? 2 : 1;
					if (b == 2 && localStream == null) OpenForWrite(GetUseCustomEventQueue());
					O = 2;
					FireStartTransfer(1);
				}
			}
			else if (eventId == 2)
			{
				byte[] data = (byte[])eventData;
				if (O == 2) DeliverBodyAsync(data, data.Length).GetAwaiter().GetResult();
			}
			else if (eventId == 3)
			{
				if (O == 2) FireEndTransfer(1);
				O = 4;
			}
		}
	}
}
