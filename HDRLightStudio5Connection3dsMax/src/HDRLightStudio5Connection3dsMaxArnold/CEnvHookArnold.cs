#region Imports

using Autodesk.Max;
using HDRLightStudio5;

#endregion

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxArnold
{
    /// <summary>
    /// Global environment texture hook for the Arnold renderer.
    /// </summary>
    
    public class CEnvHookArnoldStd : CEnvHookStandard
    {
        #region Constructor

        /// <summary>
        /// This constructor adds nothing, so all global behaviour and the validity rules come from
        /// CEnvHookStandard.
        /// </summary>
        public CEnvHookArnoldStd( HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
            : base( cHdrlsPlugin )
        {
        }

        #endregion

        /// <summary>
        /// Identifiers must differ between hooks, since each renderer registers its own global hook
        /// under this string.
        /// </summary>
        public override string UniqueIdentifier()
        {
            return "ArnoldGlobalEnvTexture";
        }
        public override string GetGuiDisplayName()
        {
            return "Arnold Global Environment Texture";
        }
    }



    /// <summary>
    /// Per-light environment texture hook for an Arnold Skydome light.
    /// </summary>
    
    public class CEnvHookArnold : CEnvHookNodeBased
    {
        #region Constructor

        /// <summary>
        /// iHookItem is the evaluated light object the parameters are read from. iGuiNode is the
        /// scene node it belongs to.
        /// </summary>
        public CEnvHookArnold( IObject iHookItem, IINode iGuiNode, HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
            : base( iHookItem, iGuiNode, cHdrlsPlugin )
        {
        }

        #endregion

        public override string ToString()
        {
            // The label reads the texmap at time 0, like the scan, and shows its name.
            ITexmap iTexmap = HookObject.GetParamBlock( CRendererArnold.ArnoldLightParamBlockID ).GetTexmap( CRendererArnold.ArnoldLightTexmapParamID, 0, 0 );
            if ( iTexmap == null )
            {
                return GetGuiDisplayName() + " - <NoTextureBound>";
            }
            return GetGuiDisplayName() + " - " + iTexmap.Name;
        }

        /// <summary>
        /// This repeats the scan's enabled, format and Bitmap checks, but not the shape check.
        /// strError names the first check that fails. When the parameter block is missing, the
        /// result is false and strError is left as passed in.
        /// </summary>
        public override bool HasValidTextureBound( ref string strError )
        {
            IIParamBlock2 iParamBlock = HookObject.GetParamBlock( CRendererArnold.ArnoldLightParamBlockID );
            if ( iParamBlock == null )
            {
                return false;
            }

            // Check if the light is set to Texmap:
            //
            int iEnabled = iParamBlock.GetInt( CRendererArnold.ArnoldLightTexmapEnabledParamID, 0, 0 );
            if ( iEnabled == 1 )
            {
                // Check the light is set to Lat/long:
                //
                int iFormat = iParamBlock.GetInt( CRendererArnold.ArnoldLightFormatParamID, 0, 0 );
                if ( iFormat == 2 )
                {
                    // Check if a valid BitmapTex is set:
                    //
                    ITexmap iTexmap = iParamBlock.GetTexmap( CRendererArnold.ArnoldLightTexmapParamID, 0, 0 );
                    if ( iTexmap != null && MatchClassID( iTexmap.ClassID, CRendererArnold.BitmapClassID ) )
                    {
                        // Texmap bound to the LAT/LONG Texmap input -- OK
                        return true;
                    }
                    else
                    {
                        // No valid Texmap bound to the light's LAT/LONG Texmap input -- Fail
                        strError = "The ArnoldLight has no valid Texmap";
                        return false;
                    }
                }
                else
                {
                    // Light is set to something other than LAT/LONG -- Fail
                    strError = "The ArnoldLight Format is not set to Lat/Long";
                    return false;
                }
            }
            else
            {
                // Light is set to something other than Texmap -- Fail
                strError = "The ArnoldLight is not set to use a Texmap";
                return false;
            }
        }
    }
}
