// The settings HttpClientSession's option handler (HttpClientSession.Options.cs) sets on its RequestCompression (fwn; the class is in
// HttpClientSession.Fields.cs): CompressHTTPRequest (G, read by qu) and UsePlatformDeflate (qN, B: this build
// compresses with the platform's GZipStream; the choice is kept per RequestCompression).
using System.Runtime.CompilerServices;

namespace BlobStorage
{
	internal static class RequestCompressionSettings
	{
		private static readonly ConditionalWeakTable<RequestCompression, object> internalDeflate = new ConditionalWeakTable<RequestCompression, object>();

		internal static void G(this RequestCompression compression, bool value) { compression.enabled = value; }
		internal static bool qN(this RequestCompression compression) { object unused; return !internalDeflate.TryGetValue(compression, out unused); }
		internal static void B(this RequestCompression compression, bool value) { internalDeflate.Remove(compression); if (!value) internalDeflate.Add(compression, compression); }
	}
}
