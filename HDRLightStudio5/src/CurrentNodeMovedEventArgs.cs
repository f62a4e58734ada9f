using System;

namespace HDRLightStudio5
{
    /// <summary>
    /// Carries the moved node's position as texture coordinates.
    /// </summary>
    public class CurrentNodeMovedEventArgs : EventArgs
    {
        /// <summary>
        /// Normalized Texture-Coordinate U of moved node.
        /// </summary>
        public float U { get; set; }

        /// <summary>
        /// Normalized Texture-Coordinate V of moved node.
        /// </summary>
        public float V { get; set; }
    }

    /// <summary>
    /// Cdecl must match the native library's calling convention so the stack is cleaned up
    /// correctly when native code invokes this callback.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal delegate eDllReturn HDRLS_NotifFunc_CurrentNodeMoved(float x, float y);

    public delegate eDllReturn NotifFunc_CurrentNodeMoved(float x, float y);
}
