using BlobStorage;

namespace BlobStorage
{
	internal sealed class WriterScope
	{
		public int Kind = 0;   // 0 = object, 1 = array
		public int Count = 0;  // number of entries written in this scope
		public int State = 1;  // 1 = object context, 3 = array context

		public WriterScope(int type)
		{
			this.Kind = type;
			if (type == 1)
			{
				State = 3;
			}
		}
	}
}
