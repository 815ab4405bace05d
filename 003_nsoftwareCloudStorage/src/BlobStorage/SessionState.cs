/*
 * Keeps one session's state as plain flags and counters plus text values stored in TextBuffer
 * fields, each exposed through one getter and one setter that read or write it directly. The
 * constructor and Reset put every field back to its starting value, so one instance can be reused
 * across sessions. Duplicate gives a member-by-member copy, and the Inferred pair is a second name
 * for the active flag.
 */
namespace BlobStorage
{
    internal sealed class SessionState
    {

        /// <summary>
        /// Field initializers run before this body, so every TextBuffer already exists when Reset
        /// calls Clear on it.
        /// </summary>
        public SessionState()
        {
            Reset();
        }
        /// <summary>
        /// The setters below store whatever value they get, with no range checks, so any int or
        /// long, negative ones included, can end up in these fields.
        /// </summary>
        private bool active;

        private long position;

        private bool paused;

        private bool closed;

        private int priority;

        private int index;

        private long timestamp;

        private bool ready;

        private int retries;

        /// <summary>
        /// The string values are kept in TextBuffer objects made once here, and Reset clears them
        /// rather than replacing them, so the same buffers live as long as this instance.
        /// </summary>
        private TextBuffer name = new TextBuffer();

        private TextBuffer title = new TextBuffer();

        private TextBuffer author = new TextBuffer();

        private TextBuffer summary = new TextBuffer();

        private TextBuffer notes = new TextBuffer();

        private TextBuffer description = new TextBuffer();

        private TextBuffer owner = new TextBuffer();

        private TextBuffer contact = new TextBuffer();

        private TextBuffer region = new TextBuffer();

        private TextBuffer language = new TextBuffer();

        private TextBuffer version = new TextBuffer();

        private TextBuffer format = new TextBuffer();

        private TextBuffer code = new TextBuffer();

        private TextBuffer token = new TextBuffer();

        private TextBuffer label = new TextBuffer();

        private TextBuffer comment = new TextBuffer();

        /// <summary>
        /// Sets every scalar field and clears every TextBuffer, so after this call the object
        /// matches a newly built one. It can also be called mid-session to start over without
        /// allocating a new SessionState.
        /// </summary>
        public void Reset()
        {
            active = false;
            position = 0;
            paused = false;
            closed = false;
            priority = 0;
            // Index and timestamp start at -1, while the other numbers start at 0, so a caller
            // testing whether these two were ever set must compare against -1, not zero.
            index = -1;
            timestamp = -1;
            ready = false;
            retries = 0;
            // Clearing each buffer in place keeps the field references unchanged, which matters to
            // any copy made by Duplicate that still points at these buffers.
            name.Clear();
            title.Clear();
            author.Clear();
            summary.Clear();
            notes.Clear();
            description.Clear();
            owner.Clear();
            contact.Clear();
            region.Clear();
            language.Clear();
            version.Clear();
            format.Clear();
            code.Clear();
            token.Clear();
            label.Clear();
            comment.Clear();
        }

        /// <summary>
        /// The string accessors only pass through to the buffer, so what comes back for a cleared
        /// buffer depends on TextBuffer.GetValue.
        /// </summary>
        public string GetName()
        {
            return name.GetValue();
        }

        public void SetName(string value)
        {
            name.SetValue(value);
        }

        public string GetTitle()
        {
            return title.GetValue();
        }

        public void SetTitle(string value)
        {
            title.SetValue(value);
        }

        public bool IsActive()
        {
            return active;
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        public string GetAuthor()
        {
            return author.GetValue();
        }

        public void SetAuthor(string value)
        {
            author.SetValue(value);
        }

        public string GetSummary()
        {
            return summary.GetValue();
        }

        public void SetSummary(string value)
        {
            summary.SetValue(value);
        }

        public string GetNotes()
        {
            return notes.GetValue();
        }

        public void SetNotes(string value)
        {
            notes.SetValue(value);
        }

        public string GetDescription()
        {
            return description.GetValue();
        }

        public void SetDescription(string value)
        {
            description.SetValue(value);
        }

        public string GetOwner()
        {
            return owner.GetValue();
        }

        public void SetOwner(string value)
        {
            owner.SetValue(value);
        }

        public string GetContact()
        {
            return contact.GetValue();
        }

        public void SetContact(string value)
        {
            contact.SetValue(value);
        }

        public long GetPosition()
        {
            return position;
        }

        public void SetPosition(long value)
        {
            position = value;
        }

        public string GetRegion()
        {
            return region.GetValue();
        }

        public void SetRegion(string value)
        {
            region.SetValue(value);
        }

        public string GetLanguage()
        {
            return language.GetValue();
        }

        public void SetLanguage(string value)
        {
            language.SetValue(value);
        }

        public string GetVersion()
        {
            return version.GetValue();
        }

        public void SetVersion(string value)
        {
            version.SetValue(value);
        }

        public string GetFormat()
        {
            return format.GetValue();
        }

        public void SetFormat(string value)
        {
            format.SetValue(value);
        }

        public bool IsPaused()
        {
            return paused;
        }

        public void SetPaused(bool value)
        {
            paused = value;
        }

        public bool IsClosed()
        {
            return closed;
        }

        public void SetClosed(bool value)
        {
            closed = value;
        }

        public int GetPriority()
        {
            return priority;
        }

        public void SetPriority(int value)
        {
            priority = value;
        }

        /// <summary>
        /// Returns -1 after construction or Reset until SetIndex stores another value.
        /// </summary>
        public int GetIndex()
        {
            return index;
        }

        public void SetIndex(int value)
        {
            index = value;
        }

        public string GetCode()
        {
            return code.GetValue();
        }

        public void SetCode(string value)
        {
            code.SetValue(value);
        }

        public string GetToken()
        {
            return token.GetValue();
        }

        public void SetToken(string value)
        {
            token.SetValue(value);
        }

        /// <summary>
        /// Like the index, this reads -1 until a value is stored, so 0 is a real stored time and
        /// not the unset state.
        /// </summary>
        public long GetTimestamp()
        {
            return timestamp;
        }

        public void SetTimestamp(long value)
        {
            timestamp = value;
        }

        public string GetLabel()
        {
            return label.GetValue();
        }

        public void SetLabel(string value)
        {
            label.SetValue(value);
        }

        public bool IsReady()
        {
            return ready;
        }

        public void SetReady(bool value)
        {
            ready = value;
        }

        public string GetComment()
        {
            return comment.GetValue();
        }

        public void SetComment(string value)
        {
            comment.SetValue(value);
        }

        /// <summary>
        /// Nothing in this class counts retries on its own; the value only changes through
        /// SetRetries or Reset.
        /// </summary>
        public int GetRetries()
        {
            return retries;
        }

        public void SetRetries(int value)
        {
            retries = value;
        }

        /// <summary>
        /// MemberwiseClone copies each field shallowly, so the scalars are copied, but if
        /// TextBuffer is a class, the copy and the original share the same buffers and a SetName on
        /// one shows up in the other. The result is typed as object, so callers must cast it back
        /// to SessionState.
        /// </summary>
        public object Duplicate()
        {
            return MemberwiseClone();
        }
    
        // Azureblob: the access-tier-inferred flag is the active flag
        public bool IsInferred()
        {
            // Reads the same field as IsActive, so SetActive, SetInferred and Reset all change
            // what this returns.
            return IsActive();
        }

        /// <summary>
        /// Writing here also changes IsActive, since both pairs share one field.
        /// </summary>
        public void SetInferred(bool value)
        {
            SetActive(value);
        }
    }

}
