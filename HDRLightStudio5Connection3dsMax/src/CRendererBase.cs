/*
 * Defines an abstract renderer description that pairs a 3ds Max renderer class ID with its HDR
 * Light Studio identifiers, a feature bitmask, a list of environment hooks and its own
 * AreaLightManager. Area-light messages from HDR Light Studio pass through the public wrapper
 * methods into that manager, and the 3ds Max viewports are redrawn through the plugin after a
 * change. Subclasses supply the renderer's area-light class ID and a factory for its area-light
 * object. The base uses these when creating lights and when collecting existing light nodes at
 * project load. CRendererStandard fills in the environment side with a single hook, which it can
 * retarget to a new texture file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// class to allow generic and specific HDR LS communication by specifying individual renderer to use
namespace HDRLightStudio5Connection3dsMax
{
  public abstract class CRendererBase
  {
    #region Types
    /// <summary>
    /// Bit flags, so capabilities combine: ActiveAndProduction (3) is exactly ActiveShade (1) |
    /// Production (2), and AreaLights or Alpha can be OR-ed on top.
    /// </summary>
    [Flags]
    public enum RendererSupport : int
    {
      ActiveShade = 1,
      Production = 2,
      ActiveAndProduction = 3,
      AreaLights = 4,
      Alpha = 8,
    }
    #endregion

    /// <summary>
    /// Each renderer instance gets its own AreaLightManager built on the same plugin. The host ID
    /// is the same fixed value for every renderer rather than a constructor argument, and the hook
    /// collection stays empty until PopulateEnvHooks runs.
    /// </summary>
    public CRendererBase( string strClassName, Autodesk.Max.IClass_ID iRendererClassID, string strHdrlsRendererId, RendererSupport uRenderSupport, string strRendererSettings, HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
    {
        m_strName = strClassName;
        m_rendererClassId = iRendererClassID;
        m_AvailableHooks = new ObservableCollection<CEnvHookBase>();
        m_strHdrlsHostId = "3DSMax";
        m_strHdrlsRendererId = strHdrlsRendererId;
        m_uRenderSupport = uRenderSupport;
        m_strRendererSettings = strRendererSettings;
        m_AreaLightManager = new AreaLightManager( cHdrlsPlugin );
        Hdrls3dsMaxPlugin = cHdrlsPlugin;
    }

    #region Properties
    public string Name
    {
      get { return m_strName; }
    }

    public RendererSupport RenderSupport
    {
      get { return m_uRenderSupport; }
    }

    public Autodesk.Max.IClass_ID RendererClassId
    {
      get { return m_rendererClassId; }
    }

    public string HdrlsHostId
    {
      get { return m_strHdrlsHostId; }
    }

    public string HdrlsRendererId
    {
      get { return m_strHdrlsRendererId; }
    }

    /// <summary>
    /// An ObservableCollection raises change notifications as hooks are added to it.
    /// </summary>
    public ObservableCollection<CEnvHookBase> AvailableHooks
    {
      get { return m_AvailableHooks; }
    }

    internal HDRLightStudioConnection3dsMaxPlugin Hdrls3dsMaxPlugin { get; set; }

    public string RendererSettings
    {
      get { return m_strRendererSettings; }
    }
    #endregion
    #region Class clients

    //===================================================================================================
    public bool SupportsActiveShadeRendering()
    {
      // A single-bit test on the mask: with ActiveAndProduction (3), 3 & 1 == 1 gives true; with
      // Production (2), 2 & 1 == 0 gives false. The other Supports methods work the same way with
      // their own bit.
      if( ( RenderSupport & RendererSupport.ActiveShade) == RendererSupport.ActiveShade)
			{
        return true;
			}

      return false;
    }

    //===================================================================================================
    public bool SupportsProductionRendering()
    {
      if( ( RenderSupport & RendererSupport.Production ) == RendererSupport.Production )
      {
        return true;
      }

      return false;
    }

    public bool SupportsAreaLights()
    {
      if( ( RenderSupport & RendererSupport.AreaLights) == RendererSupport.AreaLights )
			{
        return true;
			}

      return false;
    }

    public bool SupportsAlpha()
    {
      if( ( RenderSupport & RendererSupport.Alpha ) == RendererSupport.Alpha )
      {
        return true;
      }

      return false;
    }

    //===================================================================================================
    public bool IsOfClass( Autodesk.Max.IClass_ID class1 )
    {
      // Only PartA and PartB of the class ID are compared, the same test MatchClassID applies to
      // any two IDs.
      if( ( class1.PartA == m_rendererClassId.PartA ) && ( class1.PartB == m_rendererClassId.PartB ) )
        return true;
      else
        return false;
    }

    public static bool MatchClassID( Autodesk.Max.IClass_ID class1, Autodesk.Max.IClass_ID class2 )
		{
      if( ( class1.PartA == class2.PartA ) && ( class1.PartB == class2.PartB ) )
        return true;
      else
        return false;
      }

    protected AreaLightManager AreaLightManager
    {
      get { return m_AreaLightManager; }
    }

    public bool CreateAreaLight( HDRLightStudio5.CHDRLSLightCreated cLightCreated )
		{
      // The subclass factory decides whether this renderer has area lights at all. A null result
      // ends the call with false before the manager is touched and without a redraw.
      CAreaLightBase cHdrlsLight = CreateRendererAreaLight();
      if( cHdrlsLight == null)
			{
        // no area light for this renderer
        return false;
			}

      if( this.m_AreaLightManager.LightCreated( cLightCreated, cHdrlsLight  ) == false )
			{
        return false;
			}

      // Viewports are redrawn only once the manager has accepted the light.
      this.RedrawViews();

      return true;
		}

    public bool DeleteAreaLight( HDRLightStudio5.CHDRLSLightDeleted cLightDeleted )
		{
      // Unlike CreateAreaLight, the delete, transform, properties and file-update wrappers redraw
      // whatever the manager returns, then pass its result on.
      bool bDeleted = this.m_AreaLightManager.LightDeleted( cLightDeleted );
      this.RedrawViews();
      return bDeleted;
		}

    public bool TransformAreaLight( HDRLightStudio5.CHDRLSLightTransformed cLightTransform )
		{
      bool bTransformed = this.m_AreaLightManager.LightTransformed( cLightTransform );
      this.RedrawViews();
      return bTransformed;
		}

    public bool PropertiesAreaLight( HDRLightStudio5.CHDRLSLightProperties cLightProperties )
		{
      bool bProperties = this.m_AreaLightManager.LightProperties( cLightProperties );
      this.RedrawViews();
      return bProperties;
    }

    public bool FileUpdateAreaLight( HDRLightStudio5.CHDRLSLightUpdateFiles cLightUpdateFiles )
		{
      bool bFileUpdate = this.m_AreaLightManager.LightUpdateFile( cLightUpdateFiles );
      this.RedrawViews();
      return bFileUpdate;
		}

    public void SetLoadingProject()
		{
      List<Autodesk.Max.IINode> vecAreaLightNodes = new List<Autodesk.Max.IINode>(); // need to find all the area lights that may be in the scene

      // The scene is searched by the subclass's area-light class ID, so the manager receives the
      // existing light nodes of this renderer's type. SetLoadingProjectComplete is the matching
      // call once loading ends.
      Hdrls3dsMaxPlugin.FindAllNodesOfType( GetRendererAreaLightClassID(), ref vecAreaLightNodes );
      m_AreaLightManager.SetLoadingProject( ref vecAreaLightNodes );
      }

    public void SetLoadingProjectComplete()
		{
      this.m_AreaLightManager.SetLoadingProjectComplete();
      }

    protected void RedrawViews()
		{
      Hdrls3dsMaxPlugin.I3dsMaxInterface.RedrawViews( Hdrls3dsMaxPlugin.I3dsMaxInterface.Time, Autodesk.Max.RedrawFlags.REDRAW_NORMAL, null );
		}

    protected abstract Autodesk.Max.IClass_ID GetRendererAreaLightClassID();
    protected abstract CAreaLightBase CreateRendererAreaLight();
    public void TransferAreaLights( CRendererBase cOtherRenderer )
		{
      // Hands the other renderer's manager to this one. The protected AreaLightManager property is
      // reachable on the other instance because this code lives in CRendererBase.
      this.m_AreaLightManager.TransferAreaLights( cOtherRenderer.AreaLightManager );
      }

    public void DeleteAllAreaLights()
		{
      m_AreaLightManager.DeleteAllAreaLights();
      RedrawViews();
      }

    public bool AreaLightUnsupportedFeatures()
		{
      return m_AreaLightManager.AreaLightUnsupportedFeatures();
		}

    public String GetAreaLightUnsupportedFeaturesDetails()
		{
      return m_AreaLightManager.GetAreaLightUnsupportedFeaturesDetails();
		}

    #region Abstract Members
    public abstract void PopulateEnvHooks( HDRLightStudioConnection3dsMaxPlugin plugin );
    public abstract void UpdateEnvHookTexture( string strNewFilename, CEnvHookBase hook );

    public abstract CRendererBase CreateInstance();
    #endregion

    #endregion
    #region Class Data Members
    private string m_strName;
    private RendererSupport m_uRenderSupport;
    private Autodesk.Max.IClass_ID m_rendererClassId;
    private string m_strHdrlsHostId;
    private string m_strHdrlsRendererId;
    private ObservableCollection<CEnvHookBase> m_AvailableHooks;
    private string m_strRendererSettings;
    private AreaLightManager m_AreaLightManager;


    #endregion
  }

  //=============================================================================================================
  public abstract class CRendererStandard : CRendererBase
  {
    #region Types

    #endregion

    public CRendererStandard( string strName, Autodesk.Max.IClass_ID iRendererClassID, string strHdrlsRendererId, RendererSupport uRenderSupport, string strRendererSettings, HDRLightStudioConnection3dsMaxPlugin cHdrlsPlugin )
			: base( strName, iRendererClassID, strHdrlsRendererId, uRenderSupport, strRendererSettings, cHdrlsPlugin )
		{

		}

    #region Properties

    private Int16 TextMapFilenameParamBlockId
		{
      get { return sm_TextMapFilenameParamBlockId; }
		}

    private Int16 TextMapFilenameParamId
		{
      get { return sm_TextMapFilenameParamId; }
		}
    #endregion

    #region Abstract Members
    protected abstract CEnvHookStandard CreateOneAndOnlyEnvHook( HDRLightStudioConnection3dsMaxPlugin plugin );

    #endregion
    /// <summary>
    /// Adds one hook per call without checking for an existing one, so calling it twice leaves two
    /// hooks in AvailableHooks.
    /// </summary>
    public override void PopulateEnvHooks( HDRLightStudioConnection3dsMaxPlugin plugin )
		{
      // all max renderer have a single usermap availbale to them, arnold and vray have additional ones, however, they all have one, they support it so do this
      this.AvailableHooks.Add( CreateOneAndOnlyEnvHook( plugin ) );
		}

    public override void UpdateEnvHookTexture( string strNewFilename, CEnvHookBase hook)
		{
      // Each check below returns silently, leaving the texture unchanged: a hook of another type,
      // no valid bound texture, or no valid bitmap environment map. The failure reason filled in
      // by the checks is discarded.
      CEnvHookStandard cHook = hook as CEnvHookStandard;
      if( cHook == null)
        return;

      string strFailureReason = "";
      if( cHook.HasValidTextureBound( ref strFailureReason ) == false )
			{
        return;
			}

      Autodesk.Max.IBitmapTex oValidEnv = cHook.GetValidEnvironmentMap( ref strFailureReason );
      if( oValidEnv == null )
			{
        return;
			}

      // Reached only after both texture checks have passed.
      cHook.UpdateTexture( strNewFilename );
		}

    #region Class Data Members
    static Int16 sm_TextMapFilenameParamBlockId;
    static Int16 sm_TextMapFilenameParamId; // bitmapParams (filename) is how 3dsmax identifies this param
    #endregion
  }
}
