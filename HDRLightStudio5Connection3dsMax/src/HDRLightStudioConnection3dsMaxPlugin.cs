/*
 * Connects a running 3ds Max session to the HDR Light Studio editor through the static
 * HDRLightStudio5Connection message and event API. StartUp registers the supported renderers and a
 * set of 3ds Max system notifications. Whenever the renderer, scene or environment settings
 * change, RendererChanged and HooksPotentiallyChanged rebuild the current renderer's environment
 * hooks and tell the dialog. StartHdrLightStudio starts the editor and subscribes to its events;
 * each event handler passes its work to the dialog's MarshallDelegateToMainThread, and most light
 * and map edits then save the editor's project XML into ProjectData. ProjectData is serialized as
 * XML into a user property on the scene root node and read back after a scene loads. ShutDown
 * undoes StartUp, and the class also provides MaxScript, node-search, selection and user-property
 * helpers used across the connection.
 */
using Autodesk.Max;
using HDRLightStudio5;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms; // For MessageBox.Show()
using System.Xml;
using System.Xml.Serialization;

namespace HDRLightStudio5Connection3dsMax
{
    /// <summary>
    /// Holds all state shared between 3ds Max and the editor connection. The usual order is
    /// constructor, then StartUp, then BeginEditParams with the dialog, then StartHdrLightStudio.
    /// SaveSettingsAndExit or ShutDown ends the cycle, and after that StartUp may run again.
    /// </summary>
    public class HDRLightStudioConnection3dsMaxPlugin
    {
        /// <summary>
        /// Appends a single "b" to the build date string when sm_bBetaBuild is set; otherwise it
        /// returns the build date unchanged.
        /// </summary>
        public static string CurrentVersion
        {
            get { return sm_bBetaBuild ? (buildDate + "b") : buildDate; }
        }

        /// <summary>
        /// Names the environment variable that StartHdrLightStudio reads. A non-empty value is sent
        /// to the editor as the live_tempdir setting.
        /// </summary>
        public static string GetTempRenderDirEnvVar
        {
            get { return "HDRLS_TEMPRENDER_DIR"; }
        }

        /// <summary>
        /// Filled from COREInterface14 by the constructor and by StartUp, and set to null by
        /// ShutDown, so it is null between ShutDown and the next StartUp.
        /// </summary>
        public IInterface I3dsMaxInterface
        {
            get { return ip; }
            set { ip = value; }
        }
        public IGlobal I3dsMaxGlobal
        {
            get { return m_iGlobal; }
            set { m_iGlobal = value; }
        }

        /// <summary>
        /// Set by BeginEditParams. Every editor event handler first checks that it is non-null and
        /// LoadedAndReady before passing work to it, and its current environment hook is where
        /// saved lighting designs go.
        /// </summary>
        public HDRLightStudio5Connection3dsMaxDlgWPF HdrlsLiveDlg
        {
            get { return m_hdrlsLiveDlgWPF; }
            set { m_hdrlsLiveDlgWPF = value; }
        }

        /// <summary>
        /// Replaced on each RendererChanged by the object SupportedRenderers.CreateRenderer returns
        /// for the active 3ds Max renderer. Many methods return early when it is null.
        /// </summary>
        public CRendererBase CurrentRenderer
        {
            get { return m_CurrentRenderer; }
            set { m_CurrentRenderer = value; }
        }

        /// <summary>
        /// Becomes true only when ShowHdrLightStudio gets HDRLS_OK. It is cleared by HideClose and
        /// by a successful hide or exit, and SyncSceneToLiveLight refuses to run while it is false.
        /// </summary>
        public bool HdrlsVisible
        {
            get { return m_HdrlsVisible; }
            set { m_HdrlsVisible = value; }
        }

        /// <summary>
        /// Becomes true when MessageINIT_EX succeeds and false when MessageEXIT succeeds.
        /// SetRendererSettings and StopHdrLightstudio return HDRLS_NOT_INTIALISED while it is
        /// false.
        /// </summary>
        public bool HdrlsInitialised
        {
            get { return m_HdrlsInitialised; }
            set { m_HdrlsInitialised = value; }
        }

        /// <summary>
        /// Created empty in StartUp and replaced whenever InitialiseProjectDataFromMax finds
        /// serialized data on the root node. It holds the per-hook project XML and UI settings such
        /// as the last selected hook.
        /// </summary>
        public CHdrlsSceneData ProjectData
        {
            get { return m_ProjectData; }
            set { m_ProjectData = value; }
        }

        /// <summary>
        /// Set to the project XML last loaded into or saved from the editor. It is cleared on hide
        /// and when a map update arrives while no renderer is active.
        /// </summary>
        string LastLoadedXml
        {
            get { return m_strLastLoadedXml; }
            set { m_strLastLoadedXml = value; }
        }

        public CSupportedRenderers SupportedRenderers
        {
            get { return m_SupportedRenderers; }
            set { m_SupportedRenderers = value; }
        }

        public HDRLightStudio5Connection3dsMaxExitHandler ExitHandler
        {
            get { return m_ExitHandler; }
            set { m_ExitHandler = value; }
        }

        /// <summary>
        /// Guard flag: StartUp returns at once while it is true, and ShutDown returns at once while
        /// it is false.
        /// </summary>
        public bool Initialised
        {
            get { return m_bInitialised; }
            set { m_bInitialised = value; }
        }

        /// <summary>
        /// Each of these properties keeps the delegate instance that was subscribed to the matching
        /// HDRLightStudio5Connection event, so StopHDRLSCallbacks can remove that same instance
        /// with -=.
        /// </summary>
        public NotifFunc_EnvmapUpdate EnvMapUpdate { get { return m_fEnvMapUpdate; } set { m_fEnvMapUpdate = value; } }
        public NotifFunc_LiveUpdateFile LiveFileUpdate { get { return m_fLiveFileUpdate; } set { m_fLiveFileUpdate = value; } }
        public NotifFunc_Light_Created LightCreatedNotif { get { return m_fLightCreated; } set { m_fLightCreated = value; } }
        public NotifFunc_Light_Deleted LightDeletedNotif { get { return m_fLightDeleted; } set { m_fLightDeleted = value; } }
        public NotifFunc_Light_Transformed LightTransformedNotif { get { return m_fLightTransformed; } set { m_fLightTransformed = value; } }
        public NotifFunc_Light_Properties LightPropertiesNotif { get { return m_fLightProperties; } set { m_fLightProperties = value; } }
        public NotifFunc_Light_LiveUpdate_File LightLiveUpdateFileNotif { get { return m_fLightLiveUpdateFile; } set { m_fLightLiveUpdateFile = value; } }
        public NotifFunc_Light_ProductionRenderUpdate LightProductionUpdateNotif { get { return m_fLightProductionRenderUpdateNotif; } set { m_fLightProductionRenderUpdateNotif = value; } }
        public NotifFunc_LoadComplete LoadCompleteNotif { get { return m_fLoadComplete; } set { m_fLoadComplete = value; } }
        public NotifFunc_HideClose HideCloseNotif { get { return m_fHideClose; } set { m_fHideClose = value; } }

        public LightPaint LightPaint { get { return m_LightPaint; } }
        public LightPaintCommandMode LightPaintCommandMode { get { return m_LightPaintCommandMode; } }

        /// <summary>
        /// Null until StartUp builds it from the two numeric parts in the trailing comment.
        /// </summary>
        public IClass_ID PhysicalCameraClassID { get { return m_iPhysicalCameraClassID; } } // 1181315608, 686293133

        /// <summary>
        /// Both values are sent to the editor by MessageINIT_EX to identify this connection;
        /// buildDate also appears in the version error message.
        /// </summary>
        private static string hostString = HostVersion.HostString;
        private static string buildDate = HostVersion.BuildDate;
        private static bool sm_bBetaBuild = false;
        /// <summary>
        /// Static, so the flag is shared by every instance: set by SaveSettingsAndExit to make it
        /// run once, and cleared again by BeginEditParams.
        /// </summary>
        private static bool sm_bClosingDown = false;

        CSupportedRenderers m_SupportedRenderers = new CSupportedRenderers();

        private IInterface ip;
        private IGlobal m_iGlobal;
        private HDRLightStudio5Connection3dsMaxDlgWPF m_hdrlsLiveDlgWPF;
        CRendererBase m_CurrentRenderer = null;
        bool m_HdrlsVisible = false;
        bool m_HdrlsInitialised = false;
        /// <summary>
        /// Limits the "does not support Area Lights" message box to one showing per StartUp.
        /// </summary>
        bool m_bAreaLightWarningShown = false;
        /// <summary>
        /// True while LightCreated or LightDeleted changes area lights and saves the design;
        /// HooksPotentiallyChanged returns immediately while it is set.
        /// </summary>
        bool m_bIgnoreHookChanges = false;
        CHdrlsSceneData m_ProjectData = null;
        string m_strLastLoadedXml = null;
        /// <summary>
        /// True between FilePreOpen and FilePostOpen or FileOpenFailed, so renderer-change
        /// notifications raised during a scene load are skipped.
        /// </summary>
        bool m_bIgnoreRendererChangeCallback = false;

