namespace HDRLightStudio5
{
    using System;
    using System.Windows;
    using System.Runtime.InteropServices;

    #region Structs

    /// <summary>
    /// Two 32-bit floats in declaration order, 8 bytes in all. The structs here carry no
    /// StructLayout attribute, so they get C#'s default sequential layout, and field order must
    /// match the native record.
    /// </summary>
    public struct CHDRLSVec2f
    {
        [MarshalAs(UnmanagedType.R4)]
        public float X;

        [MarshalAs(UnmanagedType.R4)]
        public float Y;
    }

    /// <summary>
    /// Three floats, 12 bytes, with no padding because every field is 4-byte aligned.
    /// </summary>
    public struct CHDRLSVec3f
    {
        [MarshalAs(UnmanagedType.R4)]
        public float X;

        [MarshalAs(UnmanagedType.R4)]
        public float Y;

        [MarshalAs(UnmanagedType.R4)]
        public float Z;
    }

    /// <summary>
    /// Nested structs are marshaled inline by value, so this record is 12 + 8 + 12 = 32 bytes, with
    /// WorldPos first, then Size, then Rotation. Reordering the fields would shift every offset the
    /// native side reads.
    /// </summary>
    public struct CHDRLSLightTransform
    {
        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSVec3f WorldPos;

        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSVec2f Size;

        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSVec3f Rotation;
    }

    /// <summary>
    /// Marshaled size is 4 + 1 + 1 + 2 bytes padding + 4 + 32 = 44, because default packing aligns
    /// eLightFalloff to a 4-byte boundary after the two one-byte bools.
    /// </summary>
    public struct CHDRLSLightParameters
    {
        /// eHDRLSLightType
        [MarshalAs(UnmanagedType.U4)]
        public eHDRLSLightType eLightType;

        /// <summary>
        /// I1 makes this a single byte holding zero or non-zero rather than the default four-byte
        /// Win32 BOOL, so the native field must be one byte wide.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool Active;

        [MarshalAs(UnmanagedType.I1)]
        public bool VisibleToCamera;

        /// eHDRLSLightFalloff
        [MarshalAs(UnmanagedType.U4)]
        public eHDRLSLightFalloff eLightFalloff;

        /// <summary>
        /// ByValTStr with the default Ansi character set embeds a fixed 32-byte buffer. The
        /// terminator takes one byte, so at most 31 characters survive, and the marshaler truncates
        /// longer names.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Name;
    }

    /// <summary>
    /// A full snapshot of a new light: its ID, then the transform and parameters copied inline. It
    /// holds the fields of CHDRLSLightTransformed and CHDRLSLightProperties with the ID stored
    /// once.
    /// </summary>
    public struct CHDRLSLightCreated
    {
        /// unsigned int
        [MarshalAs(UnmanagedType.U4)]
        public uint ID;

        /// CHDRLSLightTransform
        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSLightTransform Transform;

        /// CHDRLSLightParameters
        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSLightParameters Parameters;
    }

    /// <summary>
    /// Only the ID travels on deletion, so a receiver has to look up any other data for the light
    /// by that ID.
    /// </summary>
    public struct CHDRLSLightDeleted
    {
        /// unsigned int
        [MarshalAs(UnmanagedType.U4)]
        public uint ID;
    }

    /// CHDRLSLightLiveUpdateRaw
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct CHDRLSLightLiveUpdateRawInternal
    {
        /// unsigned int
        [MarshalAs(UnmanagedType.U4)]
        public uint ID;

        /// float*
        [MarshalAs(UnmanagedType.SysInt)]
        internal System.IntPtr pImageData;

        /// unsigned int
        [MarshalAs(UnmanagedType.U4)]
        public uint Width;

        /// unsigned int
        [MarshalAs(UnmanagedType.U4)]
        public uint Height;
    }

    /// <summary>
    /// Shared by NotifFunc_Light_LiveUpdate_File and NotifFunc_Light_ProductionRenderUpdate, so the
    /// two notifications differ only in which callback receives this record.
    /// </summary>
    public struct CHDRLSLightUpdateFiles
    {
        /// unsigned int
        [MarshalAs(UnmanagedType.U4)]
        public uint ID;

        /// eHDRLSLightImageDataFormat
        [MarshalAs(UnmanagedType.U4)]
        public eHDRLSLightImageDataFormat eLightImageDataFormat;

