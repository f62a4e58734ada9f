/*
 * Hooks the scene-wide 3ds Max environment map. It reports the map's name, and it checks that a
 * map is set, that it matches the bitmap class ID kept in sm_EnvTextureClassId and that it is
 * enabled. It returns the map as a bitmap texture and retargets its file through a MaxScript
 * command. HasValidTextureBound is the gate that GetValidEnvironmentMap calls before it reads the
 * map.
 */
using System;

using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax
{
    public abstract class CEnvHookStandard : CEnvHookBase
    {
        public CEnvHookStandard(HDRLightStudioConnection3dsMaxPlugin plugin) : base(plugin)
        {
            // Stored in a static field, so all instances share the value set by the most recent
            // construction.
            sm_EnvTextureClassId = plugin.I3dsMaxGlobal.Class_ID.Create(0x240, 0x0);
        }

        public override string ToString()
        {
            ITexmap iScenEnvMap = this.Plugin.I3dsMaxInterface.EnvironmentMap;

            if (iScenEnvMap == null)
                return "Scene Environment - <NoTextureBound>";

            if (this.Plugin.I3dsMaxInterface.UseEnvironmentMap == false)
                return "Scene Environment - Texture not set to be used";

            return "Scene Environment - " + iScenEnvMap.Name;
        }

        /// <summary>
        /// Checks in order that a map is set, that its class matches sm_EnvTextureClassId and that
        /// it is enabled; strError describes the first failure. The last check sets strError and
        /// returns the enabled flag directly.
        /// </summary>
        public override bool HasValidTextureBound( ref string strError )
        {
            ITexmap iScenEnvMap = this.Plugin.I3dsMaxInterface.EnvironmentMap;
            if (iScenEnvMap == null)
            {
                strError = "The global Scene Environment Map is NULL.";
                return false;
            }

            if ( !MatchClassID( iScenEnvMap.ClassID, sm_EnvTextureClassId ) )
            {
                strError = "The global Scene Environment Map is not a Bitmap texture.";
                return false;
            }

            if (!this.Plugin.I3dsMaxInterface.UseEnvironmentMap)
                strError = "The global Scene Environment Map is not currently enabled.";
            return this.Plugin.I3dsMaxInterface.UseEnvironmentMap;
        }

        public virtual IBitmapTex GetValidEnvironmentMap( ref string strError )
        {
            if (!HasValidTextureBound(ref strError))
                return null;

            if (this.Plugin.I3dsMaxInterface.UseEnvironmentMap)
            {
                IISubMap iMap = this.Plugin.I3dsMaxInterface.EnvironmentMap;
                return iMap.RefTarget as IBitmapTex;
            }

            strError = "The global Scene Environment Map is not currently enabled.";
            return null;
        }

        /// <summary>
        /// Example: C:\maps\sky.hdr becomes the command environmentMap.filename =
        /// "C:/maps/sky.hdr"; the viewports are then fully redrawn.
        /// </summary>
        public virtual void UpdateTexture( string strFilename )
        {
            string strAppString = "\"" + strFilename.Replace('\\', '/') + "\"";
            string strMaxScriptCommand = "environmentMap.filename = " + strAppString;
            string strResult    = "";

            this.Plugin.ExecuteStringMaxScriptCommand(strMaxScriptCommand, ref strResult);

            Plugin.I3dsMaxInterface.ForceCompleteRedraw(true);
        }

        protected static IClass_ID sm_EnvTextureClassId; //!< The class id of a bitmap texture.
    }
}
