using System.Collections;

namespace BlobStorage
{
	/// <summary>
	/// Enumerates a native list, handing out each item through the list's wrapper.
	/// </summary>
	internal sealed class WrappingEnumerator : IEnumerator
	{
		private readonly IEnumerator inner;
		private readonly ObjectWrapper wrap;

		public WrappingEnumerator(IEnumerator inner, ObjectWrapper wrap)
		{
			this.inner = inner;
			this.wrap = wrap;
		}

		public object Current
		{
			get { return inner.Current == null ? null : wrap(inner.Current); }
		}

		public bool MoveNext()
		{
			return inner.MoveNext();
		}

		public void Reset()
		{
			inner.Reset();
		}
	}
}
