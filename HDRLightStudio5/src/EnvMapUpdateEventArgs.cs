/*
 * Event data carrying an environment map filename, set only inside this assembly.
 */
using System;

namespace HDRLightStudio5
{
    public class EnvMapUpdateEventArgs : EventArgs
    {
        public string EnvMapFilename { get; internal set; }
    }
}
