// Unity stand-in: WWW, WWWForm and UnityWebRequest doing real HTTP (on a worker thread, polled
// by the coroutines that yield them) and reading file:/// URLs and plain paths from disk, where a
// backslash counts as a separator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();
        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
        }
        public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
    }

    public class WWW : IDisposable
    {
        volatile bool done;
        byte[] result = new byte[0];
        string failure;
        public string url { get; private set; }

        public WWW(string url) : this(url, null, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, null, "application/x-www-form-urlencoded") { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, "application/x-www-form-urlencoded") { }

        WWW(string url, byte[] postData, Dictionary<string, string> headers, string contentType)
        {
            this.url = url;
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                string path = LocalPath(url);
                try { result = File.ReadAllBytes(path); }
                catch (Exception e) { failure = "Couldn't open file " + path + ": " + e.Message; }
                done = true;
                return;
            }
            string method = postData == null ? "GET" : "POST";
            new Thread(() =>
            {
                int status;
                failure = Http.Send(url, method, postData, headers, contentType, out result, out status);
                done = true;
            }) { IsBackground = true }.Start();
        }

        internal static string LocalPath(string url)
        {
            string path = url.Replace('\\', '/');
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = "/" + path.Substring(7).TrimStart('/');
            return Uri.UnescapeDataString(path);
        }

        public bool isDone { get { return done; } }
        public string error { get { return failure; } }
        public byte[] bytes { get { return result; } }
        public string text { get { return Encoding.UTF8.GetString(result); } }
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(result);
                return t;
            }
        }
        public void Dispose() { }
    }

    internal static class Http
    {
        /// <summary>Sends one request; the answer is null, or the error Unity would give: the
        /// failure's message, or the status line of an HTTP status of 400 and above.</summary>
        internal static string Send(string url, string method, byte[] body, Dictionary<string, string> headers, string contentType, out byte[] answer, out int status)
        {
            answer = new byte[0];
            status = 0;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = method;
                req.Timeout = 60000;
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                        else req.Headers[h.Key] = h.Value;
                    }
                }
                if (body != null)
                {
                    req.ContentType = contentType;
                    req.ContentLength = body.Length;
                    using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                HttpWebResponse resp;
                try { resp = (HttpWebResponse)req.GetResponse(); }
                catch (WebException e)
                {
                    resp = e.Response as HttpWebResponse;
                    if (resp == null) return e.Message;
                }
                using (resp)
                using (MemoryStream ms = new MemoryStream())
                {
                    resp.GetResponseStream().CopyTo(ms);
                    answer = ms.ToArray();
                    status = (int)resp.StatusCode;
                    return status >= 400 ? status + " " + resp.StatusDescription : null;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal volatile bool finished;
        public override bool isDone { get { return finished; } }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly string url;
        readonly string method;
        readonly byte[] body;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        int status;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public string error { get; private set; }

        UnityWebRequest(string url, string method, byte[] body)
        {
            this.url = url;
            this.method = method;
            this.body = body;
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, "PUT", bodyData); }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            new Thread(() =>
            {
                byte[] answer;
                error = Http.Send(url, method, body, headers, "application/octet-stream", out answer, out status);
                downloadHandler.data = answer;
                op.finished = true;
            }) { IsBackground = true }.Start();
            return op;
        }

        public bool isNetworkError { get { return error != null && status == 0; } }
        public bool isHttpError { get { return status >= 400; } }
        /// <summary>
        /// Dispose does nothing in this stub, so a request already sent still completes and fills
        /// downloadHandler. Unity's UnityWebRequest.Dispose aborts a request still in progress and
        /// releases its resources.
        /// </summary>
        public void Dispose() { }
    }
}
