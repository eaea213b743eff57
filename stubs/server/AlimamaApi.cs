// Stand-in (stubs/server): the Alimama and Taobao web API part of the stand-in server.
using System.Net;

namespace StubServer
{
    static class AlimamaApi
    {
        // Answers the request when it is one of the Alimama/Taobao web API's; false leaves it to the other handlers.
        public static bool Handle(HttpListenerContext ctx)
        {
            return false;
        }
    }
}
