using System;
using Zalnevan.Core.Models;

namespace Zalnevan.Droid.CustomEventArgs
{
    /// <summary>
    /// A tap on an attachment of a list.
    /// </summary>
    public class AttachmentEventArgs : EventArgs
    {
        public int Position { get; }
        public Attachment Attachment { get; }

        public AttachmentEventArgs(int position, Attachment attachment)
        {
            Position = position;
            Attachment = attachment;
        }
    }
}
