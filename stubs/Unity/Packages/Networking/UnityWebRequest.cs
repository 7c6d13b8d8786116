// Stand-in for UnityEngine.Networking's UnityWebRequest (Unity engine, not available here): real HTTP through one HttpClient, off the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;

        internal void Finish() => SetDone();
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// This client gives every request a fixed 30-second timeout. In Unity,
        /// UnityWebRequest.timeout defaults to 0, which means the request never times out.
        /// </summary>
        internal static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly string url, method;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone => operation != null && operation.isDone;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public void SetRequestHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(Send);
            return operation;
        }

        async Task Send()
        {
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    if (uploadHandler.contentType != null)
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                }
                foreach (var h in headers)
                {
                    if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    else if (request.Content != null)
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                }
                using var response = await client.SendAsync(request, cts.Token);
                byte[] body = await response.Content.ReadAsByteArrayAsync(cts.Token);
                downloadHandler?.Receive(body);
                responseCode = (long)response.StatusCode;
                if (responseCode >= 400)
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = Describe(e);
            }
            operation.Finish();
        }

        string Describe(Exception e)
        {
            if (cts.IsCancellationRequested) return "Request aborted";
            if (e is TaskCanceledException) return "Request timeout";
            if (e is HttpRequestException h)
            {
                if (h.HttpRequestError == HttpRequestError.NameResolutionError) return "Cannot resolve destination host";
                if (h.HttpRequestError == HttpRequestError.ConnectionError) return "Cannot connect to destination host";
            }
            return e.Message;
        }

        public void Dispose()
        {
            if (operation != null && !operation.isDone) cts.Cancel();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}
