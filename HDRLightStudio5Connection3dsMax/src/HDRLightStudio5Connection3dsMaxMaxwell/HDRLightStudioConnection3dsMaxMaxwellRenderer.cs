/*
 * Connects HDR Light Studio to Maxwell Render in 3ds Max through three cooperating types.
 * CRendererMaxwell declares the renderer's support flags and settings, creates four environment
 * hooks, one per image based environment (IBE) slot, and routes new environment filenames to the
 * matching hook. CEnvHookMaxwell reads and writes the renderer's IBE state through MaxScript on
 * renderers.current, and refuses to update a slot that is disabled or copied from the background.
 * CAreaLightMaxwell builds a Maxwell material chain of material, layer, emitter and two bitmaps on
 * a scene node, or recovers it from an existing node, then writes colour and opacity filenames
 * into the bitmaps and shapes the light as a 2 by 2 plane.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxMaxwell
{
    public class CRendererMaxwell : CRendererBase
    {
        /// <summary>
        /// The two settings ask for area light images as an rgbaaa file set in exr format;
        /// UpdateNodeTexture accepts only the RGB_AAA_PAIR data format and writes two filenames,
        /// one per bitmap.
        /// </summary>
        internal static string m_strMaxwellSettings = @"<?xml version=""1.0""?><HDRLSSettings><HDRLSSetting>area_light_file_set,rgbaaa</HDRLSSetting><HDRLSSetting>area_light_format,exr</HDRLSSetting></HDRLSSettings>";
        /// <summary>
        /// Two halves of the renderer class ID, combined by Class_ID.Create in the public
        /// constructor.
        /// </summary>
        protected static uint sm_RendererClassIdA = 0x10373205;
        protected static uint sm_RendererClassIdB = 0x2A7D6B9D;

        /// <summary>
        /// The flags are OR-ed together, so this renderer advertises active shade, production, area
        /// light and alpha support at once, unlike the production-only IRay and MentalRay
        /// renderers.
        /// </summary>
        public CRendererMaxwell(HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin)
            : base("Maxwell Render", cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create(sm_RendererClassIdA, sm_RendererClassIdB), /* class id for Maxwell */
                   "Maxwell", CRendererBase.RendererSupport.ActiveShade | CRendererBase.RendererSupport.Production |
                              CRendererBase.RendererSupport.AreaLights | CRendererBase.RendererSupport.Alpha, m_strMaxwellSettings, cHdrlsPlugin)
        {
        }
        /// <summary>
        /// Copy constructor behind CreateInstance; every value comes from the source, so the clone
        /// has the same name, class ID, support flags and settings.
        /// </summary>
        private CRendererMaxwell(CRendererMaxwell refOther)
            : base(refOther.Name, refOther.RendererClassId, refOther.HdrlsRendererId,
                 refOther.RenderSupport, refOther.RendererSettings, refOther.Hdrls3dsMaxPlugin)
        {
        }
        public override CRendererBase CreateInstance()
        {
            return new CRendererMaxwell(this);
        }
        /// <summary>
        /// Adds one hook per IBE slot in enum order, Background, Reflection, Refraction,
        /// Illumination, so AvailableHooks receives four entries each time this runs.
        /// </summary>
        public override void PopulateEnvHooks(HDRLightStudioConnection3dsMaxPlugin plugin)
        {
            AvailableHooks.Add(new CEnvHookMaxwell(CEnvHookMaxwell.EnvmapSlots.Background, plugin));
            AvailableHooks.Add(new CEnvHookMaxwell(CEnvHookMaxwell.EnvmapSlots.Reflection, plugin));
            AvailableHooks.Add(new CEnvHookMaxwell(CEnvHookMaxwell.EnvmapSlots.Refraction, plugin));
            AvailableHooks.Add(new CEnvHookMaxwell(CEnvHookMaxwell.EnvmapSlots.Illumination, plugin));
        }
        /// <summary>
        /// Hooks of any other type are ignored silently; a Maxwell hook may still skip the write
        /// inside UpdateTexture when its slot is not usable.
        /// </summary>
        public override void UpdateEnvHookTexture(string strNewFilename, CEnvHookBase hook)
        {
            CEnvHookMaxwell maxwellHook = hook as CEnvHookMaxwell;
            if (maxwellHook == null)
            {
                return;
            }

            maxwellHook.UpdateTexture(strNewFilename);
        }
        /// <summary>
        /// Unlike the IRay and MentalRay renderers, Maxwell supplies its own area light type;
        /// GetRendererAreaLightClassID builds its ID from the same constants CAreaLightMaxwell
        /// exposes through AreaLightClassID.
        /// </summary>
        protected override CAreaLightBase CreateRendererAreaLight()
        {
            return new CAreaLightMaxwell(this.Hdrls3dsMaxPlugin);
        }
        protected override IClass_ID GetRendererAreaLightClassID()
        {
            return Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(CAreaLightMaxwell.sm_AreaLightClassIDA, CAreaLightMaxwell.sm_AreaLightClassIDB);
        }
    }

    public class CEnvHookMaxwell : CEnvHookBase
    {
        /// <summary>
        /// The order matters to PopulateEnvHooks. Each name is also embedded in the hook's
        /// identifier, display name and ToString text, so renaming a member changes the key that
        /// stored project data is found under.
        /// </summary>
        public enum EnvmapSlots
        {
            Background,
            Reflection,
            Refraction,
            Illumination
        }
        /// <summary>
        /// Taken from the plugin at construction and read only through the private I3dsInterface
        /// property.
        /// </summary>
        private IInterface m_i3dsInterface;
        private EnvmapSlots m_eMaxwellSlot;

        public CEnvHookMaxwell(EnvmapSlots eType, HDRLightStudioConnection3dsMaxPlugin plugin)
            : base(plugin)
        {
            m_i3dsInterface = Plugin.I3dsMaxInterface;
            m_eMaxwellSlot = eType;
        }

        /// <summary>
        /// Queries renderers.current.ibeActivate on every call. A failed query gives an
        /// internal-error placeholder and an inactive IBE gives a not-active placeholder; otherwise
        /// the result is the slot name plus " Environment", e.g. Reflection gives "Reflection
        /// Environment".
        /// </summary>
        public override string ToString()
        {
            string str = this.MaxwellSlot.ToString();

            bool bActive = false;
            if (Plugin.ExecuteBooleanMaxScriptCommand("renderers.current.ibeActivate", ref bActive) == false)
            {
                return "<*** Internal Error ***>";
            }

            if (bActive == false)
            {
                return "<Image Based Environment Not Active>";
            }

            return str + " Environment";
        }

        /// <summary>
        /// The slot name sits between a fixed prefix and suffix, e.g. Refraction gives
        /// "MaxwellRefractionGlobalEnvTexture"; CHdrlsSceneData uses this string as the key for
        /// saved project XML, so each slot keeps its own entry.
        /// </summary>
        public override string UniqueIdentifier()
        {
            return "Maxwell" + this.MaxwellSlot.ToString() + "GlobalEnvTexture";
        }

        public override string GetGuiDisplayName()
        {
            return "Maxwell " + this.MaxwellSlot.ToString() + " Environment Texture";
        }

        /// <summary>
        /// Returns true only when every check for the slot passes; at the first failing check it
        /// sets strError to a user-readable reason and returns false. The single bActive flag is
        /// reused for each query, so each result is tested immediately after its call.
        /// </summary>
        public override bool HasValidTextureBound(ref string strError)
        {
            // some 'early-out' checks.
            // 1) is IBE active. 
            // 2) is the respective IBE slot active.
            // 3) if reflection or refraction, is the slot being copied from background IBE.

            bool bActive = false;
            if (Plugin.ExecuteBooleanMaxScriptCommand("renderers.current.ibeActivate", ref bActive) == false)
            {
                strError = "Internal error getting active state of IBE.";
                return false;
            }

            if (bActive == false)
            {
                strError = "Image Based Environment is not currently active - see Maxwell render settings.";
                return false;
            }

            // check the current slot.
            switch (MaxwellSlot)
            {
                // Background is checked only for its own state. The other three slots also fail
                // when their UseAsBg query returns true, which the error text reports as the slot
                // being copied from the background IBE.
                case EnvmapSlots.Background:
                    {
                        if (Plugin.ExecuteBooleanMaxScriptCommand("renderers.current.ibeBgState", ref bActive) == false)
                        {
                            strError = "Internal error getting state of background IBE.";
                            return false;
                        }

                        if (bActive == false)
                        {
                            strError = "Image Based Environment Background is not currently active - see Maxwell render settings.";
                            return false;
                        }
                    }
                    break;

                case EnvmapSlots.Reflection:
                    {
                        if (Plugin.ExecuteBooleanMaxScriptCommand("renderers.current.ibeReflectionState", ref bActive) == false)
                        {
                            strError = "Internal error getting state of reflection IBE.";
                            return false;
                        }

                        if (bActive == false)
                        {
                            strError = "Image Based Environment Reflection is not currently active - see Maxwell render settings.";
                            return false;
                        }

                        if (Plugin.ExecuteBooleanMaxScriptCommand("renderers.current.ibeReflectionUseAsBg", ref bActive) == false)
                        {
                            strError = "Internal error getting reflection IBE background usage state.";
                            return false;
                        }

                        if (bActive == true)
                        {
                            strError = "Image Based Environment reflection is currently being copied from the background IBE - see Maxwell render settings.";
                            return false;
                        }
                    }
                    break;

                case EnvmapSlots.Refraction:
                    {
                        if (Plugin.ExecuteBooleanMaxScriptCommand("renderers.current.ibeRefractionState", ref bActive) == false)
                        {
                            strError = "Internal error getting state of refraction IBE.";
                            return false;
                        }

                        if (bActive == false)
                        {
                            strError = "Image Based Environment Refraction is not currently active - see Maxwell render settings.";
                            return false;
                        }

                        if (Plugin.ExecuteBooleanMaxScriptCommand("renderers.current.ibeRefractionUseAsBg", ref bActive) == false)
                        {
                            strError = "Internal error getting refraction IBE background usage state.";
                            return false;
                        }

                        if (bActive == true)
                        {
                            strError = "Image Based Environment refraction is currently being copied from the background IBE - see Maxwell render settings.";
                            return false;
                        }
                    }
                    break;

                case EnvmapSlots.Illumination:
                    {
                        if (Plugin.ExecuteBooleanMaxScriptCommand("renderers.current.ibeIlluminationState", ref bActive) == false)
                        {
                            strError = "Internal error getting state of illumination IBE.";
                            return false;
                        }

                        if (bActive == false)
                        {
                            strError = "Image Based Environment Illumination is not currently active - see Maxwell render settings.";
                            return false;
                        }

                        if (Plugin.ExecuteBooleanMaxScriptCommand("renderers.current.ibeIlluminationUseAsBg", ref bActive) == false)
                        {
                            strError = "Internal error getting illumination IBE background usage state.";
                            return false;
                        }

                        if (bActive == true)
                        {
                            strError = "Image Based Environment illumination is currently being copied from the background IBE - see Maxwell render settings.";
                            return false;
                        }
                    }
                    break;
            }

            return true;
        }
        /// <summary>
        /// Writes strFilename into this hook's slot image path through MaxScript, and returns
        /// without writing when HasValidTextureBound fails.
        /// </summary>
        public void UpdateTexture(string strFilename)
        {
            string strError = "";
            if (HasValidTextureBound(ref strError) == false)
            {
                return;
            }

            // Turns the path into a quoted MaxScript string literal. Backslashes become forward
            // slashes first and quotes are escaped afterwards, so the added escape backslashes are
            // not turned into slashes. Example: C:\maps\a"b.exr becomes "C:/maps/a\"b.exr" with
            // the outer quotes included.
            strFilename = @"""" + strFilename.Replace('\\', '/').Replace("\"", "\\\"") + @"""";
            string strSetter = "";

            switch (MaxwellSlot)
            {
                case EnvmapSlots.Background:
                    {
                        strSetter = "renderers.current.ibeBgImagePath = " + strFilename;
                    }
                    break;

                case EnvmapSlots.Reflection:
                    {
                        strSetter = "renderers.current.ibeReflectionImagePath = " + strFilename;
                    }
                    break;

                case EnvmapSlots.Refraction:
                    {
                        strSetter = "renderers.current.ibeRefractionImagePath = " + strFilename;
                    }
                    break;

                case EnvmapSlots.Illumination:
                    {
                        strSetter = "renderers.current.ibeIlluminationImagePath = " + strFilename;
                    }
                    break;

                // Not reached for the four declared slots; an out-of-range enum value returns
                // without running any MaxScript.
                default:
                    return;
            }

            string strResult = "";
            Plugin.ExecuteStringMaxScriptCommand(strSetter, ref strResult);
        }

        private IInterface I3dsInterface { get { return m_i3dsInterface; } }
        public EnvmapSlots MaxwellSlot { get { return m_eMaxwellSlot; } }
    }

    /// <summary>
    /// Area light for Maxwell Render. The scene node carries a material whose layer holds an
    /// emitter; a colour bitmap feeds the emitter and an opacity bitmap feeds the layer.
    /// </summary>
    public class CAreaLightMaxwell : CAreaLightBase
    {
        // proprietary ids needed for Maxwell Render.
        // Maxwell Render area lights.
        public const uint sm_AreaLightClassIDA = 0x081F1DFC;
        public const uint sm_AreaLightClassIDB = 0x77566F65;
        public const SClass_ID sm_AreaLightSuperClassID = (SClass_ID)0x0000010;
        /// <summary>
        /// Composite format string with two placeholders, e.g. the arguments "Key" and "3" yield
        /// MxLight_HDRLS_Key_3.
        /// </summary>
        public const string sm_AreaLightNameFormat = "MxLight_HDRLS_{0}_{1}";
        public override IClass_ID AreaLightClassID { get { return Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(sm_AreaLightClassIDA, sm_AreaLightClassIDB); } }
        public override SClass_ID AreaLightClassSID { get { return sm_AreaLightSuperClassID; } }
        public override string AreaLightClassNameFormat { get { return sm_AreaLightNameFormat; } }

        // Maxwell Render materials track layers and emitters.
        private const uint sm_MaxwellMaterialClassIDA = 0x7F377A87;
        private const uint sm_MaxwellMaterialClassIDB = 0x6A4FD6AA;
        private const SClass_ID sm_MaxwellMaterialSuperClassID = (SClass_ID)0x00000C00;
        private const uint sm_MaxwellLayerClassIDA = 0x1D3D7EB7;
        private const uint sm_MaxwellLayerClassIDB = 0x15DC2EE5;
        private const SClass_ID sm_MaxwellLayerSuperClassID = (SClass_ID)0x00000C00;
        private const uint sm_MaxwellEmitterClassIDA = 0x18861359;
        private const uint sm_MaxwellEmitterClassIDB = 0x15304728;
        private const SClass_ID sm_MaxwellEmitterSuperClassID = (SClass_ID)0x00000C00;
        private IMtl m_iMaxwellMaterial;
        private IMtl m_iMaxwellLayer;
        private IMtl m_iMaxwellEmitter;

        // Maxwell Render materials have bitmaps for opacity and colour/energy intensity controlling
        // the light (sun/sky) itself.
        private const uint sm_MaxwellBitmapClassIDA = 0x299E56D0;
        private const uint sm_MaxwellBitmapClassIDB = 0x54482423;
        /// <summary>
        /// Parameter indices inside the owning object's param block: colour bitmap at 13 on the
        /// emitter, opacity bitmap at 5 on the layer, emitter at 1 on the layer, and layer at 1 on
        /// the material. SceneNodeCreated writes these slots and SceneNodeReused reads the same
        /// ones back, so both must change together.
        /// </summary>
        private const int sm_MaxwellBitmapToMaxwellEmitter = 13;
        private const int sm_MaxwellBitmapToMaxwellLayer = 5;
        private const int sm_MaxwellEmitterToMaxwellLayer = 1;
        private const int sm_MaxwellLayerToMaxwellMaterial = 1;
        private const int sm_MaxwellMaterialParamBlockID = 0;
        private const int sm_MaxwellLayerParamBlockID = 0;
        private const int sm_MaxwellEmitterParamBlockID = 0;
        private const short sm_MaxwellEmitterTypeParamBlockID = 0;
        /// <summary>
        /// Indices of the emitter's type and intensity parameters; SceneNodeCreated sets type to 2
        /// and intensity to 1.0.
        /// </summary>
        private const short sm_MaxwellEmitterIntensityParamBlockID = 12;
        private const int sm_MaxwellBitmapParamBlockID = 0;
        private const short sm_MaxwellBitmapFilenameParamBlockID = 0;
        private SClass_ID sm_MaxwellBitmapSuperClassID = (SClass_ID)0xC10;
        /// <summary>
        /// Held so UpdateNodeTexture can set filenames later without walking the material chain
        /// again.
        /// </summary>
        private ITexmap m_iMaxwellBitmapColour;
        private ITexmap m_iMaxwellBitmapOpacity;

        /// <summary>
        /// Only quadratic falloff is declared as a supported feature. The Maxwell objects start
        /// null and are filled by SceneNodeCreated or SceneNodeReused.
        /// </summary>
        public CAreaLightMaxwell(HDRLightStudioConnection3dsMaxPlugin cHDRLSPlugin)
            : base(cHDRLSPlugin, CAreaLightBase.FeaturesSupported.QuadraticFalloff)
        {
            m_iMaxwellMaterial = null;
            m_iMaxwellLayer = null;
            m_iMaxwellEmitter = null;
            m_iMaxwellBitmapColour = null;
            m_iMaxwellBitmapOpacity = null;
        }

        /// <summary>
        /// Returns false at the first object that cannot be created or the first emitter parameter
        /// that cannot be set; objects built before that point stay referenced in the fields.
        /// </summary>
        protected override bool SceneNodeCreated()
        {
            if (this.SceneNode == null)
            {
                return false;
            }

            // Maxwell Render lights are created as spheres and then
            // the sphere geometry is replaced with a different mesh to create
            // the shape of the desired type (area light). This step
            // has to happen before assigning the Maxwell Render material or the material
            // is lost on mesh update.
            string strMxLight = "";
            // Escapes the node name for a MaxScript string: backslashes are doubled before quotes
            // are escaped, so the added escape characters are not doubled again. Example: Light"A
            // becomes getnodebyname "Light\"A". The script then sizes the light 1 by 1 with one
            // segment each way, which PreTransformCalculation scales to 2 by 2.
            strMxLight = "obj = getnodebyname \"" + SceneNode.Name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\";" +
                         "obj.length=1.0;obj.width=1.0;obj.lengthsegs=1;obj.widthsegs=1;";
            Hdrls3dsMaxPlugin.ExecuteMaxScriptScript(strMxLight);

            // Creation order is material, layer, emitter, colour bitmap, opacity bitmap. Links are
            // made only after all five exist, from the bottom up: bitmap into emitter, then bitmap
            // and emitter into layer, then layer into material.
            m_iMaxwellMaterial = (IMtl)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(sm_MaxwellMaterialSuperClassID, Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(sm_MaxwellMaterialClassIDA, sm_MaxwellMaterialClassIDB));
            if (m_iMaxwellMaterial == null)
            {
                return false;
            }

            m_iMaxwellLayer = (IMtl)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(sm_MaxwellLayerSuperClassID, Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(sm_MaxwellLayerClassIDA, sm_MaxwellLayerClassIDB));
            if (m_iMaxwellLayer == null)
            {
                return false;
            }

            m_iMaxwellEmitter = (IMtl)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(sm_MaxwellEmitterSuperClassID, Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(sm_MaxwellEmitterClassIDA, sm_MaxwellEmitterClassIDB));
            if (m_iMaxwellEmitter == null)
            {
                return false;
            }

            m_iMaxwellBitmapColour = (ITexmap)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(sm_MaxwellBitmapSuperClassID, Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(sm_MaxwellBitmapClassIDA, sm_MaxwellBitmapClassIDB));
            if (m_iMaxwellBitmapColour == null)
            {
                return false;
            }

            m_iMaxwellBitmapOpacity = (ITexmap)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(sm_MaxwellBitmapSuperClassID, Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(sm_MaxwellBitmapClassIDA, sm_MaxwellBitmapClassIDB));
            if (m_iMaxwellBitmapOpacity == null)
            {
                return false;
            }

            // emitter settings.
            if (m_iMaxwellEmitter.GetParamBlock(sm_MaxwellEmitterParamBlockID).SetValue(sm_MaxwellEmitterTypeParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 2, 0) == false)
            {
                return false;
            }
            if (m_iMaxwellEmitter.GetParamBlock(sm_MaxwellEmitterParamBlockID).SetValue(sm_MaxwellEmitterIntensityParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1.0f, 0) == false)
            {
                return false;
            }
            m_iMaxwellEmitter.GetParamBlock(sm_MaxwellEmitterParamBlockID).SetValue(sm_MaxwellBitmapToMaxwellEmitter, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, m_iMaxwellBitmapColour, 0);

            // layer settings.
            m_iMaxwellLayer.GetParamBlock(sm_MaxwellLayerParamBlockID).SetValue(sm_MaxwellBitmapToMaxwellLayer, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, m_iMaxwellBitmapOpacity, 0);
            m_iMaxwellLayer.GetParamBlock(sm_MaxwellLayerParamBlockID).SetValue(sm_MaxwellEmitterToMaxwellLayer, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, m_iMaxwellEmitter, 0);

            // material settings.
            m_iMaxwellMaterial.GetParamBlock(sm_MaxwellMaterialParamBlockID).SetValue(sm_MaxwellLayerToMaxwellMaterial, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, m_iMaxwellLayer, 0);

            // put the material on the node.
            SceneNode.Mtl = m_iMaxwellMaterial;
            return true;
        }
        /// <summary>
        /// Recovers the five Maxwell objects from a node that already carries the chain. It walks
        /// from material to layer to emitter and reads both bitmaps at the indices SceneNodeCreated
        /// used. It returns false at the first missing link; fields not yet reached keep their
        /// earlier values.
        /// </summary>
        protected override bool SceneNodeReused()
        {
            if (this.SceneNode == null)
            {
                return false;
            }

            m_iMaxwellMaterial = this.SceneNode.Mtl;
            if (m_iMaxwellMaterial == null)
            {
                return false;
            }

            m_iMaxwellLayer = m_iMaxwellMaterial.GetParamBlock(sm_MaxwellMaterialParamBlockID).GetMtl(sm_MaxwellLayerToMaxwellMaterial, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 0);
            if (m_iMaxwellLayer == null)
            {
                return false;
            }

            m_iMaxwellEmitter = m_iMaxwellLayer.GetParamBlock(sm_MaxwellLayerParamBlockID).GetMtl(sm_MaxwellEmitterToMaxwellLayer, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 0);
            if (m_iMaxwellEmitter == null)
            {
                return false;
            }

            m_iMaxwellBitmapOpacity = m_iMaxwellLayer.GetParamBlock(sm_MaxwellLayerParamBlockID).GetTexmap(sm_MaxwellBitmapToMaxwellLayer, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 0);
            if (m_iMaxwellBitmapOpacity == null)
            {
                return false;
            }

            m_iMaxwellBitmapColour = m_iMaxwellEmitter.GetParamBlock(sm_MaxwellEmitterParamBlockID).GetTexmap(sm_MaxwellBitmapToMaxwellEmitter, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 0);
            if (m_iMaxwellBitmapColour == null)
            {
                return false;
            }

            return true;
        }
        protected override bool UpdateNodeFalloff()
        {
            // no state provided by Maxwell Render area light that can now be changed.
            // parameterised/rigged lighting system not supported.
            return true;
        }
        protected override bool UpdateNodeCameraVisibility()
        {
            // no state provided by Maxwell Render area light that can now be changed.
            // parameterised/rigged lighting system not supported.
            return true;
        }
        /// <summary>
        /// Writes the message to the System.Diagnostics.Trace listeners; only UpdateNodeTexture
        /// calls it.
        /// </summary>
        private static void HDRLS_TRACE(string strMessage)
        {
            System.Diagnostics.Trace.WriteLine(strMessage);
        }
        /// <summary>
        /// Accepts only the RGB_AAA_PAIR data format. Filename1 goes to the colour bitmap and
        /// Filename2 to the opacity bitmap. If the first write succeeds and the second fails, the
        /// colour bitmap keeps the new name while false is returned. Null bitmaps, as before
        /// SceneNodeCreated or SceneNodeReused has succeeded, also give false.
        /// </summary>
        protected override bool UpdateNodeTexture()
        {
            if (eDataFormat != HDRLightStudio5.eHDRLSLightImageDataFormat.HDRLS_LIDF_RGB_AAA_PAIR)
            {
                // unsupported data format.
                return false;
            }

            if (SceneNode == null)
            {
                HDRLS_TRACE("CAreaLightMaxwell.UpdateNodeTexture(): area light has no node. ");
                return false;
            }
            if (m_iMaxwellBitmapColour == null ||
                     m_iMaxwellBitmapOpacity == null)
            {
                return false;
            }

            if (m_iMaxwellBitmapColour.GetParamBlock(sm_MaxwellBitmapParamBlockID).SetValue(sm_MaxwellBitmapFilenameParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, Filename1, 0) == false)
            {
                HDRLS_TRACE("CAreaLightMaxwell.UpdateNodeTexture(): not able to update node bitmap filename. ");
                return false;
            }
            if (m_iMaxwellBitmapOpacity.GetParamBlock(sm_MaxwellBitmapParamBlockID).SetValue(sm_MaxwellBitmapFilenameParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, Filename2, 0) == false)
            {
                HDRLS_TRACE("CAreaLightMaxwell.UpdateNodeTexture(): not able to update node opacity bitmap filename. ");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Rebuilds WorldMatrix from identity each time, so repeated calls do not stack the scale
        /// and rotation. Scaling by (2, 2, 1) turns the 1 by 1 light set up in SceneNodeCreated
        /// into a 2 by 2 plane. The π radian turn about Y then negates x and z, e.g. a local point
        /// (1, 0, 1) ends at about (-2, 0, -1).
        /// </summary>
        protected override void PreTransformCalculation()
        {
            // need empty/ identity transform for Maxwell Render light toadd local transform onto.
            if (!WorldMatrix.IsIdentity)
            {
                WorldMatrix.IdentityMatrix();
            }

            // 'transform' the 1,1,1 light cube into the required plane of the data format by
            // scaling it to be 2,2,1 (the required dimensions of the plane physical shape) then
            // rotating the resulting plane to face down
            // (in Maxwell Render reverse hemisphere happens with -ve y axis)
            IPoint3 i3PlanarScale = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Point3.Create(2.0f,
                                                            2.0f,
                                                            1.0f);
            IMatrix3 iScaleTransform = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create();
            iScaleTransform.IdentityMatrix();
            iScaleTransform.Scale(i3PlanarScale, false);
            WorldMatrix.MultiplyBy(iScaleTransform);

            // rotate resulting plane (which now faces -z) to be face +z.
            IMatrix3 iRotatePlane = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create();
            iRotatePlane.IdentityMatrix();
            iRotatePlane.RotateY((float)Math.PI);
            WorldMatrix.MultiplyBy(iRotatePlane);
        }
        /// <summary>
        /// Returns false only when the light lacks camera visibility support and is set invisible
        /// to camera; every other combination is valid.
        /// </summary>
        protected override bool IsCameraVisibilityPropertyValid()
        {
            if ((SupportsCameraVisibility() == false) && (VisibleToCamera == false))
            {
                // including camera visibility properties is going to break loading.
                return false;
            }

            return true;
        }
        /// <summary>
        /// Describes the single case that IsCameraVisibilityPropertyValid rejects: camera
        /// visibility switched off.
        /// </summary>
        protected override string GetCameraVisibilityUnsupportedDetails()
        {
            return "Camera visibility off not supported. ";
        }
    }
}
