/*
 * Event data giving image size and pixel format, from which CreateBitmap builds a matching
 * WriteableBitmap.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace HDRLightStudio5
{
    public class InitRawDataEventArgs : EventArgs
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public PixelFormat PixelFormat { get; internal set; }
        public WriteableBitmap CreateBitmap()
        {
            // Uses 96 DPI, the WPF device-independent default, and no palette.
            return new WriteableBitmap(Width, Height, 96.0, 96.0, PixelFormat, null);
        }
    }
}
