/*
 * Test doubles for HttpClientFactory that record into a shared list. RecordingHandler logs its
 * name and forwards to its inner handler. TerminalHandler ends the chain with 200 and remembers
 * whether it was disposed. FakeHandlerFactory names its handlers "handler 1", "handler 2" and so
 * on, and keeps them in Created. FakeProxyConfigurator adds a "proxy" recorder around a handler
 * and raises ProxyChanged from both of its Use methods.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Http;
using Core.Network;

namespace Core.Tests
{
    /// <summary>
    /// Writes its name to the shared log as a request passes through it.
    /// </summary>
    class RecordingHandler : DelegatingHandler
    {
        readonly string _name;
        readonly List<string> _log;

        public RecordingHandler(string name, List<string> log)
        {
            _name = name;
            _log = log;
        }

        /// <summary>
        /// This is protected so TerminalHandler can record without forwarding.
        /// </summary>
        protected void Record() => _log.Add(_name);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Record();
            // Forwarding goes to InnerHandler. DelegatingHandler throws InvalidOperationException
            // if no inner handler has been set by the first send.
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// Answers every request with 200 and logs which created handler it is.
    /// </summary>
    class TerminalHandler : RecordingHandler
    {
        public TerminalHandler(string name, List<string> log)
            : base(name, log)
        {
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// The base is not called because a terminal handler has no inner handler.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Record();
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
        }

        /// <summary>
        /// Tests read Disposed to check whether the factory released replaced handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Disposed = true;
            base.Dispose(disposing);
        }
    }

    class FakeHandlerFactory : IHttpMessageHandlerFactory
    {
        readonly List<string> _log;

        public FakeHandlerFactory(List<string> log, bool isProxySupported)
        {
            _log = log;
            IsProxySupported = isProxySupported;
        }

        public List<TerminalHandler> Created { get; } = new List<TerminalHandler>();

        public bool IsProxySupported { get; }

        public event Action<string> HandlerTypeChanged;

        public HttpMessageHandler Create()
        {
            // The number comes from the count before adding, so the first handler is "handler 1".
            var handler = new TerminalHandler($"handler {Created.Count + 1}", _log);
            Created.Add(handler);
            return handler;
        }

        /// <summary>
        /// Only the event is raised, so any change in handler numbering comes from the factory's
        /// reaction to it.
        /// </summary>
        public void SetHandlerType(string handlerType) => HandlerTypeChanged?.Invoke(handlerType);
    }

    class FakeProxyConfigurator : IProxyConfigurator
    {
        readonly List<string> _log;

        public FakeProxyConfigurator(List<string> log)
        {
            _log = log;
        }

        /// <summary>
        /// This is always true, so whether a "proxy" layer appears depends only on the handler
        /// factory's IsProxySupported.
        /// </summary>
        public bool IsProxySupported => true;

        public bool IsSystemProxy => true;

        public event Action ProxyChanged;

        /// <summary>
        /// Both Use methods store nothing and only raise ProxyChanged.
        /// </summary>
        public void UseProxy(string proxyAddress) => ProxyChanged?.Invoke();

        public void UseSystemProxy() => ProxyChanged?.Invoke();

        /// <summary>
        /// Each call builds a new "proxy" recorder around the given handler.
        /// </summary>
        public HttpMessageHandler Configure(HttpMessageHandler handler) => new RecordingHandler("proxy", _log) { InnerHandler = handler };
    }

    class FixedSettings : IHttpSettingsProvider
    {
        readonly TimeSpan _timeout;

        public FixedSettings(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        public HttpSettings GetHttpSettings() => new HttpSettings(_timeout);
    }

    class WrappingFactory : IDelegatingHandlerFactory
    {
        readonly string _name;
        readonly List<string> _log;

        public WrappingFactory(string name, List<string> log)
        {
            _name = name;
            _log = log;
        }

        /// <summary>
        /// The wrapper logs under its own name and forwards to the handler it wraps.
        /// </summary>
        public DelegatingHandler Create(HttpMessageHandler innerHandler) => new RecordingHandler(_name, _log) { InnerHandler = innerHandler };
    }
}
