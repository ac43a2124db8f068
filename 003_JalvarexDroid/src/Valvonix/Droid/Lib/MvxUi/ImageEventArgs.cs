/*
 * Event data pairing a bitmap with an ImageHelperState value, both set once in the constructor and
 * read-only afterwards.
 */
using System;
using Android.Graphics;

namespace Valvonix.Droid.Lib.MvxUi
{
    public class ImageEventArgs : EventArgs
    {
        public Bitmap Bitmap { get; }

        public ImageHelperState State { get; }

        public ImageEventArgs(Bitmap bitmap, ImageHelperState state)
        {
            Bitmap = bitmap;
            State = state;
        }
    }
}
