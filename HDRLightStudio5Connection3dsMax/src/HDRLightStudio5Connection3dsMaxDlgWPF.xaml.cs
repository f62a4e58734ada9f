/*
 * A WPF panel hosted in 3ds Max that drives a live connection to an external lighting application
 * through HDRLightStudioConnection3dsMaxPlugin, which the constructor creates and starts. Loaded
 * marks the panel ready, hands it to the plugin through BeginEditParams and fills the export
 * format list; Unloaded reverses this and saves settings. Notifications from the plugin are queued
 * on the control's Dispatcher, and only while LoadedAndReady is true; until then they are dropped.
 * DisplayCurrentStatusInGui is the central refresh: it derives every button's enabled state from
 * the plugin's HdrlsInitialised and HdrlsVisible flags. PopulatingLists stops selection changes
 * from being saved or synced while lists are filled in code, and m_bUpdatingLightPaintStatus makes
 * the four light paint toggles act as one exclusive group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace HDRLightStudio5Connection3dsMax
{
    /// <summary>
    /// Interaction logic for HDRLightStudioConnection3dsMaxDlgWPF.xaml
    /// </summary>
    public partial class HDRLightStudio5Connection3dsMaxDlgWPF : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set once by the constructor; most handlers below dereference it without a null check, so
        /// they rely on the constructor having run.
        /// </summary>
        public HDRLightStudioConnection3dsMaxPlugin Hdrls3dsMaxPlugin
        {
            get { return m_hdrlsLive3DSMaxPlugin; }
            set { m_hdrlsLive3DSMaxPlugin = value; }
        }
        /// <summary>
        /// While true, EnvHookChangeCommited neither saves the hook selection nor syncs, so lists
        /// filled in code don't look like user choices.
        /// </summary>
        public bool PopulatingLists
        {
            get { return m_bPopulatingLists; }
            set { m_bPopulatingLists = value; }
        }
        /// <summary>
        /// True only between UserControl_Loaded_1 and UserControl_Unloaded_1; it gates the Notify
        /// and Marshall methods and chkTempFile_Changed.
        /// </summary>
        public bool LoadedAndReady
        {
            get { return m_Loaded; }
            set { m_Loaded = value; }
        }

        /// <summary>
        /// Created once in the constructor and shared by the renderer and hook status indicators.
        /// </summary>
        public BitmapSource TickBitmap
        {
            get { return m_TickBitmap; }
        }
        public BitmapSource CrossBitmap
        {
            get { return m_CrossBitmap; }
        }
        public BitmapSource FolderBitmap
        {
            get { return m_FolderBitmap; }
        }
        public BitmapSource FolderTransBitmap
        {
            get { return m_FolderTransBitmap; }
        }

        public HDRLightStudio5Connection3dsMaxDlgWPF()
        {
            // Must come first, because imgExportBrowse and the other named controls exist only
            // after the XAML is loaded.
            this.InitializeComponent();

            PopulatingLists = false;
            LoadedAndReady = false;
            // The four images load from relative URIs and are reused rather than rebuilt on every
            // status refresh.
            m_TickBitmap = new BitmapImage(new Uri("tick.png", UriKind.Relative));
            m_CrossBitmap = new BitmapImage(new Uri("cross.png", UriKind.Relative));
            m_FolderBitmap = new BitmapImage(new Uri("foldericon.png", UriKind.Relative));
            m_FolderTransBitmap = new BitmapImage(new Uri("foldericontrans.png", UriKind.Relative));
            // Starts with the faded folder icon; chkTempFile_Changed ignores events until Loaded,
            // so this line sets the browse icon's first image.
            imgExportBrowse.Source = m_FolderTransBitmap;

            // StartUp is called only when the new plugin reports that it is not yet initialised.
            Hdrls3dsMaxPlugin = new HDRLightStudioConnection3dsMaxPlugin(Autodesk.Max.GlobalInterface.Instance);
            if (Hdrls3dsMaxPlugin.Initialised == false)
                Hdrls3dsMaxPlugin.StartUp();
        }
        /// <summary>
        /// Called from UserControl_Loaded_1; it only fills the version label from the plugin's
        /// static CurrentVersion.
        /// </summary>
        public void InitialiseDialog()
        {
            labelVersion.Content = "v" + HDRLightStudioConnection3dsMaxPlugin.CurrentVersion;
        }
        /// <summary>
        /// Queues hostRendererChanged on the dispatcher instead of calling it directly, and drops
        /// the call if the panel isn't loaded; the queued call rebuilds the whole panel through
        /// SyncDialogTo3dsMax.
        /// </summary>
        public void NotifyHostRendererChanged(CEnvHookBase cCurEnvHook)
        {
            if (LoadedAndReady)
            {
                this.Dispatcher.BeginInvoke(new HdrlsEnvironmentChangedDelegate(hostRendererChanged), cCurEnvHook); //Work around for a 3dsMax bug
            }
        }
        /// <summary>
        /// With the default true, the area light UI updates at once on the calling thread; with
        /// false it is queued on the dispatcher. Both paths are skipped before Loaded.
        /// </summary>
        public void NotifyAreaLightChange(bool bOnMainThread = true)
        {
            if (LoadedAndReady == false)
                return;

            if (bOnMainThread)
            {
                UpdateAreaLightUI();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new HdrlsAreaLightChangeDelegate(UpdateAreaLightUI)); //Work around for a 3dsMax bug
            }
        }
        /// <summary>
        /// Returns null when nothing is selected or the selected item is not a CEnvHookBase.
        /// </summary>
        public CEnvHookBase GetCurrentEnvHook()
        {
            return cbEnvHooks.SelectedItem as CEnvHookBase;
        }
        /// <summary>
        /// Matches the stored LastSelectedEnvHook string against each hook's UniqueIdentifier; the
        /// first match is selected and synced with flags false, true. A null or empty stored value,
        /// or no match, leaves the selection as it is.
        /// </summary>
        public void SelectEnvHookFromProject()
        {
            if (Hdrls3dsMaxPlugin.ProjectData.UiSettings.LastSelectedEnvHook == null)
                return;

            string strHookToSelect = Hdrls3dsMaxPlugin.ProjectData.UiSettings.LastSelectedEnvHook;
            if (strHookToSelect.Length == 0)
                return;

            foreach (CEnvHookBase envHook in cbEnvHooks.Items)
            {
                if (envHook.UniqueIdentifier() == strHookToSelect)
                {

                    // Setting SelectedItem can raise SelectionChanged, which reaches
                    // EnvHookChangeCommited, unless PopulatingLists is set or the handler is
                    // detached.
                    cbEnvHooks.SelectedItem = envHook;
                    Hdrls3dsMaxPlugin.SyncHdrLightStudioWithHook(envHook, false, true);
                    return;
                }
            }
        }
        /// <summary>
        /// Lets other code run any delegate on the UI thread; the call returns before the delegate
        /// runs, and it is silently dropped when the panel isn't loaded.
        /// </summary>
        public void MarshallDelegateToMainThread(System.Delegate method, params object[] args)
        {
            if (LoadedAndReady == false)
                return;

            this.Dispatcher.BeginInvoke(method, args);
        }
        /// <summary>
        /// Queues envHooksChanged with the caller's current hook so the rebuilt list can reselect
        /// it; dropped when the panel isn't loaded.
        /// </summary>
        public void NotifyEnvHooksChanged(CEnvHookBase cCurEnvHook)
        {
            if (LoadedAndReady)
            {
                this.Dispatcher.BeginInvoke(new HdrlsEnvironmentChangedDelegate(envHooksChanged), cCurEnvHook); //Work around for a 3dsMax bug
            }
        }
        /// <summary>
        /// Fixes the panel size at 315 by 610 each time it loads.
        /// </summary>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.Width = 315;
            this.Height = 610;
         
            // Set before BeginEditParams so notifications and marshalled calls that arrive from
            // here on are processed rather than dropped.
            LoadedAndReady = true;

            InitialiseDialog();

            if (Hdrls3dsMaxPlugin != null)
            {
                Hdrls3dsMaxPlugin.BeginEditParams(this);
                DisplayCurrentStatusInGui();

                // The flag is held around the format fill, the same guard PopulateEnvHookList uses
                // for hooks.
                PopulatingLists = true;
                PopulateExportFormatsList();
                PopulatingLists = false;
            }
        }
        private void UserControl_Unloaded_1(object sender, RoutedEventArgs e)
        {
            // Cleared first so that notifications arriving during shutdown are ignored while the
            // plugin ends editing and saves.
            LoadedAndReady = false;

            if (Hdrls3dsMaxPlugin != null)
            {
                Hdrls3dsMaxPlugin.EndEditParams();
                Hdrls3dsMaxPlugin.SaveSettingsAndExit();
            }
        }
        /// <summary>
        /// Selects the chosen hook's scene node in 3ds Max; does nothing when no hook is selected
        /// or the hook has no node.
        /// </summary>
        private void bnShowHook_Click(object sender, RoutedEventArgs e)
        {
            CEnvHookBase envHook = cbEnvHooks.SelectedItem as CEnvHookBase;
            if (envHook == null)
                return;

            Autodesk.Max.IINode sceneNode = envHook.GetSceneNode();
            if (sceneNode != null)
            {
                Hdrls3dsMaxPlugin.SelectObjectInScene(sceneNode);
            }
        }
        private void bnRefreshEnvHooks_Click(object sender, RoutedEventArgs e)
        {
            // Captured before the refresh so envHooksChanged can find the same hook, by display
            // name, in the rebuilt list.
            CEnvHookBase cCurEnvHook = GetCurrentEnvHook();

            Hdrls3dsMaxPlugin.RefreshCurrentRendererHooks();

            envHooksChanged(cCurEnvHook);
        }
        private void bnStartLive_Click(object sender, RoutedEventArgs e)
        {
            // Any result other than HDRLS_OK stops here with no message, unlike the show, hide and
            // stop handlers.
            HDRLightStudio5.eDllReturn eRet = Hdrls3dsMaxPlugin.StartHdrLightStudio();
            if (eRet != HDRLightStudio5.eDllReturn.HDRLS_OK)
                return;

            // Reuses the Show handler to show the interface, sync the host renderer and refresh
            // the button states.
            bnShow_Click(sender, e);

            CEnvHookBase envHook = cbEnvHooks.SelectedItem as CEnvHookBase;
            // The selected hook may be null here; the plugin receives it as is, with flags true,
            // false, unlike the false, true used on a selection change.
            Hdrls3dsMaxPlugin.SyncHdrLightStudioWithHook(envHook, true, false);
        }
        private void bnStopLive_Click(object sender, RoutedEventArgs e)
        {
            // Button states are refreshed whether or not the stop succeeded, so the panel shows
            // what the plugin now reports.
            HDRLightStudio5.eDllReturn eRet = Hdrls3dsMaxPlugin.StopHdrLightstudio();
            DisplayCurrentStatusInGui();
            if (eRet != HDRLightStudio5.eDllReturn.HDRLS_OK)
            {
                string strErr = "Failed to shutdown HDR Light Studio 5 interface" + System.Environment.NewLine + "Error returned: " + Hdrls3dsMaxPlugin.GetErrorDescription(eRet);
                MessageBox.Show(strErr, "HDR Light Studio 5 Connection", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void bnShow_Click(object sender, RoutedEventArgs e)
        {
            HDRLightStudio5.eDllReturn eRet = Hdrls3dsMaxPlugin.ShowHdrLightStudio();
            // The host renderer is synced even when the show call failed, before the error box
            // appears.
            Hdrls3dsMaxPlugin.SyncHostRenderer();
            DisplayCurrentStatusInGui();
            if (eRet != HDRLightStudio5.eDllReturn.HDRLS_OK)
            {
                string strErr = "Failed to show HDR Light Studio 5 Interface" + System.Environment.NewLine + "Error returned: " + Hdrls3dsMaxPlugin.GetErrorDescription(eRet);
                MessageBox.Show(strErr, "HDR Light Studio 5 Connection", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void bnHide_Click(object sender, RoutedEventArgs e)
        {
            HDRLightStudio5.eDllReturn eRet = Hdrls3dsMaxPlugin.HideHdrLightStudio();
            DisplayCurrentStatusInGui();
            if (eRet != HDRLightStudio5.eDllReturn.HDRLS_OK)
            {
                string strErr = "Failed to hide HDR Light Studio 5 Interface" + System.Environment.NewLine + "Error returned: " + Hdrls3dsMaxPlugin.GetErrorDescription(eRet);
                MessageBox.Show(strErr, "HDR Light Studio 5 Connection", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void cbEnvHooks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnvHookChangeCommited(sender, e);
        }
        /// <summary>
        /// Nothing happens when the hook list is empty; while PopulatingLists is true the change is
        /// neither saved to the project nor pushed to the live session.
        /// </summary>
        private void EnvHookChangeCommited(object sender, RoutedEventArgs e)
        {
            int itemCount = cbEnvHooks.Items.Count;
            if (itemCount == 0)
                return;

            if (PopulatingLists == false)
            {
                Hdrls3dsMaxPlugin.SaveCurrentEnvHookSelectionToProject(false);
                SyncHdrlsToDialog();
            }
        }
        private void bnUnsupportedFeaturesDetails_Click(object sender, RoutedEventArgs e)
        {
            // Needs a current renderer, since the dialog's title and text both come from it.
            if ((Hdrls3dsMaxPlugin == null) || (Hdrls3dsMaxPlugin.CurrentRenderer == null))
                return;
 
            UnsupportedFeaturesDetailsDlg dlg = new UnsupportedFeaturesDetailsDlg();
            string strWindowTitle = string.Format("Unsupported Features for {0}", Hdrls3dsMaxPlugin.CurrentRenderer.Name);
            string strDetails = Hdrls3dsMaxPlugin.CurrentRenderer.GetAreaLightUnsupportedFeaturesDetails();
            dlg.Initialise(strWindowTitle, strDetails);
            // Modal: the panel waits until the details dialog closes.
            dlg.ShowDialog();
        }
        /// <summary>
        /// The order matters: the hook list is filled before the status refresh reads its selection
        /// and before SelectEnvHookFromProject searches it; the area light UI then follows the
        /// renderer just shown.
        /// </summary>
        private void SyncDialogTo3dsMax()
        {
            PopulateEnvHookList();

            DisplayCurrentRendererInGui();

            DisplayCurrentStatusInGui();

            SelectEnvHookFromProject();

            UpdateAreaLightUI();
        }
        /// <summary>
        /// Pushes the selected hook, possibly null, to the live session and then refreshes the
        /// status indicators.
        /// </summary>
        private void SyncHdrlsToDialog()
        {
            CEnvHookBase envHook = cbEnvHooks.SelectedItem as CEnvHookBase;

            Hdrls3dsMaxPlugin.SyncHdrLightStudioWithHook(envHook, false, true);

            DisplayCurrentStatusInGui();
        }

        #region 3dsMax Environment Change
        /// <summary>
        /// The hook argument is not used; a renderer change rebuilds the whole panel.
        /// </summary>
        private void hostRendererChanged(CEnvHookBase cCurEnvHook)
        {
            SyncDialogTo3dsMax();
        }
        private void envHooksChanged(CEnvHookBase cCurEnvHook)
        {
            // The list is rebuilt first, under PopulatingLists, so its own selection change is not
            // saved.
            PopulateEnvHookList();

            // Detached so that reselecting the previous hook doesn't save and resync; it is
            // attached again below.
            cbEnvHooks.SelectionChanged -= cbEnvHooks_SelectionChanged;

            int nCurHookIndex = LocateHookInEnvHookCombo(cCurEnvHook);
            if (nCurHookIndex != -1)
            {
                cbEnvHooks.SelectedIndex = nCurHookIndex;
            }
            else
            {
                // When the old hook is gone, the first item is chosen, or none on an empty list,
                // and the handler is called by hand so the fallback is saved and synced; on an
                // empty list EnvHookChangeCommited returns at once.
                cbEnvHooks.SelectedIndex = (cbEnvHooks.Items.Count > 0) ? 0 : -1;
                cbEnvHooks_SelectionChanged(this, null);
            }

            cbEnvHooks.SelectionChanged += cbEnvHooks_SelectionChanged;

            DisplayCurrentStatusInGui();
        }
        /// <summary>
        /// Matches by GetGuiDisplayName rather than by object, so a hook held from before a refresh
        /// finds its counterpart in the rebuilt list. For items A, B, C and a hook named B the
        /// result is 1; with duplicate names the first wins; null or no match gives -1.
        /// </summary>
        private int LocateHookInEnvHookCombo(CEnvHookBase hookToLocate)
        {
            if (hookToLocate == null)
                return -1;

            int nIndex = -1;
            foreach (CEnvHookBase envHook in cbEnvHooks.Items)
            {
                ++nIndex;
                if (envHook.GetGuiDisplayName() == hookToLocate.GetGuiDisplayName())
                    return nIndex;
            }
            return -1;
        }
        #endregion 3dsMax Environment Change

        #region Dialog UI Population
        /// <summary>
        /// Builds the renderer box text from its name and the 3ds Max render setting; a renderer
        /// named X in ACTIVE mode shows "X ActiveShade Renderer", and a mode other than ACTIVE or
        /// REGULAR is flagged as unsupported.
        /// </summary>
        private void DisplayCurrentRendererInGui()
        {
            string strDisplay;
            if (IsRendererValidForHdrlsLive() == false)
            {
                strDisplay = "No valid renderer currently set";
            }
            else
            {
                Autodesk.Max.RenderSettingID eRenderActive = Hdrls3dsMaxPlugin.I3dsMaxInterface.CurrentRenderSetting;
                strDisplay = Hdrls3dsMaxPlugin.CurrentRenderer.Name;
                if (eRenderActive == Autodesk.Max.RenderSettingID.ACTIVE)
                {
                    strDisplay += " ActiveShade Renderer";
                }
                else if (eRenderActive == Autodesk.Max.RenderSettingID.REGULAR)
                {
                    strDisplay += " Production Renderer";
                }
                else
                {
                    strDisplay += " <Unsupported Render Mode>";
                }
            }

            textBoxRenderer.Text = strDisplay;
        }
        /// <summary>
        /// Renderer and hook checks set only the two tick or cross indicators. The buttons depend
        /// solely on the plugin's initialised and visible flags, which select one of three layouts:
        /// visible, hidden, or not started.
        /// </summary>
        public void DisplayCurrentStatusInGui()
        {
            bool bRendererReady = false;
            bool bEnvHookReady = false;
            bool bHdrLightStudioInitialised = m_hdrlsLive3DSMaxPlugin.HdrlsInitialised;
            bool bHdrLightStudioVisible = m_hdrlsLive3DSMaxPlugin.HdrlsVisible;

            string strRendererMsg;
            //Check Min requirements are met to go Live
            //Render Global == 2 for ActiveShade or ==0 for Production Mode
            Autodesk.Max.RenderSettingID eRenderActive = Hdrls3dsMaxPlugin.I3dsMaxInterface.CurrentRenderSetting;
            // Invalid means the plugin has no current renderer object; the class name of 3ds Max's
            // own renderer, if any, goes into the message instead.
            if (IsRendererValidForHdrlsLive() == false)
            {
                string strRendererClassName = "<Unknown>";

                // The name falls back to "<Unknown>" when 3ds Max reports no renderer.
                Autodesk.Max.IRenderer currentRenderer = Hdrls3dsMaxPlugin.I3dsMaxInterface.GetCurrentRenderer(false);
                if (currentRenderer != null)
                {
                    strRendererClassName = currentRenderer.ClassName;
                }

                if (eRenderActive == Autodesk.Max.RenderSettingID.ACTIVE)
                {
                    strRendererMsg = "Current Active Shade renderer not supported [" + strRendererClassName + "]";
                }
                else
                {
                    strRendererMsg = "Current Production renderer not supported [" + strRendererClassName + "]";
                }
                bRendererReady = false;
            }
            else
            {
                // A valid renderer is ready only in ACTIVE or REGULAR mode; any other render
                // setting keeps the cross shown.
                strRendererMsg = "Detected ";
                if (eRenderActive == Autodesk.Max.RenderSettingID.ACTIVE)
                {
                    strRendererMsg += "Active Shade renderer [";
                    bRendererReady = true;
                }
                else if (eRenderActive == Autodesk.Max.RenderSettingID.REGULAR)
                {
                    strRendererMsg += "Production renderer [";
                    bRendererReady = true;
                }
                else
                {
                    strRendererMsg += "<Unsupported Render Mode> [";
                    bRendererReady = false;
                }
                strRendererMsg += Hdrls3dsMaxPlugin.CurrentRenderer.Name;
                strRendererMsg += "]";
            }
            //End check standard Req

            CEnvHookBase envHook = cbEnvHooks.SelectedItem as CEnvHookBase;
            if (envHook == null)
            {
                bEnvHookReady = false;
            }
            else
            {
                string strErrorMsg = "";
                // The hook counts as ready only if it has a valid texture bound; no selection also
                // counts as not ready.
                if (envHook.HasValidTextureBound(ref strErrorMsg) == false)
                {
                    bEnvHookReady = false;
                }
                else
                {
                    bEnvHookReady = true;
                }
            }
            //End Check standard Req

            if (bRendererReady)
            {
                labelRendererState.Content = "Current renderer valid";
                imgRendererReady.Source = m_TickBitmap;
            }
            else
            {
                labelRendererState.Content = "Current renderer not valid";
                imgRendererReady.Source = m_CrossBitmap;
            }
            if (bEnvHookReady)
            {
                labelHookState.Content = "Current environment hook valid";
                imgEnvHookReady.Source = m_TickBitmap;
            }
            else
            {
                labelHookState.Content = "Current environment hook invalid";
                imgEnvHookReady.Source = m_CrossBitmap;
            }
            //End check standard Req
            if (bHdrLightStudioInitialised)
            {
                // Initialised and visible: the live session is running on screen, so stop, hide,
                // export and light paint are offered. EnableLightPaintUI also resets the toggles
                // to Off each time this runs.
                if (bHdrLightStudioVisible)
                {
                    EnableLightPaintUI();
                    bnStartLive.IsEnabled = false;
                    bnStopLive.IsEnabled = true;
                    bnShow.IsEnabled = false;
                    bnHide.IsEnabled = true;
                    chkSelectionOnly.IsEnabled = true;
                    chkTempFile.IsEnabled = true;
                    cbFileFormat.IsEnabled = true;
                    bnSyncRenderView.IsEnabled = true;
                }
            }
            // Initialised but hidden: show and start are offered while export and light paint are
            // disabled.
            if (bHdrLightStudioInitialised && (bHdrLightStudioVisible == false))
            {
                DisableLightPaintUI();
                bnStartLive.IsEnabled = true;
                bnStopLive.IsEnabled = false;
                bnShow.IsEnabled = true;
                bnHide.IsEnabled = false;
                chkSelectionOnly.IsEnabled = false;
                chkTempFile.IsEnabled = false;
                cbFileFormat.IsEnabled = false;
                bnSyncRenderView.IsEnabled = false;
            }
            // Not initialised: only start is offered.
            if (bHdrLightStudioInitialised == false)
            {
                DisableLightPaintUI();
                bnStartLive.IsEnabled = true;
                bnStopLive.IsEnabled = false;
                bnShow.IsEnabled = false;
                bnHide.IsEnabled = false;
                chkSelectionOnly.IsEnabled = false;
                chkTempFile.IsEnabled = false;
                cbFileFormat.IsEnabled = false;
                bnSyncRenderView.IsEnabled = false;
            }
        }
        /// <summary>
        /// The only test is that the plugin holds a current renderer; the render mode is checked
        /// separately by the callers.
        /// </summary>
        private bool IsRendererValidForHdrlsLive()
        {
            CRendererBase currentRenderer = Hdrls3dsMaxPlugin.CurrentRenderer;
            if (currentRenderer == null)
                return false;

            return true;
        }
        /// <summary>
        /// Three outcomes: without a renderer, or with one that lacks area lights, the label says
        /// unsupported and the warning row is collapsed; with support, the warning row is shown
        /// only if the renderer reports unsupported area light features.
        /// </summary>
        private void UpdateAreaLightUI()
        {
            bool bCurrentRendererSupportsAreaLights = true;
            if ((Hdrls3dsMaxPlugin == null) || (Hdrls3dsMaxPlugin.CurrentRenderer == null))
            {
                bCurrentRendererSupportsAreaLights = false;
            }
            else
            {
                bCurrentRendererSupportsAreaLights = Hdrls3dsMaxPlugin.CurrentRenderer.SupportsAreaLights();
            }

            if (bCurrentRendererSupportsAreaLights == false)
            {
                labelAreaLight.Content = "Area Lights Unsupported";

                imgUnsupportedFeatures.Visibility = Visibility.Collapsed;
                labelUnsupportedFeatures.Visibility = Visibility.Collapsed;
                bnUnsupportedFeaturesDetails.Visibility = Visibility.Collapsed;
            }
            else
            {
                labelAreaLight.Content = "Area Lights";

                //Area Light Support
                bool bHasUnsupportedFeatures = Hdrls3dsMaxPlugin.CurrentRenderer.AreaLightUnsupportedFeatures();

                if (bHasUnsupportedFeatures)
                {
                    imgUnsupportedFeatures.Visibility = Visibility.Visible;
                    labelUnsupportedFeatures.Visibility = Visibility.Visible;
                    bnUnsupportedFeaturesDetails.Visibility = Visibility.Visible;
                }
                else
                {
                    imgUnsupportedFeatures.Visibility = Visibility.Collapsed;
                    labelUnsupportedFeatures.Visibility = Visibility.Collapsed;
                    bnUnsupportedFeaturesDetails.Visibility = Visibility.Collapsed;
                }
            }

        }
        #endregion Dialog UI Population

        #region Dialog UI Interactions
        /// <summary>
        /// With no current renderer the list is left untouched, so the previous entries stay. An
        /// empty hook collection clears ItemsSource rather than binding an empty list.
        /// </summary>
        private void PopulateEnvHookList()
        {
            CRendererBase currentRenderer = Hdrls3dsMaxPlugin.CurrentRenderer;
            if (currentRenderer == null)
                return;

            PopulatingLists = true;

            if (currentRenderer.AvailableHooks.Count == 0)
                cbEnvHooks.ItemsSource = null;
            else
                cbEnvHooks.ItemsSource = currentRenderer.AvailableHooks;

            // If rebinding leaves no selection, the first hook is chosen; this happens under
            // PopulatingLists, so it is not saved or synced.
            if (cbEnvHooks.SelectedIndex < 0)
            {
                if (cbEnvHooks.Items.Count > 0)
                {
                    cbEnvHooks.SelectedIndex = 0;
                }
            }
            PopulatingLists = false;
        }
        /// <summary>
        /// All four toggles are enabled with Off checked, so the panel starts in the no-paint
        /// state.
        /// </summary>
        private void EnableLightPaintUI()
        {
            tbnLightPaintOff.IsEnabled = true;
            tbnLightPaintOff.IsChecked = true;
            tbnLightPaintReflection.IsEnabled = true;
            tbnLightPaintReflection.IsChecked = false;
            tbnLightPaintIllumination.IsEnabled = true;
            tbnLightPaintIllumination.IsChecked = false;
            tbnLightPaintRim.IsEnabled = true;
            tbnLightPaintRim.IsChecked = false;
        }
        /// <summary>
        /// All four are disabled and unchecked, including Off.
        /// </summary>
        private void DisableLightPaintUI()
        {
            tbnLightPaintOff.IsEnabled = false;
            tbnLightPaintOff.IsChecked = false;
            tbnLightPaintReflection.IsEnabled = false;
            tbnLightPaintReflection.IsChecked = false;
            tbnLightPaintIllumination.IsEnabled = false;
            tbnLightPaintIllumination.IsChecked = false;
            tbnLightPaintRim.IsEnabled = false;
            tbnLightPaintRim.IsChecked = false;
        }

        //----- Syncing and Export -----
        private void chkSelectionOnly_Checked(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("When using Selected Only, ensure camera is part of selection.", "Selection Only", MessageBoxButton.OK);
        }
        /// <summary>
        /// The format tests use positions, so they must stay in step with the order set in
        /// PopulateExportFormatsList: 0 is Alembic, 1 is FBX.
        /// </summary>
        private bool IsExportFormatAlembic()
        {
            return cbFileFormat.SelectedIndex == 0;
        }
        private bool IsExportFormatFBX()
        {
            return cbFileFormat.SelectedIndex == 1;
        }
        private bool IsExportFormatCollada()
        {
            return false;
        }
        private void bnSyncRenderView_Click(object sender, RoutedEventArgs e)
        {
            // Both check boxes are read as plain bools for the plugin call below.
            bool bSelectedOnly = (bool)chkSelectionOnly.IsChecked;
            bool bTempFile = (bool)chkTempFile.IsChecked;
            string strFilepath = "";

            string strExtension = "";
            // Alembic skips the plugin's camera support check; FBX asks for it.
            bool bApplyCameraSupportCheck = true;
            if (IsExportFormatAlembic())
            {
                strExtension = ".abc";
                bApplyCameraSupportCheck = false;
            }
            else if (IsExportFormatFBX())
            {
                // A physical camera under FBX prompts the user; answering No cancels the export
                // before any file is made.
                if (Hdrls3dsMaxPlugin.IsCurrentCameraOfClass(Hdrls3dsMaxPlugin.PhysicalCameraClassID) == true)
                {
                    string strMsg = "3ds Max's PhysicalCamera is not supported by FBX. Continuing will export the scene, but the camera will not be available in HDR Light Studio. However this camera is supported under the Alembic format. Do you wish to continue with this FBX export?";
                    if (MessageBox.Show(strMsg, "Unsupported Camera Found", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                        return;
                }

                strExtension = ".fbx";
                bApplyCameraSupportCheck = true;
            }
            else if (IsExportFormatCollada())
            {
                strExtension = ".dae";
                bApplyCameraSupportCheck = true;
            }
            else
            {
                //User has messed around and somehow got themselves here without going through the export format selection dialogue
                return;
            }

            // For a temporary file only the unique name is kept: a path ending "tmpAB12.tmp"
            // becomes "tmpAB12.fbx" for FBX, with the format's extension replacing the .tmp.
            if (bTempFile)
            {
                //Create Temp file
                strFilepath = System.IO.Path.GetTempFileName();
                System.IO.File.Delete(strFilepath); //only the unique name is used, not the empty .tmp file made for it
                strFilepath = strFilepath.Remove(strFilepath.Length - 4); //remove the .tmp extension that gets automatically assigned
                strFilepath += strExtension;
            }
            else
            {
                //Check for a bad filepath early
                if (textBoxExportPath.Text.Length == 0)
                {
                    // An empty path stops the export here, before the plugin is called.
                    MessageBox.Show("Permanent file export chosen, but no file selected, either select a file to export to or select Temporary File", "No Export File Selected");
                    return;
                }

                // The typed or browsed path is used as is; its extension is not compared with the
                // chosen format.
                strFilepath = textBoxExportPath.Text;
            }

            string strProcessingDescription = "";
            // The plugin fills the description by reference; it is shown to the user only when the
            // sync fails.
            bool bSuccess = Hdrls3dsMaxPlugin.SyncSceneToLiveLight(strFilepath, bSelectedOnly, bTempFile, ref strProcessingDescription, bApplyCameraSupportCheck);
            if (bSuccess == false)
            {
                MessageBox.Show(strProcessingDescription);
            }
        }
        /// <summary>
        /// The order of these entries sets the index mapping used by IsExportFormatAlembic and
        /// IsExportFormatFBX; Alembic, at index 0, is the default.
        /// </summary>
        private void PopulateExportFormatsList()
        {
            List<string> exportFormats = new List<string>();
            exportFormats.Add("Alembic - (*.abc)");
            exportFormats.Add("FBX - (*.fbx)");

            cbFileFormat.ItemsSource = exportFormats;
            cbFileFormat.SelectedIndex = 0;
        }
        //----- Syncing and Export -----

        //----- Light Paint -----
        private void tbnLightPaintOff_Checked(object sender, RoutedEventArgs e)
        {
            // The guard stops the IsChecked changes below from re-entering the handlers of the
            // other toggles, which would otherwise fire their Unchecked handlers and flip Off back
            // on.
            if (m_bUpdatingLightPaintStatus == true)
                return;
            m_bUpdatingLightPaintStatus = true;
            Hdrls3dsMaxPlugin.RemoveLightPaintCommandMode();
            tbnLightPaintOff.IsChecked = true;
            tbnLightPaintReflection.IsChecked = false;
            tbnLightPaintIllumination.IsChecked = false;
            tbnLightPaintRim.IsChecked = false;
            m_bUpdatingLightPaintStatus = false;
        }
        private void tbnLightPaintOff_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_bUpdatingLightPaintStatus == true)
                return;
            // Clicking Off while it is already on would clear it; forcing it back keeps one toggle
            // always on, so Off can only be left by choosing a paint mode.
            tbnLightPaintOff.IsChecked = true;
        }
        private void tbnLightPaintReflection_Checked(object sender, RoutedEventArgs e)
        {
            if (m_bUpdatingLightPaintStatus == true)
                return;
            m_bUpdatingLightPaintStatus = true;
            // The plugin enters the requested paint mode first, and then the other toggles are
            // cleared under the guard; the clicked toggle is already checked.
            Hdrls3dsMaxPlugin.EnsureLightPaintCommandMode(LightPaintState.Reflection);
            tbnLightPaintOff.IsChecked = false;
            tbnLightPaintIllumination.IsChecked = false;
            tbnLightPaintRim.IsChecked = false;
            m_bUpdatingLightPaintStatus = false;
        }
        private void tbnLightPaintReflection_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_bUpdatingLightPaintStatus == true)
                return;
            // Unchecking a mode by clicking it again checks Off, whose Checked handler then
            // removes the command mode. For example, Reflection off leads to Off on, then
            // RemoveLightPaintCommandMode.
            tbnLightPaintOff.IsChecked = true;
        }
        private void tbnLightPaintIllumination_Checked(object sender, RoutedEventArgs e)
        {
            if (m_bUpdatingLightPaintStatus == true)
                return;
            m_bUpdatingLightPaintStatus = true;
            Hdrls3dsMaxPlugin.EnsureLightPaintCommandMode(LightPaintState.Illumination);
            tbnLightPaintOff.IsChecked = false;
            tbnLightPaintReflection.IsChecked = false;
            tbnLightPaintRim.IsChecked = false;
            m_bUpdatingLightPaintStatus = false;
        }
        private void tbnLightPaintIllumination_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_bUpdatingLightPaintStatus == true)
                return;
            tbnLightPaintOff.IsChecked = true;
        }
        private void tbnLightPaintRim_Checked(object sender, RoutedEventArgs e)
        {
            if (m_bUpdatingLightPaintStatus == true)
                return;
            m_bUpdatingLightPaintStatus = true;
            Hdrls3dsMaxPlugin.EnsureLightPaintCommandMode(LightPaintState.Rim);
            tbnLightPaintOff.IsChecked = false;
            tbnLightPaintReflection.IsChecked = false;
            tbnLightPaintIllumination.IsChecked = false;
            m_bUpdatingLightPaintStatus = false;
        }
        private void tbnLightPaintRim_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_bUpdatingLightPaintStatus == true)
                return;
            tbnLightPaintOff.IsChecked = true;
        }
        /// <summary>
        /// Only Off is changed, outside the guard, so the Off toggle's own handlers react to it as
        /// to a user change; the mode toggles keep their state.
        /// </summary>
        public void LightPaintExited()
        {
            tbnLightPaintOff.IsChecked = false;
        }
        //----- Light Paint -----

        //----- Temp File -----
        private void chkTempFile_Changed(object sender, RoutedEventArgs e)
        {
            // Events raised before Loaded, such as during InitializeComponent, are ignored; the
            // constructor sets the browse icon's first image instead.
            if (LoadedAndReady == false)
                return;

            bool bTempFile = (bool)chkTempFile.IsChecked;
            // The path box and browse image are disabled whenever a temporary file is chosen.
            textBoxExportPath.IsEnabled = !bTempFile;
            imgExportBrowse.IsEnabled = !bTempFile;

            if (bTempFile == false)
            {
                imgExportBrowse.Source = m_FolderBitmap;
            }
            else
            {
                imgExportBrowse.Source = m_FolderTransBitmap;
            }
        }
        /// <summary>
        /// The save dialog's filter follows the selected export format. Cancelling leaves the path
        /// box unchanged, and no format match returns before the dialog opens.
        /// </summary>
        private void imgExportBrowse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            string strFilter;
            if (IsExportFormatAlembic())
            {
                strFilter = "Alembic (*.abc)|*.abc";
            }
            else if (IsExportFormatFBX())
            {
                strFilter = "FBX (*.fbx)|*.fbx";
            }
            else if (IsExportFormatCollada())
            {
                strFilter = "Collada (*.dae)|*.dae";
            }
            else
            {
                return;
            }

            saveFileDialog.Filter = strFilter;
            bool? bResult = saveFileDialog.ShowDialog();
            if (bResult == true)
            {
                textBoxExportPath.Text = saveFileDialog.FileName;
            }
        }
        #endregion Dialog UI Interactions

        #region Local Members
        /// <summary>
        /// Owned by this panel: created in the constructor and told to end editing and save when
        /// the panel unloads.
        /// </summary>
        private HDRLightStudioConnection3dsMaxPlugin m_hdrlsLive3DSMaxPlugin = null;

        /// <summary>
        /// Backing fields for PopulatingLists and LoadedAndReady; both start false and the
        /// constructor sets them false again.
        /// </summary>
        private bool m_bPopulatingLists = false;
        private bool m_Loaded = false;
        //#### In General Use
        private BitmapSource m_TickBitmap = null;
        /// <summary>
        /// Tick and cross mark the status rows; the solid and faded folders show whether the export
        /// browse image is active.
        /// </summary>
        private BitmapSource m_CrossBitmap = null;
        private BitmapSource m_FolderBitmap = null;
        private BitmapSource m_FolderTransBitmap = null;
        //#### Light Paint
        private bool m_bUpdatingLightPaintStatus = false;
        //#### External Dispatching
        private delegate void HdrlsEnvironmentChangedDelegate(CEnvHookBase cCurEnvHook);
        /// <summary>
        /// Matches UpdateAreaLightUI so NotifyAreaLightChange can queue it on the dispatcher; the
        /// other delegate carries a hook for the renderer and hook-list callbacks.
        /// </summary>
        private delegate void HdrlsAreaLightChangeDelegate();

        #endregion Local Members
    }
}
