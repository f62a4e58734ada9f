/*
 * Registers the Arnold renderer and finds environment textures both in the scene-wide environment
 * and on individual Arnold lights. The public constructor stores two class IDs in statics that
 * CEnvHookArnold reads through the public properties, together with the parameter IDs.
 * PopulateEnvHooks first lets the base class add the standard global hook, then walks the node
 * tree from the scene root and adds a CEnvHookArnold for each light that passes every check.
 * UpdateEnvHookTexture dispatches on hook type: the global hook goes to the base update, while a
 * light hook has its bitmap filename set directly. Both area-light methods return null.
 */
#region Imports

using Autodesk.Max;
using HDRLightStudio5;
using System;

#endregion

// Change default NameSpace to suit
namespace HDRLightStudio5Connection3dsMax.HDRLightStudio5Connection3dsMaxArnold
{

    // Enhance the functionality of the base class
    // "CRendererBase"
    
    public class CRendererArnold : CRendererStandard
    {
        #region Constants

        /// <summary>
        /// Empty, so no renderer-specific settings are sent to the base constructor.
        /// </summary>
        internal static string m_strArnoldSettings = "";

        protected static uint sm_RendererClassIdA = 2980329694;
        protected static uint sm_RendererClassIdB = 2688902778;

        #endregion

        #region Protected Statics

        /// <summary>
        /// Set only by the public constructor and shared by all instances and clones; the copy
        /// constructor relies on them already holding values.
        /// </summary>
        protected static IClass_ID sm_ArnoldLightClassID;
        /// <summary>
        /// Parameter block index and parameter IDs inside the Arnold light's block, read by the
        /// scan here and by CEnvHookArnold.
        /// </summary>
        protected static short sm_ArnoldLightParamBlockID = 0;
        protected static short sm_ArnoldLightTexmapEnabledParamID = 46;
        protected static short sm_ArnoldLightTexmapParamID = 47;
        protected static short sm_ArnoldLightShapeTypeParamID = 18;
        protected static short sm_ArnoldLightFormatParamID = 45;
        protected static short sm_ArnoldLightResolutionParamID = 44;
        protected static IClass_ID sm_BitmapClassID;

        #endregion

        #region Public Statics

