/*
 * Builds and throws an exception from an error response the service sends, and defines two state
 * holders and an error type. GraphDriveClient.ThrowServerErrorAsync feeds the response buffer to
 * Cursor and the element accessor. It assembles a message that starts with "Server Error" and
 * throws a MailException whose code depends on checks run on that message. SessionState2 and
 * ClientConfig2 keep numbers in fields and text in TextBuffer3 instances, each reached through
 * Get/Set pairs. Both call Reset from their constructors, and both offer CopyFrom for a
 * field-by-field copy and Clone for a shallow one.
 */
using System;
using System.Security;
using System.Threading.Tasks;

namespace BlobStorage {
    internal partial class GraphDriveClient : ElementAccessor, IDriveListEvents, IBaseTransferEvents, ISslEvents
    {

        /// <summary>
        /// Parses the error returned by the service and throws it.
        /// </summary>
        private async Task ThrowServerErrorAsync(TextBuffer3 buffer)
        {
            // The message is assembled in this local buffer, apart from the response buffer passed
            // in. Every path through the method ends in one of the two throws at its end, so it
            // never completes normally.
            TextBuffer3 errorText = new TextBuffer3();
            ((ElementAccessor)this).GetSupportedGroups();

            // Any exception raised while the response is given to Cursor, or while the code and
            // message paths are read, lands in the catch below. A body that cannot be parsed
            // therefore still produces a MailException rather than escaping as some other
            // exception.
            try
            {
                Cursor.n(buffer.T());
                await Cursor.No();
                // The message begins with "Server Error". Both branches below end their piece with
                // ": ", so the service's message text appended afterwards is always preceded by
                // that separator.
                errorText.m("Server Error");

                // Only when ExtractHeader reports true for the /json/error/code path is the
                // FinishAsync result added with the pattern " [%s]: ". Otherwise just ": " is
                // appended, so a response with no code still gets the separator before the
                // message.
                if (await ((ElementAccessor)this).ExtractHeader("/json/error/code"))
                    errorText.G(" [%s]: ", ((ElementAccessor)this).FinishAsync());
                else
                    errorText.a(": ");

                // Cursor.L is first given the message path and then called with no arguments. The
                // result of that second call is what gets appended after the separator.
                Cursor.L("/json/error/message");
                errorText.a(Cursor.L());
            }
            catch (Exception)
            {
                // The fallback text is written with m, the same call that began the normal
                // message. It then goes through the same 603/600 classification below.
                errorText.m("Unable to parse the response error from the received data.");
            }

            // Code 603 is chosen when any of the three Tn checks, for accessDenied,
            // unauthenticated or Unauthorized, succeeds on the assembled message. Any other
            // message gives 600. The words are passed with the capitalization shown.
            if (errorText.Tn("accessDenied") || errorText.Tn("unauthenticated") ||
                errorText.Tn("Unauthorized"))
                throw new MailException(603, errorText.T());
            else
                throw new MailException(600, errorText.T());
        }
    }
    /// <summary>
    /// Holds one set of request values: six numeric fields and five text buffers for body, headers,
    /// URL, method and content type. Each sits behind a Get/Set pair with no checks, so any value,
    /// negatives included, is stored as given.
    /// </summary>
    internal class SessionState2 : System.ICloneable
    {
        /// <summary>
        /// Numeric fields start at zero from Reset and are written only by Reset, their setters and
        /// CopyFrom.
        /// </summary>
        private long _offset;
        private long _length;
        private Int32 _flags;
        private long _timestamp;
        private Int32 _retries;
        private long _elapsed;

        /// <summary>
        /// Field initializers create each buffer before the constructor body runs, which lets the
        /// constructor's Reset call L on them without a null check.
        /// </summary>
        TextBuffer3 body = new TextBuffer3();
        TextBuffer3 headers = new TextBuffer3();
        TextBuffer3 url = new TextBuffer3();
        TextBuffer3 httpMethod = new TextBuffer3();
        TextBuffer3 contentType = new TextBuffer3();

        public SessionState2()
        {
            Reset();
        }

        /// <summary>
        /// Public, so an instance can be returned to its starting state: every numeric field goes
        /// back to zero and L is called on each of the five buffers.
        /// </summary>
        public void Reset()
        {
            _offset = 0;
            _length = 0;
            _flags = 0;
            _timestamp = 0;
            _retries = 0;
            _elapsed = 0;

            body.L();
            headers.L();
            url.L();
            httpMethod.L();
            contentType.L();
        }

        public long GetOffset()
        {
            return _offset;
        }

        public void SetOffset(long c)
        {
            _offset = c;
        }

        public string GetBody()
        {
            return body.T();
        }

        public void SetBody(string c)
        {
            body.m(c);
        }


        public string GetHeaders()
        {
            return headers.T();
        }

        public void SetHeaders(string c)
        {
            headers.m(c);
        }


        public string GetUrl()
        {
            return url.T();
        }

