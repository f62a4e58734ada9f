using System;
using System.Globalization;
using System.Linq;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxVRay
{
    /// <summary>
    /// VRay renderer class for generating and controlling an Area Light
    /// </summary>
    public class CAreaLightVRay : CAreaLightBase
    {
        // Unique ClassID for our VRayLight - PLANE
        public const uint sm_AreaLightClassIDA = 0x3c5575a1;
        public const uint sm_AreaLightClassIDB = 0x5fd602df;
        /// <summary>
        /// The constant of this enum is what is compared, not a raw number.
        /// </summary>
        public const Autodesk.Max.SClass_ID sm_AreaLightSuperClassID = Autodesk.Max.SClass_ID.Light;   // The SuperClassID of a VRayLight is 0x30

        /// <summary>
        /// The two placeholders are filled by the base class to make unique node names.
        /// </summary>
        public const string sm_AreaLightNameFormat = "VRayLight_HDRLS_{0}_{1}";

        // ClassID and SuperClassID for our VRayHDRI
        public const uint sm_VRayHDRIClassIDA = 0x6769144b;
        public const uint sm_VRayHDRIClassIDB = 0x02c1017d;
        public const Autodesk.Max.SClass_ID sm_VRayHDRISuperClassID = Autodesk.Max.SClass_ID.Texmap;  // The SuperClassID of a VRayHDRI is 0xC10

        // constants from VRayTexturesParams.h (remember they start at 0x0 as the core 3ds Max is responsible for index 0x0 at start of class)
        private const int sm_VRayHDRIParamBlockID = 0x0;
        private const int sm_VRayHDRIHDRIMapNameParamBlockID = 0x0;

        // colourspace
        private const int sm_VRayHDRIColourSpaceParamBlockID = 12;


        // members
        private Autodesk.Max.ITexmap m_iVRayHDRI;

        /// <summary>
        /// Class ID of our custom VRayLight - Plane
        /// </summary>
        public override Autodesk.Max.IClass_ID AreaLightClassID
        {
            get 
            {
                return Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(sm_AreaLightClassIDA, sm_AreaLightClassIDB);
            }
        }

        /// <summary>
        /// Super Class ID of a VRayLight (light is 0x00000030)
        /// </summary>
        public override Autodesk.Max.SClass_ID AreaLightClassSID
        {
            get { return sm_AreaLightSuperClassID; }
        }

        /// <summary>
        /// The format string used to generate unique node names
        /// </summary>
        public override string AreaLightClassNameFormat
        {
            get { return sm_AreaLightNameFormat; }
        }

        /// <summary>
        /// VRay Area Light constructor
        /// </summary>
        /// <param name="cHDRLSPlugin">the 3ds Max plugin</param>
        public CAreaLightVRay(HDRLightStudioConnection3dsMaxPlugin cHDRLSPlugin)
            : base(cHDRLSPlugin, FeaturesSupported.CameraVisibility | FeaturesSupported.QuadraticFalloff | FeaturesSupported.ConstantFalloff)
        {
            m_iVRayHDRI = null;
        }

        /// <summary>
        /// Escape a value for use inside a MaxScript string literal
        /// </summary>
        /// <param name="strValue">value to escape</param>
        /// <returns>the escaped value</returns>
        private static string EscapeMaxScriptString(string strValue)
        {
            if (strValue == null)
                return null;

            // Backslashes are escaped first; doing quotes first would double the backslashes that
            // quote escaping adds.
            return strValue.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Perform any downstream tasks after a Node has completed being setup
        /// </summary>
        /// <returns></returns>
        protected override bool SceneNodeCreated()
        {
            if (SceneNode == null)  // MUST have the custom node
                return false;

            // our custom VRayLight
            string command = "obj = getnodebyname \"" + EscapeMaxScriptString(SceneNode.Name) + "\";obj.type=0;obj.size0=1.0;obj.size1=1.0;obj.invisible=false;obj.nodecay=true;obj.texmap_on=true;obj.multiplier=1.0;";
            Hdrls3dsMaxPlugin.ExecuteMaxScriptScript(command);

            // retrieve the VRayHDRI texmap
            command = "obj = getnodebyname \"" + EscapeMaxScriptString(SceneNode.Name) + "\";obj.texmap=VRayHDRI();obj.texmap;";
            Hdrls3dsMaxPlugin.ExecuteTexMapMaxScriptCommand(command, ref m_iVRayHDRI);
            if (m_iVRayHDRI == null)
                return false;

            // Sets the colour space parameter to 2, which the inline comment calls CUSTOM; a
            // failed write rejects the node.
            if (!m_iVRayHDRI.GetParamBlock(sm_VRayHDRIParamBlockID).SetValue(sm_VRayHDRIColourSpaceParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 2, 0))  // set to CUSTOM                
                return false;


            return true;
        }

        /// <summary>
        /// Duplicate a previous instance of the super class from scene node
        /// </summary>
        /// <returns></returns>
        protected override bool SceneNodeReused()
        {
            if (SceneNode == null)    // MUST have found a VRayLight
                return false;

            // retrieve the VRayHDRI texmap
            string command = "obj = getnodebyname \"" + EscapeMaxScriptString(SceneNode.Name) + "\";obj.texmap;";
            Hdrls3dsMaxPlugin.ExecuteTexMapMaxScriptCommand(command, ref m_iVRayHDRI);
            if (m_iVRayHDRI == null)
                return false;

            return true;
        }

        /// <summary>
        /// Update the node cast positive/negative light falloff
        /// </summary>
        /// <returns></returns>
        protected override bool UpdateNodeFalloff()
        {
            // VRayLight custom props
            string strScript = "obj = getnodebyname \"" + EscapeMaxScriptString(SceneNode.Name) + "\";obj.noDecay=";
            // Only quadratic and constant falloff are supported; any other value makes no script
            // change and returns false.
            switch (eFalloff)
            {
                case HDRLightStudio5.eHDRLSLightFalloff.HDRLS_LF_QUADRATIC:
                    strScript += "false;";
                    break;
                case HDRLightStudio5.eHDRLSLightFalloff.HDRLS_LF_CONSTANT:
                    strScript += "true;";
                    break;
                default:
                    return false;
            }

            Hdrls3dsMaxPlugin.ExecuteMaxScriptScript(strScript);

            return true;
        }

        /// <summary>
        /// Update the node camera visibility flag
        /// </summary>
        /// <returns></returns>
        protected override bool UpdateNodeCameraVisibility()
        {
            // VRayLight custom props
            string strScript = "obj = getnodebyname \"" + EscapeMaxScriptString(SceneNode.Name) + "\";obj.invisible=";
            // The flag is inverted: the script sets "invisible", so visible to the camera means
            // false.
            if (VisibleToCamera)
                strScript += "false;";
            else
                strScript += "true;";

            Hdrls3dsMaxPlugin.ExecuteMaxScriptScript(strScript);

            return true;
        }

        /// <summary>
        /// Update the node image texture to an EXR
        /// </summary>
        /// <returns></returns>
        protected override bool UpdateNodeTexture()
        {
            // Only 32-bit EXR data is accepted, which matches the exr setting in
            // m_strVRaySettings.
            if (eDataFormat != HDRLightStudio5.eHDRLSLightImageDataFormat.HDRLS_LIDF_PREMULT_RGBA)
                return false;

            if (SceneNode == null)
                return false;

            // Uses m_iVRayHDRI, which is set only after SceneNodeCreated or SceneNodeReused
            // succeeds.
            m_iVRayHDRI.GetParamBlock(sm_VRayHDRIParamBlockID).SetValue(sm_VRayHDRIHDRIMapNameParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, Filename1, 0);

            return true;
        }

        /// <summary>
        /// Default is Z not Y
        /// </summary>
        protected override void PreTransformCalculation()
        {
            // the defaults for the plane-based VRayLight features are not as we'd normally expect, so lets patch things up before we send the light data

            // VRayLight size is the main size of the plane, so we need to resize the overall plane to be the area
            // and then reset the overall plane to be a useful default size
            // HDRL passes us normalised values, so lets set the actual runtime plane size to be useful 1.0 by 1.0
            string strScript = "obj = getnodebyname \"" + EscapeMaxScriptString(SceneNode.Name) + "\";obj.size0=" + Size.X.ToString(CultureInfo.InvariantCulture) + ";obj.size1=" + Size.Y.ToString(CultureInfo.InvariantCulture) + ";";  // default SceneNode.Size is now a useful 1.0, 1.0 plane        
            Hdrls3dsMaxPlugin.ExecuteMaxScriptScript(strScript);
            // The real size now sits on the light, so the transform is built from a unit plane;
            // e.g. Size 0.3 x 0.2 gives size0=0.3 and size1=0.2, then Size becomes 1 x 1.
            Size.X = 1.0f;
            Size.Y = 1.0f;

            return;
        }
    }
}
