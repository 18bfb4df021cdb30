/*
 * Tests where HttpRequest puts its pairs and what body it gives. GET and QueryString placement put
 * the pairs into Uri. A default POST sends them as a UTF-8 form body. createQuery and mediaType
 * replace the body text and content type. A request made without an object has a null Query and an
 * empty body.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Core.Http;
using Xunit;

namespace Core.Tests
{
    public class HttpRequestTests
    {
        [Fact]
        public async Task GetAndQueryString_PutTheRequestIntoUri()
        {
            var get = new HttpRequest(HttpMethod.Get, "http://host/path", new { a = 1, b = "x y&z" });
            var post = new HttpRequest(HttpMethod.Post, "http://host/path", new { a = 1 }, RequestPlacement.QueryString);

            // EscapeDataString turns a space into %20 and & into %26, so a value cannot split a
            // pair.
            Assert.Equal("http://host/path?a=1&b=x%20y%26z", get.Uri);
            // A GET request has no content at all.
            Assert.Null(get.GetContent());
            Assert.Equal("http://host/path?a=1", post.Uri);
            // A POST with QueryString placement still has content, but the body is empty.
            Assert.Empty(await post.GetContent().ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task PostForm_GivesPlainPairsAsUtf8Body()
        {
            var request = new HttpRequest(HttpMethod.Post, "http://host/path", new { word = "é" });
            var content = request.GetContent();

            Assert.Equal("http://host/path", request.Uri);
            // é is the two UTF-8 bytes C3 and A9, each of which is percent-encoded.
            Assert.Equal("word=%C3%A9", await content.ReadAsStringAsync());
            Assert.Equal("application/x-www-form-urlencoded; charset=utf-8", content.Headers.ContentType.ToString());
        }

        [Fact]
        public async Task PostWithCreateQueryAndMediaType_UsesThem()
        {
            // createQuery receives the request object 42 and returns {"n":42}. The doubled braces
            // in the interpolated string produce literal braces.
            var request = new HttpRequest(HttpMethod.Put, "http://host/path", 42, createQuery: r => $"{{\"n\":{r}}}",
                mediaType: "application/json");
            var content = request.GetContent();

            Assert.Equal("{\"n\":42}", await content.ReadAsStringAsync());
            // "; charset=utf-8" is added after the media type that was passed in.
            Assert.Equal("application/json; charset=utf-8", content.Headers.ContentType.ToString());
        }

        [Fact]
        public async Task PostWithoutRequest_SendsEmptyBody()
        {
            var request = new HttpRequest(HttpMethod.Post, "http://host/path");

            Assert.Null(request.Query);
            Assert.Empty(await request.GetContent().ReadAsByteArrayAsync());
        }
    }
}
