// Stand-in plumbing: one class per cloud service implements this and answers its HTTP requests.
using System.Net;

namespace CloudApis
{
    public interface IApiService
    {
        // Called once before serving: the base URL this service is reached at (http://127.0.0.1:PORT/)
        // and the folder it may keep its data in.
        void Start(string baseUrl, string dataFolder);

        // Answers one request; the service writes the response and closes it.
        void Handle(HttpListenerContext context);
    }
}
