/*
 * Mutable set of reader fields, each given a non-null starting value.
 */
using System;

namespace BlobStorage
{
	internal sealed class ReaderState : ConfigBase
	{
		public override Object Clone()
		{
			// MemberwiseClone is shallow, so the clone shares the stack and pending lists and the
			// byte arrays with the original; changing one changes both.
			return this.MemberwiseClone();
		}

		public string name = "";
		public string path = "";
		public int depth = 0;
		public byte[] buffer = EnvironmentInfo.EmptyBytes;
		public long counter = 0;
		public long startOffset = 0;
		public long endOffset = 0;
		public long length = 0;
		public ObjectList2 stack = new ObjectList2(); // ArrayList<KeyValue>
		public ObjectList2 pending = new ObjectList2(); // ArrayList<KeyValue>
		public bool isDone = false;
		public int mode = 0;
		public byte[] prefix = EnvironmentInfo.EmptyBytes;
		public byte[] suffix = EnvironmentInfo.EmptyBytes;
	}
}
