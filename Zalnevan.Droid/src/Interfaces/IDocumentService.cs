/*
 * Declares document operations: opening a document by URL with an optional loading callback,
 * showing a payment receipt PDF, and sharing an image.
 */
using System;
using Android.Content;

namespace Zalnevan.Droid.Interfaces
{
    public interface IDocumentService
    {
        void OpenDocument(string url, string documentName, int fileType, Action<bool, Action> loading = null);
        void OpenPaymentReciptPDF(string byteString, string paymentName);
        void ShareImage(string url, string documentName);
    }
}