        /// <summary>
        /// 260-byte inline ANSI path buffer. A path longer than 259 characters is cut short when
        /// marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Filename1;

        /// <summary>
        /// Has its own 260-byte buffer, separate from Filename1, so one record carries two paths
        /// for a single light ID.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Filename2;
    }

    /// <summary>
    /// Pairs an ID with parameters only; no transform is included.
    /// </summary>
    public struct CHDRLSLightProperties
    {
        /// unsigned int
        [MarshalAs(UnmanagedType.U4)]
        public uint ID;

        /// CHDRLSLightParameters
        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSLightParameters Parameters;
    }

    /// <summary>
    /// Counterpart of CHDRLSLightProperties, holding an ID plus a transform only: 4 + 32 = 36
    /// bytes.
    /// </summary>
    public struct CHDRLSLightTransformed
    {
        /// unsigned int
        [MarshalAs(UnmanagedType.U4)]
        public uint ID;

        /// CHDRLSLightTransform
        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSLightTransform Transform;
    }

    /// <summary>
    /// The operation enum comes first, then the position in both UV and world space, then the
    /// camera position: 4 + 8 + 12 + 12 = 36 bytes.
    /// </summary>
    public struct CHDRLSLightPaint
    {
        /// eHDRLSLightPaintOperation->eHDRLSLightPaintOperation
        [MarshalAs(UnmanagedType.U4)]
        public eHDRLSLightPaintOperation eLPOperation;

        /// CHDRLSVec2f
        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSVec2f UVPos;

        /// CHDRLSVec3f
        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSVec3f WorldPos;

        /// CHDRLSVec3f
        [MarshalAs(UnmanagedType.Struct)]
        public CHDRLSVec3f CameraPos;
    }

    /// <summary>
    /// eThumbnailType and LightID precede a 260-byte ANSI path, giving 268 bytes.
    /// </summary>
    public struct CHDRLSThumbnail
    {
        /// eHDRLSThumbnailType
        [MarshalAs(UnmanagedType.U4)]
        public eHDRLSThumbnailType eThumbnailType;

        /// unsigned int
        [MarshalAs(UnmanagedType.U4)]
        public uint LightID;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Filename;
    }

    #endregion

    #region Functions
    /// Return Type: eDllReturn
    ///nWidth: unsigned int
    ///nHeight: unsigned int
    ///eFormat: eRawFormat
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_InitRawFormat(uint nWidth, uint nHeight, eRawFormat eFormat);

    /// Return Type: eDllReturn
    ///pImageData: float*
    ///nWidth: unsigned int
    ///nHeight: unsigned int
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_LiveUpdateRaw
    (System.IntPtr pImageData, uint nWidth, uint nHeight);

    /// Return Type: eDllReturn
    ///lightLiveUpdateRaw: CHDRLSLightLiveUpdateRaw*
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_Light_LiveUpdateRaw(System.IntPtr lightLiveUpdateRaw);

    /// Return Type: eDllReturn
    ///lightCreated: CHDRLSLightCreated
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_Light_Created(System.IntPtr lightCreated);

    /// Return Type: eDllReturn
    ///lightTransformed: CHDRLSLightTransformed
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_Light_Transformed(System.IntPtr lightTransformed);

    /// Return Type: eDllReturn
    ///lightProperties: CHDRLSLightProperties
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_Light_Properties(System.IntPtr lightProperties);

    /// Return Type: eDllReturn
    ///lightLiveUpdateFile: CHDRLSLightLiveUpdateFile
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_Light_LiveUpdateFile(System.IntPtr lightLiveUpdateFile);

    /// Return Type: eDllReturn
    ///lightProductionRenderUpdate: CHDRLSLightProductionRenderUpdate
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_Light_ProductionRenderUpdate(System.IntPtr lightProductionRenderUpdate);

    /// Return Type: eDllReturn
    ///lightDeleted: CHDRLSLightDeleted
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_Light_Deleted(System.IntPtr lightDeleted);


    /// Return Type: eDllReturn
    ///stringPointer: LPCSTR->char*
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_LiveUpdateFile
    (
        System.IntPtr stringPointer
    );

    /// Return Type: eDllReturn
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_HideClose();


    /// Return Type: eDllReturn
    ///stringPointer: LPCSTR->char*
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_EnvmapUpdate
    (
        System.IntPtr stringPointer
    );

    /// Return Type: eDllReturn
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_LoadComplete();

