// Part of the stand-in for the VOD backend: the start (http://127.0.0.1:5080 unless --urls says otherwise)
// and VodServerApp.Build, which tests use to run a fresh instance in-process.
using System.Text.Json.Serialization;
using VodServer;

var url = "http://127.0.0.1:5080";
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length)
    {
        url = args[i + 1];
    }
    else if (args[i].StartsWith("--urls="))
    {
        url = args[i]["--urls=".Length..];
    }
}

var app = VodServerApp.Build(url, null, args);
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("VOD backend stand-in listening on " + string.Join(", ", app.Urls)));
app.Run();

namespace VodServer
{
    public static class VodServerApp
    {
        /// <summary>
        /// A server that is not started yet, with its own state loaded from the seed (by default seed.json beside
        /// the assembly). Start it on "http://127.0.0.1:0" and read the bound address from app.Urls after StartAsync.
        /// </summary>
        public static WebApplication Build(string url, string seedPath = null) => Build(url, seedPath, Array.Empty<string>());

        /// <summary>As above; the arguments may set "Auth:..." options, e.g. --Auth:AccessTokenLifetime=60.</summary>
        public static WebApplication Build(string url, string seedPath, string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var auth = new AuthOptions();
            builder.Configuration.GetSection("Auth").Bind(auth);
            builder.Services.AddSingleton(new VodState(Seed.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")), auth));
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);

            var app = builder.Build();
            Auth.Map(app);
            Endpoints.Map(app);
            return app;
        }
    }
}
