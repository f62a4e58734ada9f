/*
 * Builds and maintains a 3ds Max scene node that stands in for an HDR Light Studio area light when
 * Octane renders. For a new node, SceneNodeCreated sizes its geometry through MaxScript and
 * creates a diffuse material, a texture emission, RGB and alpha image texmaps and two 2D
 * transformations. It then sets their defaults, wires them together by sub-texmap slot and assigns
 * the material to the node. For an existing node, SceneNodeReused recovers the same objects by
 * walking those slots. UpdateNodeTexture writes the light image path into the cached image
 * texmaps, so one of those two methods must succeed first.
 */
using System;

using Autodesk.Max;

namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxOctane
{
    public class CAreaLightOctane : CAreaLightBase
	{
		//----------------------------------------------------------------------

		private static string sm_OctaneMoveableProxyProperty = "octane_movable_proxy";

		/// <summary>
		/// Class ID pair and super class returned through AreaLightClassID and AreaLightClassSID;
		/// they identify the kind of object the area light node is built from.
		/// </summary>
		public const uint sm_AreaLightClassIDA = 0x081F1DFC;
		public const uint sm_AreaLightClassIDB = 0x77566F65;
		public const SClass_ID sm_AreaLightSuperClassID = SClass_ID.Geomobject;

		/// <summary>
		/// Exposed through AreaLightClassNameFormat; it has two placeholders, so any Format call
		/// with it must supply at least two arguments.
		/// </summary>
		public const string sm_AreaLightNameFormat = "OctaneLight_HDRLS_{0}_{1}";

		//----------------------------------------------------------------------

		private const uint sm_OctaneDiffuseMaterialClassIDA = 0x499252A7;
		private const uint sm_OctaneDiffuseMaterialClassIDB = 0x78FD2B6C;
		private const SClass_ID sm_OctaneDiffuseMaterialSuperClassID = SClass_ID.Material;

		private const uint sm_OctaneTextureEmissionClassIDA = 0x725E45DC;
		private const uint sm_OctaneTextureEmissionClassIDB = 0x465F3ECC;
		private const SClass_ID sm_OctaneTextureEmissionSuperClassID = SClass_ID.Texmap;

		private const uint sm_OctaneRGBImageClassIDA = 0x6F355BE0;
		private const uint sm_OctaneRGBImageClassIDB = 0x62184838;
		private const SClass_ID sm_OctaneRGBImageSuperClassID = SClass_ID.Texmap;

		private const uint sm_OctaneAlphaImageClassIDA = 0x60CE7986;
		private const uint sm_OctaneAlphaImageClassIDB = 0x64BA14FA;
		private const SClass_ID sm_OctaneAlphaImageSuperClassID = SClass_ID.Texmap;

		private const uint sm_2DTransformationClassIDA = 0x39CD7221;
		private const uint sm_2DTransformationClassIDB = 0x580C2BC8;
		private const SClass_ID sm_2DTransformationSuperClassID = SClass_ID.Texmap;

		/// <summary>
		/// Sub-texmap slot indices used both when linking in SceneNodeCreated and when walking back
		/// in SceneNodeReused; changing a value here stops reuse of nodes that were wired with the
		/// old slot. Both 2D transformations sit in slot 2 of their image texmap.
		/// </summary>
		private const int sm_2DTransformationToOctaneRGBImage = 2;
		private const int sm_2DTransformationToOctaneAlphaImage = 2;
		private const int sm_OctaneRGBImageToOctaneTextureEmission = 0;
		private const int sm_OctaneTextureEmissionToOctaneDiffuseMaterial = 8;
		private const int sm_OctaneAlphaImageToOctaneDiffuseMaterial = 5;

		private const int sm_OctaneDiffuseMaterialParamBlockID = 0;
		private const short sm_OctaneDiffuseMaterialColourParamBlockID = 0x2B22;

		private const int sm_OctaneTextureEmissionParamBlockID = 0;
		private const short sm_OctaneTextureEmissionPowerParamBlockID = 0x2CD0;
		private const short sm_OctaneTextureEmissionSurfaceParamBlockID = 0x2E50;

		private const int sm_OctaneRGBImageParamBlockID = 0;
		private const short sm_OctaneRGBImageFileParamBlockID = 0x55D8;
		private const short sm_OctaneRGBImagePowerParamBlockID = 0x2CD1;
		private const short sm_OctaneRGBImageGammaParamBlockID = 0x2B8C;


		/// <summary>
		/// These are the same parameter IDs as the RGB image block, so both image texmaps take
		/// File, Power and Gamma under identical IDs.
		/// </summary>
		private const int sm_OctaneAlphaImageParamBlockID = 0;
		private const short sm_OctaneAlphaImageFileParamBlockID = 0x55D8;
		private const short sm_OctaneAlphaImagePowerParamBlockID = 0x2CD1;
		private const short sm_OctaneAlphaImageGammaParamBlockID = 0x2B8C;

		//----------------------------------------------------------------------

		private IMtl m_iOctaneDiffuseMaterial = null;
		/// <summary>
		/// Filled by SceneNodeCreated or SceneNodeReused; UpdateNodeTexture returns false while the
		/// two image texmaps are still null.
		/// </summary>
		private ITexmap m_iOctaneTextureEmission = null;
		private ITexmap m_iOctaneRGBImage = null;
		private ITexmap m_iRGB2DTransformation = null;
		private ITexmap m_iOctaneAlphaImage;
		private ITexmap m_iAlphaImage2DTransformation = null;

		//----------------------------------------------------------------------

		public override IClass_ID AreaLightClassID { get { return Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(CAreaLightOctane.sm_AreaLightClassIDA, CAreaLightOctane.sm_AreaLightClassIDB); } }

		//----------------------------------------------------------------------

		public override SClass_ID AreaLightClassSID { get { return CAreaLightOctane.sm_AreaLightSuperClassID; } }

		//----------------------------------------------------------------------

		public override string AreaLightClassNameFormat { get { return CAreaLightOctane.sm_AreaLightNameFormat; } }

		//----------------------------------------------------------------------

		public CAreaLightOctane(HDRLightStudioConnection3dsMaxPlugin cHDRLSPlugin)
			: base(cHDRLSPlugin, FeaturesSupported.CameraVisibility |FeaturesSupported.QuadraticFalloff )
		{
		}
	
		//----------------------------------------------------------------------

		protected override bool SceneNodeCreated()
		{
			// Every later step dereferences SceneNode, so a missing node ends creation before
			// anything is made.
			if (SceneNode == null)
				return false;

			// Backslashes are doubled before quotes are escaped, so the backslash added in front
			// of a quote is not doubled again; a node named Light"1 is embedded in the MaxScript
			// literal as Light\"1.
			string strNodeNameEscaped = SceneNode.Name.Replace("\\", "\\\\").Replace("\"", "\\\"");
			// Sets length and width to 1.0 with a single segment each way; the 2, 2, 1 scale in
			// PreTransformCalculation then doubles both sides to 2.0.
			String strMaxScriptCommand =
				"obj = getnodebyname \"" + strNodeNameEscaped +
				"\";"+
				"obj.length=1.0;" +
				"obj.width=1.0;" +
				"obj.lengthsegs=1;" +
				"obj.widthsegs=1;";

			// No result is read back from this call, so the steps below run whatever the script
			// did.
			this.Hdrls3dsMaxPlugin.ExecuteMaxScriptScript(strMaxScriptCommand);


			//// create the octane diffuse material ///////////////////////////////
			m_iOctaneDiffuseMaterial = (IMtl)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(
				SClass_ID.Material,
				Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(
					CAreaLightOctane.sm_OctaneDiffuseMaterialClassIDA,
					CAreaLightOctane.sm_OctaneDiffuseMaterialClassIDB));

			// Each instance is checked right after CreateInstance; a null ends with false and
			// leaves instances made earlier held in fields but not attached to the node.
			if (m_iOctaneDiffuseMaterial == null)
				return false;


			//// create the octane texture emission /////////////////////////////
			m_iOctaneTextureEmission = (ITexmap)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(
				CAreaLightOctane.sm_OctaneTextureEmissionSuperClassID,
				Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(
					CAreaLightOctane.sm_OctaneTextureEmissionClassIDA,
					CAreaLightOctane.sm_OctaneTextureEmissionClassIDB));

			if (m_iOctaneTextureEmission == null)
				return false;


			//// create the octane rgb image /////////////////////////////
			m_iOctaneRGBImage = (ITexmap)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(
				CAreaLightOctane.sm_OctaneTextureEmissionSuperClassID,
				Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(
					CAreaLightOctane.sm_OctaneRGBImageClassIDA,
					CAreaLightOctane.sm_OctaneRGBImageClassIDB));

			if (m_iOctaneRGBImage == null)
				return false;



			//// create the 2D transformation /////////////////////////////
			m_iRGB2DTransformation = (ITexmap)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(
				CAreaLightOctane.sm_2DTransformationSuperClassID,
				Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(
					CAreaLightOctane.sm_2DTransformationClassIDA,
					CAreaLightOctane.sm_2DTransformationClassIDB));

			if (m_iRGB2DTransformation == null)
				return false;

			//// create the octane alpha image /////////////////////////////
			m_iOctaneAlphaImage = (ITexmap)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(
				CAreaLightOctane.sm_OctaneAlphaImageSuperClassID,
				Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(
					CAreaLightOctane.sm_OctaneAlphaImageClassIDA,
					CAreaLightOctane.sm_OctaneAlphaImageClassIDB));

			if (m_iOctaneAlphaImage == null)
				return false;


			//// create the 2D transformation /////////////////////////////
			m_iAlphaImage2DTransformation = (ITexmap)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance(
				CAreaLightOctane.sm_2DTransformationSuperClassID,
				Hdrls3dsMaxPlugin.I3dsMaxGlobal.Class_ID.Create(
					CAreaLightOctane.sm_2DTransformationClassIDA,
					CAreaLightOctane.sm_2DTransformationClassIDB));

			if (m_iAlphaImage2DTransformation == null)
				return false;


			//// Set the default params for the Diffuse Material               /////
			IColor iDiffuseColour = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Color.Create(0.0F, 0.0F, 0.0F);
			// Diffuse colour is set to black (0, 0, 0) at the current scene time; as with every
			// SetValue below, a false result aborts creation.
			if (!m_iOctaneDiffuseMaterial.GetParamBlock(CAreaLightOctane.sm_OctaneDiffuseMaterialParamBlockID).SetValue(
				CAreaLightOctane.sm_OctaneDiffuseMaterialColourParamBlockID,
				Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, iDiffuseColour, 0))
			{
				return false;
			}

			//// Set the default params for the Texture Emission               /////
			if (!m_iOctaneTextureEmission.GetParamBlock(CAreaLightOctane.sm_OctaneTextureEmissionParamBlockID).SetValue(
				CAreaLightOctane.sm_OctaneTextureEmissionPowerParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1.0F, 0))
			{
				return false;
			}

			// The surface parameter takes the integer 1, unlike the float power values.
			if (!m_iOctaneTextureEmission.GetParamBlock(CAreaLightOctane.sm_OctaneTextureEmissionParamBlockID).SetValue(
				CAreaLightOctane.sm_OctaneTextureEmissionSurfaceParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1, 0))
			{
				return false;
			}


			//// Set the default params for the RGB Image               /////
			if (!m_iOctaneRGBImage.GetParamBlock(CAreaLightOctane.sm_OctaneRGBImageParamBlockID).SetValue(
				CAreaLightOctane.sm_OctaneRGBImagePowerParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1.0F, 0))
			{
				return false;
			}

			// Power and gamma of both image texmaps are set to 1.0.
			if (!m_iOctaneRGBImage.GetParamBlock(CAreaLightOctane.sm_OctaneRGBImageParamBlockID).SetValue(
				CAreaLightOctane.sm_OctaneRGBImageGammaParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1.0F, 0))
			{
				return false;
			}

			//// Set the default params for the Alpha Image               /////
			if (!m_iOctaneAlphaImage.GetParamBlock(CAreaLightOctane.sm_OctaneAlphaImageParamBlockID).SetValue(
				CAreaLightOctane.sm_OctaneAlphaImagePowerParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1.0F, 0))
			{
				return false;
			}

			if (!m_iOctaneAlphaImage.GetParamBlock(CAreaLightOctane.sm_OctaneAlphaImageParamBlockID).SetValue(
				CAreaLightOctane.sm_OctaneAlphaImageGammaParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, 1.0F, 0))
			{
				return false;
			}

			//// link the sub texmaps
			m_iOctaneRGBImage.SetSubTexmap(CAreaLightOctane.sm_2DTransformationToOctaneRGBImage, m_iRGB2DTransformation);
			// Linking runs bottom-up: each 2D transformation goes into its image, the RGB image
			// into the emission, then the emission and the alpha image into the material.
			// SceneNodeReused reads these same slots top-down.
			m_iOctaneAlphaImage.SetSubTexmap(CAreaLightOctane.sm_2DTransformationToOctaneAlphaImage, m_iAlphaImage2DTransformation);
			m_iOctaneTextureEmission.SetSubTexmap(CAreaLightOctane.sm_OctaneRGBImageToOctaneTextureEmission, m_iOctaneRGBImage);
			m_iOctaneDiffuseMaterial.SetSubTexmap(CAreaLightOctane.sm_OctaneTextureEmissionToOctaneDiffuseMaterial, m_iOctaneTextureEmission);
			m_iOctaneDiffuseMaterial.SetSubTexmap(CAreaLightOctane.sm_OctaneAlphaImageToOctaneDiffuseMaterial, m_iOctaneAlphaImage);

			//// Assign the material to the light object's
			SceneNode.Mtl = m_iOctaneDiffuseMaterial;

			//// Flag the node as a moveable proxy to ease in the reuse of //////
			////  the scene node when we close and re-open the scene
			Hdrls3dsMaxPlugin.SetUserPropBool(SceneNode, ref CAreaLightOctane.sm_OctaneMoveableProxyProperty, true);

			// Reached only when every instance was made, every default accepted, and the material
			// linked, assigned and flagged. The flag above is set through a static field rather
			// than a const because a ref argument needs a variable.
			return true;
		}

		//----------------------------------------------------------------------

		protected override bool SceneNodeReused()
		{
			// Reuse needs the node; the material is then taken from it and the links are followed
			// in the order they were made, with the first empty slot ending in false.
			if (SceneNode == null)
				return false;

			m_iOctaneDiffuseMaterial = SceneNode.Mtl;

			if (m_iOctaneDiffuseMaterial == null)
				return false;

			// Each GetSubTexmap reads the slot used when linking; for example, the emission is
			// read from material slot 8 and the alpha image from material slot 5.
			m_iOctaneTextureEmission = m_iOctaneDiffuseMaterial.GetSubTexmap(CAreaLightOctane.sm_OctaneTextureEmissionToOctaneDiffuseMaterial);
			if (m_iOctaneTextureEmission == null)
				return false;

			m_iOctaneRGBImage = m_iOctaneTextureEmission.GetSubTexmap(CAreaLightOctane.sm_OctaneRGBImageToOctaneTextureEmission);
			if (m_iOctaneRGBImage == null)
				return false;

			m_iRGB2DTransformation = m_iOctaneRGBImage.GetSubTexmap(CAreaLightOctane.sm_2DTransformationToOctaneRGBImage);
			if (m_iRGB2DTransformation == null)
				return false;

			m_iOctaneAlphaImage = m_iOctaneDiffuseMaterial.GetSubTexmap(CAreaLightOctane.sm_OctaneAlphaImageToOctaneDiffuseMaterial);
			if (m_iOctaneAlphaImage == null)
				return false;

			m_iAlphaImage2DTransformation = m_iOctaneAlphaImage.GetSubTexmap(CAreaLightOctane.sm_2DTransformationToOctaneAlphaImage);
			if (m_iAlphaImage2DTransformation == null)
				return false;

			return true;
		}

		//----------------------------------------------------------------------

		protected override bool UpdateNodeFalloff()
		{
			// Reports success without changing the node, so falloff updates never fail for this
			// light.
			return true;
		}

		//----------------------------------------------------------------------

		protected override bool UpdateNodeCameraVisibility()
		{
			// Needs the node; the base's VisibleToCamera flag is then written to the node's
			// primary visibility.
			if (SceneNode == null)
				return false;

			//Set the camera visibility
			SceneNode.PrimaryVisibility = VisibleToCamera;
			return true;
		}

		//----------------------------------------------------------------------

		protected override bool UpdateNodeTexture()
		{
			//First ensure we have a valid file to load
			if (base.eDataFormat != HDRLightStudio5.eHDRLSLightImageDataFormat.HDRLS_LIDF_RGBA)
				return false;

			if (this.SceneNode == null)
				return false;

			// Only RGBA image data reaches this point. The image texmaps are null until
			// SceneNodeCreated or SceneNodeReused succeeds.
			if (m_iOctaneRGBImage == null || m_iOctaneAlphaImage == null)
				return false;

			//set the octane param block 0 'File' param
			if (!m_iOctaneRGBImage.GetParamBlock(CAreaLightOctane.sm_OctaneRGBImageParamBlockID).SetValue(
				CAreaLightOctane.sm_OctaneRGBImageFileParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, this.Filename1, 0))
				return false;

			//set the octane param block 0 'File' param
			if (!m_iOctaneAlphaImage.GetParamBlock(CAreaLightOctane.sm_OctaneAlphaImageParamBlockID).SetValue(
				CAreaLightOctane.sm_OctaneAlphaImageFileParamBlockID, Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, this.Filename1, 0))
				return false;

			// The same Filename1 path goes into both the RGB and the alpha image, so colour and
			// alpha are read from one RGBA file. A failure on the alpha write returns false with
			// the RGB image already updated.
			return true;
		}

		/// <summary>
		/// Discards whatever WorldMatrix held, then multiplies in a 2, 2, 1 scale and a half-turn
		/// (π radians) about Y. A half-turn about Y negates X and Z, so the local direction (0, 0,
		/// -1) becomes (0, 0, 1).
		/// </summary>
		protected override void PreTransformCalculation()
		{
			//Ensure that the world matrix is in its identity state
			if (!WorldMatrix.IsIdentity)
				WorldMatrix.IdentityMatrix();

			//Apply area light scaling factor
			IPoint3 iScaling = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Point3.Create(
				2.0F, 2.0F, 1.0F);
			IMatrix3 iMaxAxisTransform = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create();
			iMaxAxisTransform.IdentityMatrix();
			iMaxAxisTransform.Scale(iScaling, false);
			WorldMatrix.MultiplyBy(iMaxAxisTransform);


			//Light in max points down the -ve Z but in Octane it points down the +ve Z 
			IMatrix3 iRotateYTx = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create();
			iRotateYTx.IdentityMatrix();
			iRotateYTx.RotateY((float)System.Math.PI);
			WorldMatrix.MultiplyBy(iRotateYTx);

		}

	}
}
