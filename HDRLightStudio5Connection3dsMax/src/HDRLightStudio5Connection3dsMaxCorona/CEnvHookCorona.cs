/*
 * Provides two Corona environment hooks. CEnvHookCoronaStd checks the scene's global environment
 * map through the 3ds Max interface; it accepts a Corona bitmap outright and otherwise defers to
 * the standard check. CEnvHookCorona instead reaches the current renderer's bg_texmap property
 * through MAXScript commands run by the plugin, validating it in HasValidTextureBound and
 * rewriting its filename in UpdateTexture. Both classes keep the Corona bitmap class ID in statics
 * that each constructor overwrites with the same value.
 */
#region Imports

using Autodesk.Max;
using HDRLightStudio5;

#endregion

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxCorona
{
    /// <summary>
    /// Global environment texture hook for the Corona renderer.
    /// </summary>
    
    public class CEnvHookCoronaStd : CEnvHookStandard
    {
        protected static IClass_ID sm_CoronaBitmapClassID;

        public CEnvHookCoronaStd( HDRLightStudioConnection3dsMaxPlugin plugin )
            : base( plugin )
        {
            sm_CoronaBitmapClassID = plugin.I3dsMaxGlobal.Class_ID.Create( 0xABBA5784, 0x65484244 );
        }

        public override string UniqueIdentifier()
        {
            return "CoronaGlobalEnvTexture";
        }
        public override string GetGuiDisplayName()
        {
            return "Corona Global Environment Texture";
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each leaving its own message in
        /// strError: the environment must be enabled, the map must be non-null, and it must then be
        /// either a Corona bitmap or whatever CEnvHookStandard accepts.
        /// </summary>
        public override bool HasValidTextureBound( ref string strError )
        {
            if ( !Plugin.I3dsMaxInterface.UseEnvironmentMap )
            {
                strError = "The global Scene Environment is not currently set to be used.";
                return false;
            }

            ITexmap iTexmap = Plugin.I3dsMaxInterface.EnvironmentMap;
            if ( iTexmap == null )
            {
                strError = "The global Scene Environment Map is NULL (or not a Texture Environment as expected)";
                return false;
            }

            // Check this is a Corona bitmap
            //
            if ( MatchClassID( iTexmap.ClassID, sm_CoronaBitmapClassID ) )
                return true;

            // Default baseclass requirement is a an Envtexture
            return base.HasValidTextureBound( ref strError );
        }
    }

    /// <summary>
    /// Environment texture hook for the Corona renderer's own background texmap.
    /// </summary>
    
    public class CEnvHookCorona : CEnvHookBase
    {
        /// <summary>
        /// Statics shared across instances and rewritten by every constructor with the same two
        /// class IDs; HasValidTextureBound accepts a texmap matching either one.
        /// </summary>
        protected static IClass_ID sm_EnvTextureClassId;
        protected static IClass_ID sm_CoronaBitmapClassID;

        public CEnvHookCorona( HDRLightStudioConnection3dsMaxPlugin plugin )
            : base( plugin )
        {
            sm_EnvTextureClassId = plugin.I3dsMaxGlobal.Class_ID.Create( 576, 0 );
            sm_CoronaBitmapClassID = plugin.I3dsMaxGlobal.Class_ID.Create( 0xABBA5784, 0x65484244 );
        }

        public override string ToString()
        {
            ITexmap iTexmap = null;
            // A failed MAXScript call and a null result both give the same no-texture label.
            if ( !Plugin.ExecuteTexMapMaxScriptCommand( "renderers.current.bg_texmap", ref iTexmap ) )
            {
                return "Corona Environment - <NoTextureBound>";
            }
            if ( iTexmap == null )
            {
                return "Corona Environment - <NoTextureBound>";
            }
            return "Corona Environment - " + iTexmap.Name;
        }

        public override string UniqueIdentifier()
        {
            return "CoronaEnvTexture";
        }

        public override string GetGuiDisplayName()
        {
            return "Corona Environment Texture";
        }

        public override bool HasValidTextureBound( ref string strError )
        {
            // returns false if this is not a Corona renderer
            bool bCoronaRenderer = false;
            // The isProperty test asks whether the current renderer exposes bg_texmap; a failed
            // command and a false answer produce the same message.
            if ( !Plugin.ExecuteBooleanMaxScriptCommand( "isProperty renderers.current #bg_texmap", ref bCoronaRenderer ) )
            {
                strError = "Corona is not set to use Corona Environment Texture";
                return false;
            }
            if ( !bCoronaRenderer )
            {
                strError = "Corona is not set to use Corona Environment Texture";
                return false;
            }

            // gets the bitmap used
            //
            ITexmap iTexmap = null;
            // Only reached when the property exists; the texmap must then be non-null and match
            // one of the two stored class IDs.
            if ( !Plugin.ExecuteTexMapMaxScriptCommand( "renderers.current.bg_texmap", ref iTexmap ) )
            {
                strError = "Internal error checking the Corona Environment Texture";
                return false;
            }
            if ( iTexmap == null )
            {
                strError = "Corona Environment Texture is not valid";
                return false;
            }
            bool bValidBitmap = MatchClassID( iTexmap.ClassID, sm_CoronaBitmapClassID )
                || MatchClassID( iTexmap.ClassID, sm_EnvTextureClassId );
            if ( !bValidBitmap )
            {
                strError = "Corona Environment Texture is not a CoronaBitmap or standard Bitmap";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the filename through a MAXScript assignment to the current renderer's bg_texmap
        /// and then forces a complete redraw of the interface.
        /// </summary>
        public void UpdateTexture( string strFilename )
        {
            // Execute MAXScript command similar to this:
            // renderers.current.bg_texmap.filename = "C:/New_Stuff/verify_rendered_shiny/qts-0.18_zcorrected.hdr";
            // Note that the filepath must be enclosed in quote-marks and 
            // the windows-style backslash '\' are not displayed correctly by MAXScript
            // You must translate them into the UNIX forwardslash '/' 
            ITexmap iTexmap = null;
            // Builds the quoted MAXScript string literal: backslashes become forward slashes and
            // any double quote is escaped, so C:\maps\sky.hdr becomes "C:/maps/sky.hdr".
            string strScriptedCmd = "\"" + strFilename.Replace( '\\', '/' ).Replace( "\"", "\\\"" ) + "\"";
            string strMaxScriptCmd = "renderers.current.bg_texmap.filename = " + strScriptedCmd;
            Plugin.ExecuteTexMapMaxScriptCommand( strMaxScriptCmd, ref iTexmap );

            // Notify the Interface that we've altered some visuals and need a redraw:
            Plugin.I3dsMaxInterface.ForceCompleteRedraw( true );
        }
    }
}
