using System;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxVRay
{
    /// <summary>
    /// Env texture hook class for the scene Environment texture
    /// </summary>
    public class CEnvHookVRayStd : CEnvHookStandard
    {
        protected static Autodesk.Max.IClass_ID sm_VRayHDRIClassId;

        /// <summary>
        /// Constructor
        /// </summary>
        public CEnvHookVRayStd(HDRLightStudioConnection3dsMaxPlugin cHDRLSPlugin)
            : base(cHDRLSPlugin)
        {
            // Shared static, overwritten by each new instance with the same value.
            sm_VRayHDRIClassId = cHDRLSPlugin.I3dsMaxGlobal.Class_ID.Create(CRendererVRayBase.VRayHDRIClassIdA, CRendererVRayBase.VRayHDRIClassIdB);
        }

        /// <summary>
        /// Define the UX of the VRayGlobalEnvTexture (very limited right now, as we only have a single instance of this)
        /// </summary>
        /// <returns>the identifier of this instance</returns>
        public override string UniqueIdentifier()
        {
            // Fixed identifier, since there is only one scene environment map to hook.
            return "VRayGlobalEnvTexture";
        }

        /// <summary>
        /// Provides access to the UI string of this env texture hook
        /// </summary>
        public override string GetGuiDisplayName()
        {
            return "VRay Global Environment Texture";
        }

        /// <summary>
        /// Check validity of the global Environment Texture hook. It should exist, be enabled, and be of type VRayHDRI, etc
        /// </summary>
        /// <param name="strError">output error string if something invalid</param>
        /// <returns>false if error, true if ok</returns>
        public override bool HasValidTextureBound(ref string strError)
        {
            // The same checks run in the same order as UpdateTexture, so a hook that passes here
            // can also be updated.
            if (!Plugin.I3dsMaxInterface.UseEnvironmentMap)
            {
                strError = "The global Scene Environment is not currently set to be used.";
                return false;
            }

            Autodesk.Max.ITexmap texmap = Plugin.I3dsMaxInterface.EnvironmentMap;
            if (texmap == null)
            {
                strError = "The global scene Environment Map is NULL (or not a Texture Environment as expected)";
                return false;
            }

            if (!CEnvHookBase.MatchClassID(texmap.ClassID, sm_VRayHDRIClassId))
            {
                strError = "The global Scene Environment Map is not a VRayHDRI";
                return false;
            }

            // The same mapping value 2 (Spherical) rule applies as for dome lights.
            if (!(texmap.GetParamBlock(CRendererVRayBase.TextMapFilenameParamBlockId).GetInt(CRendererVRayBase.TextMapMappingParamID, 0, 0) == 2))
            {
                strError = "The global Scene Environment Map VRayHDRI texture map needs mapping set to Spherical";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Update the global Scene Evironment texture
        /// </summary>
        /// <param name="strFilename">filename of exr to use</param>
        public override void UpdateTexture(string strFilename)
        {
            // Returns without an error; callers that need a reason use HasValidTextureBound.
            if (!Plugin.I3dsMaxInterface.UseEnvironmentMap)
                return;

            Autodesk.Max.ITexmap texmap = Plugin.I3dsMaxInterface.EnvironmentMap;
            if (texmap == null)
                return;

            if (!MatchClassID(texmap.ClassID, sm_VRayHDRIClassId))
                return;

            if (texmap.NumParamBlocks < 1)
                return;

            Autodesk.Max.IIParamBlock2 paramBlock = texmap.GetParamBlock(CRendererVRayBase.TextMapFilenameParamBlockId);
            if (paramBlock.NumParams < 1)
                return;

            if (paramBlock.GetParameterType(CRendererVRayBase.TextMapFilenameParamId) != Autodesk.Max.ParamType2.Filename)
                return;

            paramBlock.SetValue(CRendererVRayBase.TextMapFilenameParamId, 0, strFilename, 0);
        }
    }
}
