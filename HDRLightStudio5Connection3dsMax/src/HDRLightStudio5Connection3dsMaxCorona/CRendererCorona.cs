/*
 * Registers the Corona renderer for production rendering with area lights and alpha, passing a
 * settings XML to the base class. Environment support comes from two hooks: CEnvHookCoronaStd as
 * the single global hook, plus an added CEnvHookCorona for the renderer's own background texmap.
 * Area lights are CAreaLightCorona objects, identified by the class ID pair that class exposes.
 */
#region Imports

using Autodesk.Max;
using HDRLightStudio5;

#endregion

// Change default NameSpace to suit
namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxCorona
{
    // Enhance the functionality of the base class
    // "CRendererBase"

    public class CRendererCorona : CRendererStandard
    {
        #region Constants

        /// <summary>
        /// Requests the rgbaaa area light file set in exr format;
        /// CAreaLightCorona.UpdateNodeTexture accepts only the RGB/AAA pair format.
        /// </summary>
        internal static string m_strCoronaSettings = "<?xml version=\"1.0\"?><HDRLSSettings><HDRLSSetting>area_light_file_set,rgbaaa</HDRLSSetting><HDRLSSetting>area_light_format,exr</HDRLSSetting></HDRLSSettings>";

        protected static uint sm_RendererClassIdA = 1655201228;
        protected static uint sm_RendererClassIdB = 1379677700;

        #endregion

        #region Constructors

        public CRendererCorona( HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
            : base( "Corona", cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create( sm_RendererClassIdA, sm_RendererClassIdB ), "Corona", RendererSupport.Production | RendererSupport.AreaLights | RendererSupport.Alpha, m_strCoronaSettings, cHdrlsPlugin )
        {
        }

        private CRendererCorona( CRendererCorona refOther )
            : base( refOther.Name, refOther.RendererClassId, refOther.HdrlsRendererId, refOther.RenderSupport, refOther.RendererSettings, refOther.Hdrls3dsMaxPlugin )
        {
        }

        #endregion

        #region Clone

        public override CRendererBase CreateInstance()
        {
            //--- Spawn clone ---
            // Call the copy constructor:
            return new CRendererCorona( this );
        }

        #endregion

        #region EnvHooks

        protected override CEnvHookStandard CreateOneAndOnlyEnvHook( HDRLightStudioConnection3dsMaxPlugin plugin )
        {
            return new CEnvHookCoronaStd( plugin );
        }

        /// <summary>
        /// The Corona-specific hook is appended after the base class has filled AvailableHooks, so
        /// it follows the standard hooks; each call adds a new instance.
        /// </summary>
        public override void PopulateEnvHooks( HDRLightStudioConnection3dsMaxPlugin plugin )
        {
            // Populate the standard Env Hooks
            base.PopulateEnvHooks( plugin );

            // Add the corona specific env hook
            AvailableHooks.Add( new CEnvHookCorona( plugin ) );
        }

        /// <summary>
        /// Dispatches by type: CEnvHookCorona derives from CEnvHookBase rather than
        /// CEnvHookCoronaStd, so at most one cast succeeds, and any other hook type is ignored. The
        /// standard hook's own UpdateTexture is called here instead of the base renderer update.
        /// </summary>
        public override void UpdateEnvHookTexture( string strNewFilename, CEnvHookBase hook )
        {
            // Check if this a Standard Corona Env hook
            CEnvHookStandard stdcoronaHook = (hook as CEnvHookCoronaStd);
            if ( stdcoronaHook != null )
            {
                stdcoronaHook.UpdateTexture( strNewFilename );
                return;
            }

            // Check if this is a Corona Env hook
            CEnvHookCorona coronaHook = (hook as CEnvHookCorona);
            if ( coronaHook != null )
            {
                coronaHook.UpdateTexture( strNewFilename );
                return;
            }
        }

        #endregion

        /// <summary>
        /// Creates a new CAreaLightCorona on each call, bound to this renderer's plugin.
        /// </summary>
        protected override CAreaLightBase CreateRendererAreaLight()
        {
            // Create Corona area light object
            return new CAreaLightCorona( Hdrls3dsMaxPlugin );
        }

        protected override IClass_ID GetRendererAreaLightClassID()
        {
            // Set Plane object as class id used
            return Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create( CAreaLightCorona.sm_AreaLightClassIDA, CAreaLightCorona.sm_AreaLightClassIDB );
        }
    }
}
