namespace BlobStorage
{
	/// <summary>
	/// Receives the events of a JsonTextWriter (error, and the parse and output events it relays).
	/// </summary>
	internal interface IWriterListener
	{
		void M(int errorCode, string description);
		void n(string dataFormat);
		void P(string delimiter);
		void g(string delimiter);
		void s(string xml);
		void R(string fragment);
		void C();
		void X();
	}
}
