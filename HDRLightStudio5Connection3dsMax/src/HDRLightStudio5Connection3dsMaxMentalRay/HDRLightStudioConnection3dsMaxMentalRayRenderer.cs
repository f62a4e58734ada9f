/*
 * Registers MentalRay as a production-only renderer on the standard renderer path. It supplies no
 * area light of its own, so area lights fall back to 3ds Max standard lights. Its single
 * environment hook differs from the standard hook only in the identifier and display name it
 * reports.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxMentalRay
{
    public class CRendererMentalRay : CRendererStandard
    {
        /// <summary>
        /// The empty settings string means no renderer-specific HDRLS settings are passed to the
        /// base class.
        /// </summary>
        internal static string m_strMentalRaySettings = @"";

        public CRendererMentalRay(HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin)
            : base("NVidia MentalRay", cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create(0x58F67D6C, 0x4FCF3BC3), /* class id for MentalRay */
                   "MentalRay", CRendererBase.RendererSupport.Production, m_strMentalRaySettings, cHdrlsPlugin)
        {
        }

        /// <summary>
        /// Copy constructor behind CreateInstance; every value comes from the source, so the copy
        /// registers with the same name, class ID and support flags.
        /// </summary>
        private CRendererMentalRay(CRendererMentalRay refOther) :
            base(refOther.Name, refOther.RendererClassId, refOther.HdrlsRendererId,
                 refOther.RenderSupport, refOther.RendererSettings, refOther.Hdrls3dsMaxPlugin)
        {
        }

        protected override CEnvHookStandard CreateOneAndOnlyEnvHook(HDRLightStudioConnection3dsMaxPlugin plugin)
        {
            return new CEnvHookMentalRay(plugin);
        }
        public override CRendererBase CreateInstance()
        {
            return new CRendererMentalRay(this);
        }
        protected override CAreaLightBase CreateRendererAreaLight()
        {
            // MentalRay does not provide a plugin area light class - must use MAX standard area lights.
            return null;
        }
        protected override IClass_ID GetRendererAreaLightClassID()
        {
            // MentalRay does not provide a plugin area light class - must use MAX standard area lights.
            return null;
        }
    }

    public class CEnvHookMentalRay : CEnvHookStandard
    {
        public CEnvHookMentalRay(HDRLightStudioConnection3dsMaxPlugin plugin)
            : base(plugin)
        {
        }
        /// <summary>
        /// CHdrlsSceneData stores this hook's project XML under this exact string, so changing it
        /// means data saved under the old string is no longer found.
        /// </summary>
        public override string UniqueIdentifier()
        {
            return "MentalRayGlobalEnvTexture";
        }
        public override string GetGuiDisplayName()
        {
            return "NVidia MentalRay Environment Texture";
        }
    }
}
