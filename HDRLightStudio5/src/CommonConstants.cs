using HDRLSC_delegate = System.IntPtr;
using HDRLSC_callback_delegate = System.IntPtr;
using HDRLSC_writepixel = System.IntPtr;
using HDRLSC_asset_array = System.IntPtr;
using size_t = System.UInt32;
using sizes_t = System.UInt64;
using uint32_t = System.UInt32;
using uint16_t = System.UInt16;
using uint8_t = System.Byte;
using UnicodeType = System.UInt16;

namespace HDRLightStudio5
{
    /// <summary>
    /// Connection version to use. This needs to be compatible with HDRLS API version.
    /// </summary>
    public enum eHdrlsVersions
    {
        /// <summary>
        /// Protocol values start at 7 and rise by one per release, so a numeric comparison orders
        /// versions from oldest to newest.
        /// </summary>
        HDRLS_LIVE_V3 = 7,
        HDRLS_LIVE_V4 = 8,
        HDRLS_LIVE_V4_2 = 9,
        HDRLS_LIVE_V4_3 = 10,
        HDRLS_LIVE_V5 = 11,
        HDRLS_LIVE_V5_2 = 12,
        HDRLS_LIVE_V5_3 = 13,
        HDRLS_LIVE_V5_3_5 = 14,
        HDRLS_LIVE_V5_4 = 15,

        /// <summary>
        /// Alias for the newest protocol value; it moves when a later version is added, so code
        /// that stores or sends a fixed version should name the specific member instead.
        /// </summary>
        HDRLS_LIVE_CURRENT_VERSION = HDRLS_LIVE_V5_4
    };

    /// <summary>
    /// HDR Light Studio ruturn values/error codes
    /// </summary>
    public enum eDllReturn
	    {
            HDRLS_OK = 0x00000000,						/* return values can be combined with HDRLSK_ERRORBIT for errors */
            HDRLS_FAILED = 0x10000000,
            /// <summary>
            /// Although it carries the error bit, callers may treat this as a recoverable state
            /// instead of a failure.
            /// </summary>
            HDRLS_NOT_INTIALISED = 0x10000001,			/* not really an error, as the render plugin has nothing to interact with HDRLS yet */
            HDRLS_NO_INTERFACE = 0x10000002,
            HDRLS_PARAM_ERROR = 0x10000003,
            HDRLS_STRING_TOO_LONG = 0x10000004,
            HDRLS_BUFFER_TOO_SHORT = 0x10000005,
            HDRLS_UNSUPPORTED_VERSION = 0x10000006,
            HDRLS_OUTOFMEMORY = 0x10000007,
            HDRLS_UNKNOWN_MESSAGE = 0x10000008,
            HDRLS_CRITICAL_INTERNAL_ERR = 0x10000009,
            HDRLS_BAD_SETTINGS = 0x1000000A,
            HDRLS_CANNOT_DO_FUNCTION_NOW = 0x1000000B,
            HDRLS_UNLICENSED = 0x1000000C,
            HDRLS_FILE_NOT_FOUND = 0x1000000D,
            HDRLS_INVALID_FILE_FORMAT = 0x1000000E,
            HDRLS_COMMS_TIMEOUT = 0x1000000F,
            HDRLS_INVALID_PROJECT_ASSET = 0x10000010,
            HDRLS_FAILED_TO_LOAD_ASSET = 0x10000011,
            HDRLS_NO_NODE_SELECTED = 0x10000012,
            HDRLS_NO_COMMS = 0x10000013,
            HDRLS_BAD_COMMS_REPLY = 0x10000014,
            HDRLS_COMMS_ERROR = 0x10000015,
            HDRLS_CANNOT_START_PROCESS = 0x10000016,
            HDRLS_ALREADY_INITIALISED = 0x10000017,
            HDRLS_UNKNOWN_HOSTRENDERER = 0x10000018,
            HDRLS_PROCESS_NOT_RUNNING = 0x10000019,
            /// <summary>
            /// Numbering jumps from 0x19 to 0x20 here, so 0x1000001A through 0x1000001F are
            /// unassigned and should not be treated as known codes.
            /// </summary>
            HDRLS_UNKNOWN_CAMERA = 0x10000020,
            HDRLS_INTERNAL_EXT_MEM_ERR = 0x10000021,
            HDRLS_ANOTHER_HOST_CONNECTION_DETECTED = 0x10000022,
            HDRLS_CANNOT_FIND_PROCESS = 0x10000023,
            /// <summary>
            /// Every error code has bit 0x10000000 set, so testing (code &amp; HDRLS_ERRORBIT) != 0
            /// separates failures from HDRLS_OK. This entry works out to 0x100000FF.
            /// </summary>
            HDRLS_UNKNOWN_ERROR = HDRLS_ERRORBIT | 0xFF,
            /// <summary>
            /// Declared last, yet the line above can still use it because C# resolves enum members
            /// regardless of order. Its value equals HDRLS_FAILED, so a name lookup on 0x10000000
            /// may return either member.
            /// </summary>
            HDRLS_ERRORBIT = 0x10000000

        };

