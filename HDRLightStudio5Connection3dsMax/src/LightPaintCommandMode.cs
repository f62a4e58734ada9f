/*
 * Defines the 3ds Max command mode used for LightPaint. Entering and leaving the mode raise
 * LightPaintEnterEvent and LightPaintExitEvent, but only when the global 3ds Max interface and its
 * core interface are available. MouseProc hands 3ds Max a single LightPaintMouseHandler that is
 * created lazily and then reused. Because the same instance is always returned, subscribers
 * attached through MouseHandler receive the clicks 3ds Max routes to MouseProc.
 */
using System;
using Autodesk.Max;


namespace HDRLightStudio5Connection3dsMax
{
  public class LightPaintCommandMode : Autodesk.Max.Plugins.CommandMode
  {
    #region Child Class Members
    public delegate void LightPaintModeEnteredEventHandler();
    public delegate void LightPaintModeExitedEventHandler();

    #endregion

    #region Events

    // hides the delegate to the caller, caller just subscripts to our event, the handler is implmented privately
    public event LightPaintModeEnteredEventHandler LightPaintEnterEvent;
    public event LightPaintModeExitedEventHandler LightPaintExitEvent;

    #endregion

    #region Class Overrides
    public override bool ChangeFG( ICommandMode oldMode )
    {
      return false;
    }

    public override IChangeForegroundCallback ChangeFGProc
    {
      get { return null ; }
    }

    public override int Class
    {
      get { return 17; }
    }

    public override void EnterMode()
    {
      IGlobal iGlobalInstance = null;

      iGlobalInstance = GlobalInterface.Instance;
      if( ( iGlobalInstance == null ) || ( iGlobalInstance.COREInterface14 == null) )
        return;

      if( this.LightPaintEnterEvent != null)
			{
        this.LightPaintEnterEvent();
			}
    }

    public override void ExitMode()
    {
      IGlobal iGlobalInstance = null;

      iGlobalInstance = GlobalInterface.Instance;
      if( ( iGlobalInstance == null ) || ( iGlobalInstance.COREInterface14 == null) )
        return;

      if( this.LightPaintExitEvent != null)
			{
        this.LightPaintExitEvent();
			}
    }

    public override int Id
    {
      get
      {
        return 1490838499; // unique value cast to an integer
      }
    }

    public override IMouseCallBack MouseProc( IntPtr numPoints )
    {
      numPoints = new IntPtr(1);

      return MouseHandler;
    }
    #endregion

    #region Class Properties

    public LightPaintMouseHandler MouseHandler
    {
      get
      {
        // Created on first access, so MouseProc and LightPaint's subscription share one instance
        // whichever of them touches it first.
        if( this.m_MouseHandler == null)
				{
          this.m_MouseHandler = new LightPaintMouseHandler();
				}

        return this.m_MouseHandler;
      }
    }
    #endregion

    #region Class Data
    LightPaintMouseHandler m_MouseHandler;

    #endregion
  }
}
