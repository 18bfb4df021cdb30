using System;

namespace Core.Http
{
    /// <summary>
    /// Http settings.
    /// </summary>
    public class HttpSettings
    {
        /// <summary>
        /// Request timeout.
        /// </summary>
        public readonly TimeSpan HttpTimeout;

        public HttpSettings(TimeSpan httpTimeout)
        {
            HttpTimeout = httpTimeout;
        }
    }
}
