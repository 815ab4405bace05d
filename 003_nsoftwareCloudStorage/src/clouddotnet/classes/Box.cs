/*
 * Builds request bodies and sends HTTP requests for a storage client. SyncChangesAsync queues
 * uploaded bytes in fbq and moves the upload offset forward; CheckFlagAsync refills O from that
 * queue, or from a prepared source when the queue is empty. AssignSetting picks a body by numeric
 * mode and hands the text, through bcj.e, to BZ; several of its modes send O only when it holds
 * data. DispatchRequestAsync routes by verb and turns a failed request into a MailException that
 * carries the server's message when one can be read.
 */
using System;
using System.Text;
using System.IO;
using System.Threading.Tasks;

#pragma warning disable 1591

namespace BlobStorage {
	internal sealed partial class FileMetadataLoader : ElementAccessor, IItemListEvents, IBaseTransferEvents, ISslEvents {

		async Task SyncChangesAsync(ByteBuffer3 Changes, long StartTicks) {
			// StartByte is cast to int before the division, so with StartByte 250 and FragmentSize
			// 100, p is 2.
			p = (int)StartByte / FragmentSize;
			// fch is set when at most one fragment remains: with StartTicks 250 and StartByte 200
			// the gap is 50, which is not above 100.
			if (!(StartTicks - StartByte > FragmentSize)) {
				fch = true;
			}
			r(Changes, "", fcb);
			fbq.a(Changes.GetBytes());
			await ig(8);
			// The offset moves forward only after ig finishes, so the next call computes p from
			// the bytes already queued.
			StartByte = StartByte + Changes.GetLength();
		}

		async Task AssignSetting(int Mode) {
			TextBuffer3 writer = new TextBuffer3();
			ItemFieldWriter info = null;
			LinkRecord shareLink = null;
			PermissionData item = null;
			int resumePoint = Mode;
			int index;
			switch (resumePoint) {

				case 2:
					writer.a("{\r\n");
					writer.a("\"name\":\"");
					writer.a(Q.T());
					writer.a("\"\r\n}");
					BZ(bcj.e(writer.T()));
					break;

				case 33:
					writer.a("[");
					// Entries are quoted and joined by commas, with no comma after the last; two
					// entries a and b give ["a","b"], and an empty list gives [].
					for (index = 0; index < fcf.a(); index += 1) {
						writer.a("\"");
						writer.a(fcf.I(index));
						writer.a("\"");

						if (index != fcf.a() - 1) {
							writer.a(",");
						}
					}
					writer.a("]");
					BZ(bcj.e(writer.T()));
					break;

				case 8:
					await ii(fcj, Pn.T());
					if (O.x() > 0) BZ(O.J());
					break;

				case 4:
					info = SY(fbw.T());
					writer.a("{\r\n");
					writer.a("\"Name\":\"");
					writer.a(info.a());
					writer.a("\",\r\n\"Description\":\"");
					writer.a(info.x());
					writer.a("\",\r\n\"ExpirationDate\":\"");
					writer.a(info.U());
					writer.a("\",\r\n\"Parent\":{\r\n \"Id\":\"");
					writer.a(info.L());
					writer.a("\"\r\n}\r\n}");
					BZ(bcj.e(writer.T()));
					break;

				case 10:
					// Modes 10, 30, 29 and 31 differ only in the int and bool passed to a with
					// fbb.
					shareLink = fbb;
					a(0, false, shareLink);
					if (O.x() > 0) BZ(O.J());
					break;

				case 30:
					shareLink = fbb;
					a(0, true, shareLink);
					if (O.x() > 0) BZ(O.J());
					break;

				case 29:
					shareLink = fbb;
					a(1, false, shareLink);
					if (O.x() > 0) BZ(O.J());
					break;

				case 31:
					shareLink = fbb;
					a(1, true, shareLink);
					if (O.x() > 0) BZ(O.J());
					break;
				
				case 12:
					shareLink = SA(fbz.T());
					writer.a("{\r\n");
					writer.a("\"Title\":\"");
					writer.a(shareLink.S());
					writer.a("\",\r\n\"ShareAccessLevel\":\"");
					writer.r(shareLink.U());
					writer.a("\",\r\n\"ExpirationDate\":\"");
					writer.a(shareLink.c());
					writer.a("\",\r\n\"IsViewOnly\":\"");
					writer.a(shareLink.y() ? "true" : "false");
					writer.a("\",\r\n\"NotifyOnUse\":\"");
					writer.a(shareLink.r() ? "true" : "false");
					writer.a("\",\r\n\"MaxDownloads\":\"");
					writer.r(shareLink.W());
					writer.a("\"\r\n}");
					BZ(bcj.e(writer.T()));
					break;

				case 16:
					writer.G("{\r\n\"FirstName\":\"%s\",\r\n\"LastName\":\"%s\",\r\n\"Email\":\"%s\",\r\n\"Company\":\"%s\"}", fcm.r(), fcm.m(), fcm.H(), fcm.n());
					BZ(bcj.e(writer.T()));
					break;

				case 18:
					ConfigureBuilder();
					// Only non-empty fields are written, between Nv and Nr, and the result is then
					// read back through o.
					await Builder.Nv();
					if (fbv.H() != 0) {
						await SendHeadersAsync("FirstName", fbv.T());
					}
					if (fby.H() != 0) {
						await SendHeadersAsync("LastName", fby.T());
					}
					if (M.H() != 0) {
						await SendHeadersAsync("Email", M.T());
					}
					if (fbs.H() != 0) {
						await SendHeadersAsync("Company", fbs.T());
					}
					await Builder.Nr();
					writer.a(Builder.o());
					BZ(bcj.e(writer.T()));
					break;

				case 21:
					item = C;
					D(writer, item, true);
					BZ(bcj.e(writer.T()));
					break;

				case 22:
					item = (PermissionData) fbe[fci];
					D(writer, item, false);
					BZ(bcj.e(writer.T()));
					break;

				case 26:
					if (O.x() > 0) BZ(O.J());
					break;

				case 27:
					writer.a("{\r\n");
					// Name and its trailing comma appear only when F is non-empty, so the body
					// stays valid JSON without it.
					if (F.H() > 0) {
						writer.a("\"Name\":\"");
						writer.a(F.T());
						writer.a("\",");
					}
					writer.a("\r\n\"Parent\":{\r\n \"Id\":\"");
					writer.a(fbx.T());
					writer.a("\"\r\n}\r\n}");
					BZ(bcj.e(writer.T()));
					break;

				default:
					// Unlisted modes send the empty writer's text.
					BZ(bcj.e(writer.T()));
					break;
			}
		}

