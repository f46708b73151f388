// Stand-in for the Unity engine's SceneManagement and Networking packages. Scene loads happen at the
// end of the frame through the host's builders; UnityWebRequest does real HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }
        public Scene(string name) { this.name = name; }
    }
    public static class SceneManager
    {
        public static void LoadScene(string name) => Engine.RequestScene(name);
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] bytes; }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { bytes = data; } }
    public class DownloadHandler
    {
        internal byte[] bytes = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
    }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone { get => task == null || task.IsCompleted; internal set { } }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }
        static readonly HttpClient http = new HttpClient();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler d, UploadHandler u) : this(url, method) { downloadHandler = d; uploadHandler = u; }
        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET", new DownloadHandlerBuffer(), null);
        // As in Unity, Delete attaches no download handler.
        public static UnityWebRequest Delete(string url) => new UnityWebRequest(url, "DELETE");
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>
        /// Unlike Unity, where a request advances on the main thread and its state is seen between
        /// frames, this stub sends it on a thread-pool task. result, error, isDone and the download
        /// bytes therefore change on another thread whenever the reply arrives.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Task.Run(Send) };

        async Task Send()
        {
            try
            {
                var req = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    req.Content = new ByteArrayContent(uploadHandler.bytes ?? new byte[0]);
                    if (headers.TryGetValue("Content-Type", out var ct)) req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                }
                foreach (var h in headers) if (h.Key != "Content-Type") req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var resp = await http.SendAsync(req).ConfigureAwait(false))
                {
                    var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (downloadHandler != null) downloadHandler.bytes = body;
                    if (resp.IsSuccessStatusCode) result = Result.Success;
                    else { result = Result.ProtocolError; error = $"HTTP/1.1 {(int)resp.StatusCode} {resp.ReasonPhrase}"; }
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.InnerException?.Message ?? e.Message;
            }
            isDone = true;
        }
        /// <summary>
        /// The body is empty here; Unity's Dispose releases the request's resources and, by
        /// default, disposes its upload and download handlers.
        /// </summary>
        public void Dispose() { }
    }
}
