// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers), handing on to HttpClient (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>isDone turns true when the transfer ends; progress follows the bytes received.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => this.request = request;

        internal volatile bool Finished;

        public override bool isDone => Finished;
        public override float progress => isDone ? 1f : request.DownloadProgress;
    }

    /// <summary>
    /// One HTTP request. SendWebRequest runs the transfer on a background task; progress, result,
    /// responseCode and error follow it as in Unity (an HTTP error status is ProtocolError).
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly string method;
        private long received, expected = -1;

        internal readonly string Url;

        public UnityWebRequest(string url, string method)
        {
            Url = url;
            this.method = method;
        }

        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        internal float DownloadProgress
        {
            get
            {
                long total = Interlocked.Read(ref expected);
                return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        /// <summary>
        /// Each call starts another transfer on a background task here, while Unity throws when a
        /// request is sent a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(() => Transfer(operation));
            return operation;
        }

        public void Dispose() => cancel.Cancel();

        private async Task Transfer(UnityWebRequestAsyncOperation operation)
        {
            try
            {
                if (timeout > 0)
                {
                    cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                }
                using var msg = new HttpRequestMessage(new HttpMethod(method), Url);
                if (uploadHandler != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.Data);
                }
                foreach (var h in requestHeaders)
                {
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }

                using var resp = await http.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                Interlocked.Exchange(ref expected, resp.Content.Headers.ContentLength ?? -1);
                var body = new MemoryStream();
                using (var stream = await resp.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var buf = new byte[81920];
                    int n;
                    while ((n = await stream.ReadAsync(buf, cancel.Token)) > 0)
                    {
                        body.Write(buf, 0, n);
                        Interlocked.Add(ref received, n);
                    }
                }
                responseCode = (long)resp.StatusCode;
                if (downloadHandler != null)
                {
                    downloadHandler.Data = body.ToArray();
                }
                if (responseCode >= 400)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/{resp.Version.Major}.{resp.Version.Minor} {responseCode} {resp.ReasonPhrase}";
                }
                else
                {
                    error = downloadHandler?.Process(this);
                    result = error == null ? Result.Success : Result.DataProcessingError;
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = "Request timeout";
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            operation.Finished = true;
        }
    }

    public abstract class UploadHandler
    {
        internal byte[] Data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => Data = data;
    }

    public abstract class DownloadHandler
    {
        internal byte[] Data;

        public string text => Data == null ? null : Encoding.UTF8.GetString(Data);

        /// <summary>Turns the received body into the handler's content; returns an error text or null.</summary>
        internal virtual string Process(UnityWebRequest request) => null;
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D texture;

        /// <summary>
        /// Internal here, so only UnityWebRequestTexture.GetTexture makes one; Unity's
        /// DownloadHandlerTexture has public constructors.
        /// </summary>
        internal DownloadHandlerTexture() { }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;

        internal override string Process(UnityWebRequest request)
        {
            texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            return texture.LoadImage(Data) ? null : "Failed to decode texture";
        }
    }

    /// <summary>Loads the bundle file (the stand-in's JSON format) when the transfer ends.</summary>
    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle assetBundle;

        /// <summary>
        /// Internal here, so only GetAssetBundle makes one; Unity's DownloadHandlerAssetBundle has
        /// public constructors that take the URL and a crc.
        /// </summary>
        internal DownloadHandlerAssetBundle() { }

        public static AssetBundle GetContent(UnityWebRequest www) => ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;

        internal override string Process(UnityWebRequest request)
        {
            assetBundle = AssetBundle.Load(Data, request.Url, out string err);
            return err;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public static class UnityWebRequestAssetBundle
    {
        /// <summary>The hash and crc are not checked (no cache in the stand-in).</summary>
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc = 0) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAssetBundle() };
    }
}
