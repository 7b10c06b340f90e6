using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using QuaraNo.Common.Collections;

namespace QuaraNo.Common.Uri
{
    /// <summary>
    /// HTTP calls on System.Uri. Every request goes through HttpClient.
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// The one client all requests use; set it to send them elsewhere.
        /// </summary>
        public static HttpClient HttpClient { get; set; } = new HttpClient();

        /// <summary>
        /// Adds the parameters to the query already in the uri.
        /// </summary>
        public static System.Uri AppendQueryParameters(this System.Uri uri, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            if (parameters.IsEmpty())
            {
                return uri;
            }
            string query = uri.Query.TrimStart('?');
            return new System.UriBuilder(uri) { Query = (query.Length > 0 ? query + "&" : query) + parameters.AsUriQuery() }.Uri;
        }

        public static string Get(this System.Uri uri)
        {
            return uri.Get<string>();
        }

        public static T Get<T>(this System.Uri uri)
        {
            return new HttpRequestMessage(System.Net.Http.HttpMethod.Get, uri).Send<T>();
        }

        public static T Post<T>(this System.Uri uri, string body)
        {
            return new HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri) { Content = body == null ? null : new StringContent(body) }.Send<T>();
        }

        public static T PostJson<T>(this System.Uri uri, string json)
        {
            return new HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri) { Content = json == null ? null : new StringContent(json, Encoding.UTF8, "application/json") }.Send<T>();
        }

        /// <summary>
        /// Sends the request and reads the answer as T: the body itself for string, else JSON.
        /// An error status, an empty body or one that does not parse gives default(T).
        /// </summary>
        public static T Send<T>(this HttpRequestMessage request)
        {
            using (HttpResponseMessage response = HttpClient.SendAsync(request).GetAwaiter().GetResult())
            {
                string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(body))
                {
                    return default(T);
                }
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)body;
                }
                try
                {
                    return JsonConvert.DeserializeObject<T>(body);
                }
                catch (JsonException)
                {
                    return default(T);
                }
            }
        }
    }
}
