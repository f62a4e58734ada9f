/*
 * Holds a managed copy of a native raw image, built from the internal struct by copying its pixel
 * buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace HDRLightStudio5
{
    public struct CHDRLSLightLiveUpdateRaw
    {
        public UInt32 ID;
        public float[] RawData;
        public UInt32 Width;
        public UInt32 Height;

        internal CHDRLSLightLiveUpdateRaw(CHDRLSLightLiveUpdateRawInternal cOther)
        {
            ID = cOther.ID;
            Width = cOther.Width;
            Height = cOther.Height;

            // Four floats per pixel: a 2x2 image copies 16 floats.
            int length = (int)(Width * Height) * 4;
            RawData = new float[length];
            Marshal.Copy(cOther.pImageData, RawData, 0, length);
        }
    }
}
