using System;

namespace Zalnevan.Droid.CustomEventArgs
{
    /// <summary>
    /// A tap on a picture of a gallery.
    /// </summary>
    public class PictureEventArgs : EventArgs
    {
        public int Position { get; }
        public bool IsLongClick { get; }

        public PictureEventArgs(int position, bool isLongClick)
        {
            Position = position;
            IsLongClick = isLongClick;
        }
    }
}