        public static short ArnoldLightParamBlockID
        {
            get { return sm_ArnoldLightParamBlockID; }
        }
        public static short ArnoldLightTexmapEnabledParamID
        {
            get { return sm_ArnoldLightTexmapEnabledParamID; }
        }
        public static short ArnoldLightTexmapParamID
        {
            get { return sm_ArnoldLightTexmapParamID; }
        }
        public static short ArnoldLightShapeTypeParamID
        {
            get { return sm_ArnoldLightShapeTypeParamID; }
        }
        public static short ArnoldLightFormatParamID
        {
            get { return sm_ArnoldLightFormatParamID; }
        }
        public static short ArnoldLightResolutionParamID
        {
            get { return sm_ArnoldLightResolutionParamID; }
        }
        public static IClass_ID ArnoldLightClassID
        {
            get { return sm_ArnoldLightClassID; }
        }
        public static IClass_ID BitmapClassID
        {
            get { return sm_BitmapClassID; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Besides the base registration, creates the light and bitmap class IDs; each construction
        /// overwrites the statics with the same values.
        /// </summary>
        public CRendererArnold( HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
            : base( "Arnold", cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create( sm_RendererClassIdA, sm_RendererClassIdB ), "Arnold", RendererSupport.ActiveAndProduction, m_strArnoldSettings, cHdrlsPlugin )
        {
            sm_ArnoldLightClassID = cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create( 0x6705F00D, 0xCA131D05 );
            sm_BitmapClassID = cHdrlsPlugin.I3dsMaxGlobal.Class_ID.Create( 0x240, 0 );
        }

        /// <summary>
        /// Copies the base-class values unchanged and leaves the statics as the public constructor
        /// set them.
        /// </summary>
        private CRendererArnold( CRendererArnold refOther )
            : base( refOther.Name, refOther.RendererClassId, refOther.HdrlsRendererId, refOther.RenderSupport, refOther.RendererSettings, refOther.Hdrls3dsMaxPlugin )
        {
        }

        #endregion

        #region Clone

        public override CRendererBase CreateInstance()
        {
            //--- Spawn clone ---
            // Call the copy constructor:
            return new CRendererArnold( this );
        }

        #endregion

        #region EnvHooks

        protected override CEnvHookStandard CreateOneAndOnlyEnvHook( HDRLightStudioConnection3dsMaxPlugin plugin )
        {
            return new CEnvHookArnoldStd( plugin );
        }

        /// <summary>
        /// The standard global hook from the base class comes before any light hooks in
        /// AvailableHooks; the recursive overload then appends light hooks in traversal order.
        /// </summary>
        public override void PopulateEnvHooks( HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
        {
            // Populate the standard Env Hooks
            base.PopulateEnvHooks( cHdrlsPlugin );

            // Populate the custom Env Hooks
            PopulateEnvHooks( cHdrlsPlugin.I3dsMaxInterface.RootNode, cHdrlsPlugin );
        }

        /// <summary>
        /// Depth-first, pre-order scan: each node's object is tested before its children, and
        /// children are visited whether or not the node qualified. A light gets a hook only if its
        /// class ID matches, it has parameter block 0, the shape parameter is 6, the texmap switch
        /// is 1, the format is 2, and its texmap matches the bitmap class ID. These are the checks
        /// CEnvHookArnold.HasValidTextureBound repeats, plus the shape test.
        /// </summary>
        public void PopulateEnvHooks( IINode iNode, HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
        {
            // Get the node's "pipeline object"
            IObjectState iState = iNode.EvalWorldState( 0, true );
            // The object is evaluated at time 0, so the light's state at that time decides whether
            // it gets a hook.
            if ( iState != null )
            {
                IObject iObject = iState.Obj;
                if ( iObject != null )
                {
                    IClass_ID cid = iObject.ClassID;

                    // check if this is an Arnold Light Node...
                    if ( MatchClassID( cid, sm_ArnoldLightClassID ) )
                    {
                        IIParamBlock2 iParamBlock = iObject.GetParamBlock( sm_ArnoldLightParamBlockID );
                        if ( iParamBlock != null )
                        {
                            int iShape = iParamBlock.GetInt( sm_ArnoldLightShapeTypeParamID, 0, 0 );

                            // Check for Skydome Type
                            if ( iShape == 6 )
                            {
                                int iEnabled = iParamBlock.GetInt( sm_ArnoldLightTexmapEnabledParamID, 0, 0 );
                                if ( iEnabled == 1 )
                                {
                                    int iFormat = iParamBlock.GetInt( sm_ArnoldLightFormatParamID, 0, 0 );

                                    // For the moment at least, we don't support 
                                    // the Angular format...
                                    if ( iFormat == 2 ) // Mode 2 is LAt / long...
                                    {
                                        ITexmap iTexmap = iParamBlock.GetTexmap( sm_ArnoldLightTexmapParamID, 0, 0 );
                                        if ( iTexmap != null && MatchClassID( iTexmap.ClassID, sm_BitmapClassID ) )
                                        {
                                            // Create a new Arnold Light EnvHook
                                            CEnvHookArnold cEnvHook = new CEnvHookArnold( iObject, iNode, cHdrlsPlugin );

                                            // Add this new Env Hook to our list of available EnvHooks:
                                            AvailableHooks.Add( cEnvHook );
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Recurses into every child regardless of the checks above, so a light nested under
            // another node is still found.
            for ( int iChild = 0; iChild < iNode.NumberOfChildren; iChild++ )
            {
                PopulateEnvHooks( iNode.GetChildNode( iChild ), cHdrlsPlugin );
            }
        }

        /// <summary>
        /// Handles two hook types and ignores any other: CEnvHookArnoldStd is passed to the base
        /// update, and CEnvHookArnold is written here. Since CEnvHookArnold does not derive from
        /// CEnvHookArnoldStd, the order of the two casts does not change which branch runs.
        /// </summary>
        public override void UpdateEnvHookTexture( string strNewFilename, CEnvHookBase hook )
        {
            CEnvHookArnoldStd hookArnoldStd = (hook as CEnvHookArnoldStd);
            if ( hookArnoldStd != null )
            {
                // This is the Arnold-specific global Env Hook
                // The standard update is sufficient for this Hook
                base.UpdateEnvHookTexture( strNewFilename, hook );
                return;
            }

            CEnvHookArnold hookArnold = (hook as CEnvHookArnold);
            if ( hookArnold != null )
            {
                // This is the per-Light Hook
                // We will update it directly

                // Get the TexMap of the Light
                IIParamBlock2 iParamBlock = hookArnold.HookObject.GetParamBlock( ArnoldLightParamBlockID );
                // The block and texmap are looked up again at update time rather than cached in
                // the hook; a missing block, or a texmap of another class, makes the call return
                // with no change.
                if ( iParamBlock == null )
                {
                    return;
                }

                // Note: we test the bounds of Texmap before assigning
                ITexmap iTexmap = iParamBlock.GetTexmap( ArnoldLightTexmapParamID, 0, 0 );
                if ( iTexmap == null || !MatchClassID( iTexmap.ClassID, BitmapClassID ) )
                {
                    return;
                }
                // Only reached for texmaps whose class ID matched BitmapClassID above; the new
                // filename is then set on that bitmap.
                IBitmapTex iBitmapTex = iTexmap.RefTarget as IBitmapTex;

                // Set the custom filename
                iBitmapTex.SetMapName( strNewFilename, false );
            }
        }

        #endregion


        /// <summary>
        /// Arnold supplies no area light: this method and GetRendererAreaLightClassID both return
        /// null.
        /// </summary>
        protected override CAreaLightBase CreateRendererAreaLight()
        {
            return null;
        }


        protected override IClass_ID GetRendererAreaLightClassID()
        {
            return null;
        }
    }
}
