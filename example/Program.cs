/*
 * Reads a URL and a word from the command line, posts the word as a form field and prints the
 * response, using a two-node TasksGraph. The "send" node produces an HttpResponse<string>, and the
 * "print" node is declared as depending on a result of that type and writes it out. Send turns
 * success, cancellation and any exception into an HttpResponse<string>, so a failed request still
 * reaches "print" as a value. The factory is disposed only after the graph has finished running,
 * so the client that "send" uses stays valid throughout.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Core.Http;
using Core.Network;
using Core.Utils.TasksGraph;

namespace Example
{
    /// <summary>
    /// Posts WORD as a web form to URL through Core's HttpClientFactory, in a two-node TasksGraph,
    /// and prints the response.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Both the URL and the word are required, and the program exits with code 1 when
            // either is missing.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: dotnet run --project example -- URL WORD");
                return 1;
            }

            // An empty array of delegating handler factories means no wrappers sit around the
            // shared handler.
            using (var factory = new HttpClientFactory(new ProxyConfiguratorStub(), new HttpClientHandlerFactory(),
                new ExampleSettings(), new IDelegatingHandlerFactory[0]))
            {
                var builder = new TasksGraphBuilder();
                // The anonymous object's word property becomes the request's pair, so a run with
                // "hello" posts the body word=hello.
                builder.Node("send").Result(() => Send(factory.Create(), new HttpRequest(HttpMethod.Post, args[0], new { word = args[1] })));
                builder.Node("print").DependsOn<HttpResponse<string>>().Result(response => Console.WriteLine(response));
                // Awaiting RunAllTasks inside the using block keeps the factory alive until
                // "print" has finished.
                await new TasksGraph(builder.Build()).RunAllTasks();
            }

            return 0;
        }

        static async Task<HttpResponse<string>> Send(HttpClient client, HttpRequest request)
        {
            var stopwatch = Stopwatch.StartNew();
            // This stays null when SendAsync throws before any response arrives, so that failure
            // response carries no status code.
            HttpStatusCode? statusCode = null;
            try
            {
                using (var message = new HttpRequestMessage(request.Method, request.Uri) { Content = request.GetContent() })
                using (var response = await client.SendAsync(message))
                {
                    statusCode = response.StatusCode;
                    // When EnsureResponseHasSuccessStatusCode is false, a non-success body is
                    // still returned as a successful result. When it is true, the
                    // HttpRequestException is caught below with statusCode already set.
                    if (request.EnsureResponseHasSuccessStatusCode)
                        response.EnsureSuccessStatusCode();
                    var body = await response.Content.ReadAsStringAsync();
                    // The elapsed time includes reading the body.
                    return new HttpResponse<string>(request, body, stopwatch.ElapsedMilliseconds, response.StatusCode);
                }
            }
            catch (OperationCanceledException)
            {
                // HttpClient's timeout surfaces as TaskCanceledException, which derives from
                // OperationCanceledException, so a timeout also lands here. It gives a canceled
                // response that carries no timing.
                return new HttpResponse<string>(request);
            }
            catch (Exception e)
            {
                // Any other exception is kept in the response together with the time taken and any
                // status code already received.
                return new HttpResponse<string>(request, e, stopwatch.ElapsedMilliseconds, statusCode);
            }
        }

        /// <summary>
        /// The example's own settings: a 30 second timeout.
        /// </summary>
        class ExampleSettings : IHttpSettingsProvider
        {
            /// <summary>
            /// Each call builds a new settings object.
            /// </summary>
            public HttpSettings GetHttpSettings() => new HttpSettings(TimeSpan.FromSeconds(30));
        }
    }
}