		async Task DispatchRequestAsync(TextBuffer3 Method, string Path) {
			TextBuffer3 responseBody = new TextBuffer3();
			TextBuffer3 content = new TextBuffer3();
			try {
				try {
					if (Method.o("GET")) {
						await V(Path);
					}
					else if (Method.o("POST")) {
						await G(Path);
					}
					else if (Method.o("PUT")) {
						await ((HttpClientSession) this).r(Path);
					}
					else if (Method.o("DELETE")) {
						await I(Path);
					}
					else if (Method.o("HEAD")) {
						await o(Path);
					}
					else if (Method.o("PATCH")) {
						cq("PATCH");
						await ((HttpClientSession) this).r(Path);
					}
				}
				catch (MailException failure) {
					TextBuffer3 message = new TextBuffer3();
					GetSupportedGroups();
					ReadResponseBody(content);
					if (content.H() != 0) {
						if (responseBody.Tn("application/json")) {
							Cursor.n(content.T());
							await Cursor.No();
							TextBuffer3 codeText = new TextBuffer3();
							// When both values are present, the message reads code:message; with
							// no code, it is only the message.
							Cursor.L("/json/code");
							codeText.m(Cursor.L());
							if (codeText.H() > 0) {
								message.m(codeText.T());
								message.W(':');
							}
							codeText.L();
							Cursor.L("/json/message");
							message.a(Cursor.L());
						}
						else {
							message.m(content.T());
						}
					}
					if (message.H() == 0) {
						throw failure;
					}
					// A readable server message replaces the original error and always carries
					// code 600.
					throw new MailException(600, message.T());
				}
			}
			finally {
				// This runs on every path, including after an exception, so the value set for
				// PATCH is not left in place.
				cq("");
			}
			responseBody.m(pF());
			if (responseBody.Tn("application/json")) {
				ReadResponseBody(content);
				await HandleSuccess(content);
			}
			if (!DebugLogging) ResetBuffers();
			LogTransfer();
		}

		async Task CheckFlagAsync(long Timestamp, string Key) {
			bool enabled;
			bool matched;
			// O is emptied first, so it stays empty when the queue is empty and preparing the
			// source fails.
			O.e();
			if (fbq.x() > 0) {
				O.a(fbq.J());
			}
			else {
				BeginProgressOnce(Timestamp);
				enabled = await TryPrepareSourceAsync(Key);
				matched = enabled;
				if (matched) {
					O.a(t.J());
				}
			}
		}

		async Task AppendAndSendAsync(string Name, string Value, TextBuffer3 Headers)
		{
			TextBuffer3 buffer = new TextBuffer3();
			buffer.a(Name);
			// Name and Value are joined with no separator between them.
			buffer.a(Value);
			await iR(buffer.T(), Headers);
		}

		async Task WriteIfPresentAsync(string Name, TextBuffer3 writer)
		{
			bool hasValue;
			// The writer is cleared first, so it stays empty when the header is absent.
			writer.L();
			hasValue = await ExtractHeader(Name);
			if (hasValue) {
				writer.m(FinishAsync());
			}
		}
	}
}
