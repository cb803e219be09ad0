/*
 * Gives the document picker a filter built from FileTypeHelper's MIME types; only Android gets an
 * entry, so other platforms have no types listed in it.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Zalnevan.Core.Helpers
{
    public static class UriHelper
    {
        /// <summary>
        /// The document picker's filter: the MIME types FileTypeHelper knows.
        /// </summary>
        public static FilePickerFileType GetMimeTypes()
        {
            // Distinct lists each MIME type once, even when several keys of
            // FileTypeHelper.MimeTypes map to it.
            return new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.Android, FileTypeHelper.MimeTypes.Values.Distinct().ToList() }
            });
        }
    }
}
