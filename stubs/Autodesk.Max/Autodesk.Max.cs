// STAND-IN for 3ds Max's .NET API (Autodesk.Max.dll), which only 3ds Max itself provides. It
// declares just the types and members that the plug-in calls, so that the plug-in builds here; it
// does nothing and is never run. In 3ds Max the plug-in uses the host's own assembly.
using System;

namespace Autodesk.Max
{
    /// <summary>
    /// Declares only the shape of the 3ds Max .NET API members that the plug-in calls, as bodiless
    /// interfaces, abstract classes and enums, so no member here does any work.
    /// GlobalInterface.Instance is a plain settable auto-property that nothing here assigns, so it
    /// stays null. Inside 3ds Max, by contrast, it yields the host's global interface object.
    /// </summary>
    public static class GlobalInterface
    {
        public static IGlobal Instance { get; set; }
    }

    public static class GlobalDelegates
    {
        public delegate void Delegate5(IntPtr param, INotifyInfo info);
    }

    public interface IGlobal
    {
        IInterface COREInterface14 { get; }
        IClass_IDFactory Class_ID { get; }
        IPoint3Factory Point3 { get; }
        IPoint2Factory Point2 { get; }
        IMatrix3Factory Matrix3 { get; }
        IRayFactory Ray { get; }
        IDPoint3Factory DPoint3 { get; }
        IColorFactory Color { get; }
        IStringStreamFactory StringStream { get; }
        IFPValueFactory FPValue { get; }
        IHold TheHold { get; }
        IBitmapTex NewDefaultBitmapTex { get; }
        int RegisterNotification(GlobalDelegates.Delegate5 proc, object param, SystemNotificationCode code);
        int UnRegisterNotification(GlobalDelegates.Delegate5 proc, object param, SystemNotificationCode code);
        IFPValue ExecuteScript(ICharStream source, bool res);
        bool ExecuteMAXScriptScript(string s, bool quietErrors, IFPValue fpv);
        double DotProd(IDPoint3 a, IDPoint3 b);
    }

    public interface IClass_IDFactory { IClass_ID Create(uint aa, uint bb); }
    public interface IPoint3Factory
    {
        IPoint3 Create();
        IPoint3 Create(float x, float y, float z);
        IPoint3 Create(double x, double y, double z);
        IPoint3 Create(IPoint3 a);
    }
    public interface IPoint2Factory { IPoint2 Create(); }
    public interface IMatrix3Factory { IMatrix3 Create(); }
    public interface IRayFactory { IRay Create(); }
    public interface IDPoint3Factory { IDPoint3 Create(IPoint3 a); }
    public interface IColorFactory { IColor Create(float r, float g, float b); }
    public interface IStringStreamFactory { IStringStream Create(string init); }
    public interface IFPValueFactory { IFPValue Create(); }

    public interface IInterface
    {
        IINode RootNode { get; }
        int Time { get; }
        RenderSettingID CurrentRenderSetting { get; }
        IRenderer GetCurrentRenderer(bool createRendererIfItDoesntExist);
        int SelNodeCount { get; }
        IINode GetSelNode(int i);
        IINode GetINodeByName(string name);
        void SelectNode(IINode node, bool clearSel);
        void DeleteNode(IINode node, bool redraw, bool overrideSlaves);
        int RedrawViews(int t, RedrawFlags vpFlags, IReferenceTarget change);
        void ForceCompleteRedraw(bool doDisabled);
        bool ExportToFile(string name, bool suppressPrompts, uint options, IClass_ID exporterID);
        IViewExp ActiveViewExp { get; }
        IViewExp GetViewExp(IntPtr hwnd);
        void RegisterExitMAXCallback(IExitMAXCallback cb);
        void UnRegisterExitMAXCallback(IExitMAXCallback cb);
        ICommandMode CommandMode { get; }
        void PushCommandMode(ICommandMode m);
        void PopCommandMode();
        void PushPrompt(string s);
        void PopPrompt();
        ITexmap EnvironmentMap { get; set; }
        bool UseEnvironmentMap { get; set; }
        object CreateInstance(SClass_ID superID, IClass_ID classID);
        IINode CreateObjectNode(IObject obj);
    }

    public interface IReferenceTarget : IAnimatable { }

    public interface IAnimatable
    {
        IClass_ID ClassID { get; }
        uint SuperClassID { get; }
        string ClassName { get; }
        int NumParamBlocks { get; }
        IIParamBlock2 GetParamBlock(int i);
    }

    public interface IINode : IReferenceTarget
    {
        string Name { get; set; }
        string NodeName { get; }
        uint Handle { get; }
        int NumberOfChildren { get; }
        int NumChildren { get; }
        IINode GetChildNode(int i);
        IObjectState EvalWorldState(int time, bool evalHidden);
        IMatrix3 GetObjTMAfterWSM(int time, IInterval valid);
        void SetNodeTM(int t, IMatrix3 tm);
        void Hide(bool onOff);
        IMtl Mtl { get; set; }
        bool PrimaryVisibility { get; set; }
        bool UserPropExists(string key);
        bool GetUserPropBool(string key, ref int val);
        bool GetUserPropFloat(string key, ref float val);
        bool GetUserPropInt(string key, ref int val);
        bool GetUserPropString(string key, ref string val);
        void SetUserPropBool(string key, bool val);
        void SetUserPropFloat(string key, float val);
        void SetUserPropInt(string key, int val);
        void SetUserPropString(string key, string val);
    }

    public interface IObject : IReferenceTarget
    {
        bool IntersectRay(int t, IRay r, ref float at, IPoint3 norm);
    }

    public interface IObjectState { IObject Obj { get; } }
    public interface IInterval { }

