/*
 * Sends one HTTP request through the platform HttpWebRequest stack and reads its reply, and picks
 * which HTTP version path a send goes through. ExecuteAsync takes its settings from instance
 * fields: TLS flags, URI, credentials, timeouts, headers and proxy. It then optionally streams an
 * upload body in 4096-byte blocks and polls for the response. It reports the status line and
 * headers, then streams the response body either to the block events or to a target file.
 * SendAsync logs the configured version and dispatches on the version text to the HTTP/2, HTTP/3
 * or HTTP/1 send method.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Authentication;
using System.Text;
using System.Runtime.CompilerServices;

namespace BlobStorage
{
#pragma warning disable 1591
    
    internal partial class HttpClientSession : TransferClient
    {
        /// <summary>
        /// Address is used as the HTTP method and IsAsync decides whether a request body is
        /// written. Errors reach callers as MailException, after being passed to dF or dh so they
        /// can be reported first.
        /// </summary>
        public async Task ExecuteAsync(string Address, bool IsAsync)
        {
            // Zero means no limit: it becomes -1 for both request timeouts below, since 0 times
            // any multiplier stays 0.
            int Attempts = ((ExpectClient)this).GetTimeout() * TimeoutMultiplier;
            int ProtocolFlags = 0;
            int Index = ((ProxyConnection)this).GetProtocolFlags();
            // Each flag group is copied only when all of its bits are set in the configured value.
            // The two higher groups are copied only when the running framework's
            // SecurityProtocolType defines them, so older runtimes never receive an unknown enum
            // value.
            if ((Index & 48) == 48)
                ProtocolFlags |= 48;
            if ((Index & 192) == 192)
                ProtocolFlags |= 192;
            if (Enum.IsDefined(typeof(SecurityProtocolType), 768))
                if ((Index & 768) == 768)
                    ProtocolFlags |= 768;
            if (Enum.IsDefined(typeof(SecurityProtocolType), 3072))
                if ((Index & 3072) == 3072)
                    ProtocolFlags |= 3072;
            // ServicePointManager.SecurityProtocol is process-wide, so this affects every later
            // request in the process; it is left untouched when no group matched.
            if (ProtocolFlags != 0)
                ServicePointManager.SecurityProtocol = (SecurityProtocolType)ProtocolFlags;

            // The fourth field is appended with no separator after the port, so it must carry its
            // own leading slash.
            string Location = ful + "://" + fum + ":" + fvw.ToString() + fun;
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(new Uri(Location));
            Request.Method = Address;

            // IsRedirect ends up true only when X is empty and retryCount2 is not 2, 4 or 5. Only
            // then is an Authorization header from the generated list kept (see the switch below);
            // otherwise authorization comes from fuv or from the credentials set here.
            bool IsRedirect = false;
            if (retryCount2 == 2)
                Request.Headers["Authorization"] = fuv;
            if ((X == null || X.Length == 0) && (retryCount2 == 4 || retryCount2 == 5))
                Request.Credentials = CredentialCache.DefaultCredentials;
            else if (X != null && X.Length > 0)
                Request.Credentials = new NetworkCredential(X, fuu, userName);
            else if (retryCount2 != 2)
                IsRedirect = true;

            Request.AllowAutoRedirect = (fus != 0);
            Request.SendChunked = n;
            Request.KeepAlive = fug;
            Request.PreAuthenticate = fvp;
            if (fuh)
                Request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            Request.Timeout = (Attempts == 0) ? -1 : Attempts;
            Request.ReadWriteTimeout = (Attempts == 0) ? -1 : Attempts;
            Br(Request);

            if (z != null && z.Length > 0)
                Request.ContentType = z;
            // With buffering off, body bytes go straight to the connection, so Content-Length or
            // SendChunked has to be settled before the body stream is requested.
            Request.AllowWriteStreamBuffering = false;

            fwb = await Bo(Address);
            ObjectList RequestHeaders = new ObjectList();
            // The header list comes from U as text and is parsed into name/value entries; it is
            // cleared later and reused.
            HeaderParser2.T(RequestHeaders, await U(Address, false));
            foreach (NameValueEntry CacheEntry in RequestHeaders)
            {
                // HttpWebRequest rejects restricted headers written through its Headers
                // collection, so those with a matching property are routed to it. Connection,
                // Host, Proxy-Authorization and Transfer-Encoding are dropped because the stack
                // produces them itself. A non-numeric Content-Length or an unparsable date throws
                // here.
                switch (CacheEntry.GetName())
                {
                    case "Authorization": if (!IsRedirect) continue; break;
                    case "Connection":
                    case "Host":
                    case "Proxy-Authorization":
                    case "Transfer-Encoding":
                        continue;
                    case "Accept": Request.Accept = CacheEntry.GetValue(); continue;
                    case "Content-Type": Request.ContentType = CacheEntry.GetValue(); continue;
                    case "Content-Length": Request.ContentLength = long.Parse(CacheEntry.GetValue()); continue;
                    case "If-Modified-Since": Request.IfModifiedSince = DateTime.Parse(CacheEntry.GetValue()); continue;
                    case "Referer": Request.Referer = CacheEntry.GetValue(); continue;
                    case "User-Agent": Request.UserAgent = CacheEntry.GetValue(); continue;
                }
                // Assigning by name means a later entry with the same name replaces an earlier
                // one.
                Request.Headers[CacheEntry.GetName()] = CacheEntry.GetValue();
            }

            // KeepAlive here only records whether the proxy block below set a proxy, so the
            // fallback from fwh is skipped.
            bool KeepAlive = false;
            if (proxy.GetAutoDetect()){
                Request.Proxy = WebProxy.GetDefaultProxy();
                KeepAlive = true;
            }
            else{
                int Position = proxy.GetFirewallType();
                // Only these three firewall types map to a platform WebProxy; 0 means no firewall,
                // and any other type throws with code 118. Without a proxy user, the process's
                // default credentials are sent.
                if (Position == 1 || Position == 4 || Position == 5){
                    Request.Proxy = new WebProxy(proxy.GetHost(), proxy.GetPort());
                    KeepAlive = true;
                    if (proxy.GetUser() != null && proxy.GetUser().Length > 0)
                        Request.Proxy.Credentials = new NetworkCredential(proxy.GetUser(), proxy.GetPassword());
                    else
                        Request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                else if (Position != 0)
                    throw new MailException(118, "Only HTTP/NTLM/NEGOTIATE firewall tunnels are support with platform client.");
            }

            // The fwh settings are consulted only when no firewall proxy was set. A blank domain
            // leaves the request's default proxy in place.
            if (!KeepAlive)
                if (fwh.IsProxyCredential())
                    Request.Proxy = WebProxy.GetDefaultProxy();
                else
                if (!StringUtil.IsNullOrEmpty(fwh.GetDomain())){
                    Request.Proxy = new WebProxy(fwh.GetDomain(), fwh.GetPort());
                    if (!StringUtil.IsNullOrEmpty(fwh.GetUserName()))
                        Request.Proxy.Credentials = new NetworkCredential(fwh.GetUserName(), fwh.GetPassword());
                    else
                        Request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }

            IAsyncResult AsyncResult = null;
            // AsyncState is passed to both Begin calls with Bt as callback; each wait loop spins,
            // calling Bw and WaitForTimeoutAsync, until its enabled flag turns true.
            EncodingOptions AsyncState = new EncodingOptions();
            // A request body is written only on this path. dF is told of success or failure here,
            // which is why the response step calls it only when IsAsync is false.
            if (IsAsync){
                Stream BodyStream = null;
                try{
                    AsyncResult = Request.BeginGetRequestStream(new AsyncCallback(Bt), AsyncState);
                    while (!AsyncState.enabled){
                        Bw(Request);
                        await WaitForTimeoutAsync();
                    }
                    BodyStream = Request.EndGetRequestStream(AsyncResult);
                    await dF(null);
                }
                catch (WebException WebError){
                    MailException Sender = new MailException(WebError, 151, "Cannot get HTTP request stream: " + MailException.DescribeError(WebError));
                    await dF(Sender);
                    throw Sender;
                }

                Stream Input = BodyStream;
                try{
                    Stream Output = null;
                    bool CloseUpload = false;
                    string Hostname = "";
                    // CloseUpload marks which stream this method must close. Streams from pp and
                    // files opened here are always closed; the caller's sourceStream is closed
                    // only when allowResume is true.
                    if (fwn.qu()){
                        var Progress = await pp();
                        Output = (Stream)Progress;
                        CloseUpload = true;
                        Hostname = "DeflateStream";
                    }
                    else{
                        Output = (Stream)sourceStream;
                        CloseUpload = allowResume;
                        Hostname = "UploadStream";
                        // A source path is opened only when no source stream was supplied.
                        if (Output == null && sourcePath != null && sourcePath.Length > 0)
                            try{
                                Output = new FileStream(sourcePath, FileMode.Open, FileAccess.Read);
                                Hostname = "AttachedFile";
                                CloseUpload = true;
                            }
                            catch (IOException IoError){
                                throw new MailException(IoError, 151, "Cannot open AttachedFile: " + MailException.DescribeError(IoError));
                            }

                        // The total is the fvz length plus the stream's Length, so a non-seekable
                        // source stream throws NotSupportedException here. This total is only
                        // reset in this branch, not for the pp stream.
                        bytesTransferred = 0L;
                        chunks[0].K = 0L;
                        if (fvz != null)
                            chunks[0].K += fvz.Length;
                        if (Output != null)
                            chunks[0].K += Output.Length;
                        // Transfer events fire for an empty body only when q is set; the same test
                        // guards the end event below.
                        if (chunks[0].K > 0L || q)
                            FireStartTransfer(0);

                        // fvz is sent in slices of at most 4096 bytes. For example, 10000 bytes go
                        // out as 4096, 4096 and 1808, then ChunkLength becomes 0 and the loop
                        // ends. Each slice is also passed to fwc when present.
                        if (fvz != null)
                            try{
                                int Chunk = fvz.Length;
                                int ChunkOffset = 0;
                                int ChunkLength = Math.Min(Chunk, 4096);
                                while (ChunkLength > 0)
                                {
                                    Bw(Request);
                                    BodyStream.Write(fvz, ChunkOffset, ChunkLength);
                                    if (fwc != null)
                                        fwc.OF(fvz, ChunkOffset, ChunkLength);
                                    bytesTransferred += ChunkLength;
                                    OnBlockReceived(0, bytesTransferred, fvz);
                                    Chunk -= ChunkLength;
                                    ChunkOffset += ChunkLength;
                                    ChunkLength = Math.Min(Chunk, 4096);
                                }
                            }
                            catch (IOException ChunkIoError){
                                throw new MailException(ChunkIoError, 151, "Cannot upload data: " + MailException.DescribeError(ChunkIoError));
                            }
                    }

                    if (Output != null)
                        try{
                            int BytesLeft;
                            byte[] Scratch = new byte[4096];
                            // Read returning 0 marks end of stream. ReportBlock receives only the
                            // bytes filled in this pass, since Scratch keeps stale data past
                            // BytesLeft.
                            while ((BytesLeft = Output.Read(Scratch, 0, Scratch.Length)) > 0){
                                Bw(Request);
                                BodyStream.Write(Scratch, 0, BytesLeft);
                                if (fwc != null)
                                    fwc.OF(Scratch, 0, BytesLeft);
                                bytesTransferred += BytesLeft;
                                ReportBlock(0, bytesTransferred, Scratch, 0, BytesLeft);
                            }
                        }
                        catch (IOException ReadIoError){
                            throw new MailException(ReadIoError, 151, "Cannot upload " + Hostname + ": " + MailException.DescribeError(ReadIoError));
                        }
                        finally
                        {
                            if (CloseUpload)
                                Output.Close();
                        }
                    if (chunks[0].K > 0L || q)
                        FireEndTransfer(0);

                    Output = null;
                    Hostname = null;
                }
                finally
                {
                    // Disposing the request stream finishes the body and runs even when the upload
                    // throws, so the request is never left half-open.
                    if (Input != null)
                        Input.Dispose();
                }
                Input = null;

                BodyStream = null;
            }
            else if (q){
                FireStartTransfer(0);
                FireEndTransfer(0);
            }

            int StatusCode = 0;
            string ContentType = "";
            // The flag set during the upload wait must be cleared, or the response wait loop would
            // exit immediately.
            AsyncState.enabled = false;
            HttpWebResponse Response = null;
            MailException PendingError = null;
            try{
                AsyncResult = Request.BeginGetResponse(new AsyncCallback(Bt), AsyncState);
                while (!AsyncState.enabled){
                    Bw(Request);
                    await WaitForTimeoutAsync();
                }
                Response = (HttpWebResponse)Request.EndGetResponse(AsyncResult);
            }
            catch (WebException ResponseError){
                // A WebException carrying a response, such as a 404 or 500 reply, is treated as an
                // ordinary response so its status, headers and body are still processed. Only a
                // failure with no response becomes an error.
                if (ResponseError.Response != null)
                    Response = (HttpWebResponse)ResponseError.Response;
                else
                    PendingError = new MailException(ResponseError, 151, "Cannot retrieve HTTP response: " + MailException.DescribeError(ResponseError));
            }
            catch (MailException Sink){
                PendingError = Sink;
            }
            catch (Exception Exception){
                PendingError = new MailException(Exception, 151, "Cannot retrieve HTTP response: " + MailException.DescribeError(Exception));
            }

            if (!IsAsync){
                await dF(PendingError);
            }

            if (PendingError != null)
                throw PendingError;

            HttpWebResponse LastResponse = Response;
            try{
                StatusCode = (int)Response.StatusCode;
                // ContentType holds the status description text, not a media type.
                ContentType = Response.StatusDescription;
                FireStatusLine(GetServerCertificate(), StatusCode, ContentType);
                fvd = "HTTP/" + GetServerCertificate() + " " + StatusCode.ToString() + " " + ContentType;
                RequestHeaders.Clear();
                fwe.c();
                foreach (string HeaderKey in Response.Headers.Keys)
                {
                    string[] HeaderValues = Response.Headers.GetValues(HeaderKey);
                    foreach (string HeaderValue in HeaderValues)
                    {
                        // Each value is stored as a "Name: value" line plus CRLF in the charset
                        // from bcj; a header with several values yields one line and one tM call
                        // per value.
                        fwe.m(ByteSlicer.GetCharsetBytes(HeaderKey + ": " + HeaderValue + "\r\n", bcj.k()));
                        tM(HeaderKey, HeaderValue);
                    }
                }
                try{
                    try{
                        Stream PendingStream = Response.GetResponseStream();
                        try{
                            if (localStream == null) GetRecordFileName();
                            // ContentLength is -1 when the server sent no length, so it is clamped
                            // to 0.
                            chunks[1].K = Math.Max(Response.ContentLength, 0L);
                            fwf.B();
                            // Mode 2 writes to a file only when the check passes and the status is
                            // 2xx; 204 gives 204 / 100 = 2, while 404 gives 4 and falls to mode 1,
                            // where bytes go to fwf and the block event.
                            if (((TransferClient)this).GetTimeout() && StatusCode / 100 == 2){
                                b = 2;
                                if (targetPath != null && targetPath.Length > 0)
                                    OpenForWrite(GetUseCustomEventQueue());
                            }
                            else
                                b = 1;

                            int BytesRead = 0;
                            byte[] ChunkBuffer = new byte[4096];
                            FireStartTransfer(1);
                            while ((BytesRead = PendingStream.Read(ChunkBuffer, 0, ChunkBuffer.Length)) > 0)
                            {
                                Bw(Request);
                                // Both counters include every byte read, even bytes trimmed below.
                                fuf += BytesRead;
                                fue += BytesRead;
                                if (b == 1){
                                    if (fwa > 0L)
                                        BytesRead = (int)Math.Max(0L, Math.Min((long)BytesRead, fwa - (fue - BytesRead)));
                                    if (BytesRead > 0)
                                        fwf.OF(ChunkBuffer, 0, BytesRead);
                                    OnBlockReceived(1, fue, StringUtil.SubArray(ChunkBuffer, 0, BytesRead));
                                }
                                else if (b == 2)
                                    try{
                                        await WriteSegmentAsync(ChunkBuffer, 0, BytesRead, Defaults.bbw);
                                        OnBlockReceived(1, fue, Defaults.bbw);
                                    }
                                    catch (MailException ExecuteError){
                                        // After a write failure mode becomes 0, so the rest of the
                                        // body is still read and counted but discarded; the error
                                        // is kept rather than thrown.
                                        b = 0;
                                        V(ExecuteError);
                                        ((Defaults)this).FireAndKeepError(ExecuteError);
                                    }
                            }
                            FireEndTransfer(1);
                            ChunkBuffer = null;
                        }
                        finally
                        {
                            if (PendingStream != null)
                                PendingStream.Dispose();
                        }
                        PendingStream = null;
                        // dh is told of success here. Any exception while reading is wrapped with
                        // code 163, reported to dh, then thrown.
                        await dh(null);

                    }
                    catch (Exception Fault){
                        MailException Channel = new MailException(Fault, 163, "HTTP protocol error. Cannot read reply: " + MailException.DescribeError(Fault));
                        await dh(Channel);
                        throw Channel;
                    }
                }
                finally
                {
                    GetEcdheCurves();
                }
            }
            finally
            {
                // The response is disposed whether reading succeeded or failed, which releases its
                // connection.
                if (LastResponse != null)
                    ((IDisposable)LastResponse).Dispose();
            }

            Response = null;
        }
        
        /// <summary>
        /// The version text is compared exactly: only "2.0" and "3.0" choose their own paths, and
        /// any other value, including an empty one, goes to the HTTP/1 path.
        /// </summary>
        public async Task SendAsync(string Method = "", bool IsAsync = false)
        {
            cl(fve);
            tv("HTTP Method: " + Method, "Info");
            tv("HTTP Version: " + fve, "Info");
            fvg = fve;
            if (!IsConnected())
                ((ProxyConnection)this).SetTlsExtensions("");
            to("UsePlatformHTTPClient: " + fvh.ToString(), "Info");
            // Version "3.0" is logged as using the internal security API whatever
            // IsInternalSecurity returns.
            to("UseInternalSecurityAPI: " + (fve.Equals("3.0") || IsInternalSecurity()).ToString(), "Info");
            if (fve.Equals("2.0"))
                await SendHttp2RequestAsync(Method, IsAsync);
            else if (fve.Equals("3.0"))
                await SendRequestAsync(Method, IsAsync);
            else await SendHttp1RequestAsync(Method, IsAsync);
        }        
    }

#pragma warning restore 1591
}
