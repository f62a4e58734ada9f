using HDRLightStudio5;
using HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxMaxwell;
using HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxThea;
using HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxVRay;
using Xunit;

namespace HDRLightStudio5Connection3dsMax.Tests
{
    /// <summary>
    /// The panel flags an area light whose editor properties its renderer's light can't show.
    /// </summary>
    public class AreaLightFeatureTests
    {
        static CHDRLSLightProperties Properties(bool bVisibleToCamera, eHDRLSLightFalloff eFalloff)
        {
            CHDRLSLightProperties properties = new CHDRLSLightProperties();
            properties.Parameters.Active = true;
            properties.Parameters.VisibleToCamera = bVisibleToCamera;
            properties.Parameters.eLightFalloff = eFalloff;
            return properties;
        }

        [Fact]
        public void PropertiesTheRendererCannotShowAreReportedWithTheirDetails()
        {
            // Maxwell's area light is always seen by the camera and has quadratic falloff only; it
            // has no scene node here, so the update stops after taking the properties.
            CAreaLightBase maxwell = new CAreaLightMaxwell(null);
            maxwell.PropertyUpdate(Properties(false, eHDRLSLightFalloff.HDRLS_LF_CONSTANT));
            Assert.True(maxwell.UnsupportedFeatures());
            Assert.Equal("Camera visibility off not supported. Constant falloff not supported. \n", maxwell.GetUnsupportedFeaturesDetails());

            maxwell.PropertyUpdate(Properties(true, eHDRLSLightFalloff.HDRLS_LF_QUADRATIC));
            Assert.False(maxwell.UnsupportedFeatures());
            Assert.Equal("", maxwell.GetUnsupportedFeaturesDetails());

            CAreaLightBase thea = new CAreaLightThea(null);
            thea.PropertyUpdate(Properties(false, eHDRLSLightFalloff.HDRLS_LF_CONSTANT));
            Assert.Equal("Constant falloff not supported. \n", thea.GetUnsupportedFeaturesDetails());

            CAreaLightBase vray = new CAreaLightVRay(null);
            vray.PropertyUpdate(Properties(true, eHDRLSLightFalloff.HDRLS_LF_CONSTANT));
            Assert.False(vray.UnsupportedFeatures());
        }
    }
}
