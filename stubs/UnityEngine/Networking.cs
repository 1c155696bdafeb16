// Stand-in for the game engine's web requests (UnityEngine.Networking): real HTTP through HttpClient.
// SendWebRequest's operation is done once the reply is in, so a coroutine that yields it resumes then.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        /// <summary>
        /// Every request here times out after 30 seconds; Unity's requests have no timeout unless
        /// timeout is set.
        /// </summary>
        static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(30) };
        readonly Dictionary<string, string> headers = new();
        public string url, method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string url) => new(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Delete(string url) => new(url, "DELETE");
        public static UnityWebRequest Post(string url, WWWForm form) =>
            new(url, "POST") { uploadHandler = new UploadHandlerRaw(null) { content = new FormUrlEncodedContent(form.fields) }, downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Interlocked.Increment(ref Engine.pendingRequests);
            // The reply is handled on a thread-pool task, so result, responseCode, error and
            // isDone change off the main thread, unlike Unity, which completes the operation in
            // its player loop.
            Task.Run(async () =>
            {
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = uploadHandler?.Content(headers) };
                    using var response = await client.SendAsync(request);
                    responseCode = (long)response.StatusCode;
                    var body = await response.Content.ReadAsByteArrayAsync();
                    if (downloadHandler != null) downloadHandler.data = body;
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.Message;
                }
                op.isDone = true;
                Interlocked.Decrement(ref Engine.pendingRequests);
            });
            return op;
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        volatile bool done;
        public override bool isDone { get => done; internal set => done = value; }
    }

    public class UploadHandler
    {
        internal HttpContent content;
        internal byte[] data;
        internal HttpContent Content(Dictionary<string, string> headers)
        {
            if (content != null) return content;
            var c = new ByteArrayContent(data ?? Array.Empty<byte>());
            if (headers.TryGetValue("Content-Type", out var type)) c.Headers.TryAddWithoutValidation("Content-Type", type);
            return c;
        }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }
}

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new();
        public void AddField(string name, string value) => fields.Add(new(name, value));
        public void AddField(string name, int value) => AddField(name, value.ToString());
    }
}
