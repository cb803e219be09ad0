/*
 * Starts one in-process web server for the whole test run on a loopback port, and sets its address
 * and a fresh data folder as environment variables before startup so code reading those settings
 * reaches it. Later calls return the same address without starting another server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Zalnevan.Server;

namespace Zalnevan.Tests
{
    /// <summary>Starts the server stand-in once, on a free port, and points the app's settings at it and
    /// at a fresh data folder.</summary>
    public static class TestServer
    {
        private static readonly object Lock = new object();
        private static WebApplication _app;
        public static string Url { get; private set; }
        /// <summary>
        /// Null until Start has run.
        /// </summary>
        public static IServiceProvider Services => _app?.Services;

        public static string Start()
        {
            // The lock and the null check together make concurrent first callers share a single
            // server.
            lock (Lock)
            {
                if (_app == null)
                {
                    // Port 0 lets the operating system choose a free port. The listener is stopped
                    // again so the server can bind that same port.
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    Url = $"http://127.0.0.1:{port}/";
                    Environment.SetEnvironmentVariable(ServerHost.UrlSetting, Url);
                    Environment.SetEnvironmentVariable("ZALNEVAN_DATA", Path.Combine(Path.GetTempPath(), "zalnevan-tests-" + Guid.NewGuid().ToString("N")));
                    _app = ServerHost.StartAsync(Url).GetAwaiter().GetResult();
                }
                return Url;
            }
        }
    }
}
