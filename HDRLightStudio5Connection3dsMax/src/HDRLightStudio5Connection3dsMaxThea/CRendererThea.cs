/*
 * Defines the Thea renderer entry for the 3ds Max connection. The public constructor hands the
 * base class a fixed name, a class id joined from two halves, its support flags and a settings XML
 * string. CreateInstance makes copies through a private constructor that re-reads those values
 * from an existing instance. Environment hooks are a fixed list of four Thea slots, and texture
 * updates go only to Thea hooks. Area lights come from CAreaLightThea, and their class id is built
 * from that class's own constants.
 */
using Autodesk.Max;

using HDRLightStudio5;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxThea
{
    public class CRendererThea : CRendererBase
    {
        /// <summary>
        /// Tells the lighting tool to write area light images as EXR files.
        /// </summary>
        internal static string m_strTheaSettings =
        "<?xml version=\"1.0\"?>" +
        "<HDRLSSettings>" +
        "<HDRLSSetting>area_light_file_set,rgb8bitaaatiff</HDRLSSetting>" +
        "<HDRLSSetting>area_light_format,exr</HDRLSSetting>" +
        "</HDRLSSettings>";

        /// <summary>
        /// The two halves are joined by Class_ID.Create in the public constructor to form the
        /// renderer class id passed to the base class.
        /// </summary>
        protected static uint sm_RendererClassIdA = 0xFABB66D9;
        protected static uint sm_RendererClassIdB = 0x42AC6793;

        //--------------------------------------------------------------------

        private CRendererThea(CRendererThea refOther)
            :
            base(
            refOther.Name,
            refOther.RendererClassId,
            refOther.HdrlsRendererId,
            refOther.RenderSupport,
            refOther.RendererSettings,
            refOther.Hdrls3dsMaxPlugin)
        {
        }

        //--------------------------------------------------------------------

        public CRendererThea(
            HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin)
            :
            base(
            "Thea", cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create(sm_RendererClassIdA, sm_RendererClassIdB), 
            "Thea",
            RendererSupport.ActiveShade | RendererSupport.Production | RendererSupport.AreaLights | RendererSupport.Alpha,
            m_strTheaSettings,
            cHdrlsPlugin)
        {
        }

        //--------------------------------------------------------------------

        public override CRendererBase CreateInstance()
        {
            // The private constructor passes only name, class id, renderer id, support flags,
            // settings and plugin from this instance to the base constructor.
            return new CRendererThea(this);
        }

        //--------------------------------------------------------------------

        public override void PopulateEnvHooks(
            HDRLightStudioConnection3dsMaxPlugin plugin)
        {
            //Thea supports many env hooks but offers no way of enumeration the list
            //So hard code the list of known env hooks

            //IBL Env Texture
            this.AvailableHooks.Add(
                new CEnvHookThea(
                CEnvHookThea.EnvmapSlots.IBL,
                plugin));

            //Background Env Texture
            this.AvailableHooks.Add(
                new CEnvHookThea(
                CEnvHookThea.EnvmapSlots.Background,
                plugin));

            //Reflection Env Texture
            this.AvailableHooks.Add(
                new CEnvHookThea(
                CEnvHookThea.EnvmapSlots.Reflection,
                plugin));

            //Refraction Env Texture
            this.AvailableHooks.Add(
                new CEnvHookThea(
                CEnvHookThea.EnvmapSlots.Refraction,
                plugin));
        }

        //--------------------------------------------------------------------

        public override void UpdateEnvHookTexture(
            string strNewFilename,
            CEnvHookBase hook)
        {
            // Only Thea hooks are updated; any other hook type is silently ignored.
            CEnvHookThea cHook = hook as CEnvHookThea;
            // The "as" cast also gives null when hook itself is null, so a null hook returns here
            // too.
            if (cHook == null)
                return;

            // The filename is passed straight to the hook, which applies it to the slot chosen
            // when the hook was constructed.
            cHook.UpdateTexture(strNewFilename);
        }

        //--------------------------------------------------------------------

        protected override CAreaLightBase CreateRendererAreaLight()
        {
            return new CAreaLightThea(this.Hdrls3dsMaxPlugin);
        }

        //--------------------------------------------------------------------

        protected override Autodesk.Max.IClass_ID GetRendererAreaLightClassID()
        {
            // Uses the same two halves CAreaLightThea declares, so this id matches the area light
            // class that CreateRendererAreaLight creates.
            return this.Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(
                CAreaLightThea.sm_AreaLightClassIDA,
                CAreaLightThea.sm_AreaLightClassIDB);
        }
    }
}
