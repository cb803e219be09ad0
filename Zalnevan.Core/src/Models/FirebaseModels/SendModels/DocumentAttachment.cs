/*
 * Turns a local Document and the URL it was uploaded to into a Firestore attachment record,
 * mapping each property to its snake_case field name. Setters are protected, so values come only
 * from this constructor or a subclass.
 */
using Plugin.Firebase.Firestore;

namespace Zalnevan.Core.Models.FirebaseModels.SendModels
{
    public class DocumentAttachment : BaseFirebaseObject
    {
        [FirestoreProperty("type")]
        public int Type { get; protected set; }

        [FirestoreProperty("source")]
        public int Source { get; protected set; }

        [FirestoreProperty("position")]
        public int Position { get; protected set; }

        [FirestoreProperty("date")]
        public long DateLong { get; protected set; }

        [FirestoreProperty("name")]
        public string Name { get; protected set; }

        [FirestoreProperty("extension")]
        public string Extension { get; protected set; }

        [FirestoreProperty("file_guid")]
        public string FileGuid { get; protected set; }

        [FirestoreProperty("file_url")]
        public string FileUrl { get; protected set; }

        /// <summary>
        /// Guid and FileGuid both take the document's GUID; the date is the upload time in UTC, not
        /// the file's.
        /// </summary>
        public DocumentAttachment(Document doc, string fileUrl)
        {
            // The attachment kind is asked of the Document itself rather than worked out from
            // Extension.
            Type = doc.GetAttachmentType();
            Guid = doc.GUID;
            // Each attachment built here is tagged as stored in user Firebase Storage, whatever
            // the Document's origin.
            Source = (int) Enums.AttachmentSourceType.UserFirebaseStorage;
            Position = doc.Position;
            DateLong = System.DateTime.UtcNow.GetTimestampFirebase();
            FileUrl = fileUrl;
            Name = doc.Name;
            Extension = doc.Extension;
            FileGuid = doc.GUID;
        }
    }
}
