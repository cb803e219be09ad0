/*
 * Maps a file extension to a MIME type through one table keyed by lower-case extensions without a
 * dot. ObtainMymeType normalizes its input to that form before the lookup and falls back to
 * generic binary when nothing matches.
 */
using System.Collections.Generic;

namespace Zalnevan.Core.Helpers
{
    public static class FileTypeHelper
    {
        /// <summary>
        /// Keys must stay lower-case and dot-free, because lookups are normalized to that form; the
        /// dictionary is public and mutable, so an entry added anywhere applies to every caller.
        /// </summary>
        public static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>
        {
            { "pdf", "application/pdf" },
            { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" },
            { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "odt", "application/vnd.oasis.opendocument.text" },
            { "txt", "text/plain" },
            { "csv", "text/csv" },
            { "rtf", "application/rtf" },
            { "zip", "application/zip" },
            { "jpg", "image/jpeg" },
            { "jpeg", "image/jpeg" },
            { "png", "image/png" },
            { "gif", "image/gif" },
            { "mp3", "audio/mpeg" },
            { "m4a", "audio/m4a" },
            { "mp4", "video/mp4" }
        };

        /// <summary>
        /// MIME type for a file extension, with or without the dot; unknown ones are binary data.
        /// </summary>
        public static string ObtainMymeType(string extension)
        {
            // Example: ".PDF" becomes "pdf" and maps to application/pdf; null becomes "" and gets
            // the fallback.
            var key = (extension ?? "").TrimStart('.').ToLowerInvariant();
            return MimeTypes.TryGetValue(key, out var mime) ? mime : "application/octet-stream";
        }
    }
}
