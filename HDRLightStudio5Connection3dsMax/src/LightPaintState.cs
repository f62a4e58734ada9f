using System;


namespace HDRLightStudio5Connection3dsMax
{
    /// <summary>
    /// Enum straight from 3ds Max to detect paint mode
    /// </summary>
    public enum LightPaintState
    {
        Off = 0,
        Reflection = 1,
        Illumination = 2,
        /// <summary>
        /// The values must match 3ds Max's own numbering, so none of them may be renumbered.
        /// </summary>
        Rim = 3,    // not supported by HDRLS
    }
}
