/*
 * Hooks the global environment texture for ART by inheriting every check and update from
 * CEnvHookStandard and overriding only two strings: the unique identifier and the GUI display
 * name.
 */
#region Imports

using Autodesk.Max;
using HDRLightStudio5;

#endregion

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxART
{
    /// <summary>
    /// Global environment texture hook for the ART renderer.
    /// </summary>
    
    public class CEnvHookART : CEnvHookStandard
    {
        public CEnvHookART( HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
            : base( cHdrlsPlugin )
        {
        }


        public override string UniqueIdentifier()
        {
            return "ARTGlobalEnvTexture";
        }
        public override string GetGuiDisplayName()
        {
            return "ART Environment Texture";
        }
    }
}
