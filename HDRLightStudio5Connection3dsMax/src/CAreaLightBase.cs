/*
 * Base for an area light that mirrors an incoming light as a 3ds Max scene node. A light enters
 * through Created (new node), ReuseOrphanLight (a node found in a loaded scene) or
 * UpdateFromCreated (a light already known). Each entry point first copies the ID, transform and
 * parameters into the protected fields, then SetTransformAndProperties pushes them onto SceneNode.
 * Later messages go through TransformUpdate, PropertyUpdate and FileUpdate, which reject messages
 * carrying another ID. Derived classes supply the Max class identity, the node name format and the
 * node-specific updates through the abstract hooks, and declare through FeaturesSupported which
 * optional properties they can honour.
 */
using System;
using System.IO;
using Autodesk.Max;

using HDRLightStudio5;

namespace HDRLightStudio5Connection3dsMax
{
    public abstract class CAreaLightBase : IDisposable
    {
        public abstract IClass_ID   AreaLightClassID    { get; }
        public abstract SClass_ID   AreaLightClassSID   { get; }
        /// <summary>
        /// Composite format used to name the node in SetProperties, with {0} the light's Name and
        /// {1} its ID.
        /// </summary>
        public abstract string      AreaLightClassNameFormat { get; }

        /// <summary>
        /// Hooks run after a node is taken from an orphan (SceneNodeReused) or freshly created
        /// (SceneNodeCreated); returning false aborts ReuseOrphanLight or Created before any
        /// transform is applied.
        /// </summary>
        protected abstract bool SceneNodeReused();
        protected abstract bool SceneNodeCreated();
        /// <summary>
        /// Per-property node updates called by SetProperties (falloff, camera visibility) and by
        /// FileUpdate (texture); a false return is passed back as failure.
        /// </summary>
        protected abstract bool UpdateNodeFalloff();
        protected abstract bool UpdateNodeCameraVisibility();
        protected abstract bool UpdateNodeTexture();

        internal HDRLightStudioConnection3dsMaxPlugin Hdrls3dsMaxPlugin { get; set; }

        /// <summary>
        /// Null until CreateSceneNodes or ReuseOrphanLight sets it, and reset to null by Delete;
        /// SceneNodeName then yields an empty string.
        /// </summary>
        protected IINode SceneNode { get; set; }
        public string SceneNodeName
        {
            get { return SceneNode == null ? "" : SceneNode.Name; }
        }

        /// <summary>
        /// Identity shared with the incoming messages: every update is matched against it, and
        /// equality and hashing use it alone.
        /// </summary>
        protected UInt32 ID { get; set; }
        /// <summary>
        /// Holds values already converted by SetTransformProperties, not the raw incoming ones;
        /// Rotation is in radians, as passed to RotateX, RotateY and RotateZ.
        /// </summary>
        protected IPoint3 WorldPos { get; set; }
        protected IPoint3 Rotation { get; set; }
        protected IPoint2 Size { get; set; }
        protected eHDRLSLightType eType { get; set; }
        protected bool Active { get; set; }
        protected bool VisibleToCamera { get; set; }
        protected eHDRLSLightFalloff eFalloff { get; set; }
        protected string Name { get; set; }
        protected eHDRLSLightImageDataFormat eDataFormat { get; set; }
        protected string Filename1 { get; set; }
        protected string Filename2 { get; set; }

        /// <summary>
        /// Reset to identity on each SetTransform and created in
        /// InitialiseVariablesFromLightCreated, so SetTransform needs one of the entry points to
        /// have run first.
        /// </summary>
        protected IMatrix3 WorldMatrix { get; set; }

        /// <summary>
        /// User-property keys written by SetupTags and read back by AreaLightManager to recognise
        /// lights in a loaded scene; not readonly because they are passed by ref.
        /// </summary>
        public static string BakedPropName = "HDRLSBaked";
        public static string IDPropName = "HDRLSID";

        /// <summary>
        /// Bit flags a derived class passes to the constructor; combine them with |, e.g.
        /// CameraVisibility | ConstantFalloff is 5.
        /// </summary>
        [Flags]
        public enum FeaturesSupported
        {
            None                = 0,
            CameraVisibility    = 1 << 0,
            QuadraticFalloff    = 1 << 1,
            ConstantFalloff     = 1 << 2
        }

