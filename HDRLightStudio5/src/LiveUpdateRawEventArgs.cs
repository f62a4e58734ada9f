using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace HDRLightStudio5
{
	public class LiveUpdateRawEventArgs : EventArgs
	{
		internal int Length { private get; set; }
		internal IntPtr DataPointer { private get; set; }

		public float[] RawData
		{
			get
			{
				float[] data = new float[Length];
				// Every read copies Length floats out of native memory into a new array, so cache
				// the result rather than reading repeatedly.
				Marshal.Copy(DataPointer, data, 0, Length);
				return data;
			}
		}

        public void WriteToBitmap(WriteableBitmap writeableBitmap)
        {
            // The buffer holds Length 4-byte floats; the stride uses 16 bytes per pixel, four
            // floats, so a 2x2 bitmap needs a 32-byte stride.
            writeableBitmap.WritePixels(new Int32Rect(0, 0, writeableBitmap.PixelWidth, writeableBitmap.PixelHeight), DataPointer, (Length * 4), writeableBitmap.PixelWidth * 16);
        }
    }
}
