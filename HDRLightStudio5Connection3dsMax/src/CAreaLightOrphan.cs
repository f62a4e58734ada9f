using System;
using System.Linq;
using Autodesk.Max;

using HDRLightStudio5;

namespace HDRLightStudio5Connection3dsMax
{
    /// <summary>
    /// Orphan lights are lights that have been loaded from scene data, this data is not as complete like our other lights
    /// Orphan light should exist to fill the lack of data, as they will be reused to become part of our AreaLights dictionary.
    /// </summary>
    public sealed class CAreaLightOrphan : CAreaLightBase
    {
        /// <summary>
        /// Wraps a tagged node found in a loaded scene. It has no features and no light data beyond
        /// the ID.
        /// </summary>
        public CAreaLightOrphan(HDRLightStudioConnection3dsMaxPlugin cHDRLSPlugin, UInt32 nLightID, IINode iSceneNode) : base(cHDRLSPlugin, FeaturesSupported.None)
        {
            ID = nLightID;
            SceneNode = iSceneNode;
        }

        /// <summary>
        /// Orphans are never created as new nodes, so no class ID or name format is needed.
        /// </summary>
        public override IClass_ID AreaLightClassID
        {
            get
            {
                return null;
            }
        }

        public override SClass_ID AreaLightClassSID
        {
            get
            {
                return default(SClass_ID);
            }
        }

        public override string AreaLightClassNameFormat
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Every hook returns false, so any create or update sequence run on an orphan stops at the
        /// first hook.
        /// </summary>
        protected override bool SceneNodeCreated()
        {
            return false;
        }

        protected override bool SceneNodeReused()
        {
            return false;
        }

        protected override bool UpdateNodeFalloff()
        {
            return false;
        }

        protected override bool UpdateNodeCameraVisibility()
        {
            return false;
        }

        protected override bool UpdateNodeTexture()
        {
            return false;
        }
    }
}
