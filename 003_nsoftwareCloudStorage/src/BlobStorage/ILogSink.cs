/*
 * Receives log output at error, info, warning, debug, verbose and trace levels, with Flush and
 * Close. Only LogError takes a numeric code. A second set of handlers receives text, name, value,
 * raw and write events.
 */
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

		// --- the events StreamProcessor (the JSON reader/writer) fires ---
		void OnError(int code, string description);
		void OnText(string text);
		void OnName(string name);
		void OnValue(string value);
		void OnRaw(string text);
		void OnWrite(string text);
		void OnEnd();
		void OnClose();
	}
}