        public void SetUrl(string c)
        {
            url.m(c);
        }


        public string GetHttpMethod()
        {
            return httpMethod.T();
        }

        public void SetHttpMethod(string c)
        {
            httpMethod.m(c);
        }


        public string GetContentType()
        {
            return contentType.T();
        }

        public void SetContentType(string c)
        {
            contentType.m(c);
        }


        public long GetLength()
        {
            return _length;
        }

        public void SetLength(long c)
        {
            _length = c;
        }

        public int GetFlags()
        {
            return _flags;
        }

        public void SetFlags(Int32 c)
        {
            _flags = c;
        }

        public long GetTimestamp()
        {
            return _timestamp;
        }

        public void SetTimestamp(long c)
        {
            _timestamp = c;
        }

        public Int32 GetRetries()
        {
            return _retries;
        }

        public void SetRetries(Int32 c)
        {
            _retries = c;
        }

        public long GetElapsed()
        {
            return _elapsed;
        }

        public void SetElapsed(long c)
        {
            _elapsed = c;
        }

        #region ICloneable Members

        /// <summary>
        /// Copies all eleven values from c through the setters, so this object keeps its own buffer
        /// instances instead of taking c's. The argument c must not be null, since its getters are
        /// called directly.
        /// </summary>
        public void CopyFrom(SessionState2 c)
        {
            this.SetOffset(c.GetOffset());
            SetBody(c.GetBody());
            SetHeaders(c.GetHeaders());
            SetUrl(c.GetUrl());
            SetHttpMethod(c.GetHttpMethod());
            SetContentType(c.GetContentType());
            SetLength(c.GetLength());
            SetFlags(c.GetFlags());
            this.SetTimestamp(c.GetTimestamp());
            this.SetRetries(c.GetRetries());
            this.SetElapsed(c.GetElapsed());
        }

        /// <summary>
        /// MemberwiseClone is shallow. The copy gets the numbers by value but refers to the very
        /// same five TextBuffer3 instances as the original, so a later setter call on either one
        /// works on a buffer the other also uses. To get separate buffers, CopyFrom into a new
        /// instance instead.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
    /// <summary>
    /// Holds credential and signing settings: five scalar fields and seventeen text buffers, each
    /// behind Get/Set pairs. Only the hash algorithm index is checked, and that index also decides
    /// which buffer GetHashValue reads.
    /// </summary>
    internal class ClientConfig2 : System.ICloneable
    {
        int revision;
        bool enabled;
        /// <summary>
        /// Kept within 0 to 2: Reset sets 0 and its only setter rejects anything else. Because of
        /// this, the empty-string fallback in GetHashValue cannot be reached through the members
        /// shown.
        /// </summary>
        Int32 hashAlgorithm;
        long expiry;
        Int32 attempts;

        /// <summary>
        /// Created by field initializers before the constructor's Reset runs, so Reset can call L
        /// on every one of the seventeen buffers.
        /// </summary>
        TextBuffer3 key = new TextBuffer3();
        TextBuffer3 secret = new TextBuffer3();
        TextBuffer3 token = new TextBuffer3();
        TextBuffer3 username = new TextBuffer3();
        TextBuffer3 password = new TextBuffer3();
        TextBuffer3 salt = new TextBuffer3();
        TextBuffer3 domain = new TextBuffer3();
        TextBuffer3 issuer = new TextBuffer3();
        TextBuffer3 audience = new TextBuffer3();
        TextBuffer3 signature = new TextBuffer3();
        TextBuffer3 nonce = new TextBuffer3();
        TextBuffer3 subject = new TextBuffer3();
        TextBuffer3 certificate = new TextBuffer3();
        TextBuffer3 thumbprint = new TextBuffer3();
        TextBuffer3 hashText = new TextBuffer3();
        TextBuffer3 sha256Text = new TextBuffer3();
        TextBuffer3 encoding = new TextBuffer3();

        public ClientConfig2()
        {
            Reset();
        }

        public void Reset()
        {
            // After Reset, hashAlgorithm is 0, so GetHashValue reads hashText until the index is
            // changed.
            revision = 0;
            enabled = false;
            hashAlgorithm = 0;
            expiry = 0;
            attempts = 0;

            key.L();
            secret.L();
            token.L();
            username.L();
            password.L();
            salt.L();
            domain.L();
            issuer.L();
            audience.L();
            signature.L();
            nonce.L();
            subject.L();
            certificate.L();
            thumbprint.L();
            hashText.L();
            sha256Text.L();
            encoding.L();
        }

        public int GetRevision()
        {
            return revision;
        }

        public void SetRevision(int d)
        {
            revision = d;
        }


        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetKey()
        {
            return key.T();
        }

        public void SetKey(string d)
        {
            key.m(d);
        }


        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetSecret()
        {
            return secret.T();
        }

