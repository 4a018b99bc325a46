/*
 * Sends HTTP requests to one server and turns its JSON answers into typed objects for the
 * subclasses that define the routes. GetAsync and PostAsync only build an HttpRequestMessage, the
 * latter with a SimpleJson body, and pass it to SendAsync. SendAsync reads the whole answer as
 * text, then either deserializes it as T or throws. One HttpClient, made from the settings' Url
 * and optional key, carries every request of an instance. GetLocalizedLanguageName is a static
 * helper that makes no request.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.Common.Apps;
using FENRAVO.TranslationAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FENRAVO.Common.APIService
{
    /// <summary>
    /// Plain JSON client of the server a ServerSettings names: routes are relative to its Url, and
    /// a non-2xx answer ({"Error":"message"}) is thrown as an APIException.
    /// </summary>
    public abstract class APIServiceBase
    {
        /// <summary>
        /// Used by every request of this instance; its base address and Authorization header are
        /// set only in the constructor.
        /// </summary>
        private readonly HttpClient mHttpClient;

        protected APIServiceBase(ServerSettings serverSettings)
        {
            ServerSettings = serverSettings;
            // Routes resolve against this address by URI rules: a Url ending in /app/ plus api/x
            // gives /app/api/x, while one ending in /app gives /api/x.
            mHttpClient = new HttpClient { BaseAddress = new Uri(serverSettings.Url) };
            // With a null or empty ApiKey, no Authorization header is sent.
            if (!string.IsNullOrEmpty(serverSettings.ApiKey))
                mHttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", serverSettings.ApiKey);
        }

        public ServerSettings ServerSettings { get; }

        /// <summary>
        /// The language's display name in the installed UI language; the code itself when it
        /// names no known culture.
        /// </summary>
        public static string GetLocalizedLanguageName(string languageCode)
        {
            // Null or "" comes back unchanged without a culture lookup.
            if (string.IsNullOrEmpty(languageCode))
                return languageCode;
            try
            {
                // An unknown code makes GetCultureInfo throw CultureNotFoundException, which the
                // catch below turns into the code itself.
                return CultureInfo.GetCultureInfo(languageCode).DisplayName;
            }
            catch (CultureNotFoundException)
            {
                return languageCode;
            }
        }

        protected Task<T> GetAsync<T>(string route, CancellationToken ct)
        {
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, route), ct);
        }

        protected Task<T> PostAsync<T>(string route, object body, CancellationToken ct)
        {
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Post, route)
            {
                Content = new StringContent(SimpleJson.SerializeObject(body), Encoding.UTF8, "application/json")
            }, ct);
        }

        private async Task<T> SendAsync<T>(HttpRequestMessage request, CancellationToken ct)
        {
            using (request)
            using (var response = await mHttpClient.SendAsync(request, ct).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The body is read before the status check so that an error answer can supply its
                // own message.
                if (!response.IsSuccessStatusCode)
                {
                    string error = null;
                    try
                    {
                        // A body that is not a JSON object throws a JsonException and is ignored
                        // here; a missing Error field leaves null.
                        error = (string)JObject.Parse(text)["Error"];
                    }
                    catch (JsonException)
                    {
                    }
                    // Without a server message, the status is used instead, e.g. "404 Not Found".
                    throw new APIException(error ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
                }
                return SimpleJson.DeserializeObject<T>(text);
            }
        }

        public override string ToString()
        {
            return ServerSettings.Url;
        }
    }
}
