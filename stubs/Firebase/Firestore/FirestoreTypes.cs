// Stand-in for Plugin.Firebase.Firestore's public types: the mapping attribute, snapshots and changes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Firebase.Firestore
{
    /// <summary>Names the document field a property is stored in.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FirestorePropertyAttribute : Attribute
    {
        public string PropertyName { get; }

        public FirestorePropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }
    }

    /// <summary>Marks a class whose [FirestoreProperty] properties map to a document or a nested map.</summary>
    public interface IFirestoreObject
    {
    }

    public enum Source
    {
        Default
    }

    public enum DocumentChangeType
    {
        Added,
        Modified,
        Removed
    }

    public interface IDocumentReference
    {
        string Id { get; }
        string Path { get; }
        Task<IDocumentSnapshot<T>> GetDocumentSnapshotAsync<T>(Source source = Source.Default);
    }

    public interface IDocumentSnapshot<T>
    {
        /// <summary>The document's fields as T, or default when the document does not exist.</summary>
        T Data { get; }
        IDocumentReference Reference { get; }
    }

    public interface IQuerySnapshot<T>
    {
        IEnumerable<IDocumentSnapshot<T>> Documents { get; }
        /// <summary>What changed since the listener's previous snapshot; the first one reports every document as Added.</summary>
        IEnumerable<DocumentChange<T>> DocumentChanges { get; }
    }

    public class DocumentChange<T>
    {
        public IDocumentSnapshot<T> DocumentSnapshot { get; }
        public DocumentChangeType ChangeType { get; }

        internal DocumentChange(IDocumentSnapshot<T> documentSnapshot, DocumentChangeType changeType)
        {
            DocumentSnapshot = documentSnapshot;
            ChangeType = changeType;
        }
    }

    public interface IQuery
    {
        IQuery WhereEqualsTo(string field, object value);
        IQuery OrderBy(string field, bool descending = false);
        IQuery StartingAfter(params object[] fieldValues);
        IQuery LimitedTo(int limit);
        Task<IQuerySnapshot<T>> GetDocumentsAsync<T>(Source source = Source.Default);
        /// <summary>Calls onChanged off the caller's thread with each new snapshot until the result is disposed.</summary>
        IDisposable AddSnapshotListener<T>(Action<IQuerySnapshot<T>> onChanged, Action<Exception> onError = null, bool includeMetaDataChanges = false);
    }

    public interface ICollectionReference : IQuery
    {
    }

    public interface IWriteBatch
    {
        IWriteBatch SetData(IDocumentReference document, object data);
        IWriteBatch UpdateData(IDocumentReference document, Dictionary<object, object> data);
        IWriteBatch DeleteDocument(IDocumentReference document);
        /// <summary>The server applies every write of the batch, in order, or none.</summary>
        Task CommitAsync();
    }

    public interface IFirebaseFirestore
    {
        ICollectionReference GetCollection(string collectionPath);
        IDocumentReference GetDocument(string documentPath);
        IWriteBatch CreateBatch();
    }

    internal class DocumentSnapshot<T> : IDocumentSnapshot<T>
    {
        private readonly Lazy<T> _data;

        public T Data => _data.Value;
        public IDocumentReference Reference { get; }

        internal DocumentSnapshot(IDocumentReference reference, Newtonsoft.Json.Linq.JObject fields)
        {
            Reference = reference;
            _data = new Lazy<T>(() => fields == null ? default : (T)FirestoreMapper.FromFields(fields, typeof(T)));
        }
    }

    internal class QuerySnapshot<T> : IQuerySnapshot<T>
    {
        public IEnumerable<IDocumentSnapshot<T>> Documents { get; }
        public IEnumerable<DocumentChange<T>> DocumentChanges { get; }

        internal QuerySnapshot(List<IDocumentSnapshot<T>> documents, List<DocumentChange<T>> changes)
        {
            Documents = documents;
            DocumentChanges = changes;
        }
    }
}
