// Stand-in for UnityWebRequest: real HTTP through HttpClient. When the environment variable WEB_HOST
// (e.g. http://127.0.0.1:5080) is set, every request goes to that scheme, host and port instead.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();
        readonly HttpRequestMessage request;
        public Result result;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();

        UnityWebRequest(HttpMethod method, string url, HttpContent content = null)
        {
            Uri uri = new Uri(url.Contains("://") ? url : "http://" + url);
            string host = Environment.GetEnvironmentVariable("WEB_HOST");
            request = new HttpRequestMessage(method, string.IsNullOrEmpty(host) ? uri : new Uri(new Uri(host), uri.PathAndQuery));
            request.Content = content;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(HttpMethod.Get, uri);
        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(HttpMethod.Post, uri, new FormUrlEncodedContent(form.fields));
        /// <summary>
        /// On a request's headers, TryAddWithoutValidation refuses content headers such as
        /// Content-Type, so this stub drops them without an error, while Unity's SetRequestHeader
        /// sets them.
        /// </summary>
        public void SetRequestHeader(string name, string value) => request.Headers.TryAddWithoutValidation(name, value);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task sending = Send();
            return new UnityWebRequestAsyncOperation { done = () => sending.IsCompleted };
        }

        async Task Send()
        {
            try
            {
                using HttpResponseMessage response = await client.SendAsync(request);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        public void Dispose() => request.Dispose();
    }
}
