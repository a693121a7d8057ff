// Stand-in for the Unity engine: UnityWebRequest, WWW and WWWForm do real HTTP (HttpClient) off the
// frame loop and finish their AsyncOperation when the answer is in. The setting UNITY_URL_MAP
// ("prefix=replacement;...") rewrites fixed addresses the code names.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes = new byte[0];

        public byte[] data
        {
            get { return bytes; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler
    {
        internal byte[] bytes;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            bytes = data;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var tex = new Texture2D();
            return tex.LoadImage(www.downloadHandler.data) ? tex : null;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.None });
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private HttpContent content;
        private UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        /// <summary>
        /// A request built with the constructor has no download handler in Unity. Here every
        /// request starts with one, so downloadHandler.data is an empty array and never null before
        /// an answer arrives.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public UploadHandler uploadHandler
        {
            set { content = new ByteArrayContent(value.bytes); }
        }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            return new UnityWebRequest(uri, "POST") { content = form.Content() };
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, "PUT") { content = new ByteArrayContent(bodyData) };
        }

        public void SetRequestHeader(string name, string value)
        {
            if (value == null)
            {
                throw new ArgumentException("Cannot set a header to null");
            }
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Unity throws if a request is sent a second time. Here a repeat call returns the same
            // operation and does not send the request again.
            if (operation == null)
            {
                operation = new UnityWebRequestAsyncOperation();
                Task.Run(Run);
            }
            return operation;
        }

        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        private async Task Run()
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), UrlMap.Apply(url)) { Content = content };
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.bytes = await UrlMap.Body(response);
                    if (responseCode >= 400)
                    {
                        isHttpError = true;
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            operation.done = true;
        }

        public void Dispose()
        {
        }

        internal static Task<HttpResponseMessage> Fetch(string url, HttpContent body)
        {
            url = UrlMap.Apply(url);
            return body == null ? client.GetAsync(url) : client.PostAsync(url, body);
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
        }
    }

    internal static class UrlMap
    {
        internal static readonly List<KeyValuePair<string, string>> Entries = Parse(Environment.GetEnvironmentVariable("UNITY_URL_MAP"));

        private static List<KeyValuePair<string, string>> Parse(string setting)
        {
            return (setting ?? string.Empty).Split(';').Where(e => e.Contains("="))
                .Select(e => new KeyValuePair<string, string>(e.Substring(0, e.IndexOf('=')), e.Substring(e.IndexOf('=') + 1))).ToList();
        }

        internal static string Apply(string url)
        {
            foreach (KeyValuePair<string, string> e in Entries)
            {
                if (url.StartsWith(e.Key, StringComparison.Ordinal))
                {
                    return e.Value + url.Substring(e.Key.Length);
                }
            }
            return url;
        }

        // The reply's bytes; a gzip reply is read as the engine reads it.
        internal static async Task<byte[]> Body(HttpResponseMessage response)
        {
            byte[] body = await response.Content.ReadAsByteArrayAsync();
            if (response.Content.Headers.ContentEncoding.Contains("gzip"))
            {
                using (var gz = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
                {
                    var plain = new MemoryStream();
                    gz.CopyTo(plain);
                    body = plain.ToArray();
                }
            }
            return body;
        }
    }
}

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public byte[] data
        {
            get { return Content().ReadAsByteArrayAsync().Result; }
        }

        internal HttpContent Content()
        {
            return new FormUrlEncodedContent(fields);
        }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        private volatile bool done;
        private byte[] body = new byte[0];
        private readonly string address;

        public WWW(string url)
        {
            address = url;
            Task.Run(Run);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            // The version is ignored and nothing is cached, unlike Unity. Every call downloads the
            // address again.
            return new WWW(url);
        }

        private async Task Run()
        {
            try
            {
                using (var response = await UnityWebRequest.Fetch(address, null))
                {
                    body = await UrlMap.Body(response);
                    if ((int)response.StatusCode >= 400)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            done = true;
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            // Unity reports partial progress while a download runs. Here progress jumps from 0
            // straight to 1 when the answer is in.
            get { return done ? 1f : 0f; }
        }

        public string error { get; private set; }

        public string text
        {
            get { return Encoding.UTF8.GetString(body); }
        }

        public byte[] bytes
        {
            get { return body; }
        }

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(8, 8);
                tex.LoadImage(body);
                return tex;
            }
        }

        public AssetBundle assetBundle
        {
            get { return error == null ? new AssetBundle(address.Substring(address.LastIndexOf('/') + 1), text) : null; }
        }

        public void Dispose()
        {
        }
    }
}
