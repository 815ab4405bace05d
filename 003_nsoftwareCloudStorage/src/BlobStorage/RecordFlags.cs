/*
 * Groups four boolean flags, a priority, a level and three text values (label, source and target)
 * behind getter and setter pairs. Reset sets every field to false, zero or empty. The constructor
 * calls Reset, and callers can call it again to reuse an instance.
 */
namespace BlobStorage
{
    internal sealed class RecordFlags
    {

        public RecordFlags()
        {
            Reset();
        }
        private bool enabled;

        private bool visible;

        private bool locked;

        private bool hidden;

        private int priority;

        private int level;

        private TextBuffer label = new TextBuffer();

        private TextBuffer source = new TextBuffer();

        private TextBuffer target = new TextBuffer();

        /// <summary>
        /// The three TextBuffer fields are cleared in place rather than replaced, so they stay the
        /// same objects, including any shared with copies made by Duplicate.
        /// </summary>
        public void Reset()
        {
            enabled = false;
            visible = false;
            locked = false;
            hidden = false;
            priority = 0;
            level = 0;
            label.Clear();
            source.Clear();
            target.Clear();
        }

        public string GetLabel()
        {
            return label.GetValue();
        }

        public void SetLabel(string anotherstring)
        {
            label.SetValue(anotherstring);
        }

        public bool IsEnabled()
        {
            return enabled;
        }

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        public bool IsVisible()
        {
            return visible;
        }

        public void SetVisible(bool value)
        {
            visible = value;
        }

        public bool IsLocked()
        {
            return locked;
        }

        public void SetLocked(bool value)
        {
            locked = value;
        }

        public bool IsHidden()
        {
            return hidden;
        }

        public void SetHidden(bool value)
        {
            hidden = value;
        }

        public int GetPriority()
        {
            return priority;
        }

        public void SetPriority(int value)
        {
            priority = value;
        }

        public string GetSource()
        {
            return source.GetValue();
        }

        public void SetSource(string anotherstring)
        {
            source.SetValue(anotherstring);
        }

        public string GetTarget()
        {
            return target.GetValue();
        }

        public void SetTarget(string anotherstring)
        {
            target.SetValue(anotherstring);
        }

        public int GetLevel()
        {
            return level;
        }

        public void SetLevel(int value)
        {
            level = value;
        }

        /// <summary>
        /// MemberwiseClone copies the booleans and integers by value but copies only the references
        /// to the label, source and target buffers. The copy and the original therefore share those
        /// three TextBuffer objects.
        /// </summary>
        public object Duplicate()
        {
            return MemberwiseClone();
        }
    }

}
