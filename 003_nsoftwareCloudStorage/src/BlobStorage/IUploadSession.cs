/*
 * Two write paths, one returning an int and one sending a frame type with flags, plus byte
 * forwarding, error handling, finish, shutdown and a wait on the owner queue.
 */
namespace BlobStorage
{
	using System.Threading.Tasks;

	internal interface IUploadSession
	{
		Task<int> WriteAndFlushAsync(byte[] buffer, int offset, int count);
		Task WriteFrameAsync(byte[] buffer, int offset, int count, int frameType, int flags);
		void ForwardBytes(byte[] data);
		void HandleError(MailException error);
		Task FinishAsync();
		void Shutdown(bool graceful);
		Task WaitOwnerQueueAsync();
	}
}