        protected FeaturesSupported FeatureSupport { get; private set; }

        /// <summary>
        /// Hidden so every derived class must supply the plugin and its feature set.
        /// </summary>
        private CAreaLightBase() { }
        public CAreaLightBase( HDRLightStudioConnection3dsMaxPlugin cHDRLSPlugin, FeaturesSupported uFeatureSupport )
        {
            Hdrls3dsMaxPlugin = cHDRLSPlugin;
            FeatureSupport = uFeatureSupport;
        }

        #region IDisposable Members

        /// <summary>
        /// Disposing removes the scene node through Delete.
        /// </summary>
        public void Dispose()
        {
            Delete();
            GC.SuppressFinalize(this);
        }

        #endregion

        public override string ToString()
        {
            string strType = "AreaLight: ";

            strType += "[[ID:" + ID + "],";
            strType += "[WorldPos:[X:" + WorldPos.X.ToString() + "],[Y:" + WorldPos.Y.ToString() + "],[Z:" + WorldPos.Z.ToString() + "]],";
            strType += "[Rotation:[X:" + Rotation.X.ToString() + "],[Y:" + Rotation.Y.ToString() + "],[Z:" + Rotation.Z.ToString() + "]],";
            strType += "[Size:[X:" + Size.X.ToString() + "],[Y:" + Size.Y.ToString() + "]],";
            strType += "[eType:" + eType + "],";
            strType += "[Active:" + Active + "],";
            strType += "[VisibleToCamera:" + VisibleToCamera + "],";
            strType += "[eFalloff:" + eFalloff + "],";
            strType += "[Name:" + Name + "]]";

            return strType;
        }

        #region Operators
        /// <summary>
        /// Two lights are equal when both are null, are the same object, or share an ID; a single
        /// null side gives false.
        /// </summary>
        public static bool operator == ( CAreaLightBase a, CAreaLightBase b )
        {
            if ( System.Object.ReferenceEquals(a, b) )
                return true;

            if ( ((object)a == null) || ((object)b == null) )
                return false;

            return ( a.ID == b.ID );
        }

        /// <summary>
        /// Lets a light be compared directly with an ID, as AreaLightManager's lookups do; a null
        /// light never matches.
        /// </summary>
        public static bool operator == ( CAreaLightBase a, UInt32 b )
        {
            if ( ((object)a == null) )
                return false;

            return (a.ID == b);
        }

        public static bool operator != ( CAreaLightBase a, CAreaLightBase b )
        {
            return !( a == b );
        }

        public static bool operator != ( CAreaLightBase a, UInt32 b )
        {
            return !( a == b );
        }

        public override bool Equals( object obj )
        {
            if ( obj == null )
                return false;

            CAreaLightBase p = obj as CAreaLightBase;
            if ( (object) p == null )
                return false;

            return (ID == p.ID);
        }

        /// <summary>
        /// Hashes the ID alone, as Equals compares it, so lights equal by ID group in hashed
        /// collections.
        /// </summary>
        public override int GetHashCode()
        {
            // The cast is unchecked by default, so IDs above int.MaxValue wrap to negative values,
            // e.g. 4294967295 hashes to -1.
            return ((int) ID);
        }
        #endregion

        #region Support Checks

        /// <summary>
        /// Each support check masks FeatureSupport with a single flag.
        /// </summary>
        public bool SupportsCameraVisibility()
        {
            return ( FeatureSupport & FeaturesSupported.CameraVisibility ) == FeaturesSupported.CameraVisibility;
        }


        public bool SupportsQuadraticFalloff()
        {
            return (FeatureSupport & FeaturesSupported.QuadraticFalloff) == FeaturesSupported.QuadraticFalloff;
        }


        public bool SupportsConstantFalloff()
        {
            return (FeatureSupport & FeaturesSupported.ConstantFalloff) == FeaturesSupported.ConstantFalloff;
        }


