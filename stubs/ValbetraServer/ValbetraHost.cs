// Stand-in for the Valbetra server (the app's Global.server), hosted on loopback: Program.Main and the tests start
// it the same way. Herd and animal alerts are the real server's analytics: here the detail records it holds are
// returned.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ValbetraServer
{
    public sealed class ValbetraHost : IDisposable
    {
        readonly WebApplication app;

        // The address it listens on, e.g. http://127.0.0.1:5080 (the real port when started on port 0).
        public string Url { get; }

        // Its accounts and records; tests raise a permission level or make a share through it.
        public Store Store { get; }

        ValbetraHost(WebApplication app, Store store, string url)
        {
            this.app = app;
            Store = store;
            Url = url;
        }

        // url like http://127.0.0.1:0 picks a free port.
        public static ValbetraHost Start(string url)
        {
            string folder = Path.GetDirectoryName(typeof(ValbetraHost).Assembly.Location);
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = folder });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            var store = new Store(Path.Combine(folder, "Data"));
            Routes.Map(app, store);
            app.StartAsync().GetAwaiter().GetResult();
            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new ValbetraHost(app, store, address.TrimEnd('/'));
        }

        internal void WaitForShutdown()
        {
            app.WaitForShutdown();
        }

        public void Stop()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            Stop();
            ((IDisposable)app).Dispose();
        }
    }
}
