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
    /// <summary>isDone turns true when the transfer ends (any thread); completed is raised on the main thread.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private volatile bool finished;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }
        public override bool isDone => finished;
        public override float progress => isDone ? 1f : webRequest.downloadProgress;

        internal void Finish()
        {
            finished = true;
            EngineHost.MainThread.Post(_ => SetDone(), null);
        }
    }

    /// <summary>
    /// One HTTP request. SendWebRequest runs the transfer on a background task; isDone, progress,
    /// result, responseCode and error follow it as in Unity.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";

        private static readonly HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation operation;
        private long received, expected = -1;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => operation != null && operation.isDone;

        public float downloadProgress
        {
            get
            {
                if (operation == null) return 0f;
                if (isDone) return 1f;
                long total = Interlocked.Read(ref expected);
                return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed.");
            operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(Transfer);
            return operation;
        }

        public void Dispose()
        {
            cancel.Cancel();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        private async Task Transfer()
        {
            try
            {
                if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                using var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in requestHeaders)
                {
                    if (msg.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else
                    {
                        msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }

                using var resp = await http.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                Interlocked.Exchange(ref expected, resp.Content.Headers.ContentLength ?? -1);
                var body = new MemoryStream();
                using (var stream = await resp.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var buf = new byte[81920];
                    int n;
                    while ((n = await stream.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0)
                    {
                        body.Write(buf, 0, n);
                        Interlocked.Add(ref received, n);
                    }
                }
                responseCode = (long)resp.StatusCode;
                if (downloadHandler != null) downloadHandler.data = body.ToArray();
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
                error = timeout > 0 ? "Request timeout" : "Request aborted";
            }
            catch (HttpRequestException)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            operation.Finish();
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        /// <summary>Turns the received body into the handler's content; returns an error text or null.</summary>
        internal virtual string Process(UnityWebRequest request) => null;

        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture(bool readable = true) { }

        public Texture2D texture { get; private set; }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;

        internal override string Process(UnityWebRequest request)
        {
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(data)) return "Failed to decode texture";
            texture = tex;
            return null;
        }
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        public DownloadHandlerAssetBundle(string url, uint crc) { }

        public AssetBundle assetBundle { get; private set; }

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;

        internal override string Process(UnityWebRequest request)
        {
            assetBundle = AssetBundle.Load(data, request.url, out string err);
            return err;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }

    /// <summary>Downloads a bundle file (the stand-in's JSON format) and loads it when the transfer ends.</summary>
    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0u);
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc = 0) => GetAssetBundle(uri, crc);
    }
}