        /// <summary>
        /// Only a property that is requested but unsupported is invalid: with the CameraVisibility
        /// flag absent, VisibleToCamera true gives false while false gives true. Virtual so a
        /// derived class can apply its own rule.
        /// </summary>
        protected virtual bool IsCameraVisibilityPropertyValid()
        {
            if ( !SupportsCameraVisibility() && VisibleToCamera )
                return false;

            return true;
        }

        protected virtual string GetCameraVisibilityUnsupportedDetails()
        {
            return "Camera visibility not supported. ";
        }

        protected virtual bool IsQuadraticFalloffPropertyValid()
        {
            if ( !SupportsQuadraticFalloff() && (eFalloff == eHDRLSLightFalloff.HDRLS_LF_QUADRATIC) )
                return false;

            return true;
        }
        
        protected virtual string GetQuadraticFalloffUnsupportedDetails()
        {
            return "Quadratic falloff not supported. ";
        }

        protected virtual bool IsConstantFalloffPropertyValid()
        {
            if ( !SupportsConstantFalloff() && (eFalloff == eHDRLSLightFalloff.HDRLS_LF_CONSTANT) )
                return false;

            return true;
        }

        protected virtual string GetConstantFalloffUnsupportedDetails()
        {
            return "Constant falloff not supported. ";
        }

        /// <summary>
        /// True when any of the three validity checks fails.
        /// </summary>
        public bool UnsupportedFeatures()
        {
            return (!IsCameraVisibilityPropertyValid() ||
                    !IsQuadraticFalloffPropertyValid() ||
                    !IsConstantFalloffPropertyValid()
                    );
        }

        /// <summary>
        /// Concatenates the message of each failing check and appends a newline only if one failed,
        /// e.g. camera and quadratic both failing give the two sentences followed by one newline;
        /// an empty result means nothing is unsupported.
        /// </summary>
        public string GetUnsupportedFeaturesDetails()
        {
            string strDetails = "";

            if (!IsCameraVisibilityPropertyValid())
                strDetails += GetCameraVisibilityUnsupportedDetails();
            
            if (!IsQuadraticFalloffPropertyValid())
                strDetails += GetQuadraticFalloffUnsupportedDetails();

            if (!IsConstantFalloffPropertyValid())
                strDetails += GetConstantFalloffUnsupportedDetails();

            if ( strDetails.Length > 0 )
                strDetails += "\n";

            return strDetails;
        }

        #endregion

        #region Actual Light Functionality Start Here

        /// <summary>
        /// Steps run in order and stop at the first false: load the fields, create and tag the
        /// node, let the derived class finish it, then apply transform and properties. Earlier
        /// steps are not undone when a later one fails.
        /// </summary>
        public bool Created( CHDRLSLightCreated cLightCreated )
        {
            if (!InitialiseVariablesFromLightCreated(cLightCreated))
                return false;

            if (!CreateSceneNodes())
                return false;

            if (!SceneNodeCreated())
                return false;

            if (!SetTransformAndProperties())
                return false;
        
            return true;
        }

        /// <summary>
        /// For a light that already has a node: refreshes the fields and reapplies them without
        /// creating anything.
        /// </summary>
        public bool UpdateFromCreated( CHDRLSLightCreated cLightCreated )
        {
            if (!InitialiseVariablesFromLightCreated(cLightCreated))
                return false;

            if (!SetTransformAndProperties())
                return false;

            return true;
        }

        /// <summary>
        /// Adopts the orphan's existing node instead of creating one, so the tags it already
        /// carries are kept; the derived class's SceneNodeReused then adapts that node.
        /// </summary>
        public bool ReuseOrphanLight( CHDRLSLightCreated cLightCreated, CAreaLightOrphan cOrphanLight )
        {
            if (!InitialiseVariablesFromLightCreated(cLightCreated))
                return false;

            SceneNode = cOrphanLight.SceneNode;

            if (!SceneNodeReused())
                return false;

            if (!SetTransformAndProperties())
                return false;

            return true;
        }

        /// <summary>
        /// The transform goes first; properties are skipped if it fails.
        /// </summary>
        public bool SetTransformAndProperties()
        {
            if ( !SetTransform() )
                return false;

            if ( !SetProperties() )
                return false;

            return true;
        }


