// Stands in for the OWIN self-host packages: the request context handed to Run handlers.
using System.Net;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IOwinResponse Response { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }
    }

    internal sealed class OwinContext : IOwinContext, IOwinResponse
    {
        public OwinContext(HttpListenerContext listenerContext)
        {
            ListenerContext = listenerContext;
            Path = listenerContext.Request.Url.AbsolutePath;
        }

        public HttpListenerContext ListenerContext { get; }

        /// <summary>
        /// The part of the path not yet consumed by Map branches.
        /// </summary>
        public string Path { get; set; }

        public IOwinResponse Response => this;

        public int StatusCode
        {
            get => ListenerContext.Response.StatusCode;
            set => ListenerContext.Response.StatusCode = value;
        }
    }
}
