/*
 * Saves the plugin's settings when 3ds Max shuts down. Both a normal exit and a crash-recovery
 * exit call SaveSettingsAndExit on the plugin passed to the constructor.
 */
using System;

using Autodesk.Max;
using Autodesk.Max.Plugins;

using Autodesk.Max.Wrappers;

namespace HDRLightStudio5Connection3dsMax
{
  public class HDRLightStudio5Connection3dsMaxExitHandler : ExitMAXCallback2
  {
      /* Construction/Destruction
       */
      public HDRLightStudio5Connection3dsMaxExitHandler (HDRLightStudioConnection3dsMaxPlugin plugin)
        : base ()
      {
        m_plugin = plugin;
      }

      /* Class Interface
       */
      public override void CrashRecoverExit (IntPtr hWnd)
      {
        // Save any settings.
        Plugin.SaveSettingsAndExit();
      }

      public override bool Exit (IntPtr hWnd)
      {
        // Save any settings.
        Plugin.SaveSettingsAndExit ();
        // Returns true on every call after saving, so the exit is never cancelled from here.
        return true;
      }

      /* Attributes
       */
      public HDRLightStudioConnection3dsMaxPlugin Plugin { get { return m_plugin; } }

      /* Class Data Members
       */
      protected HDRLightStudioConnection3dsMaxPlugin m_plugin;
  }
}
