/*
 * Declares the same per-id callbacks as IListPartEvents, but extends IListEventSource instead of
 * ITlsEvents.
 */
namespace BlobStorage
{
	internal interface IListingEvents : IListEventSource
	{
		void RaiseStatus(string id, int code, string text);
		void RaiseVerify(string id, int code, bool[] accept);
		void RaiseData(string id, byte[] data, bool final);
		void RaiseOpened(string id, int code, string text);
		void RaiseClosed(string id, int code, string text);
		void RaiseEnd(string id);
	}
}
