/*
 * Receives a status code with text, or a code on its own.
 */
namespace BlobStorage
{
	internal interface IStatusCodeHandler
	{
		void HandleStatus(int code, string text);
		void HandleCode(int code);
	}
}
