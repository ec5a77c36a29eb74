/*
 * Sends one HTTP request described by FetchParams through a single shared HttpClient and returns
 * the answer as a dictionary under the keys "id", "status" and "body". Fetch builds the message,
 * attaches the body and headers, sends it, then reads the whole response before it returns. The
 * caller's Id is copied into the answer unchanged, so a caller can match each answer to its
 * request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dazzle.BaseClassLibrary.Net
{
    public class FetchParams
    {
        public string Url { get; set; }
        public string Method { get; set; }
        public string Body { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public string Id { get; set; }
    }

    public static class HTTPFetch
    {
        // Cookies travel in the caller's Cookie header, so the handler keeps none of its own.
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false });

        /// <summary>
        /// Sends the request and answers with "id", "status" and the response under "body" as
        /// base64.
        /// </summary>
        public static async Task<Dictionary<string, object>> Fetch(FetchParams fetchParams)
        {
            using (var request = new HttpRequestMessage(new HttpMethod(fetchParams.Method), fetchParams.Url))
            {
                if (!string.IsNullOrEmpty(fetchParams.Body))
                {
                    // An empty or null Body sends no content. Content headers then have nowhere to
                    // go, and the ?. below drops them.
                    request.Content = new StringContent(fetchParams.Body);
                }
                if (fetchParams.Headers != null)
                {
                    foreach (var header in fetchParams.Headers)
                    {
                        // Headers that describe the body belong to the content.
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        {
                            request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }

                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    // The whole body is buffered as bytes before the response is disposed. A
                    // non-success status is not thrown here: a 404, for example, comes back as
                    // status 404 with whatever body the server sent.
                    var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    return new Dictionary<string, object>
                    {
                        { "id", fetchParams.Id },
                        { "status", (int)response.StatusCode },
                        { "body", Convert.ToBase64String(body) }
                    };
                }
            }
        }
    }
}
