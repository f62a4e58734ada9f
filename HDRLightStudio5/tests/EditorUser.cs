/*
 * Calls the editor library's own exports to raise notifications and to read its state text, so
 * tests can check both directions of the connection.
 */
using System;
using System.Runtime.InteropServices;
using HDRLightStudio5;

namespace HDRLightStudio5.Tests
{
    /// <summary>
    /// Acts as the user of the editor's stand-in: makes it send a notification, and reads back
    /// what it was sent.
    /// </summary>
    static class EditorUser
    {
        const string EditorStandIn = "libHDRLightStudio5Editor.so";

        /// <summary>
        /// Both Notify externs bind HDRLSE_Notify: this one takes a raw payload pointer, and the
        /// public one marshals a string as ANSI.
        /// </summary>
        [DllImport(EditorStandIn, EntryPoint = "HDRLSE_Notify", CallingConvention = CallingConvention.Cdecl)]
        static extern eDllReturn Notify(eDllMsg eNotif, IntPtr pPayload);

        [DllImport(EditorStandIn, EntryPoint = "HDRLSE_Notify", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern eDllReturn Notify(eDllMsg eNotif, string strFilename);

        [DllImport(EditorStandIn, EntryPoint = "HDRLSE_State", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr GetState();

        /// <summary>
        /// Converts the returned text anew on each access; the pointer itself is not freed here.
        /// </summary>
        public static string State { get { return Marshal.PtrToStringAnsi(GetState()); } }

        public static eDllReturn Notify<T>(eDllMsg eNotif, T payload) where T : struct
        {
            // The payload exists in unmanaged memory only for the length of the call, and it is
            // freed in finally even if Notify throws.
            IntPtr pPayload = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            try
            {
                Marshal.StructureToPtr(payload, pPayload, false);
                return Notify(eNotif, pPayload);
            }
            finally
            {
                Marshal.FreeHGlobal(pPayload);
            }
        }
    }
}
