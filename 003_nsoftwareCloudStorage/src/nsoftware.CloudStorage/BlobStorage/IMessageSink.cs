namespace BlobStorage
{
	internal interface IMessageSink
	{
		void Begin(int id);
		void Handle(int id, string name);
		void Handle(int id, string name, byte[] data);

		// MimeMessage: a part's header (M) and the progress in percent (C)
		void M(int partIndex, string name, byte[] value);
		void C(int percent);
	}
}
