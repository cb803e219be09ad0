/*
 * Describes an attachment held in memory: its bytes, name, extension and media type. It is built
 * through three factory methods, and each one sets a Guid and a fixed media type. The helper
 * methods derive everything else from MediaType and Extension: the file name, the thumbnail name,
 * the MIME content type and an integer attachment code. Sent raises a property change, so bound
 * views see when it flips.
 */
using System;
using Zalnevan.Core.Helpers;
using MvvmCross.ViewModels;

namespace Zalnevan.Core.Models
{
    public class Document : MvxNotifyPropertyChanged
    {
        private bool _sent;

        public string GUID { get; private set; }

        public string Name { get; private set; }

        public string Extension { get; private set; }

        public int Position { get; private set; }

        public int Duration { get; private set; }

        public Enums.MediaType MediaType { get; private set; }

        public byte[] ByteArray { get; private set; }

        public bool Sent {
            get {
                return _sent;
            }
            set {
                _sent = value;
                RaisePropertyChanged("Sent");
            }
        }

        public Document()
        {
        }

        /// <summary>
        /// DocumentWildcard overrides this to return true, so a list can tell its add-document
        /// placeholder from real documents.
        /// </summary>
        public virtual bool IsAddDocumentWildcard()
        {
            return false;
        }

        public bool IsImage()
        {
            return MediaType == Enums.MediaType.Picture;
        }

        public bool IsAudio()
        {
            return MediaType == Enums.MediaType.Audio;
        }

        /// <summary>
        /// Maps the media type to a fixed integer code: Audio gives 9, Picture 5 and Document 4.
        /// Any other media type falls to the default branch and yields 0.
        /// </summary>
        public int GetAttachmentType()
        {
            int position = 0;
            switch (MediaType)
            {
                case Enums.MediaType.Audio:
                    position = 9;
                    break;
                case Enums.MediaType.Picture:
                    position = 5;
                    break;
                case Enums.MediaType.Document:
                    position = 4;
                    break;
                default:
                    break;
            }
            return position;
        }

        public string GetDocumentName()
        {
            // Falls back to GUID only when Name is null, not when it is empty. The extension is
            // appended only when it has non-blank text: Name "report" with Extension "pdf" gives
            // "report.pdf", while Name null with Extension "" gives the bare GUID.
            return (Name ?? GUID) + (!string.IsNullOrWhiteSpace(Extension) ? "." + Extension : "");
        }

        public string GetThumbnailName()
        {
            // The thumbnail is always named as a jpeg from the GUID, whatever the media type.
            return "thumb_" + GUID + ".jpeg";
        }

        /// <summary>
        /// Audio and Picture get fixed types that match the extensions set by CreateAudio and
        /// CreateImage. Documents look the type up from their extension, and any other media type
        /// returns an empty string.
        /// </summary>
        public string GetContentType()
        {
            string result = "";
            switch (MediaType)
            {
                case (Enums.MediaType.Audio):
                    result = "audio/m4a";
                    break;
                case (Enums.MediaType.Picture):
                    result = "image/jpeg";
                    break;
                case (Enums.MediaType.Document):
                    result = FileTypeHelper.ObtainMymeType(Extension);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Only fills Name when it is null or empty. CreateImage and CreateAudio leave Name null,
        /// so only documents built that way take the title here.
        /// </summary>
        public void UpdateTitleIfEmpty(string newTitle)
        {
            if(string.IsNullOrEmpty(Name))
            {
                Name = newTitle;
            }
        }

        public static Document CreateDocument(string n, string e, byte[] bytes)
        {
            // The same guid becomes both GUID and the fallback Name when n is null or empty.
            string guid = Guid.NewGuid().ToString();
            return new Document {
                GUID = guid,
                Name = string.IsNullOrEmpty(n) ? guid : n,
                Extension = e,
                ByteArray = bytes,
                MediaType = Enums.MediaType.Document
            };
        }

        public static Document CreateImage(byte[] bytes)
        {
            return new Document {
                GUID = Guid.NewGuid().ToString(),
                ByteArray = bytes,
                Extension = "jpg",
                MediaType = Enums.MediaType.Picture
            };
        }

        /// <summary>
        /// Unlike the other two factories, the caller supplies the guid here instead of a new one
        /// being generated.
        /// </summary>
        public static Document CreateAudio(string guid, byte[] bytes)
        {
            return new Document {
                GUID = guid,
                ByteArray = bytes,
                Extension = "m4a",
                MediaType = Enums.MediaType.Audio
            };
        }
    }
}
