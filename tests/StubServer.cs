/*
 * Serves a fixed set of files from one loopback port for the installer tests and sets the
 * environment variables the installer reads its URLs from. xUnit builds one instance for the test
 * class before its tests run and disposes it afterwards, while Start and Stop let a test take the
 * server down and bring it back.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DrataLix.Tests
{
    // Serves stubs/downloads, the download server's stand-in, on 127.0.0.1, and points the installer at it
    // the way stubs/run.sh does: the two URL variables and Windows' Uninstall key in Mono's registry.
    public sealed class StubServer : IDisposable
    {
        /// <summary>
        /// Goes four folder levels up from the folder that holds the test assembly to reach stubs.
        /// </summary>
        public static readonly string StubsFolder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StubServer).Assembly.Location), "..", "..", "..", "..", "stubs"));

        private readonly HttpListener listener = new HttpListener();

        public StubServer()
        {
            // Binding port 0 lets the OS choose a free port, which is read and released so that
            // HttpListener can claim it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();

            listener.Prefixes.Add(prefix);
            Environment.SetEnvironmentVariable("PXPM_DOWNLOAD_URL", prefix + "pxpm.exe");
            Environment.SetEnvironmentVariable("PXPM_VERSION_URL", prefix + "version");
            // Mono keeps the registry as folders under HOME. HOME must be set, since Path.Combine
            // throws on null.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall"));
            Start();
        }

        public void Start()
        {
            listener.Start();
            // Each Start launches a new serving thread. It is a background thread so it never
            // keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Stop();

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // After Stop or Close, GetContext throws HttpListenerException, which ends this
                // thread.
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }

                // The URL path maps straight to a file name; for example, /version maps to
                // stubs/downloads/version.
                var file = Path.Combine(StubsFolder, "downloads", context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(file))
                {
                    var body = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    // A missing file gets a 404 with an empty body.
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
