// Stand-in for the school's web service, for Firebase's servers (documents, storage, custom tokens)
// and for the push service: one ASP.NET Core program on 127.0.0.1, data seeded from seed.json.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalnevan.Server
{
    public static class ServerHost
    {
        /// <summary>The setting that the app, the Firebase and OneSignal stand-ins read to find this server.</summary>
        public const string UrlSetting = "ZALNEVAN_SERVER";
        public const string DefaultUrl = "http://127.0.0.1:5080/";

        public static WebApplication Build(string url, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url.TrimEnd('/'));
            var store = new DocumentStore();
            var school = SchoolData.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(store);
            builder.Services.AddSingleton(school);
            builder.Services.AddSingleton(new FileStorage());
            builder.Services.AddSingleton(new PushService());
            var app = builder.Build();
            app.MapFirestore();
            app.MapSchoolApi();
            app.MapPushApi();
            return app;
        }

        /// <summary>Starts the server on the given URL and returns it running.</summary>
        public static async Task<WebApplication> StartAsync(string url, string seedPath = null)
        {
            var app = Build(url, seedPath);
            await app.StartAsync();
            return app;
        }

        public static async Task Main(string[] args)
        {
            var url = Environment.GetEnvironmentVariable(UrlSetting) ?? DefaultUrl;
            var app = Build(url, args.Length > 0 ? args[0] : null);
            Console.WriteLine("Zalnevan server stand-in on " + url);
            await app.RunAsync();
        }
    }
}
