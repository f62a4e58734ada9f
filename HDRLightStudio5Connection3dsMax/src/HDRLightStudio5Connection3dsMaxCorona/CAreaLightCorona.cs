/*
 * Builds or adopts a plane scene node that acts as a Corona area light: the plane carries a Corona
 * light material whose texmap slot and opacity slot each hold a Corona bitmap. SceneNodeCreated
 * builds this chain on a new node, and SceneNodeReused reads it back from an existing node's
 * material; both cache the material and the two bitmaps in fields. UpdateNodeTexture and
 * UpdateNodeCameraVisibility work only through those fields, so one of the two setup methods must
 * succeed first; until then the fields are null and the updates return false.
 * PreTransformCalculation rebuilds WorldMatrix as a scale followed by a rotation.
 */
#region Imports

using Autodesk.Max;
using HDRLightStudio5;
using System;

#endregion

// Change default NameSpace to suit
namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxCorona
{
    /// <summary>
    /// Area light built from a plane carrying a Corona light material.
    /// </summary>
    public class CAreaLightCorona : CAreaLightBase
    {
        #region Public Statics

        /// <summary>
        /// CRendererCorona.GetRendererAreaLightClassID reads this pair; CAreaLightOctane holds the same
        /// values.
        /// </summary>
        public const uint sm_AreaLightClassIDA = 0x081F1DFC;
        public const uint sm_AreaLightClassIDB = 0x77566F65;
        public const SClass_ID sm_AreaLightSuperClassID = (SClass_ID)(0x010);
        /// <summary>
        /// Returned by AreaLightClassNameFormat; it takes two format arguments, {0} and {1}.
        /// </summary>
        public const string sm_AreaLightNameFormat = "CoronaLight_HDRLS_{0}_{1}";
        #endregion

        #region Private Consts

        /// <summary>
        /// Class ID pair and superclass ID that SceneNodeCreated uses to create the light material.
        /// </summary>
        private const uint sm_CoronaLightMaterialClassIDA = 0x53B7717A;
        private const uint sm_CoronaLightMaterialClassIDB = 0x500D5093;
        private const SClass_ID sm_CoronaLightMaterialSuperClassID = (SClass_ID)(0x0C00);

        private const uint sm_CoronaBitmapClassIDA = 0xABBA5784;
        private const uint sm_CoronaBitmapClassIDB = 0x65484244;
        /// <summary>
        /// Sub-texmap slot indices on the light material: 0 is the texmap input and 1 the opacity
        /// input, and SceneNodeReused reads back the same slots that SceneNodeCreated writes.
        /// </summary>
        private const int sm_CoronaBitmapTexmapToCoronaLightMaterial = 0;
        private const int sm_CoronaBitmapOpacityToCoronaLightMaterial = 1;
        private const int sm_CoronaBitmapParamBlockID = 0;
        private const short sm_CoronaBitmapFilenameParamBlockID = 101;

        private const int sm_CoronaLightMaterialParamBlockID = 0;
        /// <summary>
        /// Parameter IDs inside block 0 of the light material: intensity, the texmap and opacity
        /// switches and maps, and camera visibility.
        /// </summary>
        private const short sm_CoronaLightMaterialIntensityParamBlockID = 110;
        private const short sm_CoronaLightMaterialTexmapOnParamBlockID = 112;
        private const short sm_CoronaLightMaterialTexmapParamBlockID = 111;
        private const short sm_CoronaLightMaterialOpacityOnParamBlockID = 151;
        private const short sm_CoronaLightMaterialOpacityParamBlockID = 150;
        private const short sm_CoronaLightMaterialCameraVisibleParamBlockID = 123;
        #endregion


        override public IClass_ID AreaLightClassID
        {
            get
            {
                // Built anew on each read from the two public constants, the same pair that
                // CRendererCorona.GetRendererAreaLightClassID returns.
                return Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create( sm_AreaLightClassIDA, sm_AreaLightClassIDB );
            }
        }

        override public SClass_ID AreaLightClassSID
        {
            get
            {
                return sm_AreaLightSuperClassID;
            }
        }

        override public string AreaLightClassNameFormat
        {
            get
            {
                return sm_AreaLightNameFormat;
            }
        }

        #region Private Variables

        /// <summary>
        /// Superclass ID passed to CreateInstance for both Corona bitmaps; it is an instance field,
        /// unlike the constants above.
        /// </summary>
        private SClass_ID sm_CoronaBitmapSuperClassID = (SClass_ID)(3072 + 16);

        #endregion

        /// <summary>
        /// Declares support for camera visibility and quadratic falloff; the falloff update below
        /// writes nothing, and the material fields start null until a setup method fills them.
        /// </summary>
        public CAreaLightCorona( HDRLightStudioConnection3dsMaxPlugin cHDRLSPlugin )
            : base( cHDRLSPlugin, FeaturesSupported.CameraVisibility | FeaturesSupported.QuadraticFalloff )
        {
            m_iCoronaLightMaterial = null;
            m_iCoronaBitmapTexmap = null;
            m_iCoronaBitmapOpacity = null;
        }

        #region Private Variables

        private IMtl m_iCoronaLightMaterial;
        private ITexmap m_iCoronaBitmapTexmap;
        private ITexmap m_iCoronaBitmapOpacity;

        #endregion

        #region Private Functions

        protected override bool SceneNodeCreated()
        {
            if ( SceneNode == null )
            {
                return false;
            }

            // Reduce the size of the plane to 1.0 x 1.0
            string strNodeName = SceneNode.Name.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" );
            // The node name is escaped so it fits inside a double-quoted MAXScript string: each
            // backslash is doubled and each quote gets a backslash, so a name such as Light"A
            // becomes Light\"A. The script then makes the plane 1.0 by 1.0 with one segment in
            // each direction.
            string strMAXScript = "obj = getnodebyname \"" + strNodeName + "\";obj.length=1.0;obj.width=1.0;obj.lengthsegs=1;obj.widthsegs=1;";
            Hdrls3dsMaxPlugin.ExecuteMaxScriptScript( strMAXScript );

            // Each SetValue below writes at the current interface time and returns false on
            // failure, which stops setup. Any false return leaves the node's material unchanged,
            // because SceneNode.Mtl is assigned last.
            m_iCoronaLightMaterial = (IMtl)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance( sm_CoronaLightMaterialSuperClassID, Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create( sm_CoronaLightMaterialClassIDA, sm_CoronaLightMaterialClassIDB ) );
            if ( m_iCoronaLightMaterial == null )
            {
                return false;
            }

            // Create the Bitmap "Texmap" input
            m_iCoronaBitmapTexmap = (ITexmap)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance( sm_CoronaBitmapSuperClassID, Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create( sm_CoronaBitmapClassIDA, sm_CoronaBitmapClassIDB ) );
            if ( m_iCoronaBitmapTexmap == null )
            {
                return false;
            }

            // Create the Bitmap "Opacity" input
            m_iCoronaBitmapOpacity = (ITexmap)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance( sm_CoronaBitmapSuperClassID, Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create( sm_CoronaBitmapClassIDA, sm_CoronaBitmapClassIDB ) );
            if ( m_iCoronaBitmapOpacity == null )
            {
                return false;
            }

            // Set the Intensity of the light to 1.0
            if ( !m_iCoronaLightMaterial.GetParamBlock( sm_CoronaLightMaterialParamBlockID ).SetValue( sm_CoronaLightMaterialIntensityParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1.0f, 0 ) )
            {
                return false;
            }

            // Enable the use of the Bitmap "Texmap" input
            if ( !m_iCoronaLightMaterial.GetParamBlock( sm_CoronaLightMaterialParamBlockID ).SetValue( sm_CoronaLightMaterialTexmapOnParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1, 0 ) )
            {
                return false;
            }

            // Enable the use of the Bitmap "Opacity" input
            if ( !m_iCoronaLightMaterial.GetParamBlock( sm_CoronaLightMaterialParamBlockID ).SetValue( sm_CoronaLightMaterialOpacityOnParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1, 0 ) )
            {
                return false;
            }

            // Connect the Bitmaps to the inputs
            m_iCoronaLightMaterial.SetSubTexmap( sm_CoronaBitmapTexmapToCoronaLightMaterial, m_iCoronaBitmapTexmap );
            // Slot 0 gets the texmap bitmap and slot 1 the opacity bitmap; UpdateNodeTexture later
            // writes Filename1 and Filename2 into them respectively.
            m_iCoronaLightMaterial.SetSubTexmap( sm_CoronaBitmapOpacityToCoronaLightMaterial, m_iCoronaBitmapOpacity );

            // Set the Plane Object to use the Light's material so it receives the Bitmaps
            SceneNode.Mtl = m_iCoronaLightMaterial;

            return true;
        }

        /// <summary>
        /// Adopts an existing plane by reading the material and the two sub-texmaps back from slots
        /// 0 and 1; returns false if the node, its material or either slot is null.
        /// </summary>
        protected override bool SceneNodeReused()
        {
            if ( SceneNode == null )
            {
                return false;
            }
            m_iCoronaLightMaterial = SceneNode.Mtl;
            if ( m_iCoronaLightMaterial == null )
            {
                return false;
            }

            // Get the Bitmap "Texmap" input
            m_iCoronaBitmapTexmap = m_iCoronaLightMaterial.GetSubTexmap( sm_CoronaBitmapTexmapToCoronaLightMaterial );
            if ( m_iCoronaBitmapTexmap == null )
            {
                return false;
            }

            // Get the Bitmap "Opacity" input
            m_iCoronaBitmapOpacity = m_iCoronaLightMaterial.GetSubTexmap( sm_CoronaBitmapOpacityToCoronaLightMaterial );
            if ( m_iCoronaBitmapOpacity == null )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true so the falloff step counts as done even though nothing is written.
        /// </summary>
        protected override bool UpdateNodeFalloff()
        {
            // The light material has no falloff value to update
            return true;
        }

        protected override bool UpdateNodeCameraVisibility()
        {
            if ( SceneNode == null )
            {
                return false;
            }
            if ( m_iCoronaLightMaterial == null )
            {
                return false;
            }

            // VisibleToCamera maps to 1 or 0 in the material's camera-visibility parameter,
            // written at the current interface time.
            if ( !m_iCoronaLightMaterial.GetParamBlock( sm_CoronaLightMaterialParamBlockID ).SetValue( sm_CoronaLightMaterialCameraVisibleParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, VisibleToCamera ? 1 : 0, 0 ) )
            {
                return false;
            }
            return true;
        }

        protected override bool UpdateNodeTexture()
        {
            // Only the RGB/AAA pair format is accepted, because this light needs two files:
            // Filename1 for the texmap bitmap and Filename2 for the opacity bitmap. Any other
            // format returns false before anything is written; CRendererCorona's settings string
            // requests the rgbaaa file set.
            if ( eDataFormat != HDRLightStudio5.eHDRLSLightImageDataFormat.HDRLS_LIDF_RGB_AAA_PAIR )
            {
                return false;
            }

            if ( SceneNode == null )
            {
                return false;
            }
            if ( m_iCoronaBitmapTexmap == null || m_iCoronaBitmapOpacity == null )
            {
                return false;
            }

            // Set the Filenames of the bitmap textures to the correct filenames
            if ( !m_iCoronaBitmapTexmap.GetParamBlock( sm_CoronaBitmapParamBlockID ).SetValue( sm_CoronaBitmapFilenameParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, Filename1, 0 ) )
            {
                return false;
            }

            // If the first filename was written and this one fails, the texmap keeps its new file
            // while the opacity bitmap keeps its previous one.
            if ( !m_iCoronaBitmapOpacity.GetParamBlock( sm_CoronaBitmapParamBlockID ).SetValue( sm_CoronaBitmapFilenameParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, Filename2, 0 ) )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// WorldMatrix is reset to identity whenever it is not already, so any value it held is
        /// discarded; the result is always the (2,2,1) scale followed by a 180° rotation about Y.
        /// The plane, made 1.0 by 1.0 at creation, then spans 2 by 2 units, and its Z size is
        /// unchanged.
        /// </summary>
        protected override void PreTransformCalculation()
        {
            // Rotate it 180 degree about the Y axis
            // This is equivalent to a REZ rotation
            // By doing so we align the hemisphere of the light (Z+) with the positive Z-Axis...

            if ( !WorldMatrix.IsIdentity )
            {
                WorldMatrix.IdentityMatrix();
            }

            // We only actually use half of the dome (hemisphere)
            // So we need to double the size of the plane
            IPoint3 point3 = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Point3.Create( 2, 2, 1 );
            IMatrix3 scaleMatrix = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create();
            scaleMatrix.IdentityMatrix();
            scaleMatrix.Scale( point3, false );


            WorldMatrix.MultiplyBy( scaleMatrix );


            IMatrix3 iMatrix = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create();
            iMatrix.IdentityMatrix();

            // Add rotation of 180 degrees about axis:
            //  Y


            iMatrix.RotateY( (float)Math.PI );

            // Combine the original matrix with the new matrix:
            WorldMatrix.MultiplyBy( iMatrix );
        }

        #endregion
    }
}
