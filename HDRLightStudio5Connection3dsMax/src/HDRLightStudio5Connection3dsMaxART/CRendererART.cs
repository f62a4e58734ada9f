/*
 * Registers the ART renderer with the plugin under the class ID built from sm_RendererClassIdA and
 * sm_RendererClassIdB, with ActiveAndProduction support, no AreaLights flag and an empty settings
 * string. It hands out CEnvHookART as its single global environment hook, clones itself through
 * the private copy constructor, and returns null from both area-light methods.
 */
#region Imports

using Autodesk.Max;
using HDRLightStudio5;

#endregion

// Change default NameSpace to suit
namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxART
{
    // Enhance the functionality of the base class
    // "CRendererBase"

    public class CRendererART : CRendererStandard
    {
        #region Constants

        /// <summary>
        /// Empty, so no renderer-specific settings reach the base constructor; the Corona and
        /// Octane renderers pass XML here instead.
        /// </summary>
        internal static string m_strARTSettings = "";

        protected static uint sm_RendererClassIdA = 2980325325;
        protected static uint sm_RendererClassIdB = 2688898415;

        #endregion

        #region Constructors

        public CRendererART( HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
            : base( "ART", cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create( sm_RendererClassIdA, sm_RendererClassIdB ), "ART", RendererSupport.ActiveAndProduction, m_strARTSettings, cHdrlsPlugin )
        {
        }

        /// <summary>
        /// Copies every base-class value of an existing instance unchanged; CreateInstance is its
        /// only caller.
        /// </summary>
        private CRendererART( CRendererART refOther )
            : base( refOther.Name, refOther.RendererClassId, refOther.HdrlsRendererId, refOther.RenderSupport, refOther.RendererSettings, refOther.Hdrls3dsMaxPlugin )
        {
        }

        #endregion

        #region EnvHooks

        protected override CEnvHookStandard CreateOneAndOnlyEnvHook( HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
        {
            return new CEnvHookART( cHdrlsPlugin );
        }

        #endregion


        public override CRendererBase CreateInstance()
        {
            //--- Spawn clone ---
            // Call the copy constructor:
            return new CRendererART( this );
        }


        protected override CAreaLightBase CreateRendererAreaLight()
        {
            return null;
        }

        protected override IClass_ID GetRendererAreaLightClassID()
        {
            return null;
        }
    }
}
