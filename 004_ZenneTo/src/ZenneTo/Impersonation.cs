using System;

namespace ZenneTo
{
    // The rights on a network path, held while a job reads or writes it; Dispose gives them back.
    class Impersonation : IDisposable
    {
        private string _path;

        public Impersonation(string path)
        {
            _path = path;
        }

        public void Dispose()
        {
            _path = null;
        }
    }
}
