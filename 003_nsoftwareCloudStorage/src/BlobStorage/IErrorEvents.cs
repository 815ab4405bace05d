/*
 * Single error callback taking a numeric code and a description.
 */
namespace BlobStorage
{
	internal interface IErrorEvents
	{
		void FireError(int errorCode, string description);
	}
}
