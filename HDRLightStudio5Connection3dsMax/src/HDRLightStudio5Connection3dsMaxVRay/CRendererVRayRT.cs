using System.Linq;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxVRay
{
    /// <summary>
    /// Renderer data and functionality
    /// </summary>
    public class CRendererVRayRT : CRendererVRayBase
    {
        /// <summary>
        /// RT supports ActiveShade but not Production, which is the opposite split from
        /// CRendererVRayAdv.
        /// </summary>
        public CRendererVRayRT(HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin)
            : base("VRay-RT", cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create(0x698a4b98, 0x4edd05f5), 
            RendererSupport.ActiveShade | RendererSupport.AreaLights | RendererSupport.Alpha, 
            cHdrlsPlugin)
        {
        }

        /// <summary>
        /// Private constructor to support the creation of (clonable) instances from the CreateInstance() method
        /// </summary>
        /// <param name="refOther">the reference for the new object</param>
        private CRendererVRayRT(CRendererVRayRT refOther)
            : base(refOther.Name, refOther.RendererClassId, refOther.RenderSupport, refOther.Hdrls3dsMaxPlugin)
        {
        }

        /// <summary>
        /// Invoke a (derived class's constructor) to duplicate the derived object instance
        /// </summary>
        /// <returns></returns>
        public override CRendererBase CreateInstance()
        {
            return new CRendererVRayRT(this);
        }
    }
}
