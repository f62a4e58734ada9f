/*
 * Wraps the native connection library's single message entry point and its callback registration
 * in typed static methods and events. Outgoing calls pack their arguments into HDRLSC_Message's
 * value and two data pointers: strings are passed through StringInterface, and structs are
 * marshalled by reference. For incoming notifications, the static constructor registers one fixed
 * delegate per notification code on first use of the class. Each delegate converts the native
 * pointer to a string or a struct copy and raises the matching public event. When nothing is
 * subscribed, it answers HDRLS_OK.
 */
using System;
using System.Runtime.InteropServices;

namespace HDRLightStudio5
{
    /// <summary>
    /// Drives the lighting editor through its native connection library: each Message method sends
    /// its eDllMsg code and answers what the editor gives back, and each HDRLS_NOTIF_* notification
    /// the editor sends is raised as the static event of the same name as its delegate.
    /// </summary>
    public static class HDRLightStudio5Connection
    {
        private const string HDRLS_DLL_NAME = "HDRLS5Connection.dll";

        /// <summary>
        /// The three Message overloads bind the same native function and differ only in how the
        /// first data pointer is marshalled: passed as is, written back by the editor, or a struct
        /// laid out in native memory for the call.
        /// </summary>
        [DllImport(HDRLS_DLL_NAME, EntryPoint = "HDRLSC_Message", CallingConvention = CallingConvention.Cdecl)]
        private static extern eDllReturn Message(eDllMsg eMsg, uint nValue, IntPtr pData1, IntPtr pData2);

        /// <summary>
        /// Used when the editor returns data: the native side writes a pointer into pData1.
        /// </summary>
        [DllImport(HDRLS_DLL_NAME, EntryPoint = "HDRLSC_Message", CallingConvention = CallingConvention.Cdecl)]
        private static extern eDllReturn Message(eDllMsg eMsg, uint nValue, out IntPtr pData1, IntPtr pData2);

        [DllImport(HDRLS_DLL_NAME, EntryPoint = "HDRLSC_Message", CallingConvention = CallingConvention.Cdecl)]
        private static extern eDllReturn Message(eDllMsg eMsg, uint nValue, ref CHDRLSLightPaint lightPaint, IntPtr pData2);

        /// <summary>
        /// Binds a callback to one notification code; it is called only from Register.
        /// </summary>
        [DllImport(HDRLS_DLL_NAME, EntryPoint = "HDRLSC_SetCallback", CallingConvention = CallingConvention.Cdecl)]
        private static extern eDllReturn SetCallback(eDllMsg eNotif, IntPtr pCallback);

        /// <summary>
        /// Handlers receive converted values rather than pointers; with several handlers
        /// subscribed, the multicast invoke answers the editor with the last handler's return
        /// value.
        /// </summary>
        public static event NotifFunc_EnvmapUpdate NotifFunc_EnvmapUpdate;
        public static event NotifFunc_LiveUpdateFile NotifFunc_LiveUpdateFile;
        public static event NotifFunc_Light_Created NotifFunc_Light_Created;
        public static event NotifFunc_Light_Deleted NotifFunc_Light_Deleted;
        public static event NotifFunc_Light_Transformed NotifFunc_Light_Transformed;
        public static event NotifFunc_Light_Properties NotifFunc_Light_Properties;
        public static event NotifFunc_Light_LiveUpdate_File NotifFunc_Light_LiveUpdateFile;
        public static event NotifFunc_Light_ProductionRenderUpdate NotifFunc_Light_ProductionRenderUpdate;
        public static event NotifFunc_LoadComplete NotifFunc_LoadComplete;
        public static event NotifFunc_HideClose NotifFunc_HideClose;

