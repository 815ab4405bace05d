/*
 * Keeps four text values (source, target, description and label), each in its own TextBuffer3 and
 * reached through a get and set pair. Both constructors call Reset first; the four-argument one
 * then stores the values. Clone copies an instance by reading all four getters.
 */
using System;

namespace BlobStorage
{
    internal sealed class EndpointInfo
    {
        /// <summary>
        /// Each buffer is created at declaration, so all four exist before any constructor body
        /// calls Reset.
        /// </summary>
        private TextBuffer3 labelBuffer = new TextBuffer3();
        private TextBuffer3 sourceBuffer = new TextBuffer3();
        private TextBuffer3 targetBuffer = new TextBuffer3();
        private TextBuffer3 descriptionBuffer = new TextBuffer3();

        public EndpointInfo()
        {
            Reset();
        }

        public EndpointInfo(string source, string target, string description, string label)
        {
            // Reset runs before the setters, matching the parameterless constructor's starting
            // state.
            this.Reset();
            this.SetSource(source);
            this.SetTarget(target);
            this.SetDescription(description);
            this.SetLabel(label);
        }

        public void Reset()
        {
            labelBuffer.L();
            sourceBuffer.L();
            targetBuffer.L();
            descriptionBuffer.L();
        }

        public String GetLabel()
        {
            return labelBuffer.T();
        }

        public void SetLabel(string value)
        {
            labelBuffer.m(value);
        }

        public String GetSource()
        {
            return sourceBuffer.T();
        }

        public void SetSource(string value)
        {
            sourceBuffer.m(value);
        }

        public String GetTarget()
        {
            return targetBuffer.T();
        }

        public void SetTarget(string value)
        {
            targetBuffer.m(value);
        }

        public String GetDescription()
        {
            return descriptionBuffer.T();
        }

        public void SetDescription(string value)
        {
            descriptionBuffer.m(value);
        }

        /// <summary>
        /// Returns Object, so callers must cast. The copy gets fresh buffers filled from the
        /// getters' results.
        /// </summary>
        public Object Clone()
        {
            return new EndpointInfo(GetSource(), GetTarget(), GetDescription(), GetLabel());
        }
    }
}
