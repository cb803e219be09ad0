// Stand-in for Firebase's servers over HTTP: custom-token sign-in (/auth), Firestore (/fs) and Storage (/storage).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalnevan.Server
{
    public static class FirestoreApi
    {
        /// <summary>Firebase's part: /auth, /fs (documents, queries, batches, changes), /storage.</summary>
        public static void MapFirestore(this WebApplication app)
        {
            var store = app.Services.GetRequiredService<DocumentStore>();
            var files = app.Services.GetRequiredService<FileStorage>();

            // Custom-token sign-in: answers with the uid the token names.
            app.MapPost("/auth/signInWithCustomToken", async (HttpContext context) =>
            {
                var uid = CustomTokens.Verify((string)(await ReadJson(context))["token"]);
                // Unlike Firebase Auth's signInWithCustomToken, which answers with an ID token and
                // a refresh token, this stub answers with only the uid the token names.
                return uid == null ? Error(401, "INVALID_CUSTOM_TOKEN") : Json(new JObject { ["uid"] = uid });
            });

            // No Firebase security rules are checked here or in the other handlers, so any caller
            // can read or write any path, unlike Firebase, which checks each request against the
            // project's rules.
            app.MapPost("/fs/get", async (HttpContext context) =>
            {
                var path = (string)(await ReadJson(context))["path"];
                return Json(new JObject { ["path"] = path, ["data"] = store.Get(path) });
            });

            // A query; with "since", the answer waits (up to "wait" ms) for a write in the collection after that
            // version, and holds no documents when none came.
            app.MapPost("/fs/query", async (HttpContext context) =>
            {
                var request = await ReadJson(context);
                var collection = (string)request["collection"];
                var since = (long?)request["since"];
                if (since != null)
                {
                    await store.WaitForChangeAsync(collection, since.Value, TimeSpan.FromMilliseconds((int?)request["wait"] ?? 0), context.RequestAborted);
                    if (store.CollectionVersion(collection) <= since.Value)
                        return Json(new JObject { ["version"] = since.Value });
                }
                var where = (request["where"] ?? new JArray()).Select(w => ((string)w["field"], w["value"])).ToList();
                var orderBy = (request["orderBy"] ?? new JArray()).Select(o => ((string)o["field"], (bool)o["descending"])).ToList();
                var (version, documents) = store.Query(collection, where, orderBy, request["startAfter"] as JArray, (int?)request["limit"]);
                var docs = new JArray(documents.Select(d => new JObject { ["path"] = d.Path, ["version"] = d.Version, ["data"] = d.Data }));
                return Json(new JObject { ["version"] = version, ["docs"] = docs });
            });

            app.MapPost("/fs/commit", async (HttpContext context) =>
            {
                var writes = ((JArray)(await ReadJson(context))["writes"]).Select(w => new DocumentStore.Write(
                    Enum.Parse<DocumentStore.WriteKind>((string)w["op"], true), (string)w["path"], w["data"] as JObject)).ToList();
                try
                {
                    store.Commit(writes);
                }
                catch (KeyNotFoundException e)
                {
                    return Error(404, e.Message);
                }
                return Json(new JObject());
            });

            app.MapPost("/storage/upload", async (HttpContext context) =>
            {
                using var body = new MemoryStream();
                await context.Request.Body.CopyToAsync(body);
                files.Put(context.Request.Query["bucket"], context.Request.Query["path"], body.ToArray(), context.Request.ContentType);
                return Json(new JObject());
            });

            app.MapPost("/storage/url", async (HttpContext context) =>
            {
                var request = await ReadJson(context);
                var file = request["bucket"] + "/" + request["path"];
                if (files.Get(file) == null)
                    return Error(404, "Object does not exist: " + file);
                return Json(new JObject { ["url"] = FileStorage.DownloadUrl($"{context.Request.Scheme}://{context.Request.Host}/", file) });
            });

            app.MapGet("/storage/download", (HttpContext context) =>
            {
                string file = context.Request.Query["file"];
                var stored = file == null ? null : files.Get(file);
                if (stored == null || !FileStorage.IsDownloadToken(file, context.Request.Query["token"]))
                    return Error(404, "Object does not exist");
                return Results.Bytes(stored.Bytes, stored.ContentType);
            });
        }

        private static async Task<JObject> ReadJson(HttpContext context)
        {
            using var reader = new JsonTextReader(new StreamReader(context.Request.Body)) { DateParseHandling = DateParseHandling.None };
            return await JObject.LoadAsync(reader);
        }

        private static IResult Json(JObject body, int status = 200) => Results.Text(body.ToString(Formatting.None), "application/json", statusCode: status);

        private static IResult Error(int status, string message) => Json(new JObject { ["error"] = message }, status);
    }
}
