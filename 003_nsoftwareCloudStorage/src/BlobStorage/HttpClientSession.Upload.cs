/*
 * Sends an HTTP request over the session's connection, streams its body and reads back the
 * response. SendRequestAsync connects if needed, sends the header list on a stream taken from fvv,
 * then sends post data, a source stream or a source file, and waits for O to reach 4.
 * ReceiveResponseAsync reads status lines and headers, waits for O to reach 3, and checks for
 * truncated data. The two upload methods push a BodyStream: UploadBodyAsync through fvu,
 * UploadStreamAsync as raw bytes framed as chunks when n is set.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal partial class HttpClientSession : TransferClient
	{
		/// <summary>
		/// Reads the body in buffers of fvu.GetMaxFrameSize() bytes until a read returns 0, so an
		/// empty body writes nothing; any failure is wrapped as MailException code 151 naming the
		/// URL.
		/// </summary>
		public virtual async Task UploadBodyAsync(BodyStream body, string url, bool closeOnExit)
		{
			try
			{
				try
				{
					tv("Sending Body", "Info");
					int count = 0;
					byte[] buffer = new byte[fvu.GetMaxFrameSize()];
					while ((count = await body.a(buffer, 0, buffer.Length)) > 0)
					{
						if (M >= 3)
						{
							// Only the count bytes actually read are logged, since the buffer tail
							// may still hold bytes from an earlier read.
							to(ByteSlicer.GetDefaultString(StringUtil.SubArray(buffer, 0, count)), "RequestBody");
						}
						fvu.WriteData(buffer, 0, count, false);
					}
				}
				catch (Exception ex)
				{
					string message = "Cannot upload " + url + ": " + MailException.DescribeError(ex);
					throw new MailException(ex, 151, message);
				}
			}
			finally
			{
				// The body is closed even when the upload failed, and an IOException from closing
				// is swallowed so it cannot replace the upload error.
				if (closeOnExit)
				{
					try
					{
						body.qv();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		public virtual async Task SendRequestAsync(string url, bool includeBody)
		{
			Headers.Clear();
			fwe.c();
			if (!IsConnected())
			{
				Bp(url);
			}
			else
			{
				cm("Already Connected. Sending Request: " + url + " (HTTP " + fve + ") to " + pV());
			}
			// A non-empty Ks replaces the caller's URL for the rest of the request.
			if (Ks.Length > 0)
			{
				url = Ks;
			}
			if (!((ProxyConnection)this).IsVersionSet())
			{
				throw new MailException(166, "Plaintext URLs are not supported over HTTP/3.");
			}
			if (!IsConnected())
			{
				await fvv.r();
				to("Remote Host IP: " + fvv.e(), "Info");
			}
			bool hasBody = false;
			long streamId = -1L;
			try
			{
				long total = 0L;
				// total is the announced upload size: GetUseMasterThread() plus the post data
				// length, e.g. 100 plus 20 bytes gives 120; it stays 0 unless a body is requested
				// and H() holds.
				if (includeBody && H())
				{
					total = GetUseMasterThread() + fvz.Length;
				}
				ObjectList headerList = await fvv.a(ful, url, fwo ? fuk : fun);
				streamId = fvv.S();
				fwb = await Bo(url);
				string headerText = "";
				for (int index = 0; index < headerList.Count; index += 2)
				{
					headerText = headerText + (string)headerList[index] + ": " + (string)headerList[index + 1] + "\r\n";
				}
				fwb = bcj.e(headerText);
				to("Sending Headers", "Info");
				if (M >= 3)
				{
					headerText = Ci(headerText);
					to(headerText, "RequestHeaders");
				}
				// A body follows if a size is known or if n is set with a source stream; fvv.P
				// gets true only when no body follows.
				hasBody = total > 0L || n && sourceStream != null;
				await fvv.P(streamId, headerList, !hasBody);
				if (hasBody)
				{
					tv("Upload Size: " + total.ToString(), "Info");
					// The first chunk records the expected size, and the byte counter restarts
					// before any body bytes go out.
					chunks[0].K = total;
					bytesTransferred = 0L;
					if (fut.Length == 0 || q)
					{
						FireStartTransfer(0);
					}
					if (fvz.Length != 0)
					{
						tv("Preparing PostData", "Info");
						await fvv.k(streamId, new ByteArrayContent(fvz), true);
					}
					if (sourceStream != null)
					{
						await fvv.k(streamId, sourceStream, allowResume);
						if (allowResume)
						{
							// The stream field is cleared after sending only when allowResume is
							// set; otherwise it is kept.
							sourceStream = null;
						}
					}
					else if (sourcePath != null && sourcePath.Length > 0)
					{
						try
						{
							await fvv.k(streamId, new StreamWrapper(new FileReadStream(sourcePath)), true);
						}
						catch (IOException ioError)
						{
							throw new MailException(ioError, 151, "Cannot open AttachedFile: " + MailException.DescribeError(ioError));
						}
					}
				}
				else if (q)
				{
					FireStartTransfer(0);
				}
				tv("Request Sent", "Info");
				await Rs(true);
				while (IsConnected() && O != 4)
				{
					await WaitForTimeoutAsync();
				}
			}
			catch (Exception failure)
			{
				// On any send failure fvv.V() is called and the error is rethrown wrapped, so the
				// stream close below is skipped.
				fvv.V();
				throw new MailException(failure);
			}
			try
			{
				// streamId stays -1 if the failure came before fvv.S(), and then no stream is
				// closed.
				if (streamId >= 0L)
				{
					await fvv.e(streamId);
				}
				if (!fug)
				{
					await fvv.U();
				}
				o();
			}
			finally
			{
				// Same condition as the FireStartTransfer calls above: a body with empty fut, or q
				// set.
				if (hasBody && fut.Length == 0 || q)
				{
					FireEndTransfer(0);
				}
			}
		}

		public virtual async Task ReceiveResponseAsync(Exception pendingError)
		{
			try
			{
				connection.SetResponsePending(true);
				O = 0;
				await tq(true, 0L);
				while (IsConnected() && O == 0)
				{
					tv("Response Received", "Info");
					fvd = await ReadFieldAsync(0, GetTextEncoding());
					bool parseFailed = false;
					try
					{
						string statusCode = BY(fvd);
						string reasonPhrase = Bl(fvd);
						// int.Parse throws on a non-numeric code, which the catch turns into
						// parseFailed.
						FireStatusLine(GetServerCertificate(), int.Parse(statusCode.Trim()), reasonPhrase);
						tv("Status Line: " + fvd, "Info");
					}
					catch (Exception)
					{
						parseFailed = true;
					}
					if (parseFailed)
					{
						O = 2;
						b = 1;
						SetConnectPending(false);
						await UploadDataAsync(ByteSlicer.GetCharsetBytes(fvd + "\r\n", GetTextEncoding()), false);
						RT(Defaults.bbw);
						await Rs(true);
						while (IsConnected() && O == 2)
						{
							await WaitForTimeoutAsync();
						}
						throw new MailException(163, "Http protocol error. Cannot parse response code in \"" + expectedHost + "\".");
					}
					fvd = expectedHost;
					fwe.c();
					Headers.Clear();
					O = 1;
					await Rs(true);
					while (IsConnected() && O == 1)
					{
						await WaitForTimeoutAsync();
					}
				}
				// A held error is raised only when the caller passed none, so it never replaces
				// the caller's error.
				if (pendingError == null && heldError != null)
				{
					throw heldError;
				}
				while (IsConnected())
				{
					// Finished when O is 3, or when fuc is 3 and O is 2; the same test after the
					// loop tells completion from a dropped connection.
					if (O == 3 || fuc == 3 && O == 2)
					{
						break;
					}
					await WaitForTimeoutAsync();
				}
				if (O != 3 && (fuc != 3 || O != 2))
				{
					if (g == 3 || g == 2)
					{
						throw new MailException(164, "Connection was closed before all chunked data was received. Chunked data is incomplete.");
					}
					if (g == 1 && fud > 0L)
					{
						throw new MailException(165, "Connection was closed before all data was received. Http response data is incomplete.");
					}
				}
				tv("Transfer Complete", "Info");
				cm("Response: " + fvd + ", " + fue.ToString() + " Bytes Transferred");
				// pendingError is raised only when no response line ended up in fvd.
				if (pendingError != null && StringUtil.IsNullOrEmpty(fvd))
				{
					throw new MailException(pendingError);
				}
				o();
			}
			catch (Exception)
			{
				// a response left unread (an interrupt, a pending error) must not be read as the next one's
				if (IsConnected() && O != 3)
				{
					await ConnectInternalAsync(false, false);
				}
				throw;
			}
			finally
			{
				await Rs(false);
				connection.SetResponsePending(false);
				int statusNumber = -1;
				try
				{
					// statusNumber stays -1 when fvd is empty or not numeric.
					statusNumber = int.Parse(BY(fvd).Trim());
				}
				catch (Exception)
				{
				}
				// Being in the finally block, 401 and 407 fire FireEndTransfer(1) even while an
				// exception propagates.
				if ((statusNumber == 401 || statusNumber == 407) && fut.Length == 0)
				{
					FireEndTransfer(1);
				}
			}
			if (fut.Length == 0)
			{
				FireEndTransfer(1);
			}
		}

		/// <summary>
		/// The buffer is fwq bytes when n is set and fwq is positive, else 8192. With n set each
		/// read goes out as the hex length plus CRLF, the bytes, then CRLF; 300 bytes are preceded
		/// by the hex form of 300.
		/// </summary>
		public virtual async Task UploadStreamAsync(BodyStream body, string url, bool closeOnExit)
		{
			try
			{
				try
				{
					int chunkLength = 0;
					byte[] buffer = null;
					if (n && fwq > 0)
					{
						buffer = new byte[fwq];
					}
					else
					{
						buffer = new byte[8192];
					}
					tv("Sending Body", "Info");
					while ((chunkLength = await body.a(buffer, 0, buffer.Length)) > 0)
					{
						if (n)
						{
							if (M >= 3)
							{
								to(ByteSlicer.ToHexString(chunkLength) + "\r\n", "RequestBody");
							}
							await SendCommandAsync(ByteSlicer.ToHexString(chunkLength) + "\r\n", 1);
						}
						if (M >= 3)
						{
							to(StringUtil.Xd(buffer, 0, chunkLength), "RequestBody");
						}
						await l(buffer, 0, chunkLength, 2);
						if (n)
						{
							if (M >= 3)
							{
								to("\r\n", "RequestBody");
							}
							await SendChunkAsync(Defaults.CrLfBytes, 1);
						}
					}
				}
				catch (Exception ex)
				{
					string message = "Cannot upload " + url + ": " + MailException.DescribeError(ex);
					throw new MailException(ex, 151, message);
				}
			}
			finally
			{
				if (closeOnExit)
				{
					try
					{
						body.qv();
					}
					catch (IOException)
					{
					}
				}
			}
		}
	}
}
