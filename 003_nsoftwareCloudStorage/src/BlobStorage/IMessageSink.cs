/*
 * Begin takes an id, and Handle takes an id and a name, with optional byte data.
 */
namespace BlobStorage
{
	internal interface IMessageSink
	{
		void Begin(int id);
		void Handle(int id, string name);
		void Handle(int id, string name, byte[] data);
	}
}
