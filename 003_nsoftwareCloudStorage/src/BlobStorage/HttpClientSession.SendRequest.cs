/*
 * Sends one HTTP request over the session's connection and hands control to response reading.
 * SendHttp1RequestAsync writes the header bytes, then an optional body from one of several
 * sources: the stream from pp, post data, a source stream or a file. It always reads the response,
 * even after a send failure. SendHttp2RequestAsync checks the ALPN result for h2 and may fall back
 * to the HTTP/1.1 method. Otherwise it drives fvu: it sends the preface, opens a stream with the
 * headers, writes data and closes the stream.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.ExceptionServices;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BlobStorage
{
internal partial class HttpClientSession : TransferClient
{
	/// <summary>
	/// Uses fvv.Q when fve equals "3.0", and ConnectAsync for every other value.
	/// </summary>
	protected async Task DispatchConnectAsync(bool secure)
	{
		if (fve.Equals("3.0"))
		{
			await fvv.Q(secure);
		}
		else
		{
			await ConnectAsync(secure);
		}
	}

	protected async Task SendHttp1RequestAsync(string requestUri, bool isSecure)
	{
		// Clears values left by the previous request so that they do not carry into this response.
		chunks[1].K = 0L;
		fvd = "";
		fvm = "";
		fvn = "";
		Headers.Clear();
		fwe.c();
		if (!IsConnected())
		{
			Bp(requestUri);
		}
		else
		{
			cm("Already Connected. Sending Request: " + requestUri + " (HTTP " + fve + ") to " + GetTextEncoding());
		}
		// A non-empty Ks replaces the caller's URI for the rest of the request.
		if (Ks.Length > 0)
		{
			requestUri = Ks;
		}

		// When fvh is set, ExecuteAsync handles the whole request and none of the steps below run.
		if (fvh)
		{
			fvi = false;
			await ExecuteAsync(requestUri, isSecure);
			return;
		}

		if (!IsConnected())
		{
			// A pending disconnect must finish before FinishAsync opens a new connection.
			while (IsDisconnecting())
			{
				to("Waiting for disconnect operation to complete", "Info");
				await WaitForTimeoutAsync();
			}
			await FinishAsync();
			to("Remote Host IP: " + GetRemoteAddress(), "Info");
		}

		// The header text is encoded once into fwb, and those bytes go out before any body.
		string headerText = await BV(requestUri);
		fwb = bcj.e(headerText);
		to("Sending Headers", "Info");
		if (M >= 3)
		{
			headerText = Ci(headerText);
			to(headerText, "RequestHeaders");
		}

		// Holds a send failure so that the finally block still reads the response; the failure is
		// rethrown wrapped after that.
		Exception pendingException = null;
		try
		{
			try
			{
				await SendChunkAsync(fwb, 1);
				if (n)
				{
					SetLoggingEnabled(true);
				}
				long byteCount = 0;
				// For example, GetUseMasterThread() returning 100 with 20 bytes in fvz gives a
				// byteCount of 120.
				if (isSecure && GetThreadUiCulture())
				{
					if (fwn.qu())
					{
						if (!n)
						{
							byteCount = await GetCountAsync();
						}
					}
					else
					{
						byteCount = ((TransferClient)this).GetUseMasterThread() + fvz.Length;
					}
				}

				// Chunked mode enters the upload even when the size is zero, as long as the header
				// text declares chunked encoding.
				if (byteCount > 0 || (n && headerText.Contains("Transfer-Encoding: chunked")))
				{
					tv("Upload Size: " + byteCount.ToString(), "Info");
					chunks[0].K = byteCount;
					((TransferClient)this).bytesTransferred = 0L;
					// Start and end transfer events fire only when fut is empty or q is set.
					if (fut.Length == 0 || q)
					{
						FireStartTransfer(0);
					}

					if (fwn.qu())
					{
						BodyStream body = await pp();
						// When hasBody is true, sourceStream is cleared afterwards so that a later
						// request cannot reuse it.
						bool hasBody = sourceStream == null || allowResume;
						await UploadStreamAsync(body, "DeflateStream", hasBody);
						if (hasBody)
						{
							sourceStream = null;
						}
					}
					else
					{
						// Post data goes first, and a source stream takes precedence over
						// sourcePath.
						if (fvz.Length > 0)
						{
							tv("Preparing PostData", "Info");
							await UploadStreamAsync(new ByteArrayContent(fvz), "PostData", true);
						}

						if (sourceStream != null)
						{
							await UploadStreamAsync(sourceStream, "UploadStream", allowResume);
							if (allowResume)
							{
								sourceStream = null;
							}
						}
						else if (sourcePath != null && sourcePath.Length > 0)
						{
							try
							{
								await UploadStreamAsync(new StreamWrapper(new FileReadStream(sourcePath)), "AttachedFile", true);
							}
							catch (IOException ioError)
							{
								// A file that cannot be opened is reported with error code 151.
								throw new MailException(ioError, 151, "Cannot open AttachedFile: " + MailException.DescribeError(ioError));
							}
						}
					}

					// In chunked mode, a zero-length chunk ends the body.
					if (n)
					{
						await ((TransferClient)this).SendCommandAsync("0\r\n\r\n", 1);
						tv("Sending Chunk: 0\r\n\r\n", "Info");
					}
					if (fut.Length == 0 || q)
					{
						FireEndTransfer(0);
					}
				}
				else if (q)
				{
					FireStartTransfer(0);
					FireEndTransfer(0);
				}
				tv("Request Sent", "Info");
			}
			catch (Exception error)
			{
				pendingException = error;
			}
		}
		finally
		{
			// The response is read on both success and failure, and logging is switched off
			// afterwards.
			await ReceiveResponseAsync(pendingException);
			SetLoggingEnabled(false);
		}

		if (pendingException != null)
		{
			throw new MailException(pendingException);
		}
	}

	protected async Task SendHttp2RequestAsync(string url, bool isHttps)
	{
		Headers.Clear();
		fwe.c();
		if (!IsConnected())
		{
			Bp(url);
		}
		else
		{
			cm("Already Connected. Sending Request: " + url + " (HTTP " + fve + ") to " + GetTextEncoding());
		}
		if (Ks.Length > 0)
		{
			url = Ks;
		}

		if (!IsConnected())
		{
			// Bit 4 of bcp is set only for the duration of FinishAsync; &= -5 clears that bit
			// alone.
			if (!SslConnection.SupportsAlpn)
			{
				if (!(((ProxyConnection)this).GetSslProvider() == 1))
				{
					bcp |= 4;
				}
			}
			try
			{
				await FinishAsync();
				to("Remote Host IP: " + GetRemoteAddress(), "Info");
				// With fug set, fvu is reset after each new connection; otherwise it is reset
				// after each stream finishes.
				if (fug)
				{
					fvu.ResetState();
				}
			}
			finally
			{
				bcp &= -5;
			}
		}

		bool hasH2 = false;
		// The ALPN list is matched exactly, so "h2,http/1.1" selects HTTP/2. With no ALPN result,
		// h2 is assumed only when Tp is set and IsVersionSet() is false.
		if (((ProxyConnection)this).GetTimeout().Length > 0)
		{
			tv("Received ALPN: " + ((ProxyConnection)this).GetTimeout(), "Info");
			string[] protocols = StringUtil.SplitText(((ProxyConnection)this).GetTimeout(), ",");
			for (int index = 0; index < protocols.Length; ++index)
			{
				if (protocols[index].Equals("h2"))
				{
					hasH2 = true;
					break;
				}
			}
		}
		else if (Tp && !((ProxyConnection)this).IsVersionSet())
		{
			hasH2 = true;
		}

		// Fallback needs TT. Only when IsVersionSet() is true does the request run again as
		// HTTP/1.1, after fvg is set to "1.1".
		if (!hasH2)
		{
			if (!TT)
			{
				throw new MailException(161, "Server does not support HTTP/2 and AllowHTTPFallback is False.");
			}
			if (((ProxyConnection)this).IsVersionSet())
			{
				FireSSLStatus("Server does not support ALPN protocol h2. Falling back to HTTP/1.1");
			}
			else
			{
				throw new MailException(161, "Plaintext URLs are not supported over HTTP/2.");
			}
			fvg = "1.1";
			await SendHttp1RequestAsync(url, isHttps);
			return;
		}

		SetConnectPending(false);
		RT(Defaults.bbw);

		bool hasBody = false;
		try
		{
			// The preface is sent once, on the first stream of the connection.
			if (!fvu.IsStarted())
			{
				fvu.SendPreface();
			}
			if (n)
			{
				SetLoggingEnabled(true);
			}
			long contentLength = 0;
			if (isHttps && GetThreadUiCulture())
			{
				contentLength = ((TransferClient)this).GetUseMasterThread() + fvz.Length;
			}
			ObjectList response = await doSendRequestTrailer(url);
			hasBody = contentLength > 0 || (n && sourceStream != null);
			// A request without a body sets the end-of-stream flag on its headers.
			fvu.OpenStream(Http2Headers(response), !hasBody);

			if (hasBody)
			{
				tv("Upload Size: " + contentLength.ToString(), "Info");
				chunks[0].K = contentLength;
				((TransferClient)this).bytesTransferred = 0L;
				if (fut.Length == 0 || q)
				{
					FireStartTransfer(0);
				}

				if (fwn.qu())
				{
					BodyStream body = await pp();
					bool closeBody = sourceStream == null || allowResume;
					await UploadBodyAsync(body, "DeflateStream", closeBody);
					if (closeBody)
					{
						sourceStream = null;
					}
				}
				else
				{
					if (fvz.Length > 0)
					{
						tv("Preparing PostData", "Info");
						await UploadBodyAsync(new ByteArrayContent(fvz), "PostData", true);
					}

					if (sourceStream != null)
					{
						await UploadBodyAsync(sourceStream, "UploadStream", allowResume);
						if (allowResume)
						{
							sourceStream = null;
						}
					}
					else if (sourcePath != null && sourcePath.Length > 0)
					{
						try
						{
							await UploadBodyAsync(new StreamWrapper(new FileReadStream(sourcePath)), "AttachedFile", true);
						}
						catch (IOException ioError)
						{
							throw new MailException(ioError, 151, "Cannot open AttachedFile: " + MailException.DescribeError(ioError));
						}
					}
				}
				// An empty final data frame with the end flag set closes the request stream.
				fvu.WriteData(null, 0, 0, true);
			}
			else if (q)
			{
				FireStartTransfer(0);
			}
			tv("Request Sent", "Info");
			await Rs(true);
			// Polls until O reaches 4 or the connection drops.
			while (IsConnected() && O != 4)
			{
				await WaitForTimeoutAsync();
			}
		}
		catch (Exception failure)
		{
			// Any failure resets fvu before it is wrapped in a MailException.
			fvu.Reset();
			throw new MailException(failure);
		}

		try
		{
			fvu.FinishStream();
			if (!fug)
			{
				fvu.ResetState();
			}
			GetEcdheCurves();
		}
		finally
		{
			// The end event fires when a body was sent and fut is empty, or whenever q is set.
			if ((hasBody && fut.Length == 0) || q)
			{
				FireEndTransfer(0);
			}
		}
	}
}
}