        // Held in static fields so the native side never calls into a collected thunk.
        private static readonly HDRLS_NotifFunc_EnvmapUpdate sm_fEnvmapUpdate = pFilename =>
            NotifFunc_EnvmapUpdate?.Invoke(Marshal.PtrToStringAnsi(pFilename)) ?? eDllReturn.HDRLS_OK;
        private static readonly HDRLS_NotifFunc_LiveUpdateFile sm_fLiveUpdateFile = pFilename =>
            NotifFunc_LiveUpdateFile?.Invoke(Marshal.PtrToStringAnsi(pFilename)) ?? eDllReturn.HDRLS_OK;
        /// <summary>
        /// The structure is copied out of native memory before the handler runs, so each handler
        /// works on its own managed copy.
        /// </summary>
        private static readonly HDRLS_NotifFunc_Light_Created sm_fLightCreated = pLight =>
            NotifFunc_Light_Created?.Invoke(Marshal.PtrToStructure<CHDRLSLightCreated>(pLight)) ?? eDllReturn.HDRLS_OK;
        private static readonly HDRLS_NotifFunc_Light_Deleted sm_fLightDeleted = pLight =>
            NotifFunc_Light_Deleted?.Invoke(Marshal.PtrToStructure<CHDRLSLightDeleted>(pLight)) ?? eDllReturn.HDRLS_OK;
        private static readonly HDRLS_NotifFunc_Light_Transformed sm_fLightTransformed = pLight =>
            NotifFunc_Light_Transformed?.Invoke(Marshal.PtrToStructure<CHDRLSLightTransformed>(pLight)) ?? eDllReturn.HDRLS_OK;
        private static readonly HDRLS_NotifFunc_Light_Properties sm_fLightProperties = pLight =>
            NotifFunc_Light_Properties?.Invoke(Marshal.PtrToStructure<CHDRLSLightProperties>(pLight)) ?? eDllReturn.HDRLS_OK;
        private static readonly HDRLS_NotifFunc_Light_LiveUpdateFile sm_fLightLiveUpdateFile = pFiles =>
            NotifFunc_Light_LiveUpdateFile?.Invoke(Marshal.PtrToStructure<CHDRLSLightUpdateFiles>(pFiles)) ?? eDllReturn.HDRLS_OK;
        private static readonly HDRLS_NotifFunc_Light_ProductionRenderUpdate sm_fLightProductionRenderUpdate = pFiles =>
            NotifFunc_Light_ProductionRenderUpdate?.Invoke(Marshal.PtrToStructure<CHDRLSLightUpdateFiles>(pFiles)) ?? eDllReturn.HDRLS_OK;
        /// <summary>
        /// ?. yields null when no handler is attached and ?? turns that into HDRLS_OK, so a
        /// notification nobody listens to is answered as handled.
        /// </summary>
        private static readonly HDRLS_NotifFunc_LoadComplete sm_fLoadComplete = () =>
            NotifFunc_LoadComplete?.Invoke() ?? eDllReturn.HDRLS_OK;
        private static readonly HDRLS_NotifFunc_HideClose sm_fHideClose = () =>
            NotifFunc_HideClose?.Invoke() ?? eDllReturn.HDRLS_OK;

        /// <summary>
        /// Runs after the static field initialisers and before any member of the class is first
        /// used, so every sm_f delegate is already set when it is registered, and all ten callbacks
        /// are in place before any Message call can reach the editor.
        /// </summary>
        static HDRLightStudio5Connection()
        {
            Register(eDllMsg.HDRLS_NOTIF_ENVMAP_UPDATE, sm_fEnvmapUpdate);
            Register(eDllMsg.HDRLS_NOTIF_LIVEUPDATE_FILE, sm_fLiveUpdateFile);
            Register(eDllMsg.HDRLS_NOTIF_LIGHT_CREATED, sm_fLightCreated);
            Register(eDllMsg.HDRLS_NOTIF_LIGHT_DELETED, sm_fLightDeleted);
            Register(eDllMsg.HDRLS_NOTIF_LIGHT_TRANSFORMED, sm_fLightTransformed);
            Register(eDllMsg.HDRLS_NOTIF_LIGHT_PROPERTIES, sm_fLightProperties);
            Register(eDllMsg.HDRLS_NOTIF_LIGHT_LIVEUPDATE_FILE, sm_fLightLiveUpdateFile);
            Register(eDllMsg.HDRLS_NOTIF_LIGHT_PRODUCTION_RENDER_UPDATE, sm_fLightProductionRenderUpdate);
            Register(eDllMsg.HDRLS_NOTIF_LOAD_COMPLETE, sm_fLoadComplete);
            Register(eDllMsg.HDRLS_NOTIF_HIDE_CLOSE, sm_fHideClose);
        }

        /// <summary>
        /// Takes the Delegate base type so this one helper serves every callback type.
        /// </summary>
        private static void Register(eDllMsg eNotif, Delegate fCallback)
        {
            SetCallback(eNotif, Marshal.GetFunctionPointerForDelegate(fCallback));
        }

        /// <summary>
        /// Sends a message whose first data pointer is one string; the string is handed over
        /// through StringInterface.
        /// </summary>
        private static eDllReturn MessageString(eDllMsg eMsg, uint nValue, string str)
        {
            IntPtr pString;
            StringInterface.SetString(out pString, str);
            return Message(eMsg, nValue, pString, IntPtr.Zero);
        }

        /// <summary>
        /// Sends a message whose two data pointers are two strings.
        /// </summary>
        private static eDllReturn MessageStrings(eDllMsg eMsg, uint nValue, string str1, string str2)
        {
            IntPtr pString1, pString2;
            StringInterface.SetString(out pString1, str1);
            // The second string goes through SetString2 rather than SetString, so each of the two
            // pointers comes from its own setter.
            StringInterface.SetString2(out pString2, str2);
            return Message(eMsg, nValue, pString1, pString2);
        }

