/*
 * Registers RandomControl as a production renderer and lists its environment hooks: the standard
 * global environment plus one hook per scene node whose evaluated object matches the RandomControl
 * light class. The public constructor fills the static light class ID that the recursive node walk
 * uses, and CreateInstance copies an instance through the private constructor. Texture updates go
 * to the base for the global hook and to the node hook's MaxScript update otherwise. No area light
 * is provided.
 */
using Autodesk.Max;

using HDRLightStudio5;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxRandomControl
{
    public class CRendererRandomControl : CRendererStandard
    {
        /// <summary>
        /// Empty settings string that the public constructor passes to the base as the renderer
        /// settings.
        /// </summary>
        internal static string m_strRandomControlSettings = "";

        private static uint sm_RendererClassIdA = 0x5AE01782;
        private static uint sm_RendererClassIdB = 0x131AB5DC;

        private static uint sm_LightClassIdA = 0x7BF61478;
        private static uint sm_LightClassIdB = 0x522E4705;

        /// <summary>
        /// Null until a CRendererRandomControl is constructed; shared by all instances.
        /// </summary>
        private static IClass_ID sm_LightClassId;

        /// <summary>
        /// IDs read by CEnvHookRandomControlEnv to fetch the sky texmap: param block 0, texmap ID
        /// 2.
        /// </summary>
        private static short sm_TexMapId = 2;
        private static short sm_TextureParamBlockId = 0;
        private static short sm_TextMapFilenameParamBlockId = 0;
        private static short sm_TextMapFilenameParamId = 0;

        //--------------------------------------------------------------------

        private CRendererRandomControl(CRendererRandomControl refOther)
            :
            base(refOther.Name,
            refOther.RendererClassId,
            refOther.HdrlsRendererId,
            refOther.RenderSupport,
            refOther.RendererSettings,
            refOther.Hdrls3dsMaxPlugin)
        {
        }

        //--------------------------------------------------------------------

        public CRendererRandomControl(
            HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin)
            :
            base(
            "RandomControl",
            cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create(RendererClassIdA, RendererClassIdB),
            "RandomControl",
            RendererSupport.Production, m_strRandomControlSettings,
            cHdrlsPlugin)
        {
            //We can only register the env hook class id once the
            //RandomControl renderer has been loaded
            sm_LightClassId = cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create(sm_LightClassIdA, sm_LightClassIdB);
        }

        //--------------------------------------------------------------------

        protected override CEnvHookStandard CreateOneAndOnlyEnvHook(
            HDRLightStudioConnection3dsMaxPlugin plugin)
        {
            //RandomControl supports the standard scene rendering so just return
            //the standard env hook type overload
            return new CEnvHookRandomControlStd(plugin);
        }

        //--------------------------------------------------------------------

        public override void PopulateEnvHooks(
            HDRLightStudioConnection3dsMaxPlugin plugin)
        {
            // Base hooks are added first, then the scene is walked from the root node and matching
            // nodes are appended.
            base.PopulateEnvHooks(plugin);

            PopulateEnvHooks(plugin.I3dsMaxInterface.RootNode, plugin);
        }

        //--------------------------------------------------------------------

        void PopulateEnvHooks(
            IINode iNode,
            HDRLightStudioConnection3dsMaxPlugin plugin)
        {
            // Each node is evaluated at time 0; a node with no world state or object gets no hook,
            // but its children are still visited.
            IObjectState iWorldState = iNode.EvalWorldState(0, true);
            if (iWorldState != null)
            {
                IObject iObject = iWorldState.Obj;
                if (iObject != null)
                {
                    IClass_ID iObjectClassId = iObject.ClassID;
                    // Only nodes whose evaluated object has the RandomControl light class get a
                    // hook, and the hook keeps both the object and the node.
                    if (CRendererBase.MatchClassID(iObjectClassId, LightClassId))
                    {
                        CEnvHookRandomControlEnv cNewEnvHook =
                            new CEnvHookRandomControlEnv(
                            iObject,
                            iNode,
                            plugin);
                        this.AvailableHooks.Add(cNewEnvHook);
                    }
                }
            }

            int nChildCount = iNode.NumberOfChildren;
            // Depth-first recursion over every descendant, one call per node.
            for (int i = 0; i < nChildCount; i++)
            {
                PopulateEnvHooks(iNode.GetChildNode(i), plugin);
            }
        }

        //--------------------------------------------------------------------

        public override void UpdateEnvHookTexture(
            string strNewFilename,
            CEnvHookBase hook)
        {
            // The standard hook is handled by the base; a hook of any other type, or a node hook
            // without an object, is ignored.
            if (hook is CEnvHookRandomControlStd)
            {
                base.UpdateEnvHookTexture(strNewFilename, hook);
                return;
            }

            CEnvHookRandomControlEnv cHook = hook as CEnvHookRandomControlEnv;
            if (cHook == null || cHook.HookObject == null)
                return;

            cHook.UpdateTexture(strNewFilename);
        }

        //--------------------------------------------------------------------

        static uint RendererClassIdA { get { return sm_RendererClassIdA; } }
        static uint RendererClassIdB { get { return sm_RendererClassIdB; } }

        static uint LightClassIdA { get { return sm_LightClassIdA; } }
        static uint LightClassIdB { get { return sm_LightClassIdB; } }

        protected static IClass_ID LightClassId { get { return sm_LightClassId; } }

        public static short TexMapId { get { return sm_TexMapId; } }
        public static short TextureParamBlockId { get { return sm_TextureParamBlockId; } }
        public static short TextMapFilenameParamBlockId { get { return sm_TextMapFilenameParamBlockId; } }
        public static short TextMapFilenameParamId { get { return sm_TextMapFilenameParamId; } }

        //--------------------------------------------------------------------

        public override CRendererBase CreateInstance()
        {
            // Copies name, class ID, renderer ID, support, settings and plugin from this instance.
            return new CRendererRandomControl(this);
        }

        //--------------------------------------------------------------------

        protected override CAreaLightBase CreateRendererAreaLight()
        {
            //RandomControl doesn't support lights so use the
            //standard light settings
            return null;
        }

        //--------------------------------------------------------------------

        protected override Autodesk.Max.IClass_ID GetRendererAreaLightClassID()
        {
            //RandomControl doesn't support lights so use the
            //standard light settings
            return null;
        }
    }
}
