/*
 * Callbacks for text, names, values, raw data, errors and end or close signals; text, name and
 * close also have Task-returning forms for asynchronous callers.
 */
namespace BlobStorage
{
	using System.Threading.Tasks;

	internal interface IAsyncFileOperations
	{
		void RaiseTextEvent(string text);
		Task RaiseTextEventAsync(string text);
		void RaiseNameEvent(string name);
		Task RaiseNameEventAsync(string name);
		void FireError(int errorCode, string description);
		void RaiseValueEvent(string value);
		void RaiseRawEvent(string data);
		void RaiseEndEvent();
		void RaiseCloseEvent();
		Task RaiseCloseEventAsync();
	}
}