        /// <summary>
        /// Starts the editor for this connection: nVersion is the eHdrlsVersions value the
        /// connection speaks, strHost and strBuildDate identify the host and the connection's build.
        /// </summary>
        public static eDllReturn MessageINIT_EX(int nVersion, string strHost, string strBuildDate)
        {
            // The version travels in nValue and the two strings in the data pointers; the tests
            // pass 15 and read back version=15, and one past HDRLS_LIVE_CURRENT_VERSION answers
            // HDRLS_UNSUPPORTED_VERSION.
            return MessageStrings(eDllMsg.HDRLS_MSG_INIT, (uint)nVersion, strHost, strBuildDate);
        }

        /// <summary>
        /// Show, hide and exit carry no data; per the tests, hide and exit each raise
        /// NotifFunc_HideClose once during the call.
        /// </summary>
        public static eDllReturn MessageSHOW()
        {
            return Message(eDllMsg.HDRLS_MSG_SHOW, 0, IntPtr.Zero, IntPtr.Zero);
        }

        public static eDllReturn MessageHIDE()
        {
            return Message(eDllMsg.HDRLS_MSG_HIDE, 0, IntPtr.Zero, IntPtr.Zero);
        }

        public static eDllReturn MessageEXIT()
        {
            return Message(eDllMsg.HDRLS_MSG_EXIT, 0, IntPtr.Zero, IntPtr.Zero);
        }

        public static eDllReturn MessageSET_SETTINGS(string strSettingsXml)
        {
            return MessageString(eDllMsg.HDRLS_MSG_SET_SETTINGS, 0, strSettingsXml);
        }

        public static eDllReturn MessageSET_HOSTRENDERER(string strHostId, string strRendererId)
        {
            return MessageStrings(eDllMsg.HDRLS_MSG_SET_HOSTRENDERER, 0, strHostId, strRendererId);
        }

        public static eDllReturn MessageLOAD_PROJECT(string strProjectXml)
        {
            return MessageString(eDllMsg.HDRLS_MSG_LOAD_PROJECT, 0, strProjectXml);
        }

        /// <summary>
        /// Copies out the project text the editor hands back, then gives its memory back to the
        /// editor.
        /// </summary>
        public static eDllReturn MessageSAVE_PROJECT(out string strProjectXml)
        {
            IntPtr pProjectXml;
            eDllReturn eReturn = Message(eDllMsg.HDRLS_MSG_SAVE_PROJECT, 0, out pProjectXml, IntPtr.Zero);
            // Read before the return code is checked, so the out parameter is always assigned; a
            // zero pointer, as when the editor is not started, gives null.
            strProjectXml = Marshal.PtrToStringAnsi(pProjectXml);
            // The editor's memory is handed back only on success, by sending the same pointer with
            // HDRLS_MSG_FREE_HDRLS_ALLOCATED_MEMORY; the text was already copied on the line
            // above, so strProjectXml stays valid.
            if (eReturn == eDllReturn.HDRLS_OK)
                Message(eDllMsg.HDRLS_MSG_FREE_HDRLS_ALLOCATED_MEMORY, 0, pProjectXml, IntPtr.Zero);
            return eReturn;
        }

        /// <summary>
        /// Loads a scene file into the editor; bTemporary tells it the file is the host's temporary
        /// export. An empty path clears the loaded scene.
        /// </summary>
        public static eDllReturn MessageLOAD_SCENE(string strScenePath, bool bTemporary)
        {
            // bTemporary becomes nValue 1 or 0; in the tests a path that does not exist answers
            // HDRLS_FILE_NOT_FOUND.
            return MessageString(eDllMsg.HDRLS_MSG_LOAD_SCENE_FILE, bTemporary ? 1u : 0u, strScenePath);
        }

        public static eDllReturn MessageSELECT_SCENE_FILE_CAMERA(string strCameraName)
        {
            return MessageString(eDllMsg.HDRLS_MSG_SELECT_SCENE_FILE_CAMERA, 0, strCameraName);
        }

        public static eDllReturn MessageSET_PROXY_FORMAT(eProxyFormat eFormat)
        {
            // The enum's numeric value rides in nValue; HDRLS_PF_HDR is reported by the editor as
            // proxy=1.
            return Message(eDllMsg.HDRLS_MSG_SET_PROXY_FORMAT, (uint)eFormat, IntPtr.Zero, IntPtr.Zero);
        }

        public static eDllReturn MessageLIGHTPAINT(CHDRLSLightPaint lightPaint)
        {
            // lightPaint is this method's own copy, so the by-reference call never changes the
            // caller's struct.
            return Message(eDllMsg.HDRLS_MSG_LIGHTPAINT, 0, ref lightPaint, IntPtr.Zero);
        }
    }
}
