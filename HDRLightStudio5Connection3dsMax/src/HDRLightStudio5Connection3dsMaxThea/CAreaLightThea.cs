/*
 * Represents an area light as a Thea mesh light: a geometry node carrying a Thea material whose
 * emittance and clipping slots each hold a bitmap texture. SceneNodeCreated builds that material
 * and its two bitmaps for a new node. SceneNodeReused recovers the same three objects from an
 * existing node's material by reading the same block and parameter IDs back. UpdateNodeTexture
 * later points the two bitmaps at a pair of image files. PreTransformCalculation sets the fixed
 * scale and turn held in the node's world matrix.
 */
using System;
using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax
{
  namespace HDRLightStudio5Connection3dsMaxThea
  {
    public class CAreaLightThea : CAreaLightBase
    {
      /* Construction/Destruction
       */
      public CAreaLightThea(HDRLightStudioConnection3dsMaxPlugin cHDRLSPlugin)
        : base (cHDRLSPlugin, (FeaturesSupported.CameraVisibility | FeaturesSupported.QuadraticFalloff))
      {
        // These stay null until SceneNodeCreated or SceneNodeReused fills them; UpdateNodeTexture
        // returns false while either bitmap is null.
        m_iTheaMaterial = null;     
        m_iEmittanceBitmap = null;
        m_iClippingBitmap = null;
      }

      /* Class Interface
       */
      public override IClass_ID AreaLightClassID
      {
        get
        {
          // Builds a new class ID object from the two constant halves each time the property is
          // read.
          return Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(sm_AreaLightClassIDA, sm_AreaLightClassIDB);
        }
      }

      public override SClass_ID AreaLightClassSID
      {
        // Registered under the geometry object super class, matching sm_AreaLightSuperClassID,
        // because the node is a mesh whose light comes from its material.
        get { return SClass_ID.Geomobject; }
      }

      public override string AreaLightClassNameFormat
      {
        get { return sm_AreaLightNameFormat; }
      }


      /* Implementing CAreaLightBase
       */
      protected override bool SceneNodeCreated()
      {
        if (null == SceneNode)
          return false;

        // Thea Meshlights are simply the shape with an emittance supporting material attached to it.
        // The spheres created by the UI are too small probably and their position too high in space to see any light emission so we set their actual dimensions to 1m x 1m.
        // The shape itself doesn't actually have dimensions, instead the dimensions are parameters on the modifier so 1x1m is a default anyway regardless of what we do here.
        // Thus the following cmds probably have no meaning but writing them nonetheless in case I determine the reasons for this later.
        string strNodeName = SceneNode.Name.Replace ("\\", "\\\\").Replace ("\"", "\\\"");
        // The name was escaped for a MaxScript string literal, with backslashes doubled before
        // quotes are escaped; doing it the other way round would also double the backslash just
        // added in front of each quote. A node named a"b\c is looked up as "a\"b\\c".
        string strMaxScriptScript = @"obj = getnodebyname " + "\"" + strNodeName + "\"" + ";obj.length=1.0;obj.width=1.0;obj.lengthsegs=1;obj.widthsegs=1;";
        Hdrls3dsMaxPlugin.ExecuteMaxScriptScript (strMaxScriptScript);

        // Create the emitter material
        m_iTheaMaterial = (IMtl)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(sm_TheaMaterialSuperClassID, Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(sm_TheaMaterialClassIDA, sm_TheaMaterialClassIDB));
        // From here on, any failure returns false before the material is assigned to the node,
        // though fields already set keep the objects they were given.
        if (null == m_iTheaMaterial)
          return false;

        // Create the emission mapping image
        m_iEmittanceBitmap = Hdrls3dsMaxPlugin.I3dsMaxGlobal.NewDefaultBitmapTex;
        if (null == m_iEmittanceBitmap)
          return false;

        // Create the clipping image
        m_iClippingBitmap = Hdrls3dsMaxPlugin.I3dsMaxGlobal.NewDefaultBitmapTex;
        if (null == m_iClippingBitmap)
          return false;

        // Setup the default Thea material details
        // Structure
        if (!m_iTheaMaterial.GetParamBlock(sm_TheaMaterialStructureParamBlockID).SetValue(
                                                                          sm_TheaMaterialStructureLayersParamBlockID,
                                                                          Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                          (IMtl)null,
                                                                          0))
          return false;

        // Clipping
        if (!(m_iTheaMaterial.GetParamBlock(sm_TheaMaterialClippingParamBlockID).SetValue (
                                                                                            sm_TheaMaterialClippingClippingEnabledParamBlockID,
                                                                                            Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                                            1,
                                                                                            0)))
          return false;

        // Each SetValue writes at the current scene time to a block index and parameter ID taken
        // from the constants below; a false return stops creation.
        if (!(m_iTheaMaterial.GetParamBlock(sm_TheaMaterialClippingParamBlockID).SetValue (
                                                                                            sm_TheaMaterialClippingSoftClippingParamBlockID,
                                                                                            Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                                            1,
                                                                                            0)))
          return false;

        // The clipping texture slot gets m_iClippingBitmap; SceneNodeReused later reads it back
        // from this same block and parameter, and UpdateNodeTexture gives it Filename2.
        if (!(m_iTheaMaterial.GetParamBlock (sm_TheaMaterialClippingParamBlockID).SetValue (
                                                                                            sm_TheaMaterialClippingTextureParamBlockID,
                                                                                            Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                                            m_iClippingBitmap,
                                                                                            0)))
          return false;

        // Emittance 
        if (!(m_iTheaMaterial.GetParamBlock (sm_TheaMaterialEmittanceParamBlockID).SetValue (
                                                                                              sm_TheaMaterialEmittanceEmittanceEnabledParamBlockID,
                                                                                              Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                                              1,
                                                                                              0)))
          return false;

        if (!(m_iTheaMaterial.GetParamBlock (sm_TheaMaterialEmittanceParamBlockID).SetValue (
                                                                                              sm_TheaMaterialEmittanceEmittanceTypeParamBlockID,
                                                                                              Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                                              1,
                                                                                              0)))
          return false;

        // The emittance texture slot gets m_iEmittanceBitmap, which UpdateNodeTexture later points
        // at Filename1.
        if (!(m_iTheaMaterial.GetParamBlock (sm_TheaMaterialEmittanceParamBlockID).SetValue (
                                                                                              sm_TheaMaterialEmittanceTextureParamBlockID,
                                                                                              Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                                              m_iEmittanceBitmap,
                                                                                              0)))
          return false;

        // Writes an integer 9 to the power type parameter; the next two values are float literals,
        // so SetValue's float overload is chosen for units and efficacy.
        if (!(m_iTheaMaterial.GetParamBlock (sm_TheaMaterialEmittanceParamBlockID).SetValue (
                                                                                              sm_TheaMaterialEmittancePowerTypeParamBlockID,
                                                                                              Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                                              9,
                                                                                              0)))
          return false;

        if (!(m_iTheaMaterial.GetParamBlock (sm_TheaMaterialEmittanceParamBlockID).SetValue (
                                                                                              sm_TheaMaterialEmittancePowerUnitsParamBlockID,
                                                                                              Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                                              1.0f,
                                                                                              0)))
          return false;

        // Efficacy is given a fixed default of 100.0.
        if (!(m_iTheaMaterial.GetParamBlock (sm_TheaMaterialEmittanceParamBlockID).SetValue (
                                                                                              sm_TheaMaterialEmittanceEfficacyParamBlockID,
                                                                                              Hdrls3dsMaxPlugin.I3dsMaxInterface.Time,
                                                                                              100.0f,
                                                                                              0)))
          return false;

        // Assign the material to the shape.
        SceneNode.Mtl = m_iTheaMaterial;

        // Reaching this point means every parameter was written and the node now carries the
        // configured material.
        return true;
      }
      /// <summary>
      /// Rebuilds the three fields from a node that SceneNodeCreated set up earlier, reading the
      /// textures back from the same block and parameter IDs. It returns false if the node has no
      /// material or either texture slot is empty.
      /// </summary>
      protected override bool SceneNodeReused()
      {
        if (null == SceneNode)
          return false;

        // It is assumed that if we are reusing the scene node then that it was created before and has a valid material of the correct type.
        m_iTheaMaterial = SceneNode.Mtl;
        if (null == m_iTheaMaterial)
          return false;

        // Get the images
        m_iClippingBitmap = (IBitmapTex)m_iTheaMaterial.GetParamBlock (sm_TheaMaterialClippingParamBlockID).GetTexmap (sm_TheaMaterialClippingTextureParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 0);
        if (null == m_iClippingBitmap)
          return false;

        // The slot content is cast to IBitmapTex, matching the bitmap texture SceneNodeCreated
        // stored there.
        m_iEmittanceBitmap = (IBitmapTex)m_iTheaMaterial.GetParamBlock(sm_TheaMaterialEmittanceParamBlockID).GetTexmap(sm_TheaMaterialEmittanceTextureParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 0);
        if (null == m_iEmittanceBitmap)
          return false;

        return true;
      }

      /// <summary>
      /// Reports success without changing the node, so a falloff update never fails for this light
      /// type.
      /// </summary>
      protected override bool UpdateNodeFalloff()
      {
        return true;
      }

      /// <summary>
      /// Copies VisibleToCamera onto the node's primary visibility flag; this backs the
      /// CameraVisibility feature passed to the base constructor.
      /// </summary>
      protected override bool UpdateNodeCameraVisibility()
      {
        if (null == SceneNode)
          return false;

        SceneNode.PrimaryVisibility = VisibleToCamera;

        return true;
      }

      protected override bool UpdateNodeTexture()
      {
        // Only HDRLS_LIDF_RGB_8BIT_AAA_TIFF_PAIR data is accepted, because the light uses two
        // files: Filename1 feeds the emittance map and Filename2 the clipping map.
        if (HDRLightStudio5.eHDRLSLightImageDataFormat.HDRLS_LIDF_RGB_8BIT_AAA_TIFF_PAIR != eDataFormat)
          return false;

        if (null == SceneNode)
          return false;

        // Both bitmaps must have been set by SceneNodeCreated or SceneNodeReused before the file
        // names can be set.
        if (null == m_iEmittanceBitmap || null == m_iClippingBitmap)
          return false;

        m_iEmittanceBitmap.SetMapName (Filename1, false);
        m_iClippingBitmap.SetMapName (Filename2, false);

        return true;
      }


      /* Overrides for CAreaLightBase
       */
      protected override void PreTransformCalculation()
      {
        // Not sure why but the WorldMatrix will not always be identity but in strange values e.g -1.1923880370497249E-32, 1.192276356064248E-32, 1.8774748345401279E-16. 
        // Only occurs when plugin reuses existing node and only affects node origin.
        if (!WorldMatrix.IsIdentity)
          WorldMatrix.IdentityMatrix();

        // WorldMatrix was just forced to identity, so afterwards it holds only this fixed scale
        // and turn, whatever it held before.
        IPoint3 vScale = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Point3.Create (2.0f, 2.0f, 1.0f);

        IMatrix3 matScale = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create();
        matScale.IdentityMatrix();
        matScale.Scale (vScale, false);

        WorldMatrix.MultiplyBy (matScale);

        IMatrix3 matRot = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create ();
        matRot.IdentityMatrix();
        // Up to float rounding, a scale of (2,2,1) and a turn of π about Y are both diagonal, so
        // the product is the same in either order. (x,y,z) maps to (-2x,2y,-z); for example
        // (1,0,1) becomes (2,0,1), then (-2,0,-1).
        matRot.RotateY ((float)Math.PI);

        WorldMatrix.MultiplyBy (matRot);
      }


      /* Data Members
       */
      public const uint sm_AreaLightClassIDA = 0x81F1DFCu;
      /// <summary>
      /// The two halves of the light's class ID, combined in AreaLightClassID.
      /// </summary>
      public const uint sm_AreaLightClassIDB = 0x77566F65u;
      public const SClass_ID sm_AreaLightSuperClassID = SClass_ID.Geomobject;
      /// <summary>
      /// Name format with two positional placeholders.
      /// </summary>
      public const string sm_AreaLightNameFormat = @"TheaLight_HDRLS_{0}_{1}";

      private const uint sm_BitmapThea_ClassIDA = 0x30260307u;
      private const uint sm_BitmapThea_ClassIDB = 0x35535B85u;

      private const SClass_ID sm_BitmapTheaSuperClassID = SClass_ID.Texmap;

      private const uint sm_TheaMaterialClassIDA = 0x11DCACDD;
      /// <summary>
      /// With the material super class, this class ID is what SceneNodeCreated passes to
      /// CreateInstance to build the emitter material.
      /// </summary>
      private const uint sm_TheaMaterialClassIDB = 0x446400F0;

      private const SClass_ID sm_TheaMaterialSuperClassID = SClass_ID.Material;


      /* Param Block IDs for Thea Material
       */
      private const int sm_TheaMaterialStructureParamBlockID = 0;
      /// <summary>
      /// Each block index (int) is paired with parameter IDs (short) inside that block.
      /// SceneNodeReused relies on the clipping and emittance texture IDs being the same ones
      /// SceneNodeCreated wrote to.
      /// </summary>
      private const short sm_TheaMaterialStructureLayersParamBlockID = 0;


      private const int sm_TheaMaterialClippingParamBlockID = 2;
      private const short sm_TheaMaterialClippingClippingEnabledParamBlockID = 0;
      private const short sm_TheaMaterialClippingSoftClippingParamBlockID = 1;
      private const short sm_TheaMaterialClippingTextureParamBlockID = 2;

      private const int sm_TheaMaterialEmittanceParamBlockID = 4;
      private const short sm_TheaMaterialEmittanceEmittanceEnabledParamBlockID = 0;
      private const short sm_TheaMaterialEmittanceEmittanceTypeParamBlockID = 1;
      private const short sm_TheaMaterialEmittanceTextureParamBlockID = 4;
      private const short sm_TheaMaterialEmittancePowerTypeParamBlockID = 7;
      private const short sm_TheaMaterialEmittancePowerUnitsParamBlockID = 8;
      private const short sm_TheaMaterialEmittanceEfficacyParamBlockID = 11;

      /// <summary>
      /// The material, plus the two bitmaps placed in its clipping and emittance texture slots.
      /// </summary>
      private IMtl m_iTheaMaterial;
      private IBitmapTex m_iEmittanceBitmap;
      private IBitmapTex m_iClippingBitmap;
    }
  }
}
