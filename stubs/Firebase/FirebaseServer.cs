// Stand-in for the Firebase SDK's connection to Google's servers: HTTP calls to the Zalnevan server stand-in.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Plugin.Firebase
{
    /// <summary>An error answer of the Firebase server.</summary>
    internal class FirebaseServerException : Exception
    {
        internal FirebaseServerException(string message) : base(message)
        {
        }
    }

    internal static class FirebaseServer
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>Read at every call, so a server started after this class was first used is found.</summary>
        private static Uri BaseUri
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("ZALNEVAN_SERVER") ?? "http://127.0.0.1:5080/";
                return new Uri(url.EndsWith("/") ? url : url + "/");
            }
        }

        internal static Task<JObject> PostAsync(string path, JObject body, CancellationToken cancellation = default)
        {
            return SendAsync(path, new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"), cancellation);
        }

        internal static Task<JObject> PostBytesAsync(string path, byte[] bytes, string contentType)
        {
            var content = new ByteArrayContent(bytes);
            content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
            return SendAsync(path, content, CancellationToken.None);
        }

        private static async Task<JObject> SendAsync(string path, HttpContent content, CancellationToken cancellation)
        {
            using var response = await Http.PostAsync(new Uri(BaseUri, path), content, cancellation);
            var text = await response.Content.ReadAsStringAsync(cancellation);
            var json = string.IsNullOrEmpty(text) ? new JObject() : Parse(text);
            if (!response.IsSuccessStatusCode)
                throw new FirebaseServerException((string)json["error"] ?? response.ReasonPhrase);
            return json;
        }

        /// <summary>Keeps strings that look like dates as strings.</summary>
        internal static JObject Parse(string text)
        {
            using var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(reader);
        }
    }
}
