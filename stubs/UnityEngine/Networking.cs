// Stand-in for the Unity engine's web requests (UnityEngine.Networking.UnityWebRequest, DownloadHandlerBuffer,
// UnityEngine.WWWForm and UnityEngine.WWW): real requests, handed on to HttpClient, for http(s) and file:// URLs.
// An Android player's jar:file://...!/assets/NAME (its StreamingAssets) is read from Application.streamingAssetsPath.
// The setting UNITY_HOST_MAP ("host=address:port,...") sends a request for a mapped host to that address
// on this machine over plain HTTP, with the same path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string method = "GET";
        private WWWForm form;
        private volatile bool done;
        private volatile float progress;

        public string url { get; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        private long responseCode;
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }

        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        public bool isDone
        {
            get { return done; }
        }

        public float downloadProgress
        {
            get { return progress; }
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri) { method = "POST", form = formData, downloadHandler = new DownloadHandlerBuffer() };
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return responseHeaders;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(Send);
            return new UnityWebRequestAsyncOperation { done = () => done };
        }

        private async Task Send()
        {
            byte[] data = null;
            try
            {
                if (url.StartsWith("file://"))
                {
                    data = File.ReadAllBytes(url.Substring("file://".Length));
                }
                else if (url.StartsWith("jar:file://"))
                {
                    data = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, url.Substring(url.IndexOf("!/assets/") + "!/assets/".Length)));
                }
                else
                {
                    data = await Fetch();
                }
            }
            catch (OperationCanceledException)
            {
                isNetworkError = true;
                error = "Request timeout";
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UnauthorizedAccessException)
            {
                isNetworkError = true;
                error = "Cannot connect to destination host";
            }
            if (downloadHandler != null)
            {
                downloadHandler.data = data;
            }
            done = true;
        }

        private async Task<byte[]> Fetch()
        {
            using (CancellationTokenSource cancel = new CancellationTokenSource())
            using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), HostMap.Resolve(url)))
            {
                if (timeout > 0)
                {
                    cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                }
                if (form != null)
                {
                    message.Content = new ByteArrayContent(form.data);
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                foreach (KeyValuePair<string, string> header in requestHeaders)
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    responseCode = (long)response.StatusCode;
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
                    {
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    if (isHttpError)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                    long? length = response.Content.Headers.ContentLength;
                    MemoryStream body = new MemoryStream();
                    Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token);
                    byte[] chunk = new byte[16384];
                    int read;
                    while ((read = await stream.ReadAsync(chunk, cancel.Token)) > 0)
                    {
                        body.Write(chunk, 0, read);
                        if (length > 0)
                        {
                            progress = (float)body.Length / length.Value;
                        }
                    }
                    return body.ToArray();
                }
            }
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    internal static class HostMap
    {
        internal static string Resolve(string url)
        {
            Uri uri = new Uri(url);
            string map = Environment.GetEnvironmentVariable("UNITY_HOST_MAP") ?? "";
            foreach (string entry in map.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] hostAndAddress = entry.Split('=', 2);
                if (hostAndAddress.Length == 2 && hostAndAddress[0] == uri.Host)
                {
                    return "http://" + hostAndAddress[1] + uri.PathAndQuery;
                }
            }
            return url;
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<string> fields = new List<string>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value));
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); }
        }
    }

    public class WWW : IDisposable
    {
        private readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = new UnityWebRequest(url) { downloadHandler = new DownloadHandlerBuffer() };
            request.SendWebRequest();
        }

        public bool isDone
        {
            get { return request.isDone; }
        }

        public string text
        {
            get { return request.downloadHandler.text ?? ""; }
        }

        public AudioClip GetAudioClipCompressed()
        {
            return request.error == null ? new AudioClip(request.downloadHandler.data) : null;
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
