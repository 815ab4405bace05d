namespace ZenneTo
{
    public class dsFileInfo
    {
        private string _name;
        private long _size;

        public dsFileInfo(string name, long size)
        {
            _name = name;
            _size = size;
        }
    }
}
