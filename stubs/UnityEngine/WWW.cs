// Stand-in for the game engine, written for this project: WWW and WWWForm. Only file:// and http:// on this machine
// (loopback) are fetched; any other host fails as it would with no connection. A coroutine that yields a WWW goes on
// the next frame with it done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWWForm
    {
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            var part = new ByteArrayContent(contents ?? new byte[0]);
            part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType ?? "application/octet-stream");
            content.Add(part, fieldName, fileName ?? fieldName + ".dat");
        }
    }

    public partial class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<byte[]> task;
        byte[] result;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            task = Task.Run(() => Fetch(url, form));
        }

        static async Task<byte[]> Fetch(string url, WWWForm form)
        {
            var uri = new Uri(url);
            if (uri.IsFile) return File.ReadAllBytes(uri.LocalPath);
            if (uri.Scheme != "http" || !uri.IsLoopback) throw new HttpRequestException("Cannot resolve destination host");
            var r = form == null ? await client.GetAsync(uri) : await client.PostAsync(uri, form.content);
            var body = await r.Content.ReadAsByteArrayAsync();
            if (!r.IsSuccessStatusCode) throw new HttpRequestException((int)r.StatusCode + " " + r.ReasonPhrase);
            return body;
        }

        /// <summary>Waits (up to the client timeout) for the request; the engine calls it before a waiting coroutine goes on.
        /// A failed request has no bytes.</summary>
        internal void Finish()
        {
            if (result != null) return;
            try { result = task.GetAwaiter().GetResult(); }
            catch (Exception) { result = new byte[0]; }
        }

        public bool isDone { get { if (!task.IsCompleted) return false; Finish(); return true; } }
        public byte[] bytes { get { Finish(); return result; } }
        public int bytesDownloaded => bytes.Length;
        public Texture2D texture => new Texture2D(bytes);
    }
}