        HDRLightStudio5Connection3dsMaxExitHandler m_ExitHandler = null;
        bool m_bInitialised = false;

        NotifFunc_EnvmapUpdate m_fEnvMapUpdate;
        NotifFunc_LiveUpdateFile m_fLiveFileUpdate;
        NotifFunc_Light_Created m_fLightCreated;
        NotifFunc_Light_Deleted m_fLightDeleted;
        NotifFunc_Light_Transformed m_fLightTransformed;
        NotifFunc_Light_Properties m_fLightProperties;
        NotifFunc_Light_LiveUpdate_File m_fLightLiveUpdateFile;
        NotifFunc_Light_ProductionRenderUpdate m_fLightProductionRenderUpdateNotif;
        NotifFunc_LoadComplete m_fLoadComplete;
        NotifFunc_HideClose m_fHideClose;

        LightPaint m_LightPaint = null;
        LightPaintCommandMode m_LightPaintCommandMode = null;

        IClass_ID m_iPhysicalCameraClassID = null;
        /// <summary>
        /// Keeping each notification delegate in a field keeps it referenced while 3ds Max holds
        /// it, and gives ShutDown the identical instance to pass to UnRegisterNotification.
        /// </summary>
        GlobalDelegates.Delegate5 m_cbRendererChanged = null;
        GlobalDelegates.Delegate5 m_cbHooksPotentiallyChanged = null;
        GlobalDelegates.Delegate5 m_cbPreSceneLoad = null;
        GlobalDelegates.Delegate5 m_cbPostSceneLoad = null;
        GlobalDelegates.Delegate5 m_cbFailSceneLoad = null;
        GlobalDelegates.Delegate5 m_cbNewScene = null;

        /// <summary>
        /// Only stores the global and its COREInterface14; no renderer, notification or editor work
        /// happens until StartUp.
        /// </summary>
        public HDRLightStudioConnection3dsMaxPlugin(IGlobal iGlobal)
        {
            Initialised = false;

            this.I3dsMaxGlobal = iGlobal;
            this.I3dsMaxInterface = iGlobal.COREInterface14;

            //... remove finalizer
            GC.SuppressFinalize(this);
        }