    public interface IISubMap : IReferenceTarget
    {
        IReferenceTarget RefTarget { get; }
        int NumSubTexmaps { get; }
        ITexmap GetSubTexmap(int i);
        void SetSubTexmap(int i, ITexmap m);
    }

    public interface IMtl : IISubMap { }

    public interface ITexmap : IISubMap
    {
        string Name { get; }
        string FullName { get; }
    }

    public interface IBitmapTex : ITexmap
    {
        void SetMapName(string name, bool isUIAction);
    }

    public interface IIParamBlock2
    {
        bool SetValue(short id, int t, int v, int tabIndex);
        bool SetValue(short id, int t, float v, int tabIndex);
        bool SetValue(short id, int t, string v, int tabIndex);
        bool SetValue(short id, int t, IMtl v, int tabIndex);
        bool SetValue(short id, int t, ITexmap v, int tabIndex);
        bool SetValue(short id, int t, IColor v, int tabIndex);
        int NumParams { get; }
        ParamType2 GetParameterType(short id);
        int GetInt(short id, int t, int tabIndex);
        ITexmap GetTexmap(short id, int t, int tabIndex);
        IMtl GetMtl(short id, int t, int tabIndex);
    }

    public interface IRenderer : IReferenceTarget { }

    public interface IClass_ID
    {
        uint PartA { get; }
        uint PartB { get; }
    }

    public interface IPoint3
    {
        float X { get; set; }
        float Y { get; set; }
        float Z { get; set; }
        IPoint3 Normalize { get; }
    }

    public interface IPoint2
    {
        float X { get; set; }
        float Y { get; set; }
    }

    public interface IIPoint2
    {
        int X { get; }
        int Y { get; }
    }

    public interface IDPoint3
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
        IDPoint3 MultiplyBy(double f);
        IDPoint3 Add(IDPoint3 b);
    }

    public interface IMatrix3
    {
        bool IsIdentity { get; }
        void IdentityMatrix();
        void Scale(IPoint3 s, bool trans);
        void RotateX(float angle);
        void RotateY(float angle);
        void RotateZ(float angle);
        void Translate(IPoint3 p);
        IMatrix3 MultiplyBy(IMatrix3 m);
        void Invert();
        IPoint3 PointTransform(IPoint3 p);
        IPoint3 VectorTransform(IPoint3 p);
    }

    public interface IRay
    {
        IPoint3 P { get; set; }
        IPoint3 Dir { get; set; }
    }

    public interface IViewExp
    {
        IINode ViewCamera { get; }
        void MapScreenToWorldRay(float sx, float sy, IRay ray);
    }

    public interface IColor { }

    public interface IFPValue
    {
        ParamType2 Type { get; }
        string S { get; }
        bool B { get; }
        int I { get; }
        ITab<int> ITab { get; }
        ITexmap Tex { get; }
    }

    public interface ITab<T>
    {
        T this[int i] { get; }
    }

    public interface IHold
    {
        void Begin();
        void Accept(string name);
    }

    public interface ICharStream { }
    public interface IStringStream : ICharStream { }
    public interface INotifyInfo { }
    public interface IExitMAXCallback { }

    public interface ICommandMode
    {
        int Id { get; }
    }

    public interface IChangeForegroundCallback { }
    public interface IMouseCallBack { }

    /// <summary>
    /// These members take C#'s default values 0 to 3, unlike the 3ds Max SDK, where each super
    /// class ID has its own fixed nonzero value. Casting these members to or from numbers therefore
    /// does not match the host.
    /// </summary>
    public enum SClass_ID { Geomobject, Light, Material, Texmap }

    public enum ParamType2 { Int, Bool, Bool2, String, Filename, Texmap, IntTab }

    public enum RenderSettingID
    {
        RenderSetProduction = 0, RenderSetActiveShadeEditor = 2,
        REGULAR = RenderSetProduction, ACTIVE = RenderSetActiveShadeEditor
    }

    public enum RedrawFlags { Normal = 0, REDRAW_NORMAL = Normal }

    /// <summary>
    /// These codes are likewise numbered from 0 upward in declaration order, which does not follow
    /// the numeric values the host gives its system notification codes.
    /// </summary>
    public enum SystemNotificationCode
    {
        RendererChanged, FilePreOpen, FilePostOpen, FileOpenFailed, SystemPreNew, SystemPostReset,
        EnvironmentSettingChanged, EnvironmentSettingChanging, EnvironmentMapChanged, EnvironmentMapChanging,
        EnvironmentMapToAnimSwitch, EnvironmentMapFromAnimSwitch, EnvironmentMapOnOff, BackgroundAnimSwitchToggle,
        BackgroundMethodChanged, BackgroundImageChanged, BackgroundImageChanging, BackgroundColorChanged
    }
}

namespace Autodesk.Max.Plugins
{
    public abstract class CommandMode : ICommandMode
    {
        public abstract int Class { get; }
        public abstract int Id { get; }
        public abstract IMouseCallBack MouseProc(IntPtr numPoints);
        public abstract IChangeForegroundCallback ChangeFGProc { get; }
        public abstract bool ChangeFG(ICommandMode oldMode);
        public abstract void EnterMode();
        public abstract void ExitMode();
    }

    public abstract class MouseCallBack : IMouseCallBack
    {
        public abstract int Proc(IntPtr hwnd, int msg, int point, int flags, IIPoint2 m);
    }

    public abstract class ExitMAXCallback2 : IExitMAXCallback
    {
        public abstract bool Exit(IntPtr hWnd);
        public abstract void CrashRecoverExit(IntPtr hWnd);
    }
}

namespace Autodesk.Max.Wrappers
{
    // Only named by the plug-in's using directives.
    internal static class Namespace { }
}