        public void SetSecret(string d)
        {
            secret.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetToken()
        {
            return token.T();
        }

        public void SetToken(string d)
        {
            token.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetUsername()
        {
            return username.T();
        }

        public void SetUsername(string d)
        {
            username.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public bool IsEnabled()
        {
            return enabled;
        }

        public void SetEnabled(bool d)
        {
            enabled = d;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetPassword()
        {
            return password.T();
        }

        public void SetPassword(string d)
        {
            password.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetSalt()
        {
            return salt.T();
        }

        public void SetSalt(string d)
        {
            salt.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetDomain()
        {
            return domain.T();
        }

        public void SetDomain(string d)
        {
            domain.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetHashValue()
        {
            // Index 0 reads hashText and index 2 reads sha256Text, but index 1 has no buffer of
            // its own and reads token. For example, after SetHashAlgorithmIndex(1) this returns
            // token.T(), the same value GetToken gives.
            switch (hashAlgorithm)
            {
                case 0:
                    return hashText.T();

                case 1:
                    return token.T();

                case 2:
                    return sha256Text.T();
            }
            return "";
        }


        /// <summary>
        /// For internal use only.
        /// </summary>
        public int GetHashAlgorithmIndex()
        {
            return hashAlgorithm;
        }

        public void SetHashAlgorithmIndex(int d)
        {
            // Allowed values are 0, 1 and 2, matching the three cases in GetHashValue. For
            // example, 3 or -1 throws MailException 202 before the assignment, so the current
            // index stays unchanged.
            if ((d < 0) || (d >= 3))
                throw new MailException(202, "Invalid HashAlgorithm value.");

            hashAlgorithm = d;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetIssuer()
        {
            return issuer.T();
        }

        public void SetIssuer(string d)
        {
            issuer.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetAudience()
        {
            return audience.T();
        }

        public void SetAudience(string d)
        {
            audience.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetSignature()
        {
            return signature.T();
        }

        public void SetSignature(string d)
        {
            signature.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetNonce()
        {
            return nonce.T();
        }

        public void SetNonce(string d)
        {
            nonce.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetSubject()
        {
            return subject.T();
        }

        public void SetSubject(string d)
        {
            subject.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetCertificate()
        {
            return certificate.T();
        }

        public void SetCertificate(string d)
        {
            certificate.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetThumbprint()
        {
            return thumbprint.T();
        }

        public void SetThumbprint(string d)
        {
            thumbprint.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetHashText()
        {
            return hashText.T();
        }

        public void SetHashText(string d)
        {
            hashText.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetSha256Text()
        {
            return sha256Text.T();
        }

        public void SetSha256Text(string d)
        {
            sha256Text.m(d);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public long GetExpiry()
        {
            return expiry;
        }

        public void SetExpiry(long d)
        {
            expiry = d;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public Int32 GetAttempts()
        {
            return attempts;
        }

        public void SetAttempts(Int32 d)
        {
            attempts = d;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public string GetEncoding()
        {
            return encoding.T();
        }

        public void SetEncoding(string d)
        {
            encoding.m(d);
        }

        #region ICloneable Members

        /// <summary>
        /// Shallow like SessionState2.Clone: the copy shares all seventeen TextBuffer3 instances
        /// with this object, including password and secret. The five scalar fields are copied by
        /// value.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Copies all twenty-two values through the setters, so this object keeps its own buffer
        /// instances. The argument d must be non-null.
        /// </summary>
        public void CopyFrom(ClientConfig2 d)
        {
            SetRevision(d.GetRevision());
            SetKey(d.GetKey());
            SetSecret(d.GetSecret());
            SetToken(d.GetToken());
            SetUsername(d.GetUsername());
            SetEnabled(d.IsEnabled());
            SetPassword(d.GetPassword());
            SetSalt(d.GetSalt());
            SetDomain(d.GetDomain());
            // The index goes through the range check again. Since d can only hold 0 to 2, it does
            // not throw, but a throw here would leave the fields set above already copied.
            SetHashAlgorithmIndex(d.GetHashAlgorithmIndex());
            SetIssuer(d.GetIssuer());
            SetAudience(d.GetAudience());
            SetSignature(d.GetSignature());
            SetNonce(d.GetNonce());
            SetSubject(d.GetSubject());
            SetCertificate(d.GetCertificate());
            SetThumbprint(d.GetThumbprint());
            SetHashText(d.GetHashText());
            SetSha256Text(d.GetSha256Text());
            SetExpiry(d.GetExpiry());
            SetAttempts(d.GetAttempts());
            SetEncoding(d.GetEncoding());
        }


        #endregion
    }
    /// <summary>
    /// Adds no members of its own. The two-argument constructor passes message and detail to
    /// ErrorBase, and the parameterless one relies on ErrorBase having an accessible parameterless
    /// constructor.
    /// </summary>
    internal sealed class ErrorDetail2: ErrorBase
    {
        public ErrorDetail2(string message, string detail)
            : base(message, detail)
        {
        }
        public ErrorDetail2()
        {
        }
    }
}
