using System;

using UiViewModels.Actions;

namespace HDRLightStudio5Connection3dsMax
{
    /// <summary>
    /// This action item inherits CuiDockableContentAdapter  which  provides a simple way of creating a dockable window.
    /// We could also use CuiDockableContentAdapterWindowHandle which will provides a window handle.
    /// </summary>
    public class HdrlsDock : UiViewModels.Actions.CuiDockableContentAdapter
    {
        #region "PUBLIC MEMBERS"
        /// <summary>
        /// The title, category and action text share one string, so the panel appears under the
        /// same label in menus and on its own frame.
        /// </summary>
        public override string WindowTitle
        {
            get { return "HDR Light Studio 5 Connection"; }   //Window Text Title
        }

        public override string Category
        {
            get { return "HDR Light Studio 5 Connection"; }     //Category of our Dockable Content
        }

        public override string ActionText
        {
            get { return "HDR Light Studio 5 Connection"; }       //Action Text of our Dockable Content
        }

        public override Type ContentType
        {
            get { return typeof(HDRLightStudio5Connection3dsMaxDlgWPF); }   //Type of our Dockable Content
        }

        /// <summary>
        /// Returning true makes the host redraw the panel content after the dock frame is moved.
        /// </summary>
        public override bool InvalidateOnMoved
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// A new dialog instance is built each time the host asks for content; no instance is
        /// cached here.
        /// </summary>
        public override object CreateDockableContent()       //Create our Dockable Content and return the object that implements it
        {
            return new HDRLightStudio5Connection3dsMaxDlgWPF();
        }
        /// <summary>
        /// Gets the dock configurations where the window can be docked.
        /// </summary>
        /// <value>The docking modes.</value>
        /// <see>UiViewModels.Actions.CuiDockableContentAdapter.DockingModes</see> 
        /// <see>UiViewModels.Actions.DockStates.Dock</see>
        public override global::UiViewModels.Actions.DockStates.Dock DockingModes
        {
            // The flags combine with bitwise OR, so top and bottom docking are never offered.
            get
            {
                // Allow dock in left and right, or floating.
                return global::UiViewModels.Actions.DockStates.Dock.Dock_Right  | global::UiViewModels.Actions.DockStates.Dock.Dock_Left | global::UiViewModels.Actions.DockStates.Dock.Dock_Window;
            }
        }
    }
}
