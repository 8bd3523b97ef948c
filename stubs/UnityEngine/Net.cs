// Stand-in for the Unity engine: UnityWebRequest, WWW and WWWForm, really sent over HttpClient.
// UNITY_HOST_MAP ("assets.example=http://127.0.0.1:8080,...") sends the listed hosts to this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Networking.UnityWebRequest request;

        public WWW(string url)
        {
            request = Networking.UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public bool isDone => request.isDone;
        public override bool keepWaiting => !isDone;
        public byte[] bytes => request.downloadHandler.data ?? new byte[0];
        public string text => request.downloadHandler.text ?? "";
        public string error => request.error;
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    internal static class Net
    {
        /// <summary>
        /// Requests give up after 10 s here; a UnityWebRequest has no timeout unless its timeout is
        /// set.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static readonly List<Task> pending = new List<Task>();

        static readonly Dictionary<string, string> hostMap = (Environment.GetEnvironmentVariable("UNITY_HOST_MAP") ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).ToDictionary(p => p[0].Trim(), p => p[1].Trim());

        internal static Task<(long code, byte[] body, string error)> Send(UnityWebRequest r)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
                return Task.FromResult((0L, (byte[])null, "Cannot resolve destination host"));
            var uri = new Uri(r.url);
            var url = hostMap.TryGetValue(uri.Host, out var to) ? to.TrimEnd('/') + uri.PathAndQuery : r.url;
            var task = Task.Run(async () =>
            {
                try
                {
                    var msg = new HttpRequestMessage(new HttpMethod(r.method), url);
                    if (r.body != null)
                    {
                        msg.Content = new ByteArrayContent(r.body);
                        msg.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    }
                    foreach (var h in r.headers) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using var resp = await http.SendAsync(msg);
                    var code = (long)resp.StatusCode;
                    return (code, await resp.Content.ReadAsByteArrayAsync(), code >= 400 ? $"HTTP/1.1 {code} {resp.ReasonPhrase}" : null);
                }
                catch (Exception e) { return (0L, (byte[])null, e.Message); }
            });
            lock (pending) pending.Add(task);
            return task;
        }

        internal static void WaitAll()
        {
            Task[] tasks;
            lock (pending) { pending.RemoveAll(t => t.IsCompleted); tasks = pending.ToArray(); }
            Task.WaitAll(tasks, TimeSpan.FromSeconds(15));
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public string url { get; }
        public string method { get; }
        internal byte[] body;
        internal readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Task<(long code, byte[] body, string error)> task;
        bool done;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, "POST") { body = form?.data ?? new byte[0] };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            task = Net.Send(this);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        public bool isDone
        {
            get
            {
                // Results are copied in lazily: result, error, responseCode and downloadHandler
                // data stay unset until isDone is read after the send finishes, whereas Unity
                // fills them in as soon as the request completes. Coroutines waiting on the async
                // operation poll this property, which fills them.
                if (done || task == null || !task.IsCompleted) return done;
                done = true;
                (responseCode, downloadHandler.data, error) = task.Result;
                result = responseCode == 0 ? Result.ConnectionError : error != null ? Result.ProtocolError : Result.Success;
                if (result == Result.Success) downloadHandler.Complete(this);
                return true;
            }
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        internal virtual void Complete(UnityWebRequest request) { }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override void Complete(UnityWebRequest request)
        {
            var tex = new Texture2D(0, 0) { name = request.url };
            if (tex.LoadImage(data)) texture = tex;
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public AudioClip audioClip { get; private set; }
        internal override void Complete(UnityWebRequest request) => audioClip = AudioClip.From(request.url, data);
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored; AudioClip.From gets only the URL and bytes, while Unity uses the
        /// type to pick the decoder.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip() };
    }
}
