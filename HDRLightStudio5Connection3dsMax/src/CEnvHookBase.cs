using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax
{
    /// <summary>
    /// Base for places whose environment texture the tool can drive. Derived classes name the hook
    /// and check whether it has a usable texture.
    /// </summary>
    public abstract class CEnvHookBase
    {
        public CEnvHookBase( HDRLightStudioConnection3dsMaxPlugin plugin )
        {
            m_plugin = plugin;
        }

        public override string ToString()
        {
            return "<Undefined>";
        }

        /// <summary>
        /// Returns the 3DS Max node for this env hook or null if there is no such node.
        /// Derived classes should override this if they have a associated node. 
        /// </summary>
        /// <returns>null or IINode instance.</returns>
        public virtual IINode GetSceneNode() { return null; }

        public abstract string  UniqueIdentifier();
        public abstract string  GetGuiDisplayName();
        public abstract bool    HasValidTextureBound( ref string strError );

        /// <summary>
        /// Only the two class ID parts are compared; a null ID throws.
        /// </summary>
        protected static bool MatchClassID(IClass_ID class1, IClass_ID class2)
        {
            return class1.PartA == class2.PartA && class1.PartB == class2.PartB;
        }

        protected HDRLightStudioConnection3dsMaxPlugin Plugin { get { return m_plugin; } }

        private HDRLightStudioConnection3dsMaxPlugin m_plugin;
    }
}