    /// <summary>
    /// Light falloff functions
    /// </summary>
    public enum eHDRLSLightFalloff {
	    HDRLS_LF_CONSTANT = 0,		// Light falloff is constant, and independent of distance from area light
	    HDRLS_LF_QUADRATIC			// Light falloff decreases as 1/d^2, giving realistic area light behaviour
    };

    /// <summary>
    /// Rendered image data formats
    /// </summary>
    public enum eHDRLSLightImageDataFormat
	    {
            HDRLS_LIDF_PREMULT_RGB = 0,						/* 3-channel 3xfloat32, pixel order R1, G1, B1, R2, G2.... */
            /// <summary>
            /// The channel order here is A before RGB, so a reader must not assume RGBA memory
            /// order despite the name.
            /// </summary>
            HDRLS_LIDF_RGBA,								/* 4-channel 4xfloat32, pixel order A1, R1, G1, B1, A2.... */
            HDRLS_LIDF_RGB_AAA_PAIR,						/* 3-channel RGB, with separate Alpha, A1, A1, A1, A2, A2, A2. 
                                                               Suitable for TIFF pairs eg test.rgb.tiff, test.a.tiff */
            HDRLS_LIDF_PREMULT_RGB_AAA_PAIR,				/* 3-channel pre-mult RGB, with separate Alpha, A1, A1, A1, A2, A2, A2.
                                                               Suitable for TIFF pairs eg test.prgb.tiff, test.a.tiff */
            HDRLS_LIDF_RGB_8BIT_AAA_TIFF_PAIR,				/* 3-channel 3x8bit, pixel order R1, G1, B1, R2, G2, packed in UInt32's.
                                                               Suitable for accessing 8bit TIFF images (eg test.rgb.tiff) directly.*/
            HDRLS_LIDF_PREMULT_RGBA,						/* 4-channel 4xfloat32 pre-mult and inverted, pixel order A1, R1, G1, B1, A2.... */
            HDRLS_LIDF_PREMULT_RGB_8BIT_AAA_TIFF_PAIR,		/* 3-channel 3x8bit pre-mult RGB and alpha values, pixel order R1, G1, B1, R2, G2..., packed in UInt32's.
                                                               Suitable for accessing 8bit TIFF images (eg test.prgb.tiff) directly.*/

        };

    /// <summary>
    /// Render paint operation
    /// </summary>
    public enum eHDRLSLightPaintOperation {
	    HDRLS_LPO_REFLECTION = 0x00,
	    HDRLS_LPO_ILLUMINATION = 0x01,
	    HDRLS_LPO_RIM = 0x02
    };

    /// <summary>
    /// Area light type
    /// </summary>
    public enum eHDRLSLightType {
	    HDRLS_LT_AREA = 0x00
    };

    /// <summary>
    /// Raw image format
    /// </summary>
    public enum eRawFormat {
	    HDRLS_RAWFORMAT_F32_RGBA = 0
    };

    /// <summary>
    /// New project options
    /// </summary>
    public enum eNewProjectOptions {
	    HDRLS_NPO_CLEAR = 0,
	    HDRLS_NPO_GRADIENT,
	    HDRLS_NPO_IMAGE
    };

    /// <summary>
    /// Proxy image format
    /// </summary>
    public enum eProxyFormat {
	    HDRLS_PF_EXR = 0,
	    HDRLS_PF_HDR,
	    HDRLS_PF_RENDERMAN,
	    HDRLS_PF_TX
    };


    /// <summary>
    /// Thumbnail type for retrieval
    /// </summary>
    public enum eHDRLSThumbnailType {
	    HDRLS_TT_ENVIRONMENT = 0,		// Returns environment thumbnail
	    HDRLS_TT_AREALIGHT				// Returns area light thumbnail, for requested area light id
    };

    /// <summary>
    /// Max characters
    /// </summary>
    public enum eHdrlsMaximums {
	    /// <summary>
	    /// 260 matches the classic Windows MAX_PATH limit, so buffers sized from this constant
	    /// cannot hold longer paths.
	    /// </summary>
	    HDRLS_MAX_FILENAME_LEN = 260,
	    /// <summary>
	    /// Names longer than this are expected to produce HDRLS_STRING_TOO_LONG.
	    /// </summary>
	    HDRLS_MAX_NAME_LEN = 32,                /**< Max Length for a node/layer name */

    };

}
