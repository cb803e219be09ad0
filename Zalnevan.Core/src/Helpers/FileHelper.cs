using System.IO;
using Zalnevan.Core.Models;

namespace Zalnevan.Core.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Writes the document where LocalFilesHelper looks for the attachment it becomes, and
        /// returns the path.
        /// </summary>
        public static string SaveDocument(Document document)
        {
            var attachment = Attachment.CreateAttachmentFrom(document, null);
            var path = LocalFilesHelper.GetLocalPath(attachment.GetLocalStorageFolder(), attachment.GetLocalStorageName());
            File.WriteAllBytes(path, document.ByteArray);
            return path;
        }
    }
}