        /// <summary>
        /// Resets both filenames and the world matrix to identity, so a re-created light drops any
        /// earlier texture paths; always succeeds.
        /// </summary>
        bool InitialiseVariablesFromLightCreated(CHDRLSLightCreated cLightCreated)
        {
            ID = cLightCreated.ID;
            SetTransformProperties( cLightCreated.Transform );
            SetParameterProperties( cLightCreated.Parameters );
            Filename1 = "";
            Filename2 = "";
            WorldMatrix = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create();
            WorldMatrix.IdentityMatrix();
            return true;
        }

        protected bool CreateSceneNodes()
        {
            // The class IDs come from the derived class, so this base never depends on the
            // concrete light type.
            IObject iAreaLightObject = (IObject)Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateInstance( AreaLightClassSID, AreaLightClassID );

            if (iAreaLightObject == null)
                return false;

            SceneNode = Hdrls3dsMaxPlugin.I3dsMaxInterface.CreateObjectNode( iAreaLightObject );
            if (SceneNode == null)
                return false;

            // These tags are what lets the node be recognised as an orphan when the scene is
            // loaded again.
            SetupTags();
            return true;
        }

        /// <summary>
        /// Returns false only when there is no node, so a second call returns false.
        /// </summary>
        public bool Delete()
        {
            if (SceneNode == null)
                return false;

            // Looks the node up by its current name so that a node already removed from the scene
            // is not deleted again; SceneNode is cleared either way.
            IINode iNodeStillInScene = Hdrls3dsMaxPlugin.I3dsMaxInterface.GetINodeByName( SceneNodeName );
            if ( iNodeStillInScene != null )
            {
                // Wrapping the call in TheHold makes the deletion one undoable step labelled
                // "Delete Area Light".
                Hdrls3dsMaxPlugin.I3dsMaxGlobal.TheHold.Begin();
                Hdrls3dsMaxPlugin.I3dsMaxInterface.DeleteNode( SceneNode, false, true );
                Hdrls3dsMaxPlugin.I3dsMaxGlobal.TheHold.Accept( "Delete Area Light");
            }
            

            SceneNode = null;
            return true;
        }

        /// <summary>
        /// Rejects a message for another ID or a light without a node, then refreshes only
        /// position, rotation and size before rebuilding the matrix.
        /// </summary>
        public bool TransformUpdate( CHDRLSLightTransformed cLightTransformed )
        {
            if (ID != cLightTransformed.ID)
                return false;

            if ( SceneNode == null )
                return false;

            if (!SetTransformProperties(cLightTransformed.Transform))
                return false;

            if (!SetTransform())
                return false;

            return true;
        }

        /// <summary>
        /// Converts incoming values into the ones applied to the node: position swaps X and Y and
        /// negates both, rotation adds π to X, negates Y, and negates Z then adds π/2. Example:
        /// position (1, 2, 3) becomes (-2, -1, 3) and rotation (0, 0, 0) becomes (π, 0, π/2). The
        /// vectors are created once and then reused.
        /// </summary>
        bool SetTransformProperties(CHDRLSLightTransform cLightTransform)
        {
            if(WorldPos == null)
                WorldPos = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Point3.Create();
            
            if(Size == null)
                Size = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Point2.Create();
            
            if(Rotation == null)
                Rotation = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Point3.Create();

            WorldPos.X = -cLightTransform.WorldPos.Y;
            WorldPos.Y = -cLightTransform.WorldPos.X;
            WorldPos.Z = cLightTransform.WorldPos.Z;
            Size.X = cLightTransform.Size.X;
            Size.Y = cLightTransform.Size.Y;

            Rotation.X = cLightTransform.Rotation.X + (float)Math.PI;
            Rotation.Y = -cLightTransform.Rotation.Y;
            Rotation.Z = -cLightTransform.Rotation.Z + (float)(Math.PI / 2.0);

            return true;
        }

        /// <summary>
        /// Unlike TransformUpdate this does not check the node itself; SetProperties returns false
        /// when it is null.
        /// </summary>
        public bool PropertyUpdate( CHDRLSLightProperties cLightProperties )
        {
            if ( ID != cLightProperties.ID )
                return false;

            if ( !SetParameterProperties( cLightProperties.Parameters ) )
                return false;

            if ( !SetProperties() )
                return false;

            return true;
        }

