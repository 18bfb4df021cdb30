using System;
using System.Net.Http;

namespace Core.Network
{
    /// <summary>
    /// Applies the current proxy to <see cref="HttpMessageHandler"/>s.
    /// </summary>
    public interface IProxyConfigurator
    {
        /// <summary>
        /// Whether this configurator can apply a proxy at all.
        /// </summary>
        bool IsProxySupported { get; }

        /// <summary>
        /// Whether the system proxy is in use.
        /// </summary>
        bool IsSystemProxy { get; }

        /// <summary>
        /// Raised when the proxy changes, so handlers configured earlier are out of date.
        /// </summary>
        event Action ProxyChanged;

        /// <summary>
        /// Use the proxy at <paramref name="proxyAddress"/>.
        /// </summary>
        void UseProxy(string proxyAddress);

        /// <summary>
        /// Use the system proxy.
        /// </summary>
        void UseSystemProxy();

        /// <summary>
        /// Apply the current proxy to <paramref name="handler"/> and return the handler to use.
        /// </summary>
        HttpMessageHandler Configure(HttpMessageHandler handler);
    }
}
