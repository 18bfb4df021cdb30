/*
 * Default handler factory: it creates a new HttpClientHandler on each call and reports proxy
 * support.
 */
using System;
using System.Net.Http;
using XLog;

namespace Core.Http
{
    /// <summary>
    /// Create <see cref="HttpClientHandler"/>.
    /// </summary>
    public class HttpClientHandlerFactory : IHttpMessageHandlerFactory
    {
        public bool IsProxySupported => true;

        static readonly Logger Log = LogManager.Default.GetLogger(nameof(HttpClientHandlerFactory));

        /// <summary>
        /// The handler is initialised with an empty lambda, so raising the event never meets a null
        /// delegate; nothing in this class raises it.
        /// </summary>
        public event Action<string> HandlerTypeChanged = (a) => { };

        /// <summary>
        /// Create new <see cref="HttpClientHandler"/>.
        /// </summary>
        public HttpMessageHandler Create()
        {
            Log.Info($"Creating new {nameof(HttpClientHandler)}");
            return new HttpClientHandler();
        }

        public void SetHandlerType(string handlerType)
        {
            //Default
        }
    }
}
