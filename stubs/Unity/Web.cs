// Stand-in for Unity's web classes (WWW, UnityEngine.Networking): plain HTTP GETs with HttpClient,
// no automatic gzip decompression, finished when the coroutine that yields them resumes.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class WebResult
    {
        public byte[] data = new byte[0];
        public string networkError;
        public int code;
        public string reason;

        static readonly HttpClient client = new HttpClient();

        public static async Task<WebResult> Fetch(string url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    return new WebResult { code = (int)response.StatusCode, reason = response.ReasonPhrase, data = await response.Content.ReadAsByteArrayAsync() };
                }
            }
            catch (Exception e)
            {
                // A failed request reports the .NET exception's message as its error, not Unity's
                // own wording.
                return new WebResult { networkError = e.Message };
            }
        }

        public bool httpError => networkError == null && code >= 400;
        public string text => Encoding.UTF8.GetString(data);
    }

    public class WWW : YieldInstruction, IDisposable
    {
        readonly Task<WebResult> request;
        public WWW(string url) { request = WebResult.Fetch(url); }
        internal override bool keepWaiting => !request.IsCompleted;
        public string text => request.Result.text;
        public string error => request.Result.networkError ?? (request.Result.httpError ? request.Result.code + " " + request.Result.reason : null);
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class AsyncOperation : YieldInstruction { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal System.Threading.Tasks.Task<WebResult> request;
        internal override bool keepWaiting => !request.IsCompleted;
    }

    public sealed class DownloadHandler
    {
        internal WebResult result;
        public string text => result.text;
        public byte[] data => result.data;
    }

    public sealed class UnityWebRequest : IDisposable
    {
        string url;
        UnityWebRequestAsyncOperation operation;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation { request = WebResult.Fetch(url) };
            return operation;
        }

        WebResult result => operation.request.Result;
        public bool isNetworkError => result.networkError != null;
        public bool isHttpError => result.httpError;
        public string error => result.networkError ?? (result.httpError ? "HTTP/1.1 " + result.code + " " + result.reason : null);
        public DownloadHandler downloadHandler => new DownloadHandler { result = result };
        public void Dispose() { }
    }
}
