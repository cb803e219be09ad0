/*
 * Builds the Firestore record for one image attachment from a Document plus the URLs of its
 * uploaded file and thumbnail. The FirestoreProperty names are the stored field keys.
 */
using System;
using Plugin.Firebase.Firestore;

namespace Zalnevan.Core.Models.FirebaseModels.SendModels
{
    public class ImageAttachment : BaseFirebaseObject
    {
        [FirestoreProperty("type")]
        public int Type { get; set; }

        [FirestoreProperty("source")]
        public int Source { get; set; }

        [FirestoreProperty("position")]
        public int Position { get; set; }

        [FirestoreProperty("date")]
        public long DateLong { get; set; }

        [FirestoreProperty("file_url")]
        public string FileUrl { get; set; }

        [FirestoreProperty("file_url_thumbnail")]
        public string FileUrlThumbnail { get; set; }

        public ImageAttachment(Document doc, string fileUrl, string thumbnailUrl)
        {
            Type = doc.GetAttachmentType();
            Guid = doc.GUID;
            // Source is fixed, so every attachment built here is marked as coming from user
            // Firebase storage. The date is the moment of construction in UTC, not a date taken
            // from the document.
            Source = (int) Enums.AttachmentSourceType.UserFirebaseStorage;
            Position = doc.Position;
            DateLong = DateTime.UtcNow.GetTimestampFirebase();

            FileUrl = fileUrl;
            FileUrlThumbnail = thumbnailUrl;
        }
    }
}
