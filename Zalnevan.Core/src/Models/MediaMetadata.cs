/*
 * Pairs a media type and a position with either a local Document or a remote Attachment.
 * IsLocalMedia tells the two apart only by whether Document is set, while IsImage and IsDocument
 * read this object's MediaType, not the Document's.
 */
namespace Zalnevan.Core.Models
{
    public class MediaMetadata
    {
        public MediaMetadata()
        {
        }

        public Enums.MediaType MediaType { get; set; }

        public Document Document { get; set; }

        public Attachment Attachment { get; set; }

        public int Position { get; set; }

        public bool IsLocalMedia()
        {
            return Document != null;
        }

        public bool IsImage()
        {
            return MediaType == Enums.MediaType.Picture;
        }

        public bool IsDocument()
        {
            return MediaType == Enums.MediaType.Document;
        }
    }
}
