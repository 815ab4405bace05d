/*
 * Defines a sealed GFF subtype whose constructor forwards the code and message unchanged.
 */
namespace cs220U
{
	sealed class Gqu : GFF
	{
		public Gqu(int code, string message) : base(code, message) { }
	}
}