    /// Return Type: eDllReturn
    ///thumbnail: CHDRLSThumbnail
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    delegate eDllReturn HDRLS_NotifFunc_Thumbnail(System.IntPtr thumbnail);

    #endregion

    #region Public Callback Functions

    /// Return Type: eDllReturn
    ///nWidth: unsigned int
    ///nHeight: unsigned int
    ///eFormat: eRawFormat
    public delegate eDllReturn NotifFunc_InitRawFormat(uint nWidth, uint nHeight, eRawFormat eFormat);

    /// Return Type: eDllReturn
    public delegate eDllReturn NotifFunc_LiveUpdateRaw
    (float[] pImageData, uint nWidth, uint nHeight);

    /// Return Type: eDllReturn
    ///lightLiveUpdateRaw: CHDRLSLightLiveUpdateRaw
    public delegate eDllReturn NotifFunc_Light_LiveUpdate_Raw(CHDRLSLightLiveUpdateRaw lightLiveUpdateRaw);

    /// Return Type: eDllReturn
    ///lightCreated: CHDRLSLightCreated
    public delegate eDllReturn NotifFunc_Light_Created(CHDRLSLightCreated lightCreated);

    /// Return Type: eDllReturn
    ///lightTransformed: CHDRLSLightTransformed
    public delegate eDllReturn NotifFunc_Light_Transformed(CHDRLSLightTransformed lightTransformed);

    /// Return Type: eDllReturn
    ///lightProperties: CHDRLSLightProperties
    public delegate eDllReturn NotifFunc_Light_Properties(CHDRLSLightProperties lightProperties);

    /// Return Type: eDllReturn
    ///lightLiveUpdateFile: CHDRLSLightLiveUpdateFile
    public delegate eDllReturn NotifFunc_Light_LiveUpdate_File(CHDRLSLightUpdateFiles lightLiveUpdateFile);

    /// Return Type: eDllReturn
    ///lightProductionRenderUpdate: CHDRLSLightProductionRenderUpdate
    public delegate eDllReturn NotifFunc_Light_ProductionRenderUpdate(CHDRLSLightUpdateFiles lightProductionRenderUpdate);

    /// Return Type: eDllReturn
    ///lightDeleted: CHDRLSLightDeleted
    public delegate eDllReturn NotifFunc_Light_Deleted(CHDRLSLightDeleted lightDeleted);

    /// Return Type: eDllReturn
    ///rstrFilename: LPCSTR->char*
    public delegate eDllReturn NotifFunc_LiveUpdateFile
    (
        string rstrFilename
    );

    /// Return Type: eDllReturn
    public delegate eDllReturn NotifFunc_HideClose();

    /// Return Type: eDllReturn
    ///rstrFilename: LPCSTR->char*
    public delegate eDllReturn NotifFunc_EnvmapUpdate
    (
        string rstrFilename
    );

    /// <summary>
    /// Carries no data, so the returned eDllReturn is the callback's whole answer.
    /// </summary>
    public delegate eDllReturn NotifFunc_LoadComplete();

    /// Return Type: eDllReturn
    ///thumbnail: CHDRLSThumbnail
    public delegate eDllReturn NotifFunc_Thumbnail(CHDRLSThumbnail thumbnail);

    #endregion

