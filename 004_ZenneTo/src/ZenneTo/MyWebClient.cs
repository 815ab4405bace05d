using System.Net;

namespace ZenneTo
{
    public class MyWebClient : WebClient
    {
    }
}
