/*
 * Status, warning and log callbacks; IStatusEvents declares the same three members.
 */
namespace BlobStorage
{
	internal interface IProgressSink
	{
		void OnStatus(int code, string text);
		void OnWarning(int code, string text);
		void OnLog(int level, string message, string type);
	}
}