    /// <summary>
    /// Members are grouped by their high byte, as the hex comments show: 0x1xx, 0x2xx, 0x3xx, 0x4xx
    /// and 0x5xx. Several numbers appear twice, once under a message name and once under a
    /// notification name (770 to 773 and 1281 to 1287). Casting such a number back to eDllMsg and
    /// calling ToString may therefore return either name, and a switch cannot list both names of
    /// one value as separate cases.
    /// </summary>
    public enum eDllMsg
    {
        /// <summary>
        /// Values 256 to 267 carry no hex comment, and 261 is not assigned in this range.
        /// </summary>
        HDRLS_MSG_INIT = 256,
        HDRLS_MSG_SET_SETTINGS = 257,
        HDRLS_MSG_ISRUNNING = 258,
        HDRLS_MSG_SHOW = 259,
        HDRLS_MSG_HIDE = 260,
        HDRLS_MSG_LOAD_PROJECT = 262,
        HDRLS_MSG_SAVE_PROJECT = 263,
        HDRLS_MSG_ENABLE = 264,
        HDRLS_MSG_DISABLE = 265,
        HDRLS_MSG_EXIT = 266,
        HDRLS_MSG_FORCE_RENDER = 267,
        /// <summary>
        /// The 0x3xx group mixes messages and notifications: 769 to 776 here overlap with 768 to
        /// 773 further down.
        /// </summary>
        HDRLS_MSG_UPDATE_BACKGROUND = 769,  // 0x00000301
        HDRLS_MSG_POSITION_NODE = 770,  // 0x00000302
        HDRLS_MSG_SELECT_NODE = 771,  // 0x00000303
        HDRLS_MSG_SET_HOSTRENDERER = 772,  // 0x00000304
        HDRLS_MSG_GET_HOSTRENDERERS = 773,  // 0x00000305
        HDRLS_MSG_SET_HOSTRENDERER_TRANSFORM = 774,  // 0x00000306
        HDRLS_MSG_IS_VISIBLE = 775,  // 0x00000307
        HDRLS_MSG_TOGGLE_LIGHTPAINT = 776,  // 0x00000308
        /// <summary>
        /// The 0x4xx group holds three messages, 1024 to 1026.
        /// </summary>
        HDRLS_MSG_FREE_HDRLS_ALLOCATED_MEMORY = 1024,  // 0x00000400
        HDRLS_MSG_LOAD_SCENE_FILE = 1025,  // 0x00000401
        HDRLS_MSG_SHOW_RENDER_DIALOG = 1026,  // 0x00000402
        HDRLS_MSG_GET_CURRENT_NODE_POSITION = 1281,  // 0x00000501
        HDRLS_MSG_GET_HOSTRENDERER_SETTINGS = 1282,  // 0x00000502
        HDRLS_MSG_SELECT_SCENE_FILE_CAMERA = 1283,  // 0x00000503
        HDRLS_MSG_SET_SCENE_FILE_ZUP = 1284,  // 0x00000504
        HDRLS_MSG_SET_PROXY_FORMAT = 1285,  // 0x00000505
        HDRLS_MSG_NEW_PROJECT = 1286,  // 0x00000506
        HDRLS_MSG_LIGHTPAINT = 1287,  // 0x00000507
        /// <summary>
        /// Request values 512 and 513 sit below the 0x3xx group although they are listed after it.
        /// Declaration order does not affect the numbers because every member is explicitly
        /// assigned.
        /// </summary>
        HDRLS_REQ_INFO_VERSION = 512,  // 0x00000200
        HDRLS_REQ_INFO_HOST = 513,  // 0x00000201
        HDRLS_NOTIF_INIT_RAW_FORMAT = 768,  // 0x00000300
        /// <summary>
        /// Same value as HDRLS_MSG_POSITION_NODE.
        /// </summary>
        HDRLS_NOTIF_LIVEUPDATE_RAW = 770,  // 0x00000302
        HDRLS_NOTIF_LIVEUPDATE_FILE = 771,  // 0x00000303
        HDRLS_NOTIF_ENVMAP_UPDATE = 772,  // 0x00000304
        HDRLS_NOTIF_CURRENT_NODE_MOVED = 773,  // 0x00000305
        /// <summary>
        /// The 0x5xx notifications run from 1280 to 1289, and 1281 to 1287 equal the 0x5xx message
        /// values above.
        /// </summary>
        HDRLS_NOTIF_HIDE_CLOSE = 1280,  // 0x00000500
        HDRLS_NOTIF_LIGHT_CREATED = 1281,  // 0x00000501
        HDRLS_NOTIF_LIGHT_DELETED = 1282,  // 0x00000502
        HDRLS_NOTIF_LIGHT_TRANSFORMED = 1283,  // 0x00000503
        HDRLS_NOTIF_LIGHT_PROPERTIES = 1284,  // 0x00000504
        HDRLS_NOTIF_LIGHT_LIVEUPDATE_RAW = 1285,  // 0x00000505
        HDRLS_NOTIF_LIGHT_LIVEUPDATE_FILE = 1286,  // 0x00000506
        HDRLS_NOTIF_LIGHT_PRODUCTION_RENDER_UPDATE = 1287,  // 0x00000507        
        HDRLS_NOTIF_LOAD_COMPLETE = 1288,  // 0x00000508
        /// <summary>
        /// Highest value in the enum, well within the 32-bit int that is the enum's default
        /// underlying type.
        /// </summary>
        HDRLS_NOTIF_THUMBNAIL = 1289,  // 0x00000509
    }
}
