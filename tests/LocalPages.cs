namespace EvraVia.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Serves the test's pages on 127.0.0.1 and routes DataService's requests for the real hosts
    /// there, so that its own HttpWebRequest code runs unchanged.
    /// </summary>
    public class LocalPages : IWebRequestCreate
    {
        /// <summary>
        /// The page for each path; a path without a page answers 404.
        /// </summary>
        private static readonly Dictionary<string, string> Pages = new Dictionary<string, string>();

        /// <summary>
        /// The path and query of every request DataService made.
        /// </summary>
        public static readonly List<string> Requests = new List<string>();

        private static readonly string localBase;

        static LocalPages()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            localBase = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(localBase + "/");
            listener.Start();
            new Thread(() => answer(listener)) { IsBackground = true }.Start();

            foreach (string host in new[] { "https://www.pegelonline.wsv.de", "http://www.bsh.de", "http://www.dwd.de" })
                WebRequest.RegisterPrefix(host, new LocalPages());
        }

        /// <summary>
        /// Serves page under path from now on.
        /// </summary>
        public static void Serve(string path, string page)
        {
            lock (Pages)
                Pages[path] = page;
        }

        public WebRequest Create(Uri uri)
        {
            lock (Requests)
                Requests.Add(uri.PathAndQuery);
            return WebRequest.Create(localBase + uri.PathAndQuery);
        }

        private static void answer(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string page;
                lock (Pages)
                    Pages.TryGetValue(context.Request.Url.AbsolutePath, out page);
                byte[] body = Encoding.UTF8.GetBytes(page ?? "");
                context.Response.StatusCode = page == null ? 404 : 200;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
