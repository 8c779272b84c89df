using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Tests
{
    /// <summary>An HTTP server on 127.0.0.1 answering the given paths (path → body) with 200 and any other with 404, until disposed.</summary>
    sealed class HttpFiles : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url = $"http://127.0.0.1:{WindowThread.FreePort()}/";

        public HttpFiles(Dictionary<string, byte[]> files)
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    if (files.TryGetValue(ctx.Request.Url.AbsolutePath, out var body))
                    {
                        ctx.Response.ContentLength64 = body.Length;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();
    }
}
