/*
 * Single error callback taking a numeric code and a description, matching IErrorEvents.
 */
namespace BlobStorage
{
	internal interface IErrorSink
	{
		void FireError(int errorCode, string description);
	}
}
