/*
 * Registers the Octane renderer for production rendering with area lights and alpha, passing a
 * settings XML to the base class. Its single global hook is CEnvHookOctaneStd, which is updated
 * only after the hook reports a valid bound texture. Its area lights are CAreaLightOctane objects,
 * identified by that class's class ID pair.
 */
#region Imports

using Autodesk.Max;
using HDRLightStudio5;

#endregion

// Change default NameSpace to suit
namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxOctane
{
    // Enhance the functionality of the base class
    // "CRendererBase"

    public class CRendererOctane : CRendererStandard
    {
        #region Constants

        /// <summary>
        /// Requests the rgba area light file set in exr format, whereas Corona requests rgbaaa.
        /// </summary>
        internal static string m_strOctaneSettings = "<?xml version=\"1.0\"?><HDRLSSettings><HDRLSSetting>area_light_file_set,rgba</HDRLSSetting><HDRLSSetting>area_light_format,exr</HDRLSSetting></HDRLSSettings>";

        protected static uint sm_RendererClassIdA = 2717442453;
        protected static uint sm_RendererClassIdB = 1319335807;

        #endregion

        #region Constructors

        public CRendererOctane( HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
            : base( "Octane", cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create( sm_RendererClassIdA, sm_RendererClassIdB ), "Octane", RendererSupport.Production | RendererSupport.AreaLights | RendererSupport.Alpha, m_strOctaneSettings, cHdrlsPlugin )
        {
        }

        private CRendererOctane( CRendererOctane refOther )
            : base( refOther.Name, refOther.RendererClassId, refOther.HdrlsRendererId, refOther.RenderSupport, refOther.RendererSettings, refOther.Hdrls3dsMaxPlugin )
        {
        }

        #endregion

        #region EnvHooks

        protected override CEnvHookStandard CreateOneAndOnlyEnvHook( HDRLightStudioConnection3dsMaxPlugin plugin )
        {
            return new CEnvHookOctaneStd( plugin );
        }

        public override void UpdateEnvHookTexture( string strNewFilename, CEnvHookBase hook )
        {
            CEnvHookOctaneStd octaneHook = (hook as CEnvHookOctaneStd);
            if ( octaneHook == null )
            {
                return;
            }
            // strError only receives HasValidTextureBound's message; an invalid binding, or a hook
            // of another type, leaves the texture unchanged without any message.
            string strError = "";
            if ( !octaneHook.HasValidTextureBound( ref strError ) )
            {
                return;
            }
            octaneHook.UpdateTexture( strNewFilename );
        }

        #endregion

        //--- Spawn clone ---
        // Call the copy constructor:
        public override CRendererBase CreateInstance()
        {
            return new CRendererOctane( this );
        }

        /// <summary>
        /// Creates a new CAreaLightOctane on each call, bound to this renderer's plugin.
        /// </summary>
        protected override CAreaLightBase CreateRendererAreaLight()
        {
            // Create Octane area light object
            return new CAreaLightOctane( Hdrls3dsMaxPlugin );
        }

        protected override IClass_ID GetRendererAreaLightClassID()
        {
            // Set Plane object as class id used
            return Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create( CAreaLightOctane.sm_AreaLightClassIDA, CAreaLightOctane.sm_AreaLightClassIDB );
        }
    }
}
