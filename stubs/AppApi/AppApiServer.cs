// Stands in for the news app's HTTP API: a small working replacement that keeps its state in
// memory, with only the calls that the library makes. Not a part of the product.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppApi
{
    /// <summary>
    /// The seed (apiKey, defaultLanguage, channels, and users whose "channels" are their
    /// subscriptions) and the posts and banners stored by earlier calls.
    /// </summary>
    public class AppApiState
    {
        public AppApiState(JObject seed)
        {
            Seed = seed;
        }

        public JObject Seed { get; }
        public ConcurrentDictionary<string, JObject> Posts { get; } = new ConcurrentDictionary<string, JObject>();
        public ConcurrentDictionary<string, Banner> Banners { get; } = new ConcurrentDictionary<string, Banner>();

        public JObject FindUser(string property, string value)
        {
            return Seed["users"].Children<JObject>().FirstOrDefault(u => (string)u[property] == value);
        }
    }

    public record Banner(string FileName, byte[] Bytes);

    public static class AppApiServer
    {
        private const string ImpersonationHeader = "X-Condense-ImpersonateUser";

        /// <summary>
        /// dotnet run -- --urls http://127.0.0.1:5080 seed.json
        /// </summary>
        public static async Task Main(string[] args)
        {
            var url = args[Array.IndexOf(args, "--urls") + 1];
            var (app, _) = await StartAsync(url, JObject.Parse(File.ReadAllText(args.Last())));
            Console.WriteLine("News app API replacement listening on " + string.Join(", ", app.Urls));
            await app.WaitForShutdownAsync();
        }

        /// <summary>
        /// Builds the replacement over the seed and starts it on url (port 0 takes a free port;
        /// app.Urls then holds the bound address).
        /// </summary>
        public static async Task<(WebApplication App, AppApiState State)> StartAsync(string url, JObject seed)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add(url);
            var state = new AppApiState(seed);

            app.Use(async (context, next) =>
            {
                if (context.Request.Headers.Authorization != "Bearer " + (string)seed["apiKey"])
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next(context);
            });

            app.MapGet("/api/v1/subscriptions/current", () => Json(new JObject { ["defaultLanguage"] = seed["defaultLanguage"] }));
            app.MapGet("/api/v1/subscriptions/current/channels", () => Json(seed["channels"]));

            app.MapPost("/api/v1/news", async (HttpRequest request) =>
            {
                var post = (JObject)await ReadJson(request);
                var id = Guid.NewGuid().ToString();
                post["Id"] = id;
                state.Posts[id] = post;
                Console.WriteLine("post created: " + Describe(post));
                return Json(post);
            });

            app.MapPut("/api/v1/editor/news/{id}", async (string id, HttpRequest request) =>
            {
                if (!state.Posts.ContainsKey(id))
                {
                    return Results.NotFound();
                }
                var post = (JObject)await ReadJson(request);
                post["Id"] = id;
                state.Posts[id] = post;
                Console.WriteLine("post updated: " + Describe(post));
                return Json(post);
            });

            app.MapDelete("/api/v1/editor/news/{id}", (string id) =>
            {
                if (!state.Posts.TryRemove(id, out var post))
                {
                    return Results.NotFound();
                }
                state.Banners.TryRemove(id, out _);
                Console.WriteLine("post deleted: " + Describe(post));
                return Results.NoContent();
            });

            app.MapPost("/api/v1/editor/news/{id}/images/{imageId}/original", async (string id, string imageId, HttpRequest request) =>
            {
                if (!state.Posts.TryGetValue(id, out var post))
                {
                    return Results.NotFound();
                }
                if ((string)post.SelectToken("BannerInfo.ImageId") != imageId)
                {
                    return Results.BadRequest();
                }
                var file = (await request.ReadFormAsync()).Files[0];
                var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                state.Banners[id] = new Banner(file.FileName, bytes.ToArray());
                Console.WriteLine($"banner stored for post {id}: {file.FileName}, {bytes.Length} bytes");
                return Results.NoContent();
            });

            app.MapGet("/api/v1/users/{upn}/info", (string upn) =>
            {
                var user = state.FindUser("upn", upn);
                return user == null ? Results.NotFound() : Json(new JObject { ["id"] = user["id"], ["displayName"] = user["displayName"] });
            });

            app.MapGet("/api/v1/users/current", (HttpRequest request) =>
            {
                var user = state.FindUser("id", request.Headers[ImpersonationHeader]);
                return user == null ? Results.NotFound() : Json(user);
            });

            app.MapPut("/api/v1/users/current/channels", async (HttpRequest request) =>
            {
                var user = state.FindUser("id", request.Headers[ImpersonationHeader]);
                if (user == null)
                {
                    return Results.NotFound();
                }
                user["channels"] = await ReadJson(request);
                Console.WriteLine($"user {user["upn"]} now subscribes to: {Names(user["channels"])}");
                return Results.NoContent();
            });

            await app.StartAsync();
            return (app, state);
        }

        private static async Task<JToken> ReadJson(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
            {
                return JToken.Parse(await reader.ReadToEndAsync());
            }
        }

        private static IResult Json(JToken token)
        {
            return Results.Content(token.ToString(Formatting.None), "application/json");
        }

        private static string Describe(JObject post)
        {
            return $"{post["Id"]} in group {post["GroupId"]} for channels {Names(post["Channels"])}";
        }

        private static string Names(JToken channels)
        {
            return string.Join(", ", channels.Children<JObject>().Select(c => (string)c.GetValue("name", StringComparison.OrdinalIgnoreCase)));
        }
    }
}
