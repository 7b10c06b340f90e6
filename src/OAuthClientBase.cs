using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using QuaraNo.Common.Uri;

namespace QuaraNo.Cms.OAuth.Client
{
    /// <summary>
    /// The app's settings and the HTTP calls the sign-in clients share. Every request goes through
    /// UriExtensions.HttpClient.
    /// </summary>
    public abstract class OAuthClientBase
    {
        public virtual string AppID { get; set; }
        public virtual string AppSecret { get; set; }
        public virtual string AuthorizationRedirectUrl { get; set; }

        /// <summary>
        /// Sent as "Authorization: Bearer" with each request when not empty.
        /// </summary>
        protected virtual string BearerToken => null;

        public abstract FileInfo GetAvatar();

        /// <summary>
        /// The first value of the key, or null when the request has none.
        /// </summary>
        protected virtual string GetValue(IEnumerable<KeyValuePair<string, StringValues>> request, string key)
        {
            return request.Where(item => string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase)).Select(item => item.Value.FirstOrDefault()).FirstOrDefault();
        }

        /// <summary>
        /// Downloads the url into a new temporary file; null when the download fails.
        /// </summary>
        protected virtual FileInfo DownloadFile(string url)
        {
            try
            {
                using (HttpResponseMessage response = UriExtensions.HttpClient.GetAsync(url).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    string path = Path.GetTempFileName();
                    File.WriteAllBytes(path, response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                    return new FileInfo(path);
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        protected virtual T Get<T>(string url, Dictionary<string, string> query)
        {
            return this.Send<T>(System.Net.Http.HttpMethod.Get, new Uri(url).AppendQueryParameters(query), null);
        }

        protected virtual T Get<T>(string url)
        {
            return this.Get<T>(url, null);
        }

        protected virtual string Get(string url)
        {
            return this.Get<string>(url);
        }

        /// <summary>
        /// Posts with the values in the query string and no body.
        /// </summary>
        protected virtual T Post<T>(string url, Dictionary<string, string> query)
        {
            return this.Send<T>(System.Net.Http.HttpMethod.Post, new Uri(url).AppendQueryParameters(query), null);
        }

        protected virtual T PostFormUrlEncoded<T>(string url, Dictionary<string, string> parameters)
        {
            return this.Send<T>(System.Net.Http.HttpMethod.Post, new Uri(url), new FormUrlEncodedContent(parameters));
        }

        protected virtual T PostJson<T>(string url, object model, Dictionary<string, string> query)
        {
            return this.Send<T>(System.Net.Http.HttpMethod.Post, new Uri(url).AppendQueryParameters(query), new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json"));
        }

        private T Send<T>(System.Net.Http.HttpMethod method, Uri uri, HttpContent content)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, uri) { Content = content };
            if (!string.IsNullOrEmpty(this.BearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.BearerToken);
            }
            return request.Send<T>();
        }
    }
}
