using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax
{
    /// <summary>
    /// Base class for environment hooks that are node based. It 
    /// provides basic access to an associated INode object and the hooking object.
    /// </summary>
    public abstract class CEnvHookNodeBased : CEnvHookBase
    {
        /// <summary>
        /// The hook object and node are kept as given, with no null checks.
        /// </summary>
        public CEnvHookNodeBased(IObject iHookItem, IINode iGuiNode, HDRLightStudioConnection3dsMaxPlugin plugin) : base(plugin)
        {
            m_HookObject = iHookItem;
            m_GuiNode    = iGuiNode;
        }

        /// <summary>
        /// Uses the node handle as the identifier, so a null node throws here even though the
        /// display name handles null.
        /// </summary>
        public override string UniqueIdentifier()
        {
            return m_GuiNode.Handle.ToString();
        }

        public override string GetGuiDisplayName()
        {
            if (m_GuiNode == null)
                return "<Unknown-Node>";

            return m_GuiNode.Name;
        }

        public override IINode GetSceneNode()
        {
            return HookNode;
        }

        public IObject HookObject { get { return m_HookObject; } }
        public IINode  HookNode   { get { return m_GuiNode; } }

        protected IObject m_HookObject;
        protected IINode  m_GuiNode;
    }
}
