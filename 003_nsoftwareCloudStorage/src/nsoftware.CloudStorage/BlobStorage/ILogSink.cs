namespace BlobStorage
{
	internal interface ILogSink
	{
		void LogError(int code, string message);
		void LogInfo(string message);
		void LogWarning(string message);
		void LogDebug(string message);
		void LogVerbose(string message);
		void LogTrace(string message);
		void Flush();
		void Close();
	}
}
