// Stand-in for Plugin.Firebase.Storage: files kept by the Zalnevan server stand-in, addressed as gs://bucket/path.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Plugin.Firebase.Storage
{
    public interface IStorageMetadata
    {
        string ContentType { get; }
    }

    public class StorageMetadata : IStorageMetadata
    {
        public string ContentType { get; }

        public StorageMetadata(string contentType = null)
        {
            ContentType = contentType;
        }
    }

    public interface IStorageTransferTask
    {
        Task AwaitAsync();
    }

    public interface IStorageReference
    {
        string Bucket { get; }
        IStorageReference GetChild(string path);
        /// <summary>Starts the upload at once; the returned task tells when it is done.</summary>
        IStorageTransferTask PutBytes(byte[] bytes, IStorageMetadata metadata = null);
        /// <summary>An http URL that downloads the file's bytes.</summary>
        Task<string> GetDownloadUrlAsync();
    }

    public interface IFirebaseStorage
    {
        IStorageReference GetRootReference();
        IStorageReference GetReferenceFromUrl(string url);
    }

    public static class CrossFirebaseStorage
    {
        public static IFirebaseStorage Current { get; } = new FirebaseStorage();
    }

    internal class FirebaseStorage : IFirebaseStorage
    {
        /// <summary>The app's default bucket, as its Firebase configuration would name it.</summary>
        internal const string DefaultBucket = "zalnevan.media-bucket.example";

        public IStorageReference GetRootReference()
        {
            return new StorageReference(DefaultBucket, "");
        }

        public IStorageReference GetReferenceFromUrl(string url)
        {
            if (url == null || !url.StartsWith("gs://"))
                throw new ArgumentException("Not a gs:// storage URL: " + url);
            var rest = url.Substring("gs://".Length);
            var slash = rest.IndexOf('/');
            return slash < 0 ? new StorageReference(rest, "") : new StorageReference(rest.Substring(0, slash), rest.Substring(slash + 1).Trim('/'));
        }
    }

    internal class StorageReference : IStorageReference
    {
        public string Bucket { get; }
        private readonly string _path;

        internal StorageReference(string bucket, string path)
        {
            Bucket = bucket;
            _path = path;
        }

        public IStorageReference GetChild(string path)
        {
            var child = path.Trim('/');
            return new StorageReference(Bucket, _path.Length == 0 ? child : _path + "/" + child);
        }

        public IStorageTransferTask PutBytes(byte[] bytes, IStorageMetadata metadata = null)
        {
            var upload = FirebaseServer.PostBytesAsync("storage/upload?bucket=" + Uri.EscapeDataString(Bucket) + "&path=" + Uri.EscapeDataString(_path), bytes, metadata?.ContentType);
            return new StorageTransferTask(upload);
        }

        public async Task<string> GetDownloadUrlAsync()
        {
            var answer = await FirebaseServer.PostAsync("storage/url", new JObject { ["bucket"] = Bucket, ["path"] = _path });
            return (string)answer["url"];
        }
    }

    internal class StorageTransferTask : IStorageTransferTask
    {
        private readonly Task _transfer;

        internal StorageTransferTask(Task transfer)
        {
            _transfer = transfer;
        }

        public Task AwaitAsync()
        {
            return _transfer;
        }
    }
}