        public void StartUp()
        {
            if (Initialised)
                return;

            // ShutDown releases the interface, so a later StartUp takes it again.
            this.I3dsMaxInterface = I3dsMaxGlobal.COREInterface14;

            //... register renderers
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxVRay.CRendererVRayRT(this));
            // Every renderer is built with this plug-in as its owner and added to
            // SupportedRenderers, which RendererChanged later asks to match the active 3ds Max
            // renderer.
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxVRay.CRendererVRayAdv(this));
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxMaxwell.CRendererMaxwell(this));
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxIRay.CRendererIRay(this));
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxMentalRay.CRendererMentalRay(this));
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxRandomControl.CRendererRandomControl(this));
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxOctane.CRendererOctane(this));
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxThea.CRendererThea(this));
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxCorona.CRendererCorona(this));
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxArnold.CRendererArnold(this));
            SupportedRenderers.RegisterRenderer(new HDRLightStudio5Connection3dsMaxART.CRendererART(this));

            //... start up the HDRLS project data
            m_ProjectData = new CHdrlsSceneData(this);

            //... register for renderer change notification
            m_cbRendererChanged = new GlobalDelegates.Delegate5(RendererChanged);
            // Each change of renderer in 3ds Max runs RendererChanged, unless a scene load is in
            // progress.
            I3dsMaxGlobal.RegisterNotification(m_cbRendererChanged, null, SystemNotificationCode.RendererChanged);

            //... register for scene load/new notifications
            m_cbPreSceneLoad = new GlobalDelegates.Delegate5(PreSceneLoad);
            // FilePreOpen, FilePostOpen and FileOpenFailed bracket a scene load: the first sets
            // m_bIgnoreRendererChangeCallback, and either of the others clears it.
            I3dsMaxGlobal.RegisterNotification(m_cbPreSceneLoad, null, SystemNotificationCode.FilePreOpen);
            m_cbPostSceneLoad = new GlobalDelegates.Delegate5(PostSceneLoad);
            I3dsMaxGlobal.RegisterNotification(m_cbPostSceneLoad, null, SystemNotificationCode.FilePostOpen);
            m_cbFailSceneLoad = new GlobalDelegates.Delegate5(FailSceneLoad);
            I3dsMaxGlobal.RegisterNotification(m_cbFailSceneLoad, null, SystemNotificationCode.FileOpenFailed);
            m_cbNewScene = new GlobalDelegates.Delegate5(NewScene);
            // One delegate serves both a new scene and a reset, so either one runs ResetLighting
            // followed by RendererChanged.
            I3dsMaxGlobal.RegisterNotification(m_cbNewScene, null, SystemNotificationCode.SystemPreNew);
            I3dsMaxGlobal.RegisterNotification(m_cbNewScene, null, SystemNotificationCode.SystemPostReset);

            //... register for hook potentially changed notifications
            m_cbHooksPotentiallyChanged = new GlobalDelegates.Delegate5(HooksPotentiallyChanged);
            // Twelve environment and background codes all route to HooksPotentiallyChanged.
            // ShutDown unregisters the same twelve codes, so a code added here must also be added
            // there.
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentSettingChanged);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentSettingChanging);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapChanged);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapChanging);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapToAnimSwitch);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapFromAnimSwitch);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapOnOff);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundAnimSwitchToggle);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundMethodChanged);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundImageChanged);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundImageChanging);
            I3dsMaxGlobal.RegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundColorChanged);

            // light paint?
            m_LightPaintCommandMode = new LightPaintCommandMode();
            // LightPaint receives this plug-in; the command mode is created first so
            // EnsureLightPaintCommandMode can push it later.
            m_LightPaint = new LightPaint(this);

            //... remember the phusial camera ClassID
            m_iPhysicalCameraClassID = I3dsMaxGlobal.Class_ID.Create(1181315608, 686293133);

            // Set only after every registration has succeeded; the area-light warning and
            // hook-ignore flags are also reset so each StartUp begins fresh.
            Initialised = true;
            m_bAreaLightWarningShown = false;
            m_bIgnoreHookChanges = false;
        }

        /// <summary>
        /// Undoes StartUp in a fixed order. The editor is stopped first so its callbacks are
        /// removed, then every 3ds Max notification is unregistered with the same delegate and
        /// code, then the exit handler and light paint are released, and the interface is dropped
        /// last because the unregister call above still needs it.
        /// </summary>
        public void ShutDown()
        {
            if (!Initialised)
                return;

            // Returns HDRLS_NOT_INTIALISED without acting when the editor was never started; the
            // result is ignored either way.
            StopHdrLightstudio();

            //... stop notifications
            if (m_cbRendererChanged != null)
                I3dsMaxGlobal.UnRegisterNotification(m_cbRendererChanged, null, SystemNotificationCode.RendererChanged);
            if (m_cbPreSceneLoad != null)
                I3dsMaxGlobal.UnRegisterNotification(m_cbPreSceneLoad, null, SystemNotificationCode.FilePreOpen);
            if (m_cbPostSceneLoad != null)
                I3dsMaxGlobal.UnRegisterNotification(m_cbPostSceneLoad, null, SystemNotificationCode.FilePostOpen);
            if (m_cbFailSceneLoad != null)
                I3dsMaxGlobal.UnRegisterNotification(m_cbFailSceneLoad, null, SystemNotificationCode.FileOpenFailed);
            if (m_cbNewScene != null)
            {
                // Both codes were registered with the one m_cbNewScene delegate, so both must be
                // removed.
                I3dsMaxGlobal.UnRegisterNotification(m_cbNewScene, null, SystemNotificationCode.SystemPreNew);
                I3dsMaxGlobal.UnRegisterNotification(m_cbNewScene, null, SystemNotificationCode.SystemPostReset);
            }
            if (m_cbHooksPotentiallyChanged != null)
            {
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentSettingChanged);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentSettingChanging);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapChanged);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapChanging);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapToAnimSwitch);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapFromAnimSwitch);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.EnvironmentMapOnOff);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundAnimSwitchToggle);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundMethodChanged);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundImageChanged);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundImageChanging);
                I3dsMaxGlobal.UnRegisterNotification(m_cbHooksPotentiallyChanged, null, SystemNotificationCode.BackgroundColorChanged);
            }

            //... unregister exit handler
            if (ExitHandler != null && I3dsMaxInterface != null)
            {
                I3dsMaxInterface.UnRegisterExitMAXCallback(ExitHandler);

                ExitHandler = null;
            }
            // light paint
            if (m_LightPaint != null)
            {
                // Light paint gets its own Shutdown call before the reference is dropped; the
                // command mode only needs its reference cleared.
                m_LightPaint.Shutdown();
                m_LightPaint = null;
            }
            // light paint non-cmd comand mode?
            if (m_LightPaintCommandMode != null)
            {
                m_LightPaintCommandMode = null;
            }

            //... release the 3dsMax interface
            I3dsMaxInterface = null;

            Initialised = false;
        }

        /// <summary>
        /// Sends the current renderer's host and renderer IDs to the editor; does nothing when no
        /// renderer is active.
        /// </summary>
        public void SyncHostRenderer()
        {
            if (CurrentRenderer == null)
                return;
            HDRLightStudio5Connection.MessageSET_HOSTRENDERER(CurrentRenderer.HdrlsHostId, CurrentRenderer.HdrlsRendererId);
        }

        /// <summary>
        /// Rebuilds the current renderer and carries its area lights across. Cases: old and new
        /// have the same RendererClassId, so lights transfer to the new object; the class differs,
        /// so the old renderer deletes all its lights; no new renderer, so the old one deletes its
        /// lights; no old renderer, so nothing is moved. BeginEditParams, NewScene and
        /// PostSceneLoad also call it directly.
        /// </summary>
        void RendererChanged(IntPtr param0, INotifyInfo param1)
        {
            if (m_bIgnoreRendererChangeCallback)
                return;

            //... hang on to old renderer
            CRendererBase oldRenderer = CurrentRenderer;

            //... setup new renderer
            CurrentRenderer = SupportedRenderers.CreateRenderer(I3dsMaxInterface.GetCurrentRenderer(false), I3dsMaxInterface.CurrentRenderSetting);
            if (CurrentRenderer != null && oldRenderer != null)
            {
                if (CurrentRenderer.RendererClassId == oldRenderer.RendererClassId)
                    CurrentRenderer.TransferAreaLights(oldRenderer);
                else
                    oldRenderer.DeleteAllAreaLights();
            }
            else if (CurrentRenderer == null && oldRenderer != null)
            {
                oldRenderer.DeleteAllAreaLights();
            }

            //... grab the current envhook
            CEnvHookBase currentEnvHook = HdrlsLiveDlg != null ? HdrlsLiveDlg.GetCurrentEnvHook() : null;

            //... clear all current hooks
            if (oldRenderer != null)
                oldRenderer.AvailableHooks.Clear();

            //... get available hooks for this renderer
            RefreshCurrentRendererHooks();

            //... notify dialog
            if (HdrlsLiveDlg != null && HdrlsLiveDlg.LoadedAndReady)
                HdrlsLiveDlg.NotifyHostRendererChanged(currentEnvHook);

            //... sync HDRLS host\renderer parameters
            SyncHostRenderer();

            //... sync HDRLS settings
            SetRendererSettings();
        }

        /// <summary>
        /// Returns HDRLS_NOT_INTIALISED before the editor is started, HDRLS_FAILED when there is no
        /// renderer or its settings string is null or empty, and otherwise the editor's reply to
        /// MessageSET_SETTINGS.
        /// </summary>
        public eDllReturn SetRendererSettings()
        {
            if (!HdrlsInitialised)
                return eDllReturn.HDRLS_NOT_INTIALISED;

            if (CurrentRenderer == null)
                return eDllReturn.HDRLS_FAILED;

            string strSettings = CurrentRenderer.RendererSettings;
            if (strSettings == null || strSettings.Length == 0)
                return eDllReturn.HDRLS_FAILED;

            return HDRLightStudio5Connection.MessageSET_SETTINGS(strSettings);
        }

        /// <summary>
        /// Runs on each of the twelve environment and background notifications. It rebuilds the
        /// current renderer's hooks and tells the dialog, which gets the hook selected before the
        /// rebuild. It is skipped while area lights are being created or deleted.
        /// </summary>
        void HooksPotentiallyChanged(IntPtr param0, INotifyInfo param1)
        {
            if (m_bIgnoreHookChanges)
                return;

            //... grab the current envhook
            CEnvHookBase currentEnvHook = HdrlsLiveDlg != null ? HdrlsLiveDlg.GetCurrentEnvHook() : null;

            //... refresh available hooks
            RefreshCurrentRendererHooks();

            //... notify dialog
            if (HdrlsLiveDlg != null && HdrlsLiveDlg.LoadedAndReady)
                HdrlsLiveDlg.NotifyEnvHooksChanged(currentEnvHook);
        }

        /// <summary>
        /// The lighting is reset first, so the renderer change that follows finds empty project
        /// data and no area lights.
        /// </summary>
        void NewScene(IntPtr param0, INotifyInfo param1)
        {
            ResetLighting();
            RendererChanged(param0, param1);
        }

        /// <summary>
        /// The ignore flag is cleared before RendererChanged, or that call would return at once.
        /// Project data is read from the loaded scene before the renderer change, so rebuilt hooks
        /// and the dialog see the loaded data.
        /// </summary>
        void PostSceneLoad(IntPtr param0, INotifyInfo param1)
        {
            m_bIgnoreRendererChangeCallback = false;

            //... read the projectdata
            InitialiseProjectDataFromMax();

            RendererChanged(param0, param1);
        }

        /// <summary>
        /// Renderer changes raised while the file loads are skipped; PostSceneLoad then handles the
        /// result once.
        /// </summary>
        void PreSceneLoad(IntPtr param0, INotifyInfo param1)
        {
            m_bIgnoreRendererChangeCallback = true;
        }

        /// <summary>
        /// Clears the flag so later renderer changes are handled again after a failed open.
        /// </summary>
        void FailSceneLoad(IntPtr param0, INotifyInfo param1)
        {
            m_bIgnoreRendererChangeCallback = false;
        }

        /// <summary>
        /// Wraps the script text in a 3ds Max string stream and runs it with echo off. Any
        /// exception is caught inside the method.
        /// </summary>
        public bool ExecuteMaxScript(string strScript)
        {
            try
            {
                IStringStream cIStringStream = I3dsMaxGlobal.StringStream.Create(strScript);
                ICharStream cICharStream = cIStringStream;
                bool bEcho = false;
                I3dsMaxGlobal.ExecuteScript(cICharStream, bEcho);
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when ExecuteMAXScriptScript reports success. The result value is
        /// created but never read, and an exception gives false.
        /// </summary>
        public bool ExecuteMaxScriptScript(string strScript)
        {
            try
            {
                IFPValue cIFPValue = I3dsMaxGlobal.FPValue.Create();
                if (I3dsMaxGlobal.ExecuteMAXScriptScript(strScript, true, cIFPValue))
                    return true;
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the script succeeds and produces a String value. On false,
        /// strResult keeps whatever the caller passed in; for example, a command that evaluates to
        /// an integer leaves it unchanged.
        /// </summary>
        public bool ExecuteStringMaxScriptCommand(string strCommand, ref string strResult)
        {
            try
            {
                IFPValue cIFPValue = I3dsMaxGlobal.FPValue.Create();
                if (I3dsMaxGlobal.ExecuteMAXScriptScript(strCommand, true, cIFPValue))
                {
                    if (cIFPValue.Type == ParamType2.String)
                    {
                        strResult = cIFPValue.S;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Like the string variant, but accepts either Bool or Bool2 result types; bResult is
        /// written only on success.
        /// </summary>
        public bool ExecuteBooleanMaxScriptCommand(string strCommand, ref bool bResult)
        {
            try
            {
                IFPValue cIFPValue = I3dsMaxGlobal.FPValue.Create();
                if (I3dsMaxGlobal.ExecuteMAXScriptScript(strCommand, true, cIFPValue))
                {
                    if (cIFPValue.Type == ParamType2.Bool || cIFPValue.Type == ParamType2.Bool2)
                    {
                        bResult = cIFPValue.B;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Accepts only an Int result; other numeric types such as a float give false and leave
        /// nResult unchanged.
        /// </summary>
        public bool ExecuteIntegerMaxScriptCommand(string strCommand, ref int nResult)
        {
            try
            {
                IFPValue cIFPValue = I3dsMaxGlobal.FPValue.Create();
                if (I3dsMaxGlobal.ExecuteMAXScriptScript(strCommand, true, cIFPValue))
                {
                    if (cIFPValue.Type == ParamType2.Int)
                    {
                        nResult = cIFPValue.I;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Accepts only an IntTab result. IsCurrentCameraOfClass uses it to read a class ID as a
        /// two-element integer array.
        /// </summary>
        public bool ExecuteITabMaxScriptCommand(string strCommand, ref ITab<int> nResult)
        {
            try
            {
                IFPValue cIFPValue = I3dsMaxGlobal.FPValue.Create();
                if (I3dsMaxGlobal.ExecuteMAXScriptScript(strCommand, true, cIFPValue))
                {
                    if (cIFPValue.Type == ParamType2.IntTab)
                    {
                        nResult = cIFPValue.ITab;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Accepts only a Texmap result; iTexMapResult is written only on success.
        /// </summary>
        public bool ExecuteTexMapMaxScriptCommand(string strCommand, ref ITexmap iTexMapResult)
        {
            try
            {
                IFPValue cIFPValue = I3dsMaxGlobal.FPValue.Create();
                if (I3dsMaxGlobal.ExecuteMAXScriptScript(strCommand, true, cIFPValue))
                {
                    if (cIFPValue.Type == ParamType2.Texmap)
                    {
                        iTexMapResult = cIFPValue.Tex;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Creates a fresh delegate for each editor event, stores it in its property, and
        /// subscribes it. StopHDRLSCallbacks can remove these only because the stored instances are
        /// the ones subscribed.
        /// </summary>
        void SetupHDRLSCallbacks()
        {
            //... create and register notifications
            EnvMapUpdate = new NotifFunc_EnvmapUpdate(EnvMapUpdateEvent);
            LiveFileUpdate = new NotifFunc_LiveUpdateFile(LiveUpdateFileEvent);
            HDRLightStudio5Connection.NotifFunc_EnvmapUpdate += EnvMapUpdate;
            HDRLightStudio5Connection.NotifFunc_LiveUpdateFile += LiveFileUpdate;

            LightCreatedNotif = new NotifFunc_Light_Created(LightCreatedEvent);
            LightDeletedNotif = new NotifFunc_Light_Deleted(LightDeletedEvent);
            LightTransformedNotif = new NotifFunc_Light_Transformed(LightTransformedEvent);
            LightPropertiesNotif = new NotifFunc_Light_Properties(LightPropertiesEvent);
            LightLiveUpdateFileNotif = new NotifFunc_Light_LiveUpdate_File(LightLiveUpdateFileEvent);
            LightProductionUpdateNotif = new NotifFunc_Light_ProductionRenderUpdate(LightProductionUpdateFileEvent);
            HDRLightStudio5Connection.NotifFunc_Light_Created += LightCreatedNotif;
            HDRLightStudio5Connection.NotifFunc_Light_Deleted += LightDeletedNotif;
            HDRLightStudio5Connection.NotifFunc_Light_Transformed += LightTransformedNotif;
            HDRLightStudio5Connection.NotifFunc_Light_Properties += LightPropertiesNotif;
            HDRLightStudio5Connection.NotifFunc_Light_LiveUpdateFile += LightLiveUpdateFileNotif;
            HDRLightStudio5Connection.NotifFunc_Light_ProductionRenderUpdate += LightProductionUpdateNotif;

            LoadCompleteNotif = new NotifFunc_LoadComplete(LoadCompleteEvent);
            HDRLightStudio5Connection.NotifFunc_LoadComplete += LoadCompleteNotif;
            HideCloseNotif = new NotifFunc_HideClose(HideCloseEvent);
            HDRLightStudio5Connection.NotifFunc_HideClose += HideCloseNotif;
        }

        /// <summary>
        /// Removes each stored delegate from its event and then clears the property.
        /// StartHdrLightStudio calls this before SetupHDRLSCallbacks, so it can run when the
        /// properties are already null.
        /// </summary>
        void StopHDRLSCallbacks()
        {
            //... unregister notifications
            HDRLightStudio5Connection.NotifFunc_EnvmapUpdate -= EnvMapUpdate;
            HDRLightStudio5Connection.NotifFunc_LiveUpdateFile -= LiveFileUpdate;
            EnvMapUpdate = null;
            LiveFileUpdate = null;

            HDRLightStudio5Connection.NotifFunc_Light_Created -= LightCreatedNotif;
            HDRLightStudio5Connection.NotifFunc_Light_Deleted -= LightDeletedNotif;
            HDRLightStudio5Connection.NotifFunc_Light_Transformed -= LightTransformedNotif;
            HDRLightStudio5Connection.NotifFunc_Light_Properties -= LightPropertiesNotif;
            HDRLightStudio5Connection.NotifFunc_Light_LiveUpdateFile -= LightLiveUpdateFileNotif;
            HDRLightStudio5Connection.NotifFunc_Light_ProductionRenderUpdate -= LightProductionUpdateNotif;
            LightCreatedNotif = null;
            LightDeletedNotif = null;
            LightTransformedNotif = null;
            LightPropertiesNotif = null;
            LightLiveUpdateFileNotif = null;
            LightProductionUpdateNotif = null;

            HDRLightStudio5Connection.NotifFunc_LoadComplete -= LoadCompleteNotif;
            LoadCompleteNotif = null;
            HDRLightStudio5Connection.NotifFunc_HideClose -= HideCloseNotif;
            HideCloseNotif = null;
        }

        //... HDRLS functions
        public eDllReturn StartHdrLightStudio()
        {
            // The first argument is the connection version this plug-in speaks; the host string
            // and build date identify this connection to the editor.
            eDllReturn eReturn = HDRLightStudio5Connection.MessageINIT_EX((int)eHdrlsVersions.HDRLS_LIVE_V5_4, hostString, buildDate);
            // On failure, each known code gets its own message box and HdrlsInitialised stays as
            // it was; other codes show the generic error with the code's name.
            if (eReturn != eDllReturn.HDRLS_OK)
            {
                // failed to start
                if (eReturn == eDllReturn.HDRLS_NOT_INTIALISED)
                    MessageBox.Show("Unable to Start. Failed to locate HDR Light Studio.\nPlease ensure that it is correctly installed.",
                        "HDR Light Studio 5 Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (eReturn == eDllReturn.HDRLS_UNSUPPORTED_VERSION)
                    MessageBox.Show("This plug-in connection (" + buildDate + ") is for a newer version of HDR Light Studio. See www.vendor.example/support for plug-in compatibility.",
                        "HDR Light Studio 5 Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (eReturn == eDllReturn.HDRLS_ANOTHER_HOST_CONNECTION_DETECTED)
                    MessageBox.Show("Unable to Start.\nHDR Light Studio is already using another Connection.");
                else if (eReturn == eDllReturn.HDRLS_CANNOT_START_PROCESS)
                    MessageBox.Show("Failed to start HDR Light Studio.\nPlease ensure that you have the latest version installed.\n\n[Unable to locate executable]",
                        "HDR Light Studio 5 Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Error initializing HDR Light Studio 5 interface [" + eReturn.ToString() + "]",
                        "HDR Light Studio 5 Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // Only a successful INIT_EX marks the editor as started; StopHdrLightstudio and
                // SetRendererSettings depend on this flag.
                HdrlsInitialised = true;
            }

            if (eReturn == eDllReturn.HDRLS_OK)
            {
                // A start after a hide finds the earlier handlers still subscribed; they are
                // removed first so that each editor event is handled once.
                StopHDRLSCallbacks();
                SetupHDRLSCallbacks();

                //... check to see if custom 'temp render' directory is being used
                string strEnvVal = Environment.GetEnvironmentVariable(GetTempRenderDirEnvVar);
                if (strEnvVal != null && strEnvVal.Length > 0)
                {
                    string strSettings = "<?xml version=\"1.0\"?>" +
                    "<HDRLSSettings>" +
                    "<HDRLSSetting>" +
                    "live_tempdir" + "," + strEnvVal +
                    "</HDRLSSetting>" +
                    "</HDRLSSettings>";
                    eDllReturn eTempDirReturn = HDRLightStudio5Connection.MessageSET_SETTINGS(strSettings);
                    if (eTempDirReturn != eDllReturn.HDRLS_OK)
                        MessageBox.Show("Error initializing custom settings [" + eTempDirReturn.ToString() + "]",
                            "HDR Light Studio 5 Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                //... let HDRLightStudio5 know that this connection supports area lights
                string strInitSettings = "<?xml version=\"1.0\"?>" +
                "<HDRLSSettings>" +
                "<HDRLSSetting>" +
                "supports_arealights" + "," + "true" +
                "</HDRLSSetting>" +
                "</HDRLSSettings>";
                // A failure here only shows a message; StartHdrLightStudio still returns the
                // INIT_EX result.
                eDllReturn eAreaLightsReturn = HDRLightStudio5Connection.MessageSET_SETTINGS(strInitSettings);
                if (eAreaLightsReturn != eDllReturn.HDRLS_OK)
                    MessageBox.Show("Error initializing custom settings [" + eAreaLightsReturn.ToString() + "]",
                        "HDR Light Studio 5 Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // The current renderer's settings are sent last, once callbacks and
                // connection-wide settings are in place; its result is ignored.
                SetRendererSettings();
            }

            return eReturn;
        }

        public eDllReturn StopHdrLightstudio()
        {
            // Only a started editor is stopped; a hidden one is still sent the exit, and one never
            // started returns NotInitialised.
            if (!HdrlsInitialised)
                return eDllReturn.HDRLS_NOT_INTIALISED;

            StopHDRLSCallbacks();

            //... close HDRLS now
            bool bWasHdrlsVisible = HdrlsVisible;
            bool bWasHdrlsInitialised = HdrlsInitialised;
            eDllReturn iResult = HDRLightStudio5Connection.MessageEXIT();
            HdrlsVisible = ((bWasHdrlsVisible) && (iResult != eDllReturn.HDRLS_OK)) ? true : false;
            HdrlsInitialised = ((bWasHdrlsInitialised) && (iResult != eDllReturn.HDRLS_OK)) ? true : false;

            return iResult;
        }

        /// <summary>
        /// Visibility follows the reply directly: HDRLS_OK sets it true, and any other code sets it
        /// false, even if it was true before.
        /// </summary>
        public eDllReturn ShowHdrLightStudio()
        {
            eDllReturn iResult = HDRLightStudio5Connection.MessageSHOW();
            HdrlsVisible = (iResult == eDllReturn.HDRLS_OK) ? true : false;
            return iResult;
        }

        public eDllReturn HideHdrLightStudio()
        {
            bool bWasHdrlsVisible = HdrlsVisible;
            eDllReturn eResult = HDRLightStudio5Connection.MessageHIDE();
            // Set to null so that when the OBJ/FBX is exported and imported again, the rig is not loaded again
            LastLoadedXml = null;
            // Stays true only when it was already true and the hide failed; a successful hide
            // always clears it.
            HdrlsVisible = ((bWasHdrlsVisible) && (eResult != eDllReturn.HDRLS_OK)) ? true : false;
            return eResult;
        }

        /// <summary>
        /// Maps each known return code to readable text for error messages; any code not listed
        /// gives "&lt;unhandled error code&gt;".
        /// </summary>
        public string GetErrorDescription(eDllReturn retVal)
        {
            string strRetVal = "<unhandled error code>";
            switch (retVal)
            {
                case eDllReturn.HDRLS_OK: strRetVal = "Success"; break;
                case eDllReturn.HDRLS_FAILED: strRetVal = "Failed"; break;
                case eDllReturn.HDRLS_NOT_INTIALISED: strRetVal = "Not Initialised"; break;
                case eDllReturn.HDRLS_NO_INTERFACE: strRetVal = "No interface"; break;
                case eDllReturn.HDRLS_PARAM_ERROR: strRetVal = "Parameter error"; break;
                case eDllReturn.HDRLS_STRING_TOO_LONG: strRetVal = "String too long"; break;
                case eDllReturn.HDRLS_BUFFER_TOO_SHORT: strRetVal = "Buffer too short"; break;
                case eDllReturn.HDRLS_UNSUPPORTED_VERSION: strRetVal = "Unsupported HDR Light Studio version"; break;
                case eDllReturn.HDRLS_OUTOFMEMORY: strRetVal = "Out of memory"; break;
                case eDllReturn.HDRLS_UNKNOWN_MESSAGE: strRetVal = "Unrecognised comms message"; break;
                case eDllReturn.HDRLS_CRITICAL_INTERNAL_ERR: strRetVal = "*** Critical Internal Error ***"; break;
                case eDllReturn.HDRLS_BAD_SETTINGS: strRetVal = "Bad settings"; break;
                case eDllReturn.HDRLS_CANNOT_DO_FUNCTION_NOW: strRetVal = "Cannot perform function now"; break;
                case eDllReturn.HDRLS_UNLICENSED: strRetVal = "HDR Light Studio 5 is unlicensed"; break;
                case eDllReturn.HDRLS_FILE_NOT_FOUND: strRetVal = "File not found"; break;
                case eDllReturn.HDRLS_INVALID_FILE_FORMAT: strRetVal = "Invalid file format"; break;
                case eDllReturn.HDRLS_COMMS_TIMEOUT: strRetVal = "Communication timeout"; break;
                case eDllReturn.HDRLS_INVALID_PROJECT_ASSET: strRetVal = "Invalid project asset"; break;
                case eDllReturn.HDRLS_FAILED_TO_LOAD_ASSET: strRetVal = "Failed to load asset"; break;
                case eDllReturn.HDRLS_NO_NODE_SELECTED: strRetVal = "No node selected"; break;
                case eDllReturn.HDRLS_NO_COMMS: strRetVal = "No communications"; break;
                case eDllReturn.HDRLS_BAD_COMMS_REPLY: strRetVal = "Bad communication reply"; break;
                case eDllReturn.HDRLS_COMMS_ERROR: strRetVal = "Communication error"; break;
                case eDllReturn.HDRLS_CANNOT_START_PROCESS: strRetVal = "Cannot start process"; break;
                case eDllReturn.HDRLS_ALREADY_INITIALISED: strRetVal = "Already initialised"; break;
                case eDllReturn.HDRLS_UNKNOWN_HOSTRENDERER: strRetVal = "Unknown host/renderer combination"; break;
                case eDllReturn.HDRLS_PROCESS_NOT_RUNNING: strRetVal = "Process not running"; break;
                case eDllReturn.HDRLS_UNKNOWN_CAMERA: strRetVal = "Unknown camera"; break;
                case eDllReturn.HDRLS_UNKNOWN_ERROR: strRetVal = "Unknown Error"; break;
            }
            return strRetVal;
        }

        /// <summary>
        /// Asks the editor for its current project XML and stores it under the given hook in
        /// ProjectData. If the editor's save fails, nothing changes and false is returned. If
        /// storing fails, nothing is written to 3ds Max, but LastLoadedXml is still updated.
        /// </summary>
        bool SaveEnvHookLightingDesign(CEnvHookBase hook)
        {
            string strProjectXmlData = "";
            eDllReturn iSaveResult = HDRLightStudio5Connection.MessageSAVE_PROJECT(out strProjectXmlData);
            if (iSaveResult != eDllReturn.HDRLS_OK)
                return false;

            bool bOk = ProjectData.AddProjectDataFromHook(hook, strProjectXmlData);
            if (bOk)
            {
                WriteProjectDataToMax();
            }

            LastLoadedXml = strProjectXmlData;

            return bOk;
        }

        /// <summary>
        /// Returns the XML stored for the hook, or an empty string when none is stored, so callers
        /// always get a non-null project string.
        /// </summary>
        string GetEnvHookLightingDesign(CEnvHookBase hook)
        {
            string strData = ProjectData.GetProjectDataFromHook(hook);
            if (strData != null)
                return strData;
            return "";
        }

        /// <summary>
        /// Optionally deletes the current renderer's area lights, then marks the renderer as
        /// loading before sending the project. LoadComplete later calls SetLoadingProjectComplete
        /// when the editor reports it has finished. LastLoadedXml changes only when the load
        /// succeeds.
        /// </summary>
        bool LoadHdrLightStudioProject(string strProjectXmlData, bool bForce, bool bResetAreaLights)
        {
            if (bResetAreaLights)
                if (CurrentRenderer != null)
                    CurrentRenderer.DeleteAllAreaLights();

            if (CurrentRenderer != null)
                CurrentRenderer.SetLoadingProject();

            eDllReturn eLoadResult = HDRLightStudio5Connection.MessageLOAD_PROJECT(strProjectXmlData);
            if (eLoadResult == eDllReturn.HDRLS_OK)
                LastLoadedXml = strProjectXmlData;

            return eLoadResult == eDllReturn.HDRLS_OK;
        }

        /// <summary>
        /// Serializes ProjectData to XML with no indentation and then stores it as a single string
        /// property on the scene root node. It finally marks the scene as needing a save, so the
        /// data is kept when the file is saved.
        /// </summary>
        void WriteProjectDataToMax()
        {
            string strDataID = CHdrlsSceneData.HdrlsGlobalDataId;
            string strData = "";
            XmlSerializer cSerializer = null;
            // If the serializer cannot be built, the method returns before writing anything or
            // marking the scene as changed.
            try { cSerializer = new XmlSerializer(typeof(CHdrlsSceneData)); }
            catch (Exception ex) { string strError = ex.Message; return; }

            XmlWriterSettings cWriterSettings = new XmlWriterSettings();
            cWriterSettings.Encoding = new System.Text.ASCIIEncoding();
            cWriterSettings.Indent = false;
            cWriterSettings.OmitXmlDeclaration = false;
            using (StringWriter cStringWriter = new StringWriter())
            {
                using (XmlWriter cXmlWriter = XmlWriter.Create(cStringWriter, cWriterSettings))
                {
                    cSerializer.Serialize(cXmlWriter, ProjectData);
                }
                strData = cStringWriter.ToString();
            }
            if (strData.Length > 0)
            {
                // Line breaks are removed so the whole XML value stays on one line of the node's
                // user-property text.
                strData = strData.Replace("\n", "");
                strData = strData.Replace("\r", "");
                SetUserPropString(I3dsMaxInterface.RootNode, ref strDataID, strData);
            }

            // Runs even when serialization produced an empty string, in which case nothing was
            // written.
            ExecuteMaxScriptScript("setSaveRequired True;");
        }

        /// <summary>
        /// Reads the XML property from the root node and replaces ProjectData with its deserialized
        /// copy. A missing or empty value leaves the current ProjectData unchanged.
        /// </summary>
        void InitialiseProjectDataFromMax()
        {
            string strDataID = CHdrlsSceneData.HdrlsGlobalDataId;
            string strData = GetUserPropString(I3dsMaxInterface.RootNode, ref strDataID);
            XmlSerializer cSerializer = null;

            if (string.IsNullOrEmpty(strData))
                return;

            try
            {
                cSerializer = new XmlSerializer(typeof(CHdrlsSceneData));
            }
            catch (Exception ex)
            {
                // If the serializer cannot be built, the method returns and ProjectData is left as
                // it was.
                strData = ex.Message;
                return;
            }
            XmlReaderSettings cReaderSettings = new XmlReaderSettings();
            using (StringReader cStringReader = new StringReader(strData))
            {
                using (XmlReader cXmlReader = XmlReader.Create(cStringReader, cReaderSettings))
                {
                    ProjectData = (CHdrlsSceneData)cSerializer.Deserialize(cXmlReader);
                }
            }
        }

        /// <summary>
        /// Clears ProjectData and writes the empty state to the root node. It then reads it back,
        /// so ProjectData is the copy as stored. Finally it loads an empty project into the editor,
        /// with area lights deleted.
        /// </summary>
        void ResetLighting()
        {
            ProjectData.Reset();
            WriteProjectDataToMax();
            InitialiseProjectDataFromMax();

            LoadHdrLightStudioProject("", true, true);
        }

        /// <summary>
        /// Loads the design stored for this hook into the editor; a hook with no stored design
        /// loads an empty project.
        /// </summary>
        public void SyncHdrLightStudioWithHook(CEnvHookBase hook, bool bForce, bool bResetAreaLights)
        {
            string strData = GetEnvHookLightingDesign(hook);
            LoadHdrLightStudioProject(strData, bForce, bResetAreaLights);
        }

        /// <summary>
        /// Clears the current renderer's hook list before PopulateEnvHooks refills it, so repeated
        /// calls do not add duplicates; does nothing when there is no renderer.
        /// </summary>
        public void RefreshCurrentRendererHooks()
        {
            if (CurrentRenderer == null)
                return;

            //... clear mappings
            CurrentRenderer.AvailableHooks.Clear();

            CurrentRenderer.PopulateEnvHooks(this);
        }

        /// <summary>
        /// Selects the node, replacing the current selection, as one undoable step labelled "Show
        /// Environment Hook".
        /// </summary>
        public void SelectObjectInScene(IINode iNode)
        {
            I3dsMaxGlobal.TheHold.Begin();
            I3dsMaxInterface.SelectNode(iNode, true);
            I3dsMaxGlobal.TheHold.Accept("Show Environment Hook");
        }

        /// <summary>
        /// Starts the search at the scene root, so every node in the scene is visited.
        /// </summary>
        public void FindAllNodesOfType(IClass_ID classIDToMatch, ref List<IINode> rNodeList)
        {
            FindNodesOfType(I3dsMaxInterface.RootNode, classIDToMatch, ref rNodeList);
        }

        /// <summary>
        /// Depth-first, pre-order search. Each node's object is evaluated at time 0, and the node
        /// is added when its class ID matches, before its children are visited. For example, root
        /// with child A, which has child B, where A and B match, gives the list [A, B]. Nodes whose
        /// evaluation has no state or object are skipped, but their children are still searched.
        /// </summary>
        void FindNodesOfType(IINode curNode, IClass_ID classIDToMatch, ref List<IINode> rNodeList)
        {
            IObjectState cIObjectState = curNode.EvalWorldState(0, true);
            if (cIObjectState != null)
            {
                IObject iObject = cIObjectState.Obj;
                if (iObject != null)
                {
                    IClass_ID curObjectID = iObject.ClassID;
                    if (MatchClassID(curObjectID, classIDToMatch))
                        rNodeList.Add(curNode);
                }
            }

            for (int i = 0; i < curNode.NumberOfChildren; ++i)
                FindNodesOfType(curNode.GetChildNode(i), classIDToMatch, ref rNodeList);
        }

        /// <summary>
        /// Every matching node is collected before any is deleted, so the tree is not changed while
        /// FindNodesOfType walks it. Each deletion is its own undo step, and the views are redrawn
        /// once at the end.
        /// </summary>
        public void DeleteNodesOfType(IClass_ID classIDToMatch)
        {
            List<IINode> cList = new List<IINode>();
            FindAllNodesOfType(classIDToMatch, ref cList);
            foreach (IINode iNode in cList)
            {
                I3dsMaxGlobal.TheHold.Begin();
                I3dsMaxInterface.DeleteNode(iNode, false, true);
                I3dsMaxGlobal.TheHold.Accept("Delete Node");
            }
            I3dsMaxInterface.RedrawViews(I3dsMaxInterface.Time, RedrawFlags.Normal, null);
        }

        /// <summary>
        /// Two class IDs are equal when both PartA and PartB match. A null on either side gives
        /// false, including when both are null.
        /// </summary>
        public static bool MatchClassID(IClass_ID class1, IClass_ID class2)
        {
            if (class1 == null || class2 == null)
                return false;
            if (class1.PartA == class2.PartA && class1.PartB == class2.PartB)
                return true;
            return false;
        }

        /// <summary>
        /// Copies the selection at this moment into a new list, in the order 3ds Max indexes it; an
        /// empty selection gives an empty list.
        /// </summary>
        public List<IINode> GetSelectedNodes()
        {
            List<IINode> cList = new List<IINode>();
            int iNumSelected = I3dsMaxInterface.SelNodeCount;
            for (int i = 0; i < iNumSelected; ++i)
                cList.Add(I3dsMaxInterface.GetSelNode(i));
            return cList;
        }


        /// <summary>
        /// These wrappers pass the property name by ref but never change it. Each getter starts
        /// from a default of 0, 0.0, "" or false, which is what the caller gets if the node call
        /// leaves the value untouched.
        /// </summary>
        public bool UserPropExists(IINode iNode, ref string rstrPropertyName)
        {
            return iNode.UserPropExists(rstrPropertyName);
        }
        /// <summary>
        /// The node stores the flag as an integer; any non-zero value reads as true.
        /// </summary>
        public bool GetUserPropBool(IINode iNode, ref string rstrPropertyName)
        {
            int val = 0;
            iNode.GetUserPropBool(rstrPropertyName, ref val);
            return val != 0;
        }
        public float GetUserPropFloat(IINode iNode, ref string rstrPropertyName)
        {
            float val = 0;
            iNode.GetUserPropFloat(rstrPropertyName, ref val);
            return val;
        }
        public int GetUserPropInt(IINode iNode, ref string rstrPropertyName)
        {
            int val = 0;
            iNode.GetUserPropInt(rstrPropertyName, ref val);
            return val;
        }
        public string GetUserPropString(IINode iNode, ref string rstrPropertyName)
        {
            string val = "";
            iNode.GetUserPropString(rstrPropertyName, ref val);
            return val;
        }

        /// <summary>
        /// The setters write straight to the node's user properties; WriteProjectDataToMax uses the
        /// string setter on the root node.
        /// </summary>
        public void SetUserPropBool(IINode iNode, ref string rstrPropertyName, bool bValue)
        {
            iNode.SetUserPropBool(rstrPropertyName, bValue);
        }
        public void SetUserPropFloat(IINode iNode, ref string rstrPropertyName, float fValue)
        {
            iNode.SetUserPropFloat(rstrPropertyName, fValue);
        }
        public void SetUserPropInt(IINode iNode, ref string rstrPropertyName, int nValue)
        {
            iNode.SetUserPropInt(rstrPropertyName, nValue);
        }
        public void SetUserPropString(IINode iNode, ref string rstrPropertyName, string strValue)
        {
            iNode.SetUserPropString(rstrPropertyName, strValue);
        }

        //... interface functions
        public void BeginEditParams(HDRLightStudio5Connection3dsMaxDlgWPF wpfDlg)
        {
            sm_bClosingDown = false;

            //... register for 3dsMax quit callback
            if (ExitHandler == null)
            {
                ExitHandler = new HDRLightStudio5Connection3dsMaxExitHandler(this);
                I3dsMaxInterface.RegisterExitMAXCallback(ExitHandler);
            }

            //... remember dialog
            HdrlsLiveDlg = wpfDlg;

            //... read the projectdata
            InitialiseProjectDataFromMax();
            // There is no real notification here, so it passes IntPtr.Zero and null;
            // RendererChanged never reads its parameters.
            RendererChanged(IntPtr.Zero, null);


        }

        /// <summary>
        /// Runs at most once until the next BeginEditParams, because sm_bClosingDown is static and
        /// set on entry. Hook selection and project data are saved only when a dialog exists, and
        /// ShutDown always follows.
        /// </summary>
        public void SaveSettingsAndExit()
        {
            if (sm_bClosingDown)
                return;
            sm_bClosingDown = true;

            if (HdrlsLiveDlg != null)
            {
                //... store the current envhook for next time
                SaveCurrentEnvHookSelectionToProject(false);

                //... commit the projectdata to 3dsMax
                WriteProjectDataToMax();
            }

            ShutDown();
        }

        public void EndEditParams()
        {

        }

        /// <summary>
        /// Records the current hook's unique identifier in ProjectData.UiSettings and writes to the
        /// root node only when asked. Nothing happens if no hook is selected, and a dialog must
        /// already be set.
        /// </summary>
        public void SaveCurrentEnvHookSelectionToProject(bool bWriteProjectDataToMax)
        {
            if (HdrlsLiveDlg.GetCurrentEnvHook() == null)
                return;
            ProjectData.UiSettings.LastSelectedEnvHook = HdrlsLiveDlg.GetCurrentEnvHook().UniqueIdentifier();

            if (bWriteProjectDataToMax)
                WriteProjectDataToMax();
        }

        // notifications

        void UpdateEnvironmentMap(string strNewFilename)
        {
            // Applies a new environment image from the editor: the renderer updates the current
            // hook's texture, and the editor's project is then saved under that hook. With no
            // dialog ready it does nothing; with no renderer it only clears LastLoadedXml.
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return;

            if (CurrentRenderer == null)
            {
                LastLoadedXml = null;
                return;
            }

            CEnvHookBase cEnvHook = HdrlsLiveDlg.GetCurrentEnvHook();
            CurrentRenderer.UpdateEnvHookTexture(strNewFilename, cEnvHook);

            //... save the new project data to the environment hook
            SaveEnvHookLightingDesign(cEnvHook);
        }

        /// <summary>
        /// Like every editor event handler here, it returns HDRLS_FAILED when the dialog is missing
        /// or not ready. Otherwise it wraps the worker in a delegate with its arguments in an
        /// object array, hands it to MarshallDelegateToMainThread and returns HDRLS_OK. The
        /// returned code never depends on what the worker does.
        /// </summary>
        eDllReturn LiveUpdateFileEvent(string rstrFilename)
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            UpdateEnvironmentMapDelegate cDelegate = new UpdateEnvironmentMapDelegate(UpdateEnvironmentMap);
            object[] cParams = new object[1] { rstrFilename };
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, cParams);
            return eDllReturn.HDRLS_OK;
        }

        /// <summary>
        /// Shares UpdateEnvironmentMap with LiveUpdateFileEvent, so both editor events lead to the
        /// same texture update and design save.
        /// </summary>
        eDllReturn EnvMapUpdateEvent(string rstrFilename)
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            UpdateEnvironmentMapDelegate cDelegate = new UpdateEnvironmentMapDelegate(UpdateEnvironmentMap);
            object[] cParams = new object[1] { rstrFilename };
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, cParams);
            return eDllReturn.HDRLS_OK;
        }


        /// <summary>
        /// Ends the loading state that LoadHdrLightStudioProject began with SetLoadingProject.
        /// </summary>
        void LoadComplete()
        {
            if (CurrentRenderer != null)
                CurrentRenderer.SetLoadingProjectComplete();
        }

        eDllReturn LoadCompleteEvent()
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            LoadCompleteDelegate cDelegate = new LoadCompleteDelegate(LoadComplete);
            // No arguments are needed, so null is passed instead of a parameter array.
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, null);
            return eDllReturn.HDRLS_OK;
        }

        /// <summary>
        /// Runs when the editor window is hidden or closed from its own side, and updates the
        /// status shown in the dialog.
        /// </summary>
        void HideClose()
        {
            // HDRLS window is closing or being hidden
            HdrlsVisible = false;

            //... refresh GUI status
            HdrlsLiveDlg.DisplayCurrentStatusInGui();
        }

        eDllReturn HideCloseEvent()
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            HideCloseDelegate cDelegate = new HideCloseDelegate(HideClose);
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, null);
            return eDllReturn.HDRLS_OK;
        }


        /// <summary>
        /// When the renderer cannot make area lights, the user is warned once per StartUp and the
        /// event is dropped. Otherwise the light is created and the design saved, and hook
        /// notifications raised during those calls are ignored through m_bIgnoreHookChanges.
        /// </summary>
        void LightCreated(CHDRLSLightCreated cLightCreated)
        {
            if (CurrentRenderer == null)
                return;

            if (!CurrentRenderer.SupportsAreaLights())
            {
                if (!m_bAreaLightWarningShown)
                {
                    m_bAreaLightWarningShown = true;
                    MessageBox.Show(CurrentRenderer.Name + " does not support Area Lights.",
                        "HDR Light Studio 5 Connection", MessageBoxButtons.OK);
                }
                return;
            }

            m_bIgnoreHookChanges = true;
            CurrentRenderer.CreateAreaLight(cLightCreated);
            SaveEnvHookLightingDesign(HdrlsLiveDlg.GetCurrentEnvHook());

            // The dialog is told about the change only after the design is saved; the ignore flag
            // is then cleared.
            HdrlsLiveDlg.NotifyAreaLightChange(true);
            m_bIgnoreHookChanges = false;
        }

        eDllReturn LightCreatedEvent(CHDRLSLightCreated cLightCreated)
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            LightCreatedDelegate cDelegate = new LightCreatedDelegate(LightCreated);
            object[] cParam = new object[1] { cLightCreated };
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, cParam);
            return eDllReturn.HDRLS_OK;
        }


        /// <summary>
        /// Same pattern as LightCreated without the support check: hook notifications are ignored
        /// while the light is deleted and the design saved, and the dialog is then told.
        /// </summary>
        void LightDeleted(CHDRLSLightDeleted cLightDeleted)
        {
            if (CurrentRenderer == null)
                return;

            m_bIgnoreHookChanges = true;
            CurrentRenderer.DeleteAreaLight(cLightDeleted);
            SaveEnvHookLightingDesign(HdrlsLiveDlg.GetCurrentEnvHook());

            HdrlsLiveDlg.NotifyAreaLightChange(true);
            m_bIgnoreHookChanges = false;
        }

        eDllReturn LightDeletedEvent(CHDRLSLightDeleted cLightDeleted)
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            LightDeletedDelegate cDelegate = new LightDeletedDelegate(LightDeleted);
            object[] cParam = new object[1] { cLightDeleted };
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, cParam);
            return eDllReturn.HDRLS_OK;
        }


        /// <summary>
        /// Moves the matching area light and saves the design. Unlike create and delete, it neither
        /// suppresses hook notifications nor notifies the dialog.
        /// </summary>
        void LightTransformed(CHDRLSLightTransformed cLightTransformed)
        {
            if (CurrentRenderer == null)
                return;

            CurrentRenderer.TransformAreaLight(cLightTransformed);
            SaveEnvHookLightingDesign(HdrlsLiveDlg.GetCurrentEnvHook());
        }

        eDllReturn LightTransformedEvent(CHDRLSLightTransformed cLightTransformed)
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            LightTransformedDelegate cDelegate = new LightTransformedDelegate(LightTransformed);
            object[] cParam = new object[1] { cLightTransformed };
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, cParam);
            return eDllReturn.HDRLS_OK;
        }


        /// <summary>
        /// Applies the editor's new light properties, saves the design, and tells the dialog,
        /// without suppressing hook notifications.
        /// </summary>
        void LightProperties(CHDRLSLightProperties cLightProperties)
        {
            if (CurrentRenderer == null)
                return;

            CurrentRenderer.PropertiesAreaLight(cLightProperties);
            SaveEnvHookLightingDesign(HdrlsLiveDlg.GetCurrentEnvHook());

            HdrlsLiveDlg.NotifyAreaLightChange(true);
        }

        eDllReturn LightPropertiesEvent(CHDRLSLightProperties cLightProperties)
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            LightPropertiesDelegate cDelegate = new LightPropertiesDelegate(LightProperties);
            object[] cParam = new object[1] { cLightProperties };
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, cParam);
            return eDllReturn.HDRLS_OK;
        }


        /// <summary>
        /// Passes the changed light files to FileUpdateAreaLight and saves the design.
        /// </summary>
        void LightLiveUpdateFile(CHDRLSLightUpdateFiles cLightUpdateFiles)
        {
            if (CurrentRenderer == null)
                return;

            CurrentRenderer.FileUpdateAreaLight(cLightUpdateFiles);
            SaveEnvHookLightingDesign(HdrlsLiveDlg.GetCurrentEnvHook());
        }

        eDllReturn LightLiveUpdateFileEvent(CHDRLSLightUpdateFiles cLightUpdateFiles)
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            LightLiveUpdateFileDelegate cDelegate = new LightLiveUpdateFileDelegate(LightLiveUpdateFile);
            object[] cParam = new object[1] { cLightUpdateFiles };
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, cParam);
            return eDllReturn.HDRLS_OK;
        }


        /// <summary>
        /// Does exactly what LightLiveUpdateFile does, for the editor's production-render update
        /// event.
        /// </summary>
        void LightProductionUpdateFile(CHDRLSLightUpdateFiles cLightUpdateFiles)
        {
            if (CurrentRenderer == null)
                return;

            CurrentRenderer.FileUpdateAreaLight(cLightUpdateFiles);
            SaveEnvHookLightingDesign(HdrlsLiveDlg.GetCurrentEnvHook());
        }

        eDllReturn LightProductionUpdateFileEvent(CHDRLSLightUpdateFiles cLightUpdateFiles)
        {
            if (HdrlsLiveDlg == null || !HdrlsLiveDlg.LoadedAndReady)
                return eDllReturn.HDRLS_FAILED;

            LightProductionUpdateFileDelegate cDelegate = new LightProductionUpdateFileDelegate(LightProductionUpdateFile);
            object[] cParam = new object[1] { cLightUpdateFiles };
            HdrlsLiveDlg.MarshallDelegateToMainThread(cDelegate, cParam);
            return eDllReturn.HDRLS_OK;
        }


        /// <summary>
        /// Sends the 3ds Max scene to the editor: clears the editor's loaded scene, finds the
        /// active camera, optionally adds that camera to the selection, sets up the FBX exporter,
        /// exports to the given file, loads it, and selects the camera by name. Each failing step
        /// writes strErrorMessage and returns false; an exception instead shows a message box.
        /// </summary>
        public bool SyncSceneToLiveLight(string strExportFileName,
            bool bSelectedOnly,
            bool bTemporaryFile,
            ref string strErrorMessage,
            bool bSetupFBXExporter = true)
        {
            // see if it is connected
            if (!HdrlsVisible)
            {
                strErrorMessage = "Not connected to HDRLS";
                return false;
            }

            try
            {
                // -- Reset the loaded scene to avoid rig file sync issues
                // (such as the light starts associated to the rig will freeze
                //  if the user selects a new rig)
                HDRLightStudio5Connection.MessageLOAD_SCENE("", true);

                string curCameraName = "";
                // The camera name is needed both for selection and for the final camera message,
                // so a view with no camera stops the sync before anything is exported.
                if (!GetCurrentCameraName(ref curCameraName, ref strErrorMessage))
                    return false;

                // select nodes if desired
                if (bSelectedOnly)
                    if (!AddNodeToSelection(curCameraName, false, ref strErrorMessage))
                        return false;

                // set up the FBX exporter
                if (bSetupFBXExporter)
                {
                    // Resets the exporter, then turns cameras on, sets Z as the up axis, and turns
                    // lights and smooth-mesh export off; the whitespace runs only separate the
                    // commands.
                    string strScriptCommand = "FBXExporterSetParam \"ResetExport\"\r\n                \t\t                            " +
                        "FBXExporterSetParam \"Cameras\" true\r\n                \t\t                            " +
                        "FBXExporterSetParam \"UpAxis\" \"Z\"\t\t\r\n                \t\t                            " +
                        "FBXExporterSetParam \"Lights\" false\r\n                                                    " +
                        "FBXExporterSetParam \"SmoothMeshExport\" false";

                    if (!ExecuteMaxScriptScript(strScriptCommand))
                    {
                        strErrorMessage = "Failed to set up FBXExporter";
                        return false;
                    }
                }

                // export to .obj
                uint iSelectedUint = bSelectedOnly ? 1u : 0u;
                // With prompts suppressed, option 1 limits the export to the selection and 0
                // exports everything. No exporter class is given, so the file name's extension
                // picks the exporter.
                if (!I3dsMaxInterface.ExportToFile(strExportFileName, true, iSelectedUint, null))
                {
                    strErrorMessage = "Failed to export scene to \"" + strExportFileName + "\"";
                    return false;
                }

                // now load it into HDRLS with the associated area lights
                eDllReturn eResult = HDRLightStudio5Connection.MessageLOAD_SCENE(strExportFileName, bTemporaryFile);
                if (eResult != eDllReturn.HDRLS_OK)
                {
                    strErrorMessage = "Failed to load scene into HDR Light Studio 5" + Environment.NewLine + "Error returned: " + GetErrorDescription(eResult);
                    return false;
                }

                // then select the required camera
                eResult = HDRLightStudio5Connection.MessageSELECT_SCENE_FILE_CAMERA(curCameraName);
                if (eResult != eDllReturn.HDRLS_OK)
                {
                    strErrorMessage = "Failed to select camera" + Environment.NewLine + "Error returned: " + GetErrorDescription(eResult);
                    return false;
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                MessageBox.Show("Failed to sync scene to HDR Light Studio 5 [" + strMessage + "]", 
                    "HDR Light Studio 5 Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the camera of the active viewport; a missing viewport or a view with no camera
        /// gives false with a matching message, and strCurCamName is left unchanged.
        /// </summary>
        public bool GetCurrentCameraName(ref string strCurCamName, ref string strErrorMessage)
        {
            if (I3dsMaxInterface.ActiveViewExp == null)
            {
                strErrorMessage = "No active viewport to get camera from";
                return false;
            }
            if (I3dsMaxInterface.ActiveViewExp.ViewCamera == null)
            {
                strErrorMessage = "Currently set render view is not a camera view";
                return false;
            }
            strCurCamName = I3dsMaxInterface.ActiveViewExp.ViewCamera.Name;
            return true;
        }

        /// <summary>
        /// Returns false when the active view has no camera or the MaxScript query fails. The query
        /// returns the active camera's class ID as two integers, which are rebuilt into a class ID
        /// and compared part by part with the one given.
        /// </summary>
        public bool IsCurrentCameraOfClass(IClass_ID iClassID)
        {
            if (I3dsMaxInterface.ActiveViewExp == null)
                return false;
            if (I3dsMaxInterface.ActiveViewExp.ViewCamera == null)
                return false;

            ITab<int> nResult = null;
            if (!ExecuteITabMaxScriptCommand("camNode = getActiveCamera(); camNode.classID", ref nResult))
                return false;

            IClass_ID iCameraClassID = I3dsMaxGlobal.Class_ID.Create((uint)nResult[0], (uint)nResult[1]);
            if (iCameraClassID.PartA != iClassID.PartA || iCameraClassID.PartB != iClassID.PartB)
                return false;

            return true;
        }

        /// <summary>
        /// Looks the node up by name and selects it as one undoable step. bReplaceCurrentSelection
        /// chooses between replacing the selection and adding to it; an empty name or unknown node
        /// gives false with a message.
        /// </summary>
        public bool AddNodeToSelection(string strNodeName, bool bReplaceCurrentSelection, ref string strErrorMessage)
        {
            if (string.IsNullOrEmpty(strNodeName))
            {
                strErrorMessage = "Invalid node name to add to selection";
                return false;
            }
            IINode iNode = I3dsMaxInterface.GetINodeByName(strNodeName);
            if (iNode == null)
            {
                strErrorMessage = "Cannot find node \"" + strNodeName + "\" in scene";
                return false;
            }
            I3dsMaxGlobal.TheHold.Begin();
            I3dsMaxInterface.SelectNode(iNode, bReplaceCurrentSelection);
            I3dsMaxGlobal.TheHold.Accept("Auto Selection of node \"" + strNodeName + "\"");
            return true;
        }

        /// <summary>
        /// Stores the new state first. If the light paint mode is already active, only the prompt
        /// is popped and pushed again with the new state. Otherwise the mode and its prompt are
        /// pushed, so repeated calls do not stack the mode.
        /// </summary>
        public void EnsureLightPaintCommandMode(LightPaintState lpState)
        {
            LightPaint.LightPaintState = lpState;

            ICommandMode currentCommandMode = I3dsMaxInterface.CommandMode;
            if (currentCommandMode != null)
            {
                if (currentCommandMode.Id == LightPaintCommandMode.Id)
                {
                    I3dsMaxInterface.PopPrompt();
                    I3dsMaxInterface.PushPrompt("LightPaint Mode: " + LightPaint.LightPaintState);
                    return;
                }
            }
            I3dsMaxInterface.PushCommandMode(LightPaintCommandMode);
            I3dsMaxInterface.PushPrompt("LightPaint Mode: " + LightPaint.LightPaintState);
        }

        /// <summary>
        /// Pops the command mode only when the active one is light paint, so another tool's mode is
        /// never removed.
        /// </summary>
        public void RemoveLightPaintCommandMode()
        {
            ICommandMode currentCommandMode = I3dsMaxInterface.CommandMode;
            if (currentCommandMode != null)
                if (currentCommandMode.Id == LightPaintCommandMode.Id)
                    I3dsMaxInterface.PopCommandMode();
        }

        /// <summary>
        /// Reports a failed format change in a message box that names EXR or HDR; any other format
        /// shows "&lt;Unknown&gt;" with the editor's error text.
        /// </summary>
        public void SetProxyImageFormat( eProxyFormat eFormat )
        {
            eDllReturn eResult = HDRLightStudio5Connection.MessageSET_PROXY_FORMAT( eFormat );
            if (eResult != eDllReturn.HDRLS_OK)
            {
                string strFormat = "<Unknown>";
                switch (eFormat)
                {
                    case eProxyFormat.HDRLS_PF_EXR: strFormat = "EXR"; break;
                    case eProxyFormat.HDRLS_PF_HDR: strFormat = "HDR"; break;
                }
                string strMessage = "Failed to set proxy image format to " + strFormat + Environment.NewLine;
                strMessage += "Error returned: " + GetErrorDescription(eResult);
                MessageBox.Show(strMessage, "HDR Light Studio 5 Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //... local delegates
        private delegate void UpdateEnvironmentMapDelegate(string strFilename);
        /// <summary>
        /// Signatures for the worker methods wrapped by the event handlers; the object array each
        /// handler passes must match the parameter list.
        /// </summary>
        private delegate void LightCreatedDelegate(CHDRLSLightCreated cLightCreated);
        private delegate void LightDeletedDelegate(CHDRLSLightDeleted cLightDeleted);
        private delegate void LightTransformedDelegate(CHDRLSLightTransformed cLightTransformed);
        private delegate void LightPropertiesDelegate(CHDRLSLightProperties cLightProperties);
        private delegate void LightLiveUpdateFileDelegate(CHDRLSLightUpdateFiles cLightUpdateFiles);
        private delegate void LightProductionUpdateFileDelegate(CHDRLSLightUpdateFiles cLightLiveUpdateFile);
        private delegate void LoadCompleteDelegate();
        private delegate void HideCloseDelegate();
    };

}
