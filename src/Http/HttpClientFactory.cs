/*
 * Hands out HttpClient instances that all share one lazily built handler chain. The first Create
 * call builds the chain and caches it: a base handler from the handler factory, optional proxy
 * configuration, then each delegating handler factory applied in turn. Later calls reuse the
 * cached chain until it is disposed, either by a handler type change or by a proxy change when the
 * handler factory supports proxies. The next Create after that builds a fresh chain. Dispose on
 * the factory releases the chain and removes the two event subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Core.Network;
using XLog;

namespace Core.Http
{
    /// <summary>
    /// Use this factory to create, configure and maintain <see cref="HttpClient"/>.
    /// </summary>
    public class HttpClientFactory : IDisposable
    {
        static readonly Logger Log = LogManager.Default.GetLogger(nameof(HttpClientFactory));

        readonly IProxyConfigurator _proxyConfigurator;
        readonly IHttpMessageHandlerFactory _handlerFactory;
        readonly IHttpSettingsProvider _settingsProvider;
        /// <summary>
        /// Enumerated again on every chain rebuild; each factory receives the chain built so far.
        /// </summary>
        readonly IEnumerable<IDelegatingHandlerFactory> _delegatingHandlerFactories;

        /// <summary>
        /// Cached chain. It is null before the first GetHandler call and after each DisposeHandler,
        /// and a null value is what makes GetHandler rebuild.
        /// </summary>
        HttpMessageHandler _handler;

        /// <summary>
        /// HttpClient factory
        /// </summary>
        /// <param name="proxyConfigurator">HttpMessageHandler proxy configurator.</param>
        /// <param name="handlerFactory">HttpMessageHandler factory.</param>
        /// <param name="settingsProvider">Http settings provider.</param>
        public HttpClientFactory(IProxyConfigurator proxyConfigurator, IHttpMessageHandlerFactory handlerFactory,
            IHttpSettingsProvider settingsProvider, IEnumerable<IDelegatingHandlerFactory> delegatingHandlerFactories)
        {
            _proxyConfigurator = proxyConfigurator;
            _handlerFactory = handlerFactory;
            _settingsProvider = settingsProvider;
            _delegatingHandlerFactories = delegatingHandlerFactories;
            _proxyConfigurator.ProxyChanged += OnProxyChanged;
            _handlerFactory.HandlerTypeChanged += OnHandlerTypeChanged;
        }

        /// <summary>
        /// Request timeout. Loaded from <see cref="IHttpSettingsProvider"/>.
        /// </summary>
        public TimeSpan HttpTimeout => _settingsProvider.GetHttpSettings().HttpTimeout;

        void OnHandlerTypeChanged(string handlerType)
        {
            Log.Info($"Disposing handler on {nameof(handlerType)} change.");
            DisposeHandler();
        }

        void DisposeHandler()
        {
            var disposable = _handler;
            // The field is cleared before Dispose so that a later GetHandler builds a new chain
            // instead of returning the disposed one. Clients created earlier still hold the old
            // handler.
            _handler = null;
            disposable?.Dispose();
        }

        /// <summary>
        /// Stop listening proxy changes. Dispose current <see cref="HttpMessageHandler"/>.
        /// </summary>
        public void Dispose()
        {
            DisposeHandler();
            _proxyConfigurator.ProxyChanged -= OnProxyChanged;
            _handlerFactory.HandlerTypeChanged -= OnHandlerTypeChanged;
        }

        /// <summary>
        /// Create <see cref="HttpClient"/>.
        /// </summary>
        public HttpClient Create()
        {
            // Timeout is read from the settings provider on each call, so a changed setting
            // affects only clients created afterwards. Passing false keeps the shared chain alive
            // when this client is disposed.
            return new HttpClient(GetHandler(), false) { Timeout = HttpTimeout };
        }

        /// <inheritdoc cref="Create()"/>
        /// <param name="handler">Clean own <see cref="DelegatingHandler"/>. Internal handler will be set in.</param>
        public HttpClient Create(DelegatingHandler handler)
        {
            // Each call replaces the given handler's InnerHandler with the current shared chain,
            // which puts the caller's handler outside every factory-added handler.
            handler.InnerHandler = GetHandler();
            return new HttpClient(handler, false) { Timeout = HttpTimeout };
        }

        /// <summary>
        /// Get or create <see cref="HttpMessageHandler"/> with proxy and delegates.
        /// </summary>
        protected virtual HttpMessageHandler GetHandler() => _handler ?? (_handler = CreateHandler());

        HttpMessageHandler CreateHandler()
        {
            Log.Trace("Creating handler.");
            var handler = _handlerFactory.Create();

            // Both sides must report support. With ProxyConfiguratorStub the check short-circuits,
            // so its throwing Configure is never called.
            if (_proxyConfigurator.IsProxySupported && _handlerFactory.IsProxySupported)
                handler = _proxyConfigurator.Configure(handler);

            // With factories A then B, A receives the base or proxy-configured handler, B receives
            // whatever A returned, and B's result is what gets cached.
            foreach (var delegatingHandlerFactory in _delegatingHandlerFactories)
            {
                handler = delegatingHandlerFactory.Create(handler);
            }

            return handler;
        }

        void OnProxyChanged()
        {
            // Only handlers that accept proxy settings are rebuilt on a proxy change; otherwise
            // the cached chain is kept.
            if (_handlerFactory.IsProxySupported)
            {
                Log.Info("Disposing handler on proxy change.");
                DisposeHandler();
            }
            else
                Log.Info("Ignoring proxy change.");
        }
    }
}
