/*
 * Sink that takes named data with a length, error reports and a close call.
 */
namespace BlobStorage
{
	internal interface IBlockWriter
	{
		void WriteData(byte[] data, string name, int length);
		void ReportError(int code, string description);
		void Close();
	}
}
