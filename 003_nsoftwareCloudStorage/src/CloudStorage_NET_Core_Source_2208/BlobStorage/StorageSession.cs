/*
 * Three internal partial classes share the same generic editor base, and each creates fresh
 * BucketEntry2, IDocumentStyle and IDocumentLayout objects and returns its own three event lists.
 * StorageSession wraps an OAuthConnection. It starts the OAuth request in its constructor and
 * again after InitializeAsync. It sends OAuth-owned config entries to that connection, and before
 * each part upload it pushes the access token into the base config while its own config buffer is
 * empty. Config resolution in all three classes rejects a fixed set of property names with code
 * 202 before falling back to the base class. ProgressForwarder and NotificationForwarder differ
 * only in the integer passed to the base and in which owner interface receives their forwarded
 * FireFragmentComplete and FirePartList events.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
    internal partial class StorageSession : IDocumentEditor<BucketEntry2, IDocumentStyle, IDocumentLayout>
    {
        /// <summary>
        /// The OAuth connection receives this session as its third argument and is sent the
        /// authorization endpoint, token endpoint and scope strings as soon as construction reaches
        /// it.
        /// </summary>
        public StorageSession(object owner, object context) : base(owner, context, 2)
        {
            // The Get*Events overrides hand back these same list objects, so the base sees one
            // stable instance per slot for the whole life of the session.
            primaryEvents = new ObjectList(); secondaryEvents = new ObjectList(); tertiaryEvents = new ObjectList();
            // The buffer starts empty; GetSerializedConfig reads it and UploadPartAsync checks its
            // length to decide whether the access token still has to be injected.
            this.configBuffer = new TextBuffer3();
            oauth = new OAuthConnection(null, context, this);
            oauth.SendTextAsync("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/cloud-platform");
        }

        /// <summary>
        /// Each call builds a new instance and nothing is cached, so callers never share options,
        /// result or state objects.
        /// </summary>
        protected internal override BucketEntry2 CreateOptions()
        {
            return new BucketEntry2();
        }

        protected internal override IDocumentStyle CreateResult()
        {
            return new IDocumentStyle();
        }

        protected internal override IDocumentLayout CreateState()
        {
            return new IDocumentLayout();
        }

        protected internal override ObjectList GetPrimaryEvents()
        {
            return primaryEvents;
        }

        protected internal override ObjectList GetSecondaryEvents()
        {
            return secondaryEvents;
        }

        protected internal override ObjectList GetTertiaryEvents()
        {
            return tertiaryEvents;
        }

        /// <summary>
        /// The text is stored locally before the base sees it, so GetSerializedConfig returns
        /// exactly this string rather than anything the base derives from it.
        /// </summary>
        public override void SetConfigValue(string value)
        {
            this.configBuffer.SetText(value);
            base.SetConfigValue(value);
        }

        public override string GetSerializedConfig()
        {
            return this.configBuffer.GetText();
        }

        public BlobStorage.ProfileRequest GetCredentials()
        {
            return oauth.GetRecordFileName();
        }

        /// <summary>
        /// Clearing the buffer after base initialization sets its length to zero, which makes the
        /// next part upload inject the access token again; the OAuth request is then resent with
        /// the same three strings.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            this.configBuffer.Clear();

            oauth.SendTextAsync("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/cloud-platform");
        }

        /// <summary>
        /// Branch order matters: key pairs first, then rejected names, then OAuth-owned entries,
        /// then LogLevel, then the base. For example, a key-only "AccessKey" entry returns
        /// base.GetAccessKey(), while an "AccessKey" entry carrying the value abc stores abc and
        /// returns an empty string.
        /// </summary>
        protected internal override async Task<string> ResolveConfigAsync(ConfigEntry2 entry)
        {
            if (entry.MatchesKey("AccessKey"))
            {
                if (entry.IsKeyOnly())
                {
                    return base.GetAccessKey();
                }
                else
                {
                    base.SetAccessKey(entry.RawValue());
                    return "";
                }
            }
            else if (entry.MatchesKey("SecretKey"))
            {
                if (entry.IsKeyOnly())
                {
                    return base.GetSecretKey();
                }
                else
                {
                    base.SetSecretKey(entry.RawValue());
                    return "";
                }
            }
            else if (entry.MatchesKey("CopyPartRange") || entry.MatchesKey("EnableTransferAcceleration") || entry.MatchesKey("IncludePartMD5") || entry.MatchesKey("MaxParts") ||
                entry.MatchesKey("PartNumberMarker") || entry.MatchesKey("ProductToken") || entry.MatchesKey("ResponseCacheControl") || entry.MatchesKey("ResponseContentDisposition") ||
                entry.MatchesKey("ResponseContentEncoding") || entry.MatchesKey("ResponseContentLanguage") || entry.MatchesKey("ResponseContentType") || entry.MatchesKey("ResponseExpires") ||
                entry.MatchesKey("SessionToken") || entry.MatchesKey("SimpleUploadLimit") || entry.MatchesKey("UserToken") || entry.MatchesKey("UseServerSideEncryption") || entry.MatchesKey("UseTransferAcceleration"))
            {
                // These names are reported as unknown with code 202 even if the base could handle
                // them, and because this test comes before the OAuth check, the OAuth connection
                // never sees them.
                int code = 202;
                string message = "Unknown config property name \"" + entry.Key() + "\".";
                throw new MailException(code, message);
            }
            else if (this.oauth != null && this.oauth.IsOAuthSslOnly(entry))
            {
                // Any entry the OAuth connection claims through IsOAuthSslOnly is answered
                // entirely by the connection and never reaches the base.
                string value = await this.oauth.GetOptionAsync(entry);
                return value;
            }
            else if (entry.MatchesKey("LogLevel"))
            {
                // Reading LogLevel asks only the base, while setting it passes the entry to the
                // OAuth connection first, discarding that result, and then to the base, so both
                // ends get the new level.
                if (entry.IsKeyOnly())
                {
                    string value = await base.ResolveConfigAsync(entry);
                    return value;
                }
                else
                {
                    await this.oauth.GetOptionAsync(entry);
                    string value = await base.ResolveConfigAsync(entry);
                    return value;
                }
            }
            else
            {
                string value = await base.ResolveConfigAsync(entry);
                return value;
            }
        }

        /// <summary>
        /// The token is written through base.SetConfigValue, bypassing this class's override, so
        /// configBuffer stays as it was.
        /// </summary>
        public async Task AuthorizeAsync()
        {
            await this.oauth.SetSynchronizeEvents(true);
            base.SetConfigValue(this.oauth.GetAccessToken());
        }

        protected internal override async Task UploadPartAsync(string path, int partNumber, byte[] data, int count, bool last)
        {
            // Injection needs both the OAuth flag from GetThreadCulture and an empty buffer. Since
            // the token is again set through the base, the buffer stays empty and the check
            // repeats on every part; for example, after InitializeAsync, parts 1 to N each set the
            // token again.
            if (this.oauth.GetThreadCulture() && this.configBuffer.GetLength() == 0)
            {
                // When GetInputCount is true, the connection is first awaited with
                // SetSynchronizeEvents(false) before the token is read.
                if (this.oauth.GetInputCount())
                {
                    await this.oauth.SetSynchronizeEvents(false);
                }
                base.SetConfigValue(this.oauth.GetAccessToken());
            }

            await base.UploadPartAsync(path, partNumber, data, count, last);
        }

        /// <summary>
        /// The empty override means part-list events end here for a session and reach no listener.
        /// </summary>
        public override void FirePartList(int number, string key, string id, long size, string modified, string tag, string data)
        {
        }
    }

    internal partial class ProgressForwarder : IDocumentEditor<BucketEntry2, IDocumentStyle, IDocumentLayout>
    {
        /// <summary>
        /// The listener is kept only when the owner implements ICloudComponent; otherwise it stays
        /// null and both Fire methods do nothing.
        /// </summary>
        public ProgressForwarder(object owner, object context) : base(owner, context, 7)
        {
            primaryEvents = new ObjectList(); secondaryEvents = new ObjectList(); tertiaryEvents = new ObjectList();
            listener = null;
            if (owner is ICloudComponent) listener = (ICloudComponent)owner;
        }

        protected internal override BucketEntry2 CreateOptions()
        {
            return new BucketEntry2();
        }

        protected internal override IDocumentStyle CreateResult()
        {
            return new IDocumentStyle();
        }

        protected internal override IDocumentLayout CreateState()
        {
            return new IDocumentLayout();
        }

        protected internal override ObjectList GetPrimaryEvents()
        {
            return primaryEvents;
        }

        protected internal override ObjectList GetSecondaryEvents()
        {
            return secondaryEvents;
        }

        protected internal override ObjectList GetTertiaryEvents()
        {
            return tertiaryEvents;
        }

        /// <summary>
        /// Only these five names are rejected with code 202; every other entry, including the other
        /// names StorageSession rejects, goes to the base unchanged.
        /// </summary>
        protected internal override async Task<string> ResolveConfigAsync(ConfigEntry2 entry)
        {
            if (entry.MatchesKey("EnableTransferAcceleration") || entry.MatchesKey("UseTransferAcceleration") ||
                entry.MatchesKey("ProductToken") || entry.MatchesKey("UserToken") || entry.MatchesKey("UseServerSideEncryption"))
            {
                int code = 202;
                String message = "Unknown config property name \"" + entry.Key() + "\".";
                throw new MailException(code, message);
            }
            else
            {
                string value = await base.ResolveConfigAsync(entry);
                string result = value;
                return result;
            }
        }

        /// <summary>
        /// The interrupt array is passed by reference, so any element the listener sets is visible
        /// to whoever raised the event.
        /// </summary>
        public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
        {
            if (listener != null)
            {
                listener.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
            }
        }

        /// <summary>
        /// All seven values go to the listener unchanged; with no ICloudComponent owner the event
        /// is dropped.
        /// </summary>
        public override void FirePartList(int number, string key, string id, long size, string modified, string tag, string data)
        {
            if (listener != null)
            {
                listener.FirePartList(number, key, id, size, modified, tag, data);
            }
        }
    }

    internal partial class NotificationForwarder : IDocumentEditor<BucketEntry2, IDocumentStyle, IDocumentLayout>
    {
        /// <summary>
        /// Same pattern as ProgressForwarder, but the owner must implement IStorageClient for
        /// events to be forwarded.
        /// </summary>
        public NotificationForwarder(object owner, object context) : base(owner, context, 9)
        {
            primaryEvents = new ObjectList(); this.secondaryEvents = new ObjectList(); tertiaryEvents = new ObjectList();
            listener = null;
            if (owner is IStorageClient) listener = (IStorageClient)owner;
        }

        protected internal override BucketEntry2 CreateOptions()
        {
            return new BucketEntry2();
        }

        protected internal override IDocumentStyle CreateResult()
        {
            return new IDocumentStyle();
        }

        protected internal override IDocumentLayout CreateState()
        {
            return new IDocumentLayout();
        }

        protected internal override ObjectList GetPrimaryEvents()
        {
            return primaryEvents;
        }

        protected internal override ObjectList GetSecondaryEvents()
        {
            return this.secondaryEvents;
        }

        protected internal override ObjectList GetTertiaryEvents()
        {
            return tertiaryEvents;
        }

        /// <summary>
        /// The rejected names are the same five as in ProgressForwarder, with the same code and
        /// message format.
        /// </summary>
        protected internal override async Task<string> ResolveConfigAsync(ConfigEntry2 entry)
        {
            if (entry.MatchesKey("EnableTransferAcceleration") || entry.MatchesKey("UseTransferAcceleration") ||
                entry.MatchesKey("ProductToken") || entry.MatchesKey("UserToken") || entry.MatchesKey("UseServerSideEncryption"))
            {
                int code = 202;
                String message = "Unknown config property name \"" + entry.Key() + "\".";
                throw new MailException(code, message);
            }
            else
            {
                string value = await base.ResolveConfigAsync(entry);
                return value;
            }
        }

        /// <summary>
        /// The listener receives the same interrupt array, so anything it writes there is seen by
        /// the caller; without a listener nothing is set.
        /// </summary>
        public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
        {
            if (listener != null)
            {
                listener.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
            }
        }

        /// <summary>
        /// Part-list details are forwarded unchanged, and only when the owner was an
        /// IStorageClient.
        /// </summary>
        public override void FirePartList(int number, string key, string id, long size, string modified, string tag, string data)
        {
            if (listener != null)
            {
                listener.FirePartList(number, key, id, size, modified, tag, data);
            }
        }
    }
}