        bool SetParameterProperties(CHDRLSLightParameters cLightParameters)
        {
            eType               = cLightParameters.eLightType;
            eFalloff            = cLightParameters.eLightFalloff;
            Active              = cLightParameters.Active;
            VisibleToCamera     = cLightParameters.VisibleToCamera;
            Name                = cLightParameters.Name;
            return true;
        }

        /// <summary>
        /// Activity is applied before renaming, then falloff and camera visibility; the first false
        /// stops the rest.
        /// </summary>
        protected bool SetProperties()
        {
            if ( SceneNode == null )
                return false;
			
			if( !UpdateNodeActive() )
				return false;
			
            // For a format of "{0}_{1}", a Name of "Key" and an ID of 7 would name the node
            // "Key_7".
            SceneNode.Name              = String.Format( AreaLightClassNameFormat, Name, ID );

            if( !UpdateNodeFalloff() )
                return false;

            if ( !UpdateNodeCameraVisibility() )
                return false;

            return true;
        }
		
		/// <summary>
		/// Inactive lights are hidden rather than removed; virtual so a derived class can switch
		/// the light off in its own way.
		/// </summary>
		protected virtual bool UpdateNodeActive()
		{
			SceneNode.Hide( !Active );
            return true;
		}

        /// <summary>
        /// Paths are normalised to forward slashes before the derived class loads them, e.g.
        /// C:\maps\a.hdr becomes C:/maps/a.hdr.
        /// </summary>
        public bool FileUpdate( CHDRLSLightUpdateFiles cLightLiveUpdateFile )
        {
            if (ID != cLightLiveUpdateFile.ID)
                return false;

            Filename1 = cLightLiveUpdateFile.Filename1.Replace( '\\', '/' );
            Filename2 = cLightLiveUpdateFile.Filename2.Replace( '\\', '/' );
            eDataFormat = cLightLiveUpdateFile.eLightImageDataFormat;

            return UpdateNodeTexture();
        }

        /// <summary>
        /// Composes scale, then rotation about X, Y and Z, then translation into WorldMatrix and
        /// sets it as the node transform at the current time. Size becomes the X and Y scale with Z
        /// fixed at 1, so Size (2, 0.5) gives a scale of (2, 0.5, 1).
        /// </summary>
        protected bool SetTransform()
        {
            WorldMatrix.IdentityMatrix();

            // Runs after the identity reset and before composition, so any change a derived class
            // makes here to the matrix or the fields feeds into the product.
            PreTransformCalculation();

            IPoint3 Scale           = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Point3.Create( Size.X, Size.Y, 1.0f );
            IMatrix3 tempMatrix     = Hdrls3dsMaxPlugin.I3dsMaxGlobal.Matrix3.Create();

            tempMatrix.IdentityMatrix();
            tempMatrix.Scale( Scale, false );
            WorldMatrix.MultiplyBy( tempMatrix );
            tempMatrix.IdentityMatrix();
            tempMatrix.RotateX( Rotation.X );
            tempMatrix.RotateY( Rotation.Y );
            tempMatrix.RotateZ( Rotation.Z );
            WorldMatrix.MultiplyBy( tempMatrix );
            tempMatrix.IdentityMatrix();
            // Translation is multiplied in last so the position itself is neither scaled nor
            // rotated.
            tempMatrix.Translate( WorldPos );
            WorldMatrix.MultiplyBy( tempMatrix );

            SceneNode.SetNodeTM( Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, WorldMatrix );
            return true;
        }

        protected virtual void PreTransformCalculation() { }

        /// <summary>
        /// Marks the node as not baked and stores its ID; AreaLightManager needs both properties on
        /// a node before it treats that node as an orphan.
        /// </summary>
        protected void SetupTags()
        {
            Hdrls3dsMaxPlugin.SetUserPropBool(  SceneNode, ref BakedPropName, false );
            Hdrls3dsMaxPlugin.SetUserPropInt(   SceneNode, ref IDPropName, (int)ID );
        }

        #endregion
    }
}
