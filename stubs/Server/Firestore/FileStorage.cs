// Stand-in for Firebase Storage's file store and its download URLs.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Zalnevan.Server
{
    /// <summary>Firebase Storage's files, by "bucket/path". A download URL carries a token signed with a key made
    /// when the server starts, so only URLs this server gave out download.</summary>
    public class FileStorage
    {
        public record StoredFile(byte[] Bytes, string ContentType);

        private static readonly byte[] Key = RandomNumberGenerator.GetBytes(32);
        private readonly object _lock = new object();
        private readonly Dictionary<string, StoredFile> _files = new Dictionary<string, StoredFile>();

        public void Put(string bucket, string path, byte[] bytes, string contentType)
        {
            lock (_lock)
                _files[bucket + "/" + path] = new StoredFile(bytes, contentType ?? "application/octet-stream");
        }

        /// <summary>Deletes the file at "bucket/path" (or "gs://bucket/path"), as a storage client may.</summary>
        public void Remove(string file)
        {
            lock (_lock)
                _files.Remove(Location(file));
        }

        /// <summary>The file at "bucket/path" (or "gs://bucket/path"), or null when there is none.</summary>
        public StoredFile Get(string file)
        {
            lock (_lock)
                return _files.TryGetValue(Location(file), out var stored) ? stored : null;
        }

        /// <summary>The http URL on this server that downloads the file at "bucket/path" (or "gs://bucket/path").</summary>
        public static string DownloadUrl(string serverUrl, string file)
        {
            var location = Location(file);
            return serverUrl.TrimEnd('/') + "/storage/download?file=" + Uri.EscapeDataString(location) + "&token=" + Token(location);
        }

        public static bool IsDownloadToken(string file, string token) => Token(Location(file)) == token;

        private static string Location(string file) => file.StartsWith("gs://") ? file.Substring("gs://".Length) : file;

        private static string Token(string location)
        {
            using var hmac = new HMACSHA256(Key);
            return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(location))).ToLowerInvariant();
        }
    }
}
