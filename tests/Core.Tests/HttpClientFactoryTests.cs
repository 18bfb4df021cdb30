/*
 * Tests HttpClientFactory with fakes that all write to one shared _log list. Every handler in a
 * chain appends its name as a request passes through it, so the log records the order requests
 * travel. The fake tests check that one created handler is shared and reused, that wrappers and
 * the proxy layer sit above it in a fixed order, and that proxy or handler-type changes replace
 * and dispose it until the factory is disposed. The last test posts a real form to a loopback TCP
 * listener and checks the raw body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Core.Http;
using Core.Network;
using Xunit;

namespace Core.Tests
{
    public class HttpClientFactoryTests
    {
        const string Uri = "http://localhost/";

        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so every test starts with
        /// an empty log.
        /// </summary>
        readonly List<string> _log = new List<string>();

        /// <summary>
        /// Wrappers are created in the order their names are given, and each one logs into _log.
        /// </summary>
        HttpClientFactory Factory(IProxyConfigurator proxy, IHttpMessageHandlerFactory handlers, params string[] wrappers) =>
            new HttpClientFactory(proxy, handlers, new FixedSettings(TimeSpan.FromSeconds(7)),
                wrappers.Select(name => new WrappingFactory(name, _log)).ToList());

        [Fact]
        public async Task Create_SharesOneHandlerWrappedInOrderOverTheProxy()
        {
            var handlers = new FakeHandlerFactory(_log, isProxySupported: true);
            using (var factory = Factory(new FakeProxyConfigurator(_log), handlers, "first", "second"))
            {
                var client = factory.Create();
                await client.GetAsync(Uri);
                await factory.Create().GetAsync(Uri);

                Assert.Equal(TimeSpan.FromSeconds(7), client.Timeout);
                // Traced order: "second" is logged before "first", so the last listed wrapper runs
                // outermost, then the proxy layer, then the shared handler. Both clients log
                // "handler 1".
                Assert.Equal(new[] { "second", "first", "proxy", "handler 1", "second", "first", "proxy", "handler 1" }, _log);
                // Two clients are served by one created handler.
                Assert.Single(handlers.Created);
            }
        }

        [Fact]
        public async Task CreateWithOwnHandler_RunsItOverTheSharedHandler()
        {
            // The stub configurator supports no proxy, so it is left out even though the handler factory supports one.
            var handlers = new FakeHandlerFactory(_log, isProxySupported: true);
            using (var factory = Factory(new ProxyConfiguratorStub(), handlers))
            {
                // The own handler runs only on this client's requests. The second client goes
                // straight to "handler 1", so the own handler does not join the shared chain.
                var client = factory.Create(new RecordingHandler("own", _log));
                await client.GetAsync(Uri);
                await factory.Create().GetAsync(Uri);

                Assert.Equal(TimeSpan.FromSeconds(7), client.Timeout);
                Assert.Equal(new[] { "own", "handler 1", "handler 1" }, _log);
            }
        }

        [Fact]
        public async Task ProxyAndHandlerTypeChanges_RebuildTheHandlerUntilDisposed()
        {
            var proxy = new FakeProxyConfigurator(_log);
            var handlers = new FakeHandlerFactory(_log, isProxySupported: true);
            var factory = Factory(proxy, handlers);
            await factory.Create().GetAsync(Uri);

            // ProxyChanged makes the next request use a new "handler 2", and the previous handler
            // is disposed.
            proxy.UseSystemProxy();
            await factory.Create().GetAsync(Uri);
            // A handler type change rebuilds the handler the same way, giving "handler 3".
            handlers.SetHandlerType("other");
            await factory.Create().GetAsync(Uri);

            Assert.Equal(new[] { "proxy", "handler 1", "proxy", "handler 2", "proxy", "handler 3" }, _log);
            Assert.True(handlers.Created[0].Disposed);
            Assert.True(handlers.Created[1].Disposed);

            // Disposing the factory disposes the handler that is current at that moment.
            factory.Dispose();
            Assert.True(handlers.Created[2].Disposed);
            // Across the calls that follow, the factory makes exactly one more handler. The later
            // proxy and type events neither replace it nor dispose it.
            var client = factory.Create();
            proxy.UseSystemProxy();
            handlers.SetHandlerType("another");
            await client.GetAsync(Uri);
            await factory.Create().GetAsync(Uri);

            Assert.Equal(4, handlers.Created.Count);
            Assert.False(handlers.Created[3].Disposed);
        }

        [Fact]
        public async Task ProxyChange_KeepsHandlerThatSupportsNoProxy()
        {
            var proxy = new FakeProxyConfigurator(_log);
            // With a handler factory that supports no proxy, no "proxy" layer appears in the log,
            // and a proxy change keeps the same handler.
            var handlers = new FakeHandlerFactory(_log, isProxySupported: false);
            using (var factory = Factory(proxy, handlers))
            {
                await factory.Create().GetAsync(Uri);
                proxy.UseSystemProxy();
                await factory.Create().GetAsync(Uri);

                Assert.Equal(new[] { "handler 1", "handler 1" }, _log);
                Assert.False(handlers.Created[0].Disposed);
            }
        }

        [Fact]
        public async Task FormPost_ReachesListenerAsPlainPairs()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // The receive task is started before the request is sent, so the listener is
                // already accepting.
                var received = ReceiveBody(listener);
                var request = new HttpRequest(HttpMethod.Post, $"http://127.0.0.1:{port}/form", new { word = "hello world", count = 2 });

                using (var factory = new HttpClientFactory(new ProxyConfiguratorStub(), new HttpClientHandlerFactory(),
                    new FixedSettings(TimeSpan.FromSeconds(10)), new IDelegatingHandlerFactory[0]))
                using (var response = await factory.Create().PostAsync(request.Uri, request.GetContent()))
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                }

                // The test expects pairs in declaration order, a space escaped as %20 and the
                // number written as plain 2.
                Assert.Equal("word=hello%20world&count=2", await received);
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// Acts as a minimal one-request HTTP server. It returns the request body as UTF-8 text
        /// after answering 200 with an empty body.
        /// </summary>
        static async Task<string> ReceiveBody(TcpListener listener)
        {
            using (var client = await listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            {
                var head = new StringBuilder();
                var one = new byte[1];
                // Reading one byte at a time stops exactly at the blank line that ends the
                // headers, so no body bytes are consumed into head. The loop also stops at end of
                // stream.
                while (!head.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one, 0, 1) == 1)
                    head.Append((char)one[0]);

                // The Content-Length header is matched case-insensitively, and its value sizes the
                // body buffer.
                var body = new byte[int.Parse(Regex.Match(head.ToString(), @"Content-Length: (\d+)", RegexOptions.IgnoreCase).Groups[1].Value)];
                // A single ReadAsync may return fewer bytes than asked, so reads continue until
                // the buffer is full.
                for (var read = 0; read < body.Length;)
                    read += await stream.ReadAsync(body, read, body.Length - read);

                // Content-Length 0 together with Connection: close lets the client complete the
                // response without waiting for more data.
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(answer, 0, answer.Length);
                return Encoding.UTF8.GetString(body);
            }
        }
    }
}
