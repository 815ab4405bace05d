using System;

namespace BlobStorage
{
    /// <summary>
    ///  Description: splits an XPath into its steps (the non-empty parts between the separators)
    /// </summary>
    internal sealed class LocationStep
    {
        String[] Steps;
        int Position;

        public LocationStep(String path, String separator)
        {
            Steps = path.Split(new String[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            Position = 0;
        }

        // whether a step is left
        public bool T()
        {
            return Position < Steps.Length;
        }

        // the next step
        public String e()
        {
            if (Position >= Steps.Length)
                throw new InvalidOperationException("No more steps in the path.");
            return Steps[Position++];
        }
    }
}
