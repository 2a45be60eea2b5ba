// Stand-in for UnityEngine's WWW and WWWForm, sent only to the server named by GAME_SERVER (Unity engine, absent here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddBinaryData(string fieldName, byte[] contents) { files.Add(new KeyValuePair<string, byte[]>(fieldName, contents ?? new byte[0])); }
    }

    // http(s) requests go to GAME_SERVER in place of the URL's scheme, host and port (path and query
    // kept); no redirect is followed and no proxy is used, so no other host is ever contacted.
    // file:// URLs read the local file at once.
    public class WWW : YieldInstruction
    {
        static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseProxy = false }) { Timeout = RequestTimeout };

        readonly Task _task;
        byte[] _bytes = new byte[0];
        string _error;
        volatile bool _done;
        Texture2D _texture;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form) {
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
                ReadFile(url.Substring("file://".Length));
                return;
            }
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            // Unity's WWW reads no server from the environment, but here an unset GAME_SERVER ends
            // the request at once, with isDone true and this error.
            if (string.IsNullOrEmpty(server)) {
                Finish(null, "GAME_SERVER is not set");
                return;
            }
            string target = server.TrimEnd('/') + PathAndQuery(url ?? "");
            _task = Task.Run(() => Send(target, form));
        }

        public bool isDone { get { return _done; } }
        public string error { get { return _done ? _error : null; } }
        public string text { get { return _done ? Encoding.UTF8.GetString(_bytes) : ""; } }

        public Texture2D texture {
            get {
                if (_texture == null && _done) _texture = new Texture2D(_bytes);
                return _texture ?? new Texture2D(8, 8);
            }
        }

        // Waits for the request itself, so a coroutine yielding this resumes on the next frame step
        // whatever the network's speed (runs stay deterministic).
        internal override bool KeepWaiting {
            get {
                if (!_done && _task != null) _task.Wait(RequestTimeout + TimeSpan.FromSeconds(5));
                return !_done;
            }
        }

        // "http://host:port/a/b.php?x=1" -> "/a/b.php?x=1".
        static string PathAndQuery(string url) {
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            if (scheme < 0) return url.StartsWith("/") ? url : "/" + url;
            int start = scheme + 3;
            int cut = url.IndexOfAny(new[] { '/', '?', '#' }, start);
            if (cut < 0) return "/";
            string rest = url.Substring(cut);
            return rest.StartsWith("/") ? rest : "/" + rest;
        }

        async Task Send(string target, WWWForm form) {
            try {
                HttpResponseMessage response;
                if (form == null) {
                    response = await client.GetAsync(target);
                } else {
                    response = await client.PostAsync(target, Multipart(form));
                }
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                string err = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
                Finish(body, err);
            } catch (Exception e) {
                Finish(null, e is TaskCanceledException ? "Request timeout" : e.Message);
            }
        }

        // multipart/form-data laid out as Unity sends it (quoted names, binary parts as "<name>.dat").
        static HttpContent Multipart(WWWForm form) {
            string boundary = "leaf" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            Action<string> put = s => body.Write(Encoding.UTF8.GetBytes(s));
            foreach (var f in form.fields) {
                put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n" + f.Value + "\r\n");
            }
            foreach (var f in form.files) {
                put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"; filename=\"" + f.Key + ".dat\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(f.Value);
                put("\r\n");
            }
            put("--" + boundary + "--\r\n");
            var content = new ByteArrayContent(body.ToArray());
            content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            return content;
        }

        void ReadFile(string path) {
            try {
                Finish(File.ReadAllBytes(path), null);
            } catch (Exception) {
                Finish(null, "Couldn't open file " + path);
            }
        }

        void Finish(byte[] body, string err) {
            _bytes = body ?? new byte[0];
            _error = err;
            _done = true;
        }
    }
}
