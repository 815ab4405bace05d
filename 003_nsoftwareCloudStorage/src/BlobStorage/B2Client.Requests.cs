/*
 * Sends a request for one named item and, when the server reports a failure, turns its JSON error
 * body into a MailException whose code depends on the error text and on authStage. SendRequest
 * builds the URL, prepares headers, takes the payload and awaits execution, then resets buffers
 * and session state in its finally block whether or not the request succeeded. HandleError reads
 * the code and message fields from the response and chooses the error number.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {
    internal partial class B2Client : ElementAccessor, IFileListEventsV2, IBaseTransferEvents, ISslEvents {
        /// <summary>
        /// Sends a request with the given body to the server.
        /// </summary>
        protected internal override async Task SendRequest(string name, int partNumber, byte[] data, int length, bool flag) {
            // A negative length means the whole array is sent.
            if (length < 0) length = data.Length;
            TextBuffer3 requestUrl = new TextBuffer3();
            try {
                if(authStage == 0) {
                    bE(requestBody.T());
                }
                BuildRequestUrl(name, requestUrl);

                ParseHeaders();
                SerializeHeaders();
                tj(requestUrl.T(), false);

                fvz = StringUtil.CopyRange(data, 0, length);
                await ExecuteRequestAsync(partNumber, flag);
            }
            finally {
                // Buffers are kept while DebugLogging is on; the transfer log and session reset
                // run even when the request throws.
                if (!DebugLogging) ResetBuffers();
                LogTransfer();
                ResetSession2();
            }
        }

        /// <summary>
        /// Parses an error response from the server and throws the matching error.
        /// </summary>
        protected internal override async Task HandleError(TextBuffer3 response) {
            TextBuffer3 q = new TextBuffer3();
            GetSupportedGroups();
            try {
                Cursor.SetSourceText(response.T());
                await Cursor.ReadInputAsync();
                Cursor.SetPendingError("/json/code");
                // The message starts with the JSON code field, for example "Server Error
                // [expired_auth_token]".
                q.U("Server Error [%s]", new object[] { FinishAsync() });

                bool hasMessage = await ExtractHeader("/json/message");
                if (hasMessage && !GetUseCustomEventQueue())
                    q.G(": %s", FinishAsync());
            }
            catch (Exception e) {
                q.m("Unable to parse the response error from the received data.");
            }
            // Token errors map by authStage: 0 keeps 700, 1 gives 701, and 2 or 3 give 702. Stages
            // 0 and 3 also call L on stored values, and any other stage keeps 700.
            if (q.Tn("bad_auth_token") || q.Tn("expired_auth_token")) {
                var errorBase = 700;    //Default
                switch (authStage) {
                    case 0:
                        requestBody.L();
                        break;

                    case 1:
                        errorBase = 701;
                        break;

                    case 2:
                        errorBase = 702;
                        break;

                    case 3:
                        del.L();
                        den.L();
                        errorBase = 702;
                        break;
                }
                throw new MailException(errorBase, q.T());
            }
            // Both substrings must appear; "service_unavailable" alone falls through to a later
            // check.
            if (q.Tn("service_unavailable") && q.Tn("busy")) {
                throw new MailException(702, q.T());
            }
            if (q.Tn("unauthorized") || q.Tn("unsupported")) {
                throw new MailException(603, q.T());
            }
            // Any error text not matched above ends as 600.
            throw new MailException(600, q.T());
        }
    }
}
