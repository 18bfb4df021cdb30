/*
 * Tests the three states of HttpResponse<string>: success, cancellation (made from the request
 * alone) and failure (made with an exception). Each test checks that exactly one state flag is
 * true. It also checks what GetResult returns or throws, and how ToString lays out the request and
 * response.
 */
using System;
using System.Net;
using System.Net.Http;
using Core.Http;
using Xunit;

namespace Core.Tests
{
    public class HttpResponseTests
    {
        /// <summary>
        /// The shared request's pair a=1 appears as the Form line in ToString.
        /// </summary>
        readonly HttpRequest _request = new HttpRequest(HttpMethod.Post, "http://host/path", new { a = 1 });

        [Fact]
        public void Success_GivesResultAndShowsIt()
        {
            var response = new HttpResponse<string>(_request, "done", 12, HttpStatusCode.OK);

            Assert.True(response.IsSuccessful);
            Assert.False(response.IsCanceled || response.IsFailed);
            Assert.Equal("done", response.GetResult());
            // Lines are joined with Environment.NewLine, so the expected text follows the
            // platform's line ending.
            Assert.Equal(
                "Uri: http://host/path" + Environment.NewLine + "Form: a=1" + Environment.NewLine +
                "Response (200): " + Environment.NewLine + "done" + Environment.NewLine, response.ToString());
        }

        [Fact]
        public void Canceled_ThrowsOperationCanceled()
        {
            var response = new HttpResponse<string>(_request);

            Assert.True(response.IsCanceled);
            Assert.False(response.IsSuccessful || response.IsFailed);
            // Reading the result of a canceled response throws OperationCanceledException.
            Assert.Throws<OperationCanceledException>(() => response.GetResult());
        }

        [Fact]
        public void Failed_RethrowsTheOriginalExceptionAndShowsIt()
        {
            var exception = new HttpRequestException("server broke");
            var response = new HttpResponse<string>(_request, exception, 5, HttpStatusCode.InternalServerError);

            Assert.True(response.IsFailed);
            // The test expects IsLocalException to be false for this exception.
            Assert.False(response.IsSuccessful || response.IsCanceled || response.IsLocalException);
            // Assert.Same checks that the stored exception instance itself is rethrown, not a
            // wrapper around it.
            Assert.Same(exception, Assert.Throws<HttpRequestException>(() => response.GetResult()));
            // The status code 500 is still shown when the response has failed.
            Assert.Contains("Response (500): ", response.ToString());
            Assert.Contains("Exception --> System.Net.Http.HttpRequestException: server broke", response.ToString());
        }
    }
}
