// Stand-in for Unity's web requests (UnityEngine.Networking): real HTTP requests through HttpClient,
// which a coroutine can yield until they are done.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();
        readonly HttpRequestMessage request;

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string uri)
        {
            request = new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public void SetRequestHeader(string name, string value)
        {
            request.Headers.TryAddWithoutValidation(name, value);
        }

        public void Dispose()
        {
            request.Dispose();
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Send() };
        }

        async Task Send()
        {
            try
            {
                using var response = await client.SendAsync(request);
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                error = response.IsSuccessStatusCode ? null : $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return UnityWebRequest.Get(uri);
        }
    }

    public static class DownloadHandlerTexture
    {
        /// <summary>
        /// Only wraps the downloaded bytes, undecoded, and works on any request; Unity decodes the
        /// image into a texture and needs a request made by UnityWebRequestTexture.GetTexture.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www)
        {
            return new Texture2D { bytes = www.downloadHandler.data };
        }
    }
}
