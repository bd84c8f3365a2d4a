// Test helper: the backend stand-in running in-process on a free loopback port. The app's
// configuration names http://127.0.0.1:5080; the device's network forwards that address to the
// running instance (as "adb reverse" would), so the configuration points the app at it.
using System.Net;
using Microsoft.AspNetCore.Builder;
using VodServer;

namespace PrileFen.Tests
{
    public sealed class Backend : IDisposable
    {
        private static readonly Forwarder forwarder = new Forwarder();

        private readonly WebApplication app;

        static Backend()
        {
            HttpClient.DefaultProxy = forwarder;
        }

        private Backend(WebApplication app, Uri address)
        {
            this.app = app;
            this.Address = address;
        }

        public Uri Address { get; }

        public VodState State => (VodState)this.app.Services.GetService(typeof(VodState));

        /// <summary>Reads the backend's kept state between two requests (it handles one at a time).</summary>
        public T Read<T>(Func<VodState, T> read)
        {
            this.State.Gate.Wait();
            try
            {
                return read(this.State);
            }
            finally
            {
                this.State.Gate.Release();
            }
        }

        public static Backend Start()
        {
            var app = VodServerApp.Build("http://127.0.0.1:0");
            // Off the test thread: it may be a device's UI thread, whose queue nobody pumps here.
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            var address = new Uri(app.Urls.First());
            forwarder.Target = address;
            forwarder.Slow = null;
            forwarder.Requested.Clear();
            return new Backend(app, address);
        }

        /// <summary>Forwards the configured address to a port where nothing listens.</summary>
        public static void Down()
        {
            using var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            forwarder.Target = new Uri("http://127.0.0.1:" + port);
        }

        /// <summary>The paths of the requests sent to the backend, in order.</summary>
        public IReadOnlyCollection<string> Requested => forwarder.Requested;

        /// <summary>Requests whose path contains the text reach the backend a while later, as over a slow network.</summary>
        public void Slow(string pathPart) => forwarder.Slow = pathPart;

        public void Dispose()
        {
            Task.Run(async () =>
            {
                await this.app.StopAsync();
                await this.app.DisposeAsync();
            }).GetAwaiter().GetResult();
        }

        private sealed class Forwarder : IWebProxy
        {
            public Uri Target { get; set; }

            public ICredentials Credentials { get; set; }

            public string Slow { get; set; }

            public System.Collections.Concurrent.ConcurrentQueue<string> Requested { get; } = new();

            public Uri GetProxy(Uri destination)
            {
                this.Requested.Enqueue(destination.AbsolutePath);
                if (this.Slow != null && destination.AbsolutePath.Contains(this.Slow, StringComparison.Ordinal))
                {
                    Thread.Sleep(1000);
                }
                return this.Target;
            }

            public bool IsBypassed(Uri host) => this.Target == null || host.Host != "127.0.0.1" || host.Port != 5080;
        }
    }
}
