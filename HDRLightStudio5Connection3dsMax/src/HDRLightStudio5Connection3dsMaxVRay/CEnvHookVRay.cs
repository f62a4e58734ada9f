namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxVRay
{
    /// <summary>
    /// Hook for a spherical VRayLight dome, whose texmap is replaced with generated HDR images.
    /// </summary>
    public class CEnvHookVRay : CEnvHookNodeBased
    {
        protected static Autodesk.Max.IClass_ID sm_VRayHDRIClassId;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iHookItem">the item being hooked (hold on to this reference)</param>
        /// <param name="iGuiNode">the node to use for the display name in the UI</param>
        public CEnvHookVRay(Autodesk.Max.IObject iHookItem, Autodesk.Max.IINode iGuiNode, HDRLightStudioConnection3dsMaxPlugin plugin)
            : base(iHookItem, iGuiNode, plugin)
        {
            // Shared static; each new hook overwrites it with the same class ID.
            sm_VRayHDRIClassId = plugin.I3dsMaxGlobal.Class_ID.Create(CRendererVRayBase.VRayHDRIClassIdA, CRendererVRayBase.VRayHDRIClassIdB);
        }

        /// <summary>
        /// Provides access to the UI string of this env texture hook
        /// </summary>
        /// <returns>the UI display string for this env texture hook</returns>
        public override string ToString()
        {
            // The checks here match HasValidTextureBound, so the label shown and the validation
            // result stay in step.
            Autodesk.Max.ITexmap texMap = HookObject.GetParamBlock(CRendererVRayBase.VRayLightParamBlockId).GetTexmap(CRendererVRayBase.TexMapId, 0, 0);
            if (texMap == null)
                return GetGuiDisplayName() + " - <NoTextureBound>";

            if (!CEnvHookBase.MatchClassID(texMap.ClassID, sm_VRayHDRIClassId))
                return GetGuiDisplayName() + " - <InvalidTextureBound>";

            // Mapping value 2 is required; the error text in HasValidTextureBound calls it
            // Spherical.
            if (!(texMap.GetParamBlock(CRendererVRayBase.TextMapFilenameParamBlockId).GetInt(CRendererVRayBase.TextMapMappingParamID, 0, 0) == 2))
                return GetGuiDisplayName() + " - <InvalidTextureMapping>";

            return GetGuiDisplayName() + " - " + texMap.FullName;
        }

        /// <summary>
        /// Does this hook have an expected Texmap bound to it?
        /// </summary>
        /// <param name="strError">error, if it doesn't have a valid Texmap bound</param>
        /// <returns>true if valid, false if not (with error)</returns>
        public override bool HasValidTextureBound(ref string strError)
        {
            Autodesk.Max.ITexmap texMap = HookObject.GetParamBlock(CRendererVRayBase.VRayLightParamBlockId).GetTexmap(CRendererVRayBase.TexMapId, 0, 0);
            if (texMap == null)
            {
                strError = "The VRayHDRI texture map is NULL.";
                return false;
            }

            if (!CEnvHookBase.MatchClassID(texMap.ClassID, sm_VRayHDRIClassId))
            {
                strError = "Invalid texture type";
                return false;
            }

            if (!(texMap.GetParamBlock(CRendererVRayBase.TextMapFilenameParamBlockId).GetInt(CRendererVRayBase.TextMapMappingParamID, 0, 0) == 2))
            {
                strError = "The VRayHDRI texture map needs mapping set to Spherical";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Update the EXR filename being used (this won't trigger any notifications, so the UI might lag)
        /// </summary>
        /// <param name="strFilename">new filename to use</param>
        public void UpdateTexture(string strFilename)
        {
            if (HookObject == null)
                return;

            // Each guard returns silently, so a failed update leaves the old filename in place and
            // reports nothing.
            if (HookObject.NumParamBlocks < 1)
                return;

            Autodesk.Max.IIParamBlock2 paramBlock = HookObject.GetParamBlock(CRendererVRayBase.VRayLightParamBlockId);
            if (paramBlock == null)
                return;

            Autodesk.Max.ITexmap texMap = paramBlock.GetTexmap(CRendererVRayBase.TexMapId, 0, 0);
            if (texMap == null)
                return;

            if (!CEnvHookBase.MatchClassID(texMap.ClassID, sm_VRayHDRIClassId))
                return;

            if (texMap.NumParamBlocks < 1)
                return;

            Autodesk.Max.IIParamBlock2 texMapParamBlock = texMap.GetParamBlock(CRendererVRayBase.TextMapFilenameParamBlockId);
            // Even the filename block is checked for a parameter count and type, so a texmap with
            // a different layout is never written to.
            if (texMapParamBlock.NumParams < 1)
                return;

            if (texMapParamBlock.GetParameterType(CRendererVRayBase.TextMapFilenameParamId) != Autodesk.Max.ParamType2.Filename)
                return;

            // Writes at time 0, so the filename is not keyed at the current frame.
            texMapParamBlock.SetValue(CRendererVRayBase.TextMapFilenameParamId, 0, strFilename, 0);
        }
    }
}
