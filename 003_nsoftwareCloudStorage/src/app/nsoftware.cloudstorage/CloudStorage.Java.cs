using cs220J;

namespace cs220J
{
	internal sealed class SpecializedError : XOr
	{
		/// <summary>
		/// Adds no state of its own; code and message pass straight to the base.
		/// </summary>
		public SpecializedError(int code, string message) : base (code, message)
		{
		}
	}
}
