/*
 * Binds HDR Light Studio to the 3ds Max global environment map for Octane, which must be an Octane
 * texture environment whose first sub-texmap is an Octane image texture. The constructor sets the
 * two class IDs that HasValidTextureBound compares against. GetValidEnvironmentMap runs that check
 * first, and UpdateTexture pushes a new image file into the environment through MaxScript.
 */
using System;

using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxOctane
{
    public class CEnvHookOctaneStd:CEnvHookStandard
    {
        protected static IClass_ID sm_OctaneImageTextureClassId;

        //----------------------------------------------------------------------

        public CEnvHookOctaneStd(HDRLightStudioConnection3dsMaxPlugin plugin)
            :
            base(plugin)
        {
            // sm_EnvTextureClassId is a static of the base class, so this assignment changes the
            // value every CEnvHookStandard-derived hook reads, and the last constructor to run
            // sets it.
            CEnvHookStandard.sm_EnvTextureClassId = plugin.I3dsMaxGlobal.Class_ID.Create(1197826109, 1274825817);
            CEnvHookOctaneStd.sm_OctaneImageTextureClassId = plugin.I3dsMaxGlobal.Class_ID.Create(1865767904, 1645758520);
        }

        //----------------------------------------------------------------------

        public override string UniqueIdentifier()
        {
            return "OctaneGlobalEnvTexture";
        }

        //----------------------------------------------------------------------

        public override string GetGuiDisplayName()
        {
            return "Octane Environment Texture";
        }


        //----------------------------------------------------------------------

        public override string ToString()
        {
            // The null map is tested before the use flag, so an unset map always reads as
            // <NoTextureBound>.
            ITexmap iEnvmap = Plugin.I3dsMaxInterface.EnvironmentMap;

            if (iEnvmap == null)
                return "Scene Environment - <NoTextureBound>";

            if (!Plugin.I3dsMaxInterface.UseEnvironmentMap)
                return "Scene Environment - Texture not set to be used";

            return "Scene Environment - " + iEnvmap.Name;
        }

        //----------------------------------------------------------------------

        public override void UpdateTexture(string strFilename)
        {
            // Backslashes become forward slashes and the path is wrapped in quotes, so
            // C:\maps\sky.hdr is embedded as "C:/maps/sky.hdr".
            string strFilenameFByS = "\"" + strFilename.Replace('\\', '/') + "\"";
            // If the environment's texture_tex has a filename_bitmap property, the path string is
            // assigned directly; otherwise, a bitmap opened from the path is assigned.
            String strQuery =
                "if (hasProperty environmentMap.texture_tex \"filename_bitmap\" == true) then (" +
                "environmentMap.texture_tex.filename = " + strFilenameFByS + ")" +
                "else(" +
                "environmentMap.texture_tex.filename = openbitmap(" + strFilenameFByS + "))";

            string strResult = "";
            // strResult receives the script output but is not inspected; the forced redraw then
            // shows the new texture in the viewports.
            Plugin.ExecuteStringMaxScriptCommand(strQuery, ref strResult);
            Plugin.I3dsMaxInterface.ForceCompleteRedraw(true);
        }

        //----------------------------------------------------------------------

        public override bool HasValidTextureBound(ref string strError)
        {
            // Checks run in order, and the first failure fills strError and returns false; on
            // success strError is left as passed in.
            if (!Plugin.I3dsMaxInterface.UseEnvironmentMap)
            {
                strError = "The global Scene Environment is not currently set to be used.";
                return false;
            }

            ITexmap iTexmapEnv = Plugin.I3dsMaxInterface.EnvironmentMap;

            if (iTexmapEnv == null)
            {
                strError = "The global Scene Environment Map is NULL (or not a Texture Environment as expected)";
                return false;
            }

            if (!MatchClassID(iTexmapEnv.ClassID, CEnvHookStandard.sm_EnvTextureClassId))
            {
                strError = "The global Scene Environment Map is not a Octane compatible Texture Environment.";
                return false;
            }

            if (iTexmapEnv.NumSubTexmaps < 1)
            {
                strError = "The Octane Texture Environment does not have the required Octane Image Texture set.";
                return false;
            }

            // Only sub-texmap 0 is examined, after the count check guarantees it exists.
            ITexmap iTexmap = iTexmapEnv.GetSubTexmap(0);
            if (iTexmap == null)
            {
                strError = "The Octane Texture Environment's texture slot is invalid.";
                return false;
            }


            if (!MatchClassID(iTexmap.ClassID, sm_OctaneImageTextureClassId))
            {
                strError = "The Octane Texture Environment's texture is not an Octane Image Texture.";
                return false;
            }

            return true;
        }

        //----------------------------------------------------------------------

        public override IBitmapTex GetValidEnvironmentMap(ref string strError)
        {
            if (!HasValidTextureBound(ref strError))
                return null;

            if (!Plugin.I3dsMaxInterface.UseEnvironmentMap)
            {
                strError = "The global Scene Environment Map is not currently enabled.";
                return null;
            }

            // A map that is not an IBitmapTex passes this ITexmap test but yields null from the
            // final cast, with strError left unset.
            ITexmap iTexMap = (Plugin.I3dsMaxInterface.EnvironmentMap.RefTarget as ITexmap);

            if (iTexMap == null)
            {
                strError = "The global Scene Environment Map is not a Octane compatible Texture Environment.";
                return null;
            }

            return (Plugin.I3dsMaxInterface.EnvironmentMap.RefTarget as IBitmapTex);
        }
    }
}
