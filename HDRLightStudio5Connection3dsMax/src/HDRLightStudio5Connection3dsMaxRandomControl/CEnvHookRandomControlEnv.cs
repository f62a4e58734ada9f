/*
 * Hook for a RandomControl sky object found in the scene. It reads the object's texture using the
 * renderer's param block and texmap IDs, and it changes the image file by addressing the node by
 * name in MaxScript. CRendererRandomControl creates one hook per matching node and calls
 * UpdateTexture directly, since that method is not an override.
 */
using System;

using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxRandomControl
{
    public class CEnvHookRandomControlEnv : CEnvHookNodeBased
    {
        //----------------------------------------------------------------------

        public CEnvHookRandomControlEnv(
            IObject iHookItem,
            IINode iGuiNode,
            HDRLightStudioConnection3dsMaxPlugin plugin)
            :
            base(iHookItem, iGuiNode, plugin)
        {
        }

        //----------------------------------------------------------------------

        public override string ToString()
        {
            // Param block and texmap IDs come from CRendererRandomControl, so both classes must
            // agree on them.
            ITexmap iTexmap = HookObject.GetParamBlock(CRendererRandomControl.TextureParamBlockId).GetTexmap(
                CRendererRandomControl.TexMapId,0,0);
            if (iTexmap == null)
                return GetGuiDisplayName() + " - <NoTextureBound>";

            return GetGuiDisplayName() + " - " + iTexmap.Name;
        }

        //----------------------------------------------------------------------

        public override bool HasValidTextureBound(ref string strError)
        {
            ITexmap iTexmap = HookObject.GetParamBlock(CRendererRandomControl.TextureParamBlockId).GetTexmap(
                CRendererRandomControl.TexMapId, 0, 0);
            if (iTexmap == null)
            {
                strError = "The texture map is NULL.";
                return false;
            }

            return true;
        }

        //----------------------------------------------------------------------

        public void UpdateTexture(string strFilename)
        {
            // The path uses forward slashes inside quotes. In the node name, backslashes are
            // doubled before quotes are escaped, so added backslashes are not doubled again.
            string strFilenameFByS = "\"" + strFilename.Replace('\\', '/') + "\"";
            string strNodeNameEscaped = HookNode.NodeName.Replace("\\", "\\\\").Replace("\"", "\\\"");
            String strQuery = "(getNodeByName \"" + strNodeNameEscaped + "\").sky_color_map.filename = " + strFilenameFByS;

            string strResult = "";
            // The result is not inspected; the redraw shows the changed sky map in the viewports.
            Plugin.ExecuteStringMaxScriptCommand(strQuery, ref strResult);
            Plugin.I3dsMaxInterface.ForceCompleteRedraw(true);
        }
    }
}
