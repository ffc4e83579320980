// Stand-in for the app's server: the REST API under /api/, the SignalR 2 hub WeldeliaHub under
// /SignalR/Hubs/signalr and a small S3-compatible object store, keeping its data in memory and
// starting from seed.json (one company whose namespace is the app's package name).
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Weldelia.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("WELDELIA_SERVER") ?? "http://127.0.0.1:53630/";
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add(url.TrimEnd('/'));

            var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var hub = new Hub(store);
            var api = new Api(store, hub);
            var objects = new ObjectStore();

            app.Map("/api/{**path}", (HttpContext context) => api.Handle(context));
            app.MapGet("/get_video_info", (HttpContext context) => api.InformacoesVideo(context));
            app.Map("/SignalR/Hubs/signalr/{action}", (HttpContext context, string action) => hub.Handle(context, action));
            app.Map("/{bucket}/{**key}", (HttpContext context, string bucket, string key) => objects.Handle(context, bucket, key));
            app.Start();
            Console.WriteLine("Weldelia server stand-in listening on " + url);
            app.WaitForShutdown();
        }
    }
}
