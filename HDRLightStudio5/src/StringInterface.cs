/*
 * Declares ANSI string functions exported by StrStub5.dll and makes that library loadable. The
 * static constructor runs before the first call to any of these imports and adds the directory
 * named by HDRLS_HOME_V5 to the DLL search path, so the runtime can find the stub there.
 */
using System;
using System.Runtime.InteropServices;

namespace HDRLightStudio5
{
    static class StringInterface
    {
        private const string HDRLS_ENV_VAR = "HDRLS_HOME_V5";

        private const string HDRLS_DLL_NAME = "StrStub5.dll";

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetDllDirectory(string lpPathName);

        [DllImport(HDRLS_DLL_NAME, EntryPoint = "HDRLSI_GetString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern IntPtr GetString(IntPtr intPtr);

        [DllImport(HDRLS_DLL_NAME, EntryPoint = "HDRLSI_SetString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void SetString(out IntPtr intPtr, string str);

        [DllImport(HDRLS_DLL_NAME, EntryPoint = "HDRLSI_SetString2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void SetString2(out IntPtr intPtr, string str);

        [DllImport(HDRLS_DLL_NAME, EntryPoint = "HDRLSI_AccessString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern IntPtr AccessString();

        [DllImport(HDRLS_DLL_NAME, EntryPoint = "HDRLSI_AccessString2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern IntPtr AccessString2();

        static StringInterface()
        {
            string hdrlsHomeDir = Environment.GetEnvironmentVariable(HDRLS_ENV_VAR);
            // If the variable is unset, the path is null, and SetDllDirectory(null) restores the
            // default search order; the returned success flag is ignored.
            SetDllDirectory(hdrlsHomeDir);
        }
    }
}
