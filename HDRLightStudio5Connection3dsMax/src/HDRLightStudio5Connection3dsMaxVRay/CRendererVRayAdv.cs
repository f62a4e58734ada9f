using System.Linq;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxVRay
{
    public class CRendererVRayAdv : CRendererVRayBase
    {
        /// <summary>
        /// Production renderer variant; the class ID pair picks which 3ds Max renderer this object
        /// stands for.
        /// </summary>
        public CRendererVRayAdv(HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin)
            : base("VRay-Adv",
            cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create(0x73bab286, 0x77f8fd0c), 
            RendererSupport.Production | RendererSupport.AreaLights | RendererSupport.Alpha,
            cHdrlsPlugin)
        {
        }

        /// <summary>
        /// Private constructor to support the creation of (clonable) instances from the CreateInstance() method
        /// </summary>
        /// <param name="refOther">the reference for the new object</param>
        private CRendererVRayAdv(CRendererVRayAdv refOther)
            : base(refOther.Name, refOther.RendererClassId, refOther.RenderSupport, refOther.Hdrls3dsMaxPlugin)
        {
        }

        /// <summary>
        /// Invoke a (derived class's constructor) to duplicate the derived object instance
        /// </summary>
        /// <returns></returns>
        public override CRendererBase CreateInstance()
        {
            return new CRendererVRayAdv(this);
        }
    }
}
