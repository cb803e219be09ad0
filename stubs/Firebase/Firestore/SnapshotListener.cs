// Stand-in for Plugin.Firebase.Firestore's snapshot listeners: long-polls the server stand-in and reports what changed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Plugin.Firebase.Firestore
{
    internal class SnapshotListener<T> : IDisposable
    {
        /// <summary>How long the server holds a request while nothing in the collection changes.</summary>
        private const int WaitMilliseconds = 10000;
        private readonly Query _query;
        private readonly Action<IQuerySnapshot<T>> _onChanged;
        private readonly Action<Exception> _onError;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        /// <summary>The documents of the last snapshot, by path: their version and fields.</summary>
        private Dictionary<string, (long Version, JObject Data)> _current;

        internal SnapshotListener(Query query, Action<IQuerySnapshot<T>> onChanged, Action<Exception> onError)
        {
            _query = query;
            _onChanged = onChanged;
            _onError = onError;
            Task.Run(ListenAsync);
        }

        private async Task ListenAsync()
        {
            long since = -1;
            while (!_stop.IsCancellationRequested)
            {
                JObject answer;
                try
                {
                    var request = _query.ToJson();
                    request["since"] = since;
                    request["wait"] = WaitMilliseconds;
                    answer = await FirebaseServer.PostAsync("fs/query", request, _stop.Token);
                }
                catch (OperationCanceledException) when (_stop.IsCancellationRequested)
                {
                    return;
                }
                catch (HttpRequestException)
                {
                    // The server cannot be reached: keep listening, as the SDK does while offline.
                    await Task.Delay(500);
                    continue;
                }
                catch (Exception ex)
                {
                    if (!_stop.IsCancellationRequested)
                        _onError?.Invoke(ex);
                    return;
                }
                since = (long)answer["version"];
                if (answer["docs"] is JArray docs)
                    Report(docs);
            }
        }

        /// <summary>Compares the query's result with the previous one; the first snapshot is reported even
        /// when empty, later ones only when a document came, went or changed.</summary>
        private void Report(JArray docs)
        {
            var first = _current == null;
            var previous = _current ?? new Dictionary<string, (long, JObject)>();
            var next = new Dictionary<string, (long Version, JObject Data)>();
            var documents = new List<IDocumentSnapshot<T>>();
            var changes = new List<DocumentChange<T>>();
            foreach (var doc in docs)
            {
                var path = (string)doc["path"];
                var entry = ((long)doc["version"], (JObject)doc["data"]);
                next[path] = entry;
                var snapshot = new DocumentSnapshot<T>(new DocumentReference(path), entry.Item2);
                documents.Add(snapshot);
                if (!previous.TryGetValue(path, out var old))
                    changes.Add(new DocumentChange<T>(snapshot, DocumentChangeType.Added));
                else if (old.Version != entry.Item1)
                    changes.Add(new DocumentChange<T>(snapshot, DocumentChangeType.Modified));
            }
            var removed = previous.Where(p => !next.ContainsKey(p.Key))
                .Select(p => new DocumentChange<T>(new DocumentSnapshot<T>(new DocumentReference(p.Key), p.Value.Data), DocumentChangeType.Removed));
            changes.InsertRange(0, removed.ToList());
            _current = next;
            // The SDK delivers every snapshot on the device's main thread, one at a time.
            if (first || changes.Count > 0)
                Android.App.Application.SynchronizationContext.Post(_ =>
                {
                    if (!_stop.IsCancellationRequested)
                        _onChanged(new QuerySnapshot<T>(documents, changes));
                }, null);
        }

        public void Dispose()
        {
            _stop.Cancel();
        }
    }
}
