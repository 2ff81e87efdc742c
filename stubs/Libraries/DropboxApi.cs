// Stand-in for the Dropbox.Api package, which no registry here serves: a client of the storage
// endpoints of stubs/Backend (dropbox/...), at the address in QUARIDEX_DROPBOX_URL
// (default http://localhost:5080). The token is not checked; every write overwrites.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api
{
    public class DropboxClient : IDisposable
    {
        /// <summary>
        /// The token is dropped here, while the real client sends it as a bearer token with every
        /// request.
        /// </summary>
        public DropboxClient(string token)
        {
        }

        // The client holds nothing of its own: every request goes through one shared HttpClient.
        public void Dispose()
        {
        }

        public FilesRoutes Files { get; } = new FilesRoutes();
    }

    /// <summary>
    /// Thrown when the storage answers with an error, such as a path never uploaded.
    /// </summary>
    public class DropboxException : Exception
    {
        public DropboxException(string message) : base(message)
        {
        }
    }
}

namespace Dropbox.Api.Files
{
    public class FilesRoutes
    {
        static readonly HttpClient http = new HttpClient();

        static string Url(string query)
        {
            var baseUrl = Environment.GetEnvironmentVariable("QUARIDEX_DROPBOX_URL") ?? "http://localhost:5080";
            return baseUrl.TrimEnd('/') + "/dropbox/" + query;
        }

        static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string query, Stream body = null)
        {
            var request = new HttpRequestMessage(method, Url(query));
            if (body != null)
            {
                request.Content = new StreamContent(body);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }
            var response = await http.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync();
                response.Dispose();
                throw new DropboxException($"{(int)response.StatusCode} {query}: {error}");
            }
            return response;
        }

        static async Task<JObject> SendForJsonAsync(HttpMethod method, string query, Stream body = null)
        {
            using (var response = await SendAsync(method, query, body))
                return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        static string Escape(string value)
        {
            return Uri.EscapeDataString(value);
        }

        /// <summary>
        /// The real call returns the uploaded file's metadata; this one parses the JSON answer and
        /// discards it, so callers get only completion or a DropboxException.
        /// </summary>
        public Task UploadAsync(string path, WriteMode mode, Stream body)
        {
            return SendForJsonAsync(HttpMethod.Post, "upload?path=" + Escape(path), body);
        }

        /// <summary>
        /// close is ignored here, while the real call passes it on so the session accepts no more
        /// appends.
        /// </summary>
        public async Task<UploadSessionStartResult> UploadSessionStartAsync(bool close, Stream body)
        {
            var json = await SendForJsonAsync(HttpMethod.Post, "session/start", body);
            return new UploadSessionStartResult { SessionId = (string)json["sessionId"] };
        }

        /// <summary>
        /// close is ignored here too, unlike the real call, which sends it with the appended data.
        /// </summary>
        public async Task UploadSessionAppendV2Async(UploadSessionCursor cursor, bool close, Stream body)
        {
            (await SendAsync(HttpMethod.Post, $"session/append?sessionId={Escape(cursor.SessionId)}&offset={cursor.Offset}", body)).Dispose();
        }

        public Task UploadSessionFinishAsync(UploadSessionCursor cursor, CommitInfo commit, Stream body)
        {
            return SendForJsonAsync(HttpMethod.Post, $"session/finish?sessionId={Escape(cursor.SessionId)}&offset={cursor.Offset}&path={Escape(commit.Path)}", body);
        }

        public async Task<GetTemporaryLinkResult> GetTemporaryLinkAsync(string path)
        {
            var json = await SendForJsonAsync(HttpMethod.Get, "link?path=" + Escape(path));
            return new GetTemporaryLinkResult { Link = (string)json["link"] };
        }

        public async Task<ThumbnailResponse> GetThumbnailAsync(ThumbnailArg arg)
        {
            return new ThumbnailResponse(await SendAsync(HttpMethod.Get, "thumbnail?path=" + Escape(arg.Path)));
        }
    }

    public class WriteMode
    {
        public sealed class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite();
        }
    }

    public class CommitInfo
    {
        // The storage always overwrites, so the mode is not sent.
        public CommitInfo(string path, WriteMode mode)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset)
        {
            SessionId = sessionId;
            Offset = offset;
        }

        public string SessionId { get; }
        public ulong Offset { get; }
    }

    public class UploadSessionStartResult
    {
        public string SessionId { get; internal set; }
    }

    public class GetTemporaryLinkResult
    {
        public string Link { get; internal set; }
    }

    public class ThumbnailArg
    {
        public ThumbnailArg(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    /// <summary>
    /// The thumbnail's bytes; disposing it releases the HTTP response.
    /// </summary>
    public sealed class ThumbnailResponse : IDisposable
    {
        readonly HttpResponseMessage response;

        internal ThumbnailResponse(HttpResponseMessage response)
        {
            this.response = response;
        }

        public Task<byte[]> GetContentAsByteArrayAsync()
        {
            return response.Content.ReadAsByteArrayAsync();
        }

        public void Dispose()
        {
            response.Dispose();
        }
    }
}
