using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxVRay
{
    /// <summary>
    /// Renderer data and functionality
    /// </summary>
    public abstract class CRendererVRayBase : CRendererStandard
    {
        /// <summary>
        /// Texmap parameter index inside the VRayLight parameter block; read by the hooks to find
        /// the bound VRayHDRI.
        /// </summary>
        private static short sm_TexMapId = 18;

        private static short sm_VRayLightParamBlockId = 0;
        private static short sm_VRayLightTypeParamId = 1;
        /// <summary>
        /// Parameter holding the dome "spherical" flag; only domes with this set to 1 become hooks.
        /// </summary>
        private static short sm_VRayLightDomeSphericalParamId = 27;

        private static short sm_TextMapFilenameParamBlockId = 0;
        private static short sm_TextMapFilenameParamId = 0;
        /// <summary>
        /// Parameter of the VRayHDRI block holding the mapping mode; the hooks accept only the
        /// value 2, which their error text calls Spherical.
        /// </summary>
        private static short sm_TextMapMappingParamID = 2;

        protected static uint sm_LightClassIdA = 0x3c5575a1;
        protected static uint sm_LightClassIdB = 0x5fd602df;
        /// <summary>
        /// Built in the constructor from the A/B halves above, so it stays null until the first
        /// renderer instance exists.
        /// </summary>
        protected static IClass_ID sm_LightClassId;

        protected static uint sm_VRayHDRIClassIdA = 0x6769144b;
        protected static uint sm_VRayHDRIClassIdB = 0x02c1017d;
        protected static IClass_ID sm_VRayHDRIClassId;

        /// <summary>
        /// Settings sent to the lighting application: area light images come as premultiplied RGBA
        /// in EXR format, which the area light texture update requires.
        /// </summary>
        internal static string m_strVRaySettings = @"<?xml version=""1.0""?><HDRLSSettings><HDRLSSetting>area_light_file_set,rgbapremultiplied</HDRLSSetting><HDRLSSetting>area_light_format,exr</HDRLSSetting></HDRLSSettings>";


        public static short TexMapId
        {
            get { return sm_TexMapId; }
        }

        public static short VRayLightParamBlockId
        {
            get { return sm_VRayLightParamBlockId; }
        }

        public static short VRayLightTypeParamId
        {
            get { return sm_VRayLightTypeParamId; }
        }

        public static short VRayLightDomeSphericalParamId
        {
            get { return sm_VRayLightDomeSphericalParamId; }
        }

        public static short TextMapFilenameParamBlockId
        {
            get { return sm_TextMapFilenameParamBlockId; }
        }

        public static short TextMapFilenameParamId
        {
            get { return sm_TextMapFilenameParamId; }
        }

        public static short TextMapMappingParamID
        {
            get { return sm_TextMapMappingParamID; }
        }

        protected static IClass_ID LightClassId
        {
            get { return sm_LightClassId; }
        }

        public static uint VRayHDRIClassIdA
        {
            get { return sm_VRayHDRIClassIdA; }
        }

        public static uint VRayHDRIClassIdB
        {
            get { return sm_VRayHDRIClassIdB; }
        }

        /// <summary>
        /// Every instance rebuilds the shared static class IDs; later instances overwrite earlier
        /// ones with equal values.
        /// </summary>
        public CRendererVRayBase(string strClassName, Autodesk.Max.IClass_ID renderId, RendererSupport uRenderSupport, HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin)
            : base(strClassName, renderId, "VRay", uRenderSupport, m_strVRaySettings, cHdrlsPlugin)
        {
            // ClassID of a VRayLight
            sm_LightClassId = cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create(sm_LightClassIdA, sm_LightClassIdB);

            // ClassID of a VRayHDRI
            sm_VRayHDRIClassId = cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create(sm_VRayHDRIClassIdA, sm_VRayHDRIClassIdB);
        }

        /// <summary>
        /// Overridden method that creates our own renderer-specific Env Hook which can handle the custom features of the renderer
        /// </summary>
        /// <param name="plugin">the 3ds Max plugin</param>
        /// <returns>the renderer-specific env hook</returns>
        protected override CEnvHookStandard CreateOneAndOnlyEnvHook(HDRLightStudioConnection3dsMaxPlugin plugin)
        {
            return new CEnvHookVRayStd(plugin);
        }

        /// <summary>
        /// Populate the list of available environment texture hooks for this renderer
        /// </summary>
        /// <param name="plugin">the 3ds Max plugin</param>
        public override void PopulateEnvHooks(HDRLightStudioConnection3dsMaxPlugin plugin)
        {
            // Scene nodes are scanned from the root first, then the base class adds its own hooks.
            IINode rootNode = plugin.I3dsMaxInterface.RootNode;
            PopulateEnvHooks(rootNode, plugin);

            base.PopulateEnvHooks(plugin);
        }

        /// <summary>
        /// Populate the list of available environment texture hooks for this renderer
        /// Note that due to the way 3ds Max works, there may be more than one hook for the same thing
        /// </summary>
        /// <param name="iNode">(recursed) node to check</param>
        /// <param name="plugin">the 3ds Max plugin</param>
        public void PopulateEnvHooks(IINode iNode, HDRLightStudioConnection3dsMaxPlugin plugin)
        {
            // Evaluated at time 0, so a light that changes type or shape over time is judged by
            // its first frame.
            IObjectState objState = iNode.EvalWorldState(0, true);
            if (objState != null)
            {
                IObject hookObject = objState.Obj;
                if (hookObject != null)
                {
                    IClass_ID objClassId = hookObject.ClassID;
                    if (MatchClassID(objClassId, LightClassId))
                    {
                        // A VRayLight becomes a hook only when its type is 1 and its dome
                        // spherical flag is 1; other types are skipped without error.
                        int lightType = hookObject.GetParamBlock(VRayLightParamBlockId).GetInt(VRayLightTypeParamId, 0, 0);
                        if (lightType == 1)
                        {
                            int domeIsSpherical = hookObject.GetParamBlock(VRayLightParamBlockId).GetInt(VRayLightDomeSphericalParamId, 0, 0);
                            if (domeIsSpherical == 1)
                            {
                                CEnvHookVRay hook = new CEnvHookVRay(hookObject, iNode, plugin);
                                AvailableHooks.Add(hook);
                            }
                        }
                    }
                }
            }

            // recursively process child nodes
            for (int childIndex = 0; childIndex < iNode.NumberOfChildren; childIndex++)
            {
                PopulateEnvHooks(iNode.GetChildNode(childIndex), plugin);
            }
        }

        /// <summary>
        /// Update the specified hook with the new texture
        /// </summary>
        /// <param name="strNewFilename">new EXR filename to use</param>
        /// <param name="hook">the hook to update</param>
        public override void UpdateEnvHookTexture(string strNewFilename, CEnvHookBase hook)
        {
            // Hooks of any other type are ignored and the call does nothing.
            CEnvHookVRay hookVR = hook as CEnvHookVRay;
            if (hookVR != null)
            {
                hookVR.UpdateTexture(strNewFilename);
                return;
            }

            CEnvHookVRayStd hookStdVR = hook as CEnvHookVRayStd;
            if (hookStdVR != null)
            {
                // this will update the Global Env Texture, which is in the VRayHDRI format
                hookStdVR.UpdateTexture(strNewFilename);
                return;
            }
        }

        /// <summary>
        /// Create a renderer-specific Area Light object
        /// </summary>
        /// <returns>the new Area Light object</returns>
        protected override CAreaLightBase CreateRendererAreaLight()
        {
            return new CAreaLightVRay(Hdrls3dsMaxPlugin);
        }

        /// <summary>
        /// Provides access to the class ID of the area light object specific for this renderer
        /// </summary>
        /// <returns>class id of renderer-specific Area Light object</returns>
        protected override IClass_ID GetRendererAreaLightClassID()
        {
            // Our Area Light is a VRayLight of type Plane
            return Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(CAreaLightVRay.sm_AreaLightClassIDA, CAreaLightVRay.sm_AreaLightClassIDB);
        }
    }
}
