/*
 * Standard global-environment hook for RandomControl, differing from its base only in the
 * identifier and display name it reports; CRendererRandomControl returns it from
 * CreateOneAndOnlyEnvHook.
 */
using System;

using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxRandomControl
{
    public class CEnvHookRandomControlStd : CEnvHookStandard
    {
        public CEnvHookRandomControlStd(HDRLightStudioConnection3dsMaxPlugin plugin)
            :
            base(plugin)
        {
        }

        //----------------------------------------------------------------------

        public override string UniqueIdentifier()
        {
            // Distinct from the Octane hook's key, so the two renderers' global hooks are told
            // apart.
            return "RandomControlGlobalEnvTexture";
        }

        //----------------------------------------------------------------------

        public override string GetGuiDisplayName()
        {
            return "RandomControl Environment Texture";
        }
    }
}
