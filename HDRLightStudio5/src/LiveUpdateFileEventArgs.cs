/*
 * Event data carrying an HDR image filename, set only inside this assembly.
 */
using System;

namespace HDRLightStudio5
{
    public class LiveUpdateFileEventArgs : EventArgs
    {
        public string HdrFilename { get; internal set; }
    }
}
