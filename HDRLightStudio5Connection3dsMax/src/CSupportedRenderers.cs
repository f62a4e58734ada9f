/*
 * Keeps a list of renderer handlers and, given a 3ds Max renderer and a render mode, creates a
 * handler instance for it. RegisterRenderer adds handlers and ignores any whose class ID a
 * registered handler already claims. CreateRenderer then finds a handler by the renderer's ClassID
 * and asks it for a new instance only when it supports the requested mode. The static Instance is
 * built when the type loads, but the public constructor lets other objects exist, each with its
 * own separate list.
 */
using System;
using System.Collections.Generic;

using Autodesk.Max;
using System.Linq;
using System.Windows.Forms;

namespace HDRLightStudio5Connection3dsMax
{
  public class CSupportedRenderers
  {
    /* Construction/Destruction
     */
    static private CSupportedRenderers sm_Instance = new CSupportedRenderers();
    public CSupportedRenderers()
    {
    }


    /* Class Interface
    */
    public void RegisterRenderer (CRendererBase renderer)
    {
      // Sanity check...
      if (true == AlreadyExists (renderer))
        return;

      // Reached only when no registered handler matches the new one's class ID, so the first
      // handler registered for a class keeps it.
      SupportedRenderers.Add (renderer);
    }

    public CRendererBase CreateRenderer (IRenderer iRenderer, RenderSettingID iRenderType)
    {
      // Get the renderer class ID from the incoming IRenderer object.
      if (null == iRenderer)
        return null;

      IClass_ID iClassID = iRenderer.ClassID;

      // Locate what renderer we need to create...
      CRendererBase locatedRenderer = LocateRenderer (iClassID);
      if (null == locatedRenderer)
        return null;

      CRendererBase instancedRenderer = null;

      // Only the ActiveShade editor and Production modes can give an instance. Any other
      // RenderSettingID, or a mode the located handler does not support, leaves instancedRenderer
      // null.
      switch (iRenderType)
      {
        case RenderSettingID.RenderSetActiveShadeEditor:
          // Get an instance renderer that supports LiveView rendering.
          if (locatedRenderer.SupportsActiveShadeRendering())
            instancedRenderer = locatedRenderer.CreateInstance();
          break;

        case RenderSettingID.RenderSetProduction:
          // Get an instance renderer that supports Production rendering.
          if (locatedRenderer.SupportsProductionRendering())
            instancedRenderer = locatedRenderer.CreateInstance();
          break;
      }

      return instancedRenderer;
    }


    /* Implementation
     */
    protected bool AlreadyExists (CRendererBase requested)
    {
      IEnumerable<CRendererBase> query = from renderer in SupportedRenderers
                                         where renderer.IsOfClass (requested.RendererClassId) == true
                                         select renderer;

      // True as soon as one registered handler reports IsOfClass for the requested handler's class
      // ID.
      return (query.Distinct().Count() > 0 ? true : false);
    }

    protected CRendererBase LocateRenderer (IClass_ID iClassID)
    {
      IEnumerable<CRendererBase> renderersSupportingType = (from renderer in SupportedRenderers
                                                            where renderer.IsOfClass (iClassID) == true
                                                            select renderer);

      if (renderersSupportingType.Distinct().Count() == 0)
        return null;

      // When several handlers match, the one registered earliest is returned.
      return renderersSupportingType.ElementAt (0);
    }


    /* Attributes
     */
    public static CSupportedRenderers Instance { get { return sm_Instance; } }

    List<CRendererBase> m_SupportedRenderers = new List<CRendererBase>();
    private List<CRendererBase> SupportedRenderers { get { return m_SupportedRenderers; } }
  }
}
