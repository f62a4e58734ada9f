// STAND-IN for 3ds Max's UiViewModels.dll, which only 3ds Max itself provides. It declares just the
// dockable-panel base class and the dock states that the plug-in uses, so that the plug-in builds
// here; it does nothing. In 3ds Max the host finds the plug-in's subclass and shows its content.
using System;

namespace UiViewModels.Actions
{
    public abstract class CuiDockableContentAdapter
    {
        public abstract string WindowTitle { get; }
        public abstract string Category { get; }
        public abstract string ActionText { get; }
        public abstract Type ContentType { get; }
        public virtual bool InvalidateOnMoved { get { return false; } }
        public abstract object CreateDockableContent();
        public abstract DockStates.Dock DockingModes { get; }
    }

    public static class DockStates
    {
        [Flags]
        public enum Dock { Dock_Left = 1, Dock_Right = 2, Dock_Window = 4 }
    }
}
