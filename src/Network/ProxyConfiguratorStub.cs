using System;
using System.Net.Http;

namespace Core.Network
{
    /// <summary>
    /// Stub proxy configure.
    /// </summary>
    public class ProxyConfiguratorStub : IProxyConfigurator
    {
        /// <summary>
        /// Proxy not supported.
        /// </summary>
        public bool IsProxySupported => false;

        /// <summary>
        /// Throw <see cref="NotImplementedException"/>
        /// </summary>
        public bool IsSystemProxy => throw new NotImplementedException();

        /// <inheritdoc cref="IProxyConfigurator.ProxyChanged"/>
        public event Action ProxyChanged = () => { };

        /// <summary>
        /// Throw <see cref="NotSupportedException"/>
        /// </summary>
        public void UseProxy(string proxyAddress) => throw new NotSupportedException();

        /// <summary>
        /// Throw <see cref="NotSupportedException"/>
        /// </summary>
        public void UseSystemProxy() => throw new NotSupportedException();

        /// <summary>
        /// Throw <see cref="NotSupportedException"/>
        /// </summary>
        public HttpMessageHandler Configure(HttpMessageHandler handler) => throw new NotSupportedException();

        /// <summary>
        /// For testing.
        /// </summary>
        public void FireProxyChanged() => ProxyChanged();
    }
}
