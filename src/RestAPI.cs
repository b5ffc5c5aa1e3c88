/*
 * Sends GET, POST and PUT requests that ask for JSON, with an optional Authorization header and at
 * most one extra header. Public wrappers build either a Basic header from username and password or
 * a Bearer header from a token, then hand off to one core sender per verb. Each core sender makes
 * a new HttpClient per call and returns the response whatever its status code. The Content
 * variants then read the body as a string. Only the GET path sets the process-wide TLS protocol
 * list.
 */
using System;
using System.Net;

using System.Net.Http.Headers;
using System.Text;
using System.Net.Http;

namespace IxviVex
{
    internal class RestAPI
    {

        #region basic REST calls

        public static async System.Threading.Tasks.Task<HttpResponseMessage> GetHttpResponse(string url)
        {
            // No Authorization header and no extra header are sent.
            return await GetHttpResponse(url, null, null, null);
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> GetHttpResponseWithBasicAuth(string url, string username, string password)
        {
            // The credential is Base64 of "username:password" encoded through ASCII, so any
            // non-ASCII character in either part is sent as '?'.
            return await GetHttpResponse(url, new AuthenticationHeaderValue("Basic", Base64.Encode(username + ":" + password)), null, null);
        }
        public static async System.Threading.Tasks.Task<HttpResponseMessage> GetHttpResponseWithBearerToken(string url, string token, string additionalHeader = null, string additionalHeaderValue = null)
        {
            // The token is placed after "Bearer" exactly as given.
            return await GetHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), additionalHeader, additionalHeaderValue);
        }

        /// <summary>
        /// This is the shared GET sender. authHeader may be null, and the extra header is added
        /// only when its name is not blank.
        /// </summary>
        private static async System.Threading.Tasks.Task<HttpResponseMessage> GetHttpResponse(string url, AuthenticationHeaderValue authHeader, string additionalHeader = null, string additionalHeaderValue = null)
        {
            HttpClient httpClient = new HttpClient();
            // ServicePointManager is static, so this changes the allowed protocols for every later
            // connection in the process, not just this request. The POST and PUT senders do not
            // set it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (authHeader != null)
                request.Headers.Authorization = authHeader;
            // Headers.Add validates the name against request headers. A content header name such
            // as Content-Type throws here instead of being added.
            if (!string.IsNullOrWhiteSpace(additionalHeader))
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            // SendAsync does not throw for error status codes, so callers must check the status
            // themselves. Connection failures surface as exceptions when awaited.
            var response = await httpClient.SendAsync(request);

            return response;
        }

        /// <summary>
        /// The body is read and returned even for error statuses, so an error page comes back as
        /// ordinary content.
        /// </summary>
        private static async System.Threading.Tasks.Task<string> GetHttpResponseContent(string url, AuthenticationHeaderValue authHeader)
        {
            var response = await GetHttpResponse(url, authHeader);

            var content = await response.Content.ReadAsStringAsync();

            return content;
        }

        /// <summary>
        /// Sends a PUT and returns the response body as text, whatever the status.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> PutHttpResponseContent(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            var response = await PutHttpResponse(url, authHeader, content, contentType, additionalHeader, additionalHeaderValue);

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Same Basic credential handling as the GET wrapper, with no extra header.
        /// </summary>
        public static async System.Threading.Tasks.Task<HttpResponseMessage> PostHttpResponseWithBasicAuth(string url, string username, string password, string content, string contentType = "application/json")
        {
            return await PostHttpResponse(url, new AuthenticationHeaderValue("Basic", Base64.Encode(username + ":" + password)), content, contentType);
        }

        /// <summary>
        /// This is the shared POST sender. A null authHeader leaves the Authorization header off.
        /// </summary>
        public static async System.Threading.Tasks.Task<HttpResponseMessage> PostHttpResponse(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            var httpClient = new HttpClient();

            var request = new HttpRequestMessage(HttpMethod.Post, url);
            if (authHeader != null)
                request.Headers.Authorization = authHeader;
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrWhiteSpace(additionalHeader))
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            // A null, empty or whitespace body sends no content at all, and contentType is then
            // ignored. Otherwise the body is UTF-8 with the given media type.
            if (!string.IsNullOrWhiteSpace(content))
                request.Content = new StringContent(content, Encoding.UTF8, contentType);


            var response = await httpClient.SendAsync(request);

            return response;
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> PostHttpResponseWithBearerToken(string url, string token, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            return await PostHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);
        }

        /// <summary>
        /// Returns the POST response body as a string without checking the status.
        /// </summary>
        private static async System.Threading.Tasks.Task<string> PostHttpResponseContent(string url, System.Net.Http.Headers.AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            var response = await PostHttpResponse(url, authHeader, content, contentType, additionalHeader, additionalHeaderValue);

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Bearer-token wrapper over the PUT sender, passing the extra header through.
        /// </summary>
        public static async System.Threading.Tasks.Task<HttpResponseMessage> PutHttpResponseWithBearerToken(string url, string token, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            return await PutHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);
        }

        /// <summary>
        /// This mirrors PostHttpResponse step for step, with PUT as the only difference.
        /// </summary>
        private static async System.Threading.Tasks.Task<HttpResponseMessage> PutHttpResponse(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null)
        {
            var httpClient = new HttpClient();

            var request = new HttpRequestMessage(HttpMethod.Put, url);
            if (authHeader != null)
                request.Headers.Authorization = authHeader;
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrWhiteSpace(additionalHeader))
                request.Headers.Add(additionalHeader, additionalHeaderValue);
            if (!string.IsNullOrWhiteSpace(content))
                request.Content = new StringContent(content, Encoding.UTF8, contentType);

            var response = await httpClient.SendAsync(request);

            return response;
        }


        #endregion
    }
}
