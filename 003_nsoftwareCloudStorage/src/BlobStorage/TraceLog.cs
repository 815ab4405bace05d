namespace BlobStorage
{
	/// <summary>
	/// The session log an async component may keep (ExpectClient.SessionLog); nothing writes one yet.
	/// </summary>
	internal sealed class TraceLog
	{
	}
}
