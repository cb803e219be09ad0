/*
 * Builds Firestore-like write operations as JSON objects and posts them, or read requests, to the
 * test server's fs endpoints, so tests can change or read documents without the app. Set, Update
 * and Delete only build write objects. Commit sends any number of them in one request body, and
 * Get and List parse the server's JSON reply.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Zalnevan.Tests
{
    /// <summary>Another device's Firestore client: reads and writes straight on the server.</summary>
    internal static class OtherDevice
    {
        private static readonly HttpClient Http = new HttpClient();

        public static JObject Set(string path, JObject data) => new JObject { ["op"] = "set", ["path"] = path, ["data"] = data };

        public static JObject Update(string path, JObject fields) => new JObject { ["op"] = "update", ["path"] = path, ["data"] = fields };

        public static JObject Delete(string path) => new JObject { ["op"] = "delete", ["path"] = path };

        public static async Task Commit(params JObject[] writes)
        {
            await Post("fs/commit", new JObject { ["writes"] = new JArray(writes) });
        }

        /// <summary>The document's fields, or null.</summary>
        public static async Task<JObject> Get(string path) => (await Post("fs/get", new JObject { ["path"] = path }).ConfigureAwait(false))["data"] as JObject;

        /// <summary>
        /// Only each returned document's data object is kept, in the order of the reply's docs
        /// array.
        /// </summary>
        public static async Task<List<JObject>> List(string collection) =>
            ((JArray)(await Post("fs/query", new JObject { ["collection"] = collection }).ConfigureAwait(false))["docs"]).Select(d => (JObject)d["data"]).ToList();

        /// <summary>
        /// TestServer.Start returns the base address ending in a slash, starting the server first
        /// if no test has yet. The relative path is appended to that address.
        /// </summary>
        private static async Task<JObject> Post(string path, JObject body)
        {
            using var response = await Http.PostAsync(TestServer.Start() + path, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false);
            // A non-success status throws here, before the body is parsed.
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
    }
}
