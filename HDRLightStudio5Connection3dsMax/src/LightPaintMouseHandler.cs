/*
 * Receives 3ds Max mouse callbacks for the LightPaint command mode. An abort message pops the
 * current command mode, and a point message raises LightPaintEvent with the viewport handle and
 * screen position. Any other message is ignored and returns 0.
 */
using System;
using Autodesk.Max;
using Autodesk.Max.Plugins;

namespace HDRLightStudio5Connection3dsMax
{
  public class LightPaintMouseHandler : MouseCallBack
  {
    #region static types
    const int MOUSE_SHIFT = 1;
    const int MOUSE_CTRL = 2;
    const int MOUSE_ALT = 4;
    const int MOUSE_LBUTTON = 8;
    const int MOUSE_MBUTTON = 16;
    const int MOUSE_RBUTTON = 32;

    const int MOUSE_ABORT = 0;
    const int MOUSE_POINT = 1;

    const int RETURN_FALSE = 0;
    const int RETURN_PROCEED = 1;
    #endregion

    #region Events

    // hides the delegate to the caller, caller just subscripts to our event, the handler is implmented privately
    public event LightPaintMouseClickEventHandler LightPaintEvent;

    public delegate void LightPaintMouseClickEventHandler( IntPtr vpt, IIPoint2 p );
    #endregion

    #region Class Overrides

    public override int Proc( IntPtr vpt, int msg, int point, int flags, IIPoint2 m )
    {
      IGlobal iGlobalInstance = null;
      IInterface IMaxInterface = null;

      switch( msg ) // msg
      {
        case MOUSE_ABORT:
          iGlobalInstance = GlobalInterface.Instance;
          // When the core interface is unavailable, the abort is not acted on and 0 is returned.
          if( ( iGlobalInstance == null ) || ( iGlobalInstance.COREInterface14 == null ) )
					{
            return RETURN_FALSE;
					}

          IMaxInterface = iGlobalInstance.COREInterface14;

          IMaxInterface.PopCommandMode();
          return RETURN_PROCEED;

        case MOUSE_POINT:
          // The click is still answered with 1 even when no one has subscribed.
          if( this.LightPaintEvent != null)
					{
            this.LightPaintEvent( vpt, m );
					}

          return RETURN_PROCEED;
        default:
          break;
      }

      return RETURN_FALSE;
    }
    #endregion

  }
}
