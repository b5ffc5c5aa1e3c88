/*
 * Runs an HttpListener on a free loopback port for each test instance and checks what RestAPI's
 * static methods send and return. Each call is preceded by Answer, which waits for one request.
 * Answer records the method, path, headers and body, then replies with the given status and a JSON
 * content type. Awaiting its task after the call gives what the server received.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace IxviVex.Tests
{
    public class RestAPITests : IDisposable
    {
        /// <summary>What the server was sent.</summary>
        class Received
        {
            /// <summary>
            /// Body is read to the end even when there is none, so HasBody is what tells an empty
            /// body from no body.
            /// </summary>
            public string Method, Path, Authorization, Accept, ApiKey, ContentType, Body;
            public bool HasBody;
        }

        readonly HttpListener listener = new HttpListener();
        readonly string url;

        public RestAPITests()
        {
            // Port 0 lets the system choose a free port, which is read and released so
            // HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener requires a prefix that ends in a slash.
            url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(url);
            listener.Start();
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so each test gets
        /// its own listener.
        /// </summary>
        public void Dispose() => listener.Close();

        /// <summary>Answers the next request with the status and body given.</summary>
        async Task<Received> Answer(int status, string body)
        {
            // Waits for exactly one request, so each Answer must be paired with one client call.
            HttpListenerContext context = await listener.GetContextAsync();
            HttpListenerRequest request = context.Request;
            var received = new Received
            {
                Method = request.HttpMethod, Path = request.Url.AbsolutePath, Authorization = request.Headers["Authorization"],
                Accept = request.Headers["Accept"], ApiKey = request.Headers["X-Api-Key"], ContentType = request.ContentType,
                HasBody = request.HasEntityBody, Body = new StreamReader(request.InputStream).ReadToEnd()
            };
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the response sends it and lets the client's await complete.
            context.Response.Close();
            return received;
        }

        [Fact]
        public async Task Get_post_and_put_send_their_auth_headers_and_body()
        {
            // Answer starts before the call so the listener is waiting when the request arrives.
            Task<Received> served = Answer(200, "{\"id\":1}");
            HttpResponseMessage response = await RestAPI.GetHttpResponseWithBasicAuth(url + "items/1", "a", "b");
            Received got = await served;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("{\"id\":1}", await response.Content.ReadAsStringAsync());
            // "YTpi" is the Base64 of "a:b", the user and password given.
            Assert.Equal(new[] { "GET", "/items/1", "Basic YTpi", "application/json" }, new[] { got.Method, got.Path, got.Authorization, got.Accept });
            Assert.False(got.HasBody);

            served = Answer(200, "[]");
            await RestAPI.GetHttpResponseWithBearerToken(url + "items", "tok", "X-Api-Key", "k1");
            got = await served;
            Assert.Equal(new[] { "Bearer tok", "k1" }, new[] { got.Authorization, got.ApiKey });

            served = Answer(201, "{\"id\":2}");
            response = await RestAPI.PostHttpResponseWithBasicAuth(url + "items", "a", "b", "{\"name\":\"x\"}");
            got = await served;
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            // JSON content is sent as application/json with charset=utf-8.
            Assert.Equal(new[] { "POST", "Basic YTpi", "application/json", "application/json; charset=utf-8", "{\"name\":\"x\"}" },
                new[] { got.Method, got.Authorization, got.Accept, got.ContentType, got.Body });

            served = Answer(200, "ok");
            // The last two arguments name an extra header and its value, here X-Api-Key set to k2.
            await RestAPI.PostHttpResponseWithBearerToken(url + "notes", "tok", "hello", "text/plain", "X-Api-Key", "k2");
            got = await served;
            Assert.Equal(new[] { "Bearer tok", "k2", "text/plain; charset=utf-8", "hello" }, new[] { got.Authorization, got.ApiKey, got.ContentType, got.Body });

            // A PUT's body comes back whatever the status.
            served = Answer(404, "{\"error\":\"missing\"}");
            // PutHttpResponseContent returns the body as a string even for a 404.
            string body = await RestAPI.PutHttpResponseContent(url + "items/9", new AuthenticationHeaderValue("Bearer", "tok"), "{\"name\":\"y\"}", "application/json", "X-Api-Key", "k3");
            got = await served;
            Assert.Equal("{\"error\":\"missing\"}", body);
            Assert.Equal(new[] { "PUT", "/items/9", "Bearer tok", "k3", "{\"name\":\"y\"}" }, new[] { got.Method, got.Path, got.Authorization, got.ApiKey, got.Body });

            served = Answer(500, "down");
            response = await RestAPI.PutHttpResponseWithBearerToken(url + "items/9", "tok", "{}");
            got = await served;
            // A 500 comes back as the response's status code rather than an exception.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal(new[] { "PUT", "application/json", "{}" }, new[] { got.Method, got.Accept, got.Body });
        }

        [Fact]
        public async Task Blank_content_sends_no_body_and_no_header_names_no_extra_header()
        {
            Task<Received> served = Answer(200, "");
            // Whitespace content sends no body and no Content-Type, a blank header name adds no
            // header, and null auth sends no Authorization, while Accept is still sent.
            await RestAPI.PostHttpResponse(url + "ping", null, "  ", "application/json", " ", "ignored");
            Received got = await served;
            Assert.Equal("POST", got.Method);
            Assert.False(got.HasBody);
            Assert.Null(got.ContentType);
            Assert.Null(got.Authorization);
            Assert.Equal("application/json", got.Accept);

            served = Answer(200, "");
            // A null body on a PUT also sends no body and no Content-Type.
            await RestAPI.PutHttpResponseWithBearerToken(url + "ping", "tok", null);
            got = await served;
            Assert.Equal("PUT", got.Method);
            Assert.False(got.HasBody);
            Assert.Null(got.ContentType);

            served = Answer(200, "");
            await RestAPI.GetHttpResponse(url + "ping");
            got = await served;
            // GetHttpResponse sends no Authorization header.
            Assert.Null(got.Authorization);
        }
    }
}
