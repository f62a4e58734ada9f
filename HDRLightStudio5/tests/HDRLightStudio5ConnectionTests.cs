/*
 * Checks each message the connection sends and each notification it raises against the state text
 * the editor library reports through EditorUser.State. xUnit makes a new instance per test, so the
 * constructor starts the editor and Dispose exits it around every test. Because the connection's
 * events and the editor's state are static and shared, every handler is removed in a finally block
 * and tests are not run in parallel. Notifications raised through EditorUser.Notify arrive before
 * Notify returns, so counts and lists are asserted right after each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HDRLightStudio5;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HDRLightStudio5.Tests
{
    /// <summary>
    /// Drives the editor's stand-in through HDRLightStudio5Connection as the 3ds Max plug-in does:
    /// each test starts the editor with the plug-in's version, host and build, and exits it after.
    /// </summary>
    public class HDRLightStudio5ConnectionTests : IDisposable
    {
        const eDllReturn OK = eDllReturn.HDRLS_OK;

        public HDRLightStudio5ConnectionTests()
        {
            // 4 + 8 + 2 + 1 is 15, the version the next test finds in the state.
            Assert.Equal(OK, HDRLightStudio5Connection.MessageINIT_EX(4 + 8 + 2 + 1, "3dsMax2017", "2016.1208"));
        }

        public void Dispose()
        {
            HDRLightStudio5Connection.MessageEXIT();
        }

        [Fact]
        public void StartHandsTheEditorTheVersionHostAndBuild()
        {
            // Starting does not show the editor: shown stays 0 until MessageSHOW.
            Assert.Contains("started=1 shown=0 version=15", EditorUser.State);
            Assert.Contains("host=3dsMax2017 build=2016.1208", EditorUser.State);
        }

        /// <summary>
        /// Counts hide/close notifications raised while action runs; the handler is detached in
        /// finally so a failed assertion inside action cannot leave it attached for later tests.
        /// </summary>
        static int HideClosesDuring(Action action)
        {
            int nHideCloses = 0;
            NotifFunc_HideClose fHideClose = () => { ++nHideCloses; return OK; };
            HDRLightStudio5Connection.NotifFunc_HideClose += fHideClose;
            try
            {
                action();
            }
            finally
            {
                HDRLightStudio5Connection.NotifFunc_HideClose -= fHideClose;
            }
            return nHideCloses;
        }

        [Fact]
        public void ShowAndHideTheEditor_HideReportsHideClose()
        {
            // Showing raises no hide/close, so the count is 0, while hiding raises exactly one.
            Assert.Equal(0, HideClosesDuring(() => Assert.Equal(OK, HDRLightStudio5Connection.MessageSHOW())));
            Assert.Contains("shown=1", EditorUser.State);

            Assert.Equal(1, HideClosesDuring(() => Assert.Equal(OK, HDRLightStudio5Connection.MessageHIDE())));
            Assert.Contains("started=1 shown=0", EditorUser.State);
        }

        [Fact]
        public void ExitClosesTheEditor_AndReportsHideClose()
        {
            // Exit raises hide/close as well; Dispose then sends exit again after this test.
            Assert.Equal(1, HideClosesDuring(() => Assert.Equal(OK, HDRLightStudio5Connection.MessageEXIT())));
            Assert.Contains("started=0", EditorUser.State);
        }

        [Fact]
        public void SettingsAndHostRendererReachTheEditor()
        {
            const string strSettings = "<?xml version=\"1.0\"?><HDRLSSettings><HDRLSSetting>supports_arealights,true</HDRLSSetting></HDRLSSettings>";
            Assert.Equal(OK, HDRLightStudio5Connection.MessageSET_SETTINGS(strSettings));
            Assert.Equal(OK, HDRLightStudio5Connection.MessageSET_HOSTRENDERER("3dsmax", "vray"));

            // Settings and the host/renderer pair appear in that order, in one stretch of the
            // state text.
            Assert.Contains("settings=" + strSettings + " hostid=3dsmax rendererid=vray", EditorUser.State);
        }

        [Fact]
        public void LoadedProjectReportsLoadComplete_AndSavesBackAsLoaded()
        {
            const string strProject = "<HDRLSProject><Light name=\"Key\"/></HDRLSProject>";
            int nLoadCompletes = 0;
            NotifFunc_LoadComplete fLoadComplete = () => { ++nLoadCompletes; return OK; };
            HDRLightStudio5Connection.NotifFunc_LoadComplete += fLoadComplete;
            try
            {
                Assert.Equal(OK, HDRLightStudio5Connection.MessageLOAD_PROJECT(strProject));
                // Load complete is raised before MessageLOAD_PROJECT returns, so the count is
                // already 1 here.
                Assert.Equal(1, nLoadCompletes);
            }
            finally
            {
                HDRLightStudio5Connection.NotifFunc_LoadComplete -= fLoadComplete;
            }

            string strSaved;
            // Saving returns the text exactly as it was loaded.
            Assert.Equal(OK, HDRLightStudio5Connection.MessageSAVE_PROJECT(out strSaved));
            Assert.Equal(strProject, strSaved);
            // The text the editor handed out was given back.
            Assert.Contains("handedout=0", EditorUser.State);
        }

        [Fact]
        public void SceneFileAndCameraReachTheEditor_AndAnEmptySceneClearsThem()
        {
            // GetTempFileName creates an empty file, so this path exists; a missing path answers
            // HDRLS_FILE_NOT_FOUND, as the last test shows.
            string strScene = Path.GetTempFileName();
            try
            {
                Assert.Equal(OK, HDRLightStudio5Connection.MessageLOAD_SCENE(strScene, true));
                Assert.Equal(OK, HDRLightStudio5Connection.MessageSELECT_SCENE_FILE_CAMERA("Camera001"));
                Assert.Contains("scene=" + strScene + " camera=Camera001", EditorUser.State);

                // An empty scene path clears both the scene and the selected camera, so the state
                // ends in two empty values.
                Assert.Equal(OK, HDRLightStudio5Connection.MessageLOAD_SCENE("", true));
                Assert.EndsWith("scene= camera=", EditorUser.State);
            }
            finally
            {
                File.Delete(strScene);
            }
        }

        [Fact]
        public void ProxyFormatReachesTheEditor()
        {
            Assert.Equal(OK, HDRLightStudio5Connection.MessageSET_PROXY_FORMAT(eProxyFormat.HDRLS_PF_HDR));
            Assert.Contains("proxy=1", EditorUser.State);
        }

        [Fact]
        public void LightPaintReachesTheEditorIntact()
        {
            CHDRLSLightPaint lightPaint = new CHDRLSLightPaint();
            lightPaint.eLPOperation = eHDRLSLightPaintOperation.HDRLS_LPO_RIM;
            lightPaint.UVPos.X = 0.25f;
            lightPaint.UVPos.Y = 0.5f;
            lightPaint.WorldPos.X = 1; lightPaint.WorldPos.Y = 2; lightPaint.WorldPos.Z = 3;
            lightPaint.CameraPos.X = -4; lightPaint.CameraPos.Y = -5; lightPaint.CameraPos.Z = 6;

            // Every field must arrive: RIM is reported as 2, and the negative camera coordinates
            // keep their sign.
            Assert.Equal(OK, HDRLightStudio5Connection.MessageLIGHTPAINT(lightPaint));
            Assert.EndsWith("lightpaint=2 uv=0.25,0.5 world=1,2,3 camera=-4,-5,6", EditorUser.State);
        }

        [Fact]
        public void LightNotificationsArriveAsEventsWithTheirPayload_AndAnswerWhatTheHandlerAnswers()
        {
            CHDRLSLightCreated created = new CHDRLSLightCreated();
            created.ID = 7;
            created.Transform.WorldPos.X = 1; created.Transform.WorldPos.Y = 2; created.Transform.WorldPos.Z = 3;
            created.Transform.Size.X = 4; created.Transform.Size.Y = 5;
            created.Transform.Rotation.X = 6; created.Transform.Rotation.Y = 7; created.Transform.Rotation.Z = 8;
            created.Parameters.Active = true;
            created.Parameters.VisibleToCamera = false;
            created.Parameters.eLightFalloff = eHDRLSLightFalloff.HDRLS_LF_QUADRATIC;
            created.Parameters.Name = "Key Light";
            // Transformed and properties reuse created's sub-structs, so the same values are
            // checked in every payload type.
            CHDRLSLightTransformed transformed = new CHDRLSLightTransformed { ID = 8, Transform = created.Transform };
            CHDRLSLightProperties properties = new CHDRLSLightProperties { ID = 9, Parameters = created.Parameters };
            CHDRLSLightDeleted deleted = new CHDRLSLightDeleted { ID = 10 };

            var received = new List<object>();
            // Answers HDRLS_FAILED so the test can see a handler's answer travel back as the
            // result of the editor's Notify.
            NotifFunc_Light_Created fCreated = light => { received.Add(light); return eDllReturn.HDRLS_FAILED; };
            NotifFunc_Light_Transformed fTransformed = light => { received.Add(light); return OK; };
            NotifFunc_Light_Properties fProperties = light => { received.Add(light); return OK; };
            NotifFunc_Light_Deleted fDeleted = light => { received.Add(light); return OK; };
            HDRLightStudio5Connection.NotifFunc_Light_Created += fCreated;
            HDRLightStudio5Connection.NotifFunc_Light_Transformed += fTransformed;
            HDRLightStudio5Connection.NotifFunc_Light_Properties += fProperties;
            HDRLightStudio5Connection.NotifFunc_Light_Deleted += fDeleted;
            try
            {
                Assert.Equal(eDllReturn.HDRLS_FAILED, EditorUser.Notify(eDllMsg.HDRLS_NOTIF_LIGHT_CREATED, created));
                Assert.Equal(OK, EditorUser.Notify(eDllMsg.HDRLS_NOTIF_LIGHT_TRANSFORMED, transformed));
                Assert.Equal(OK, EditorUser.Notify(eDllMsg.HDRLS_NOTIF_LIGHT_PROPERTIES, properties));
                Assert.Equal(OK, EditorUser.Notify(eDllMsg.HDRLS_NOTIF_LIGHT_DELETED, deleted));
            }
            finally
            {
                HDRLightStudio5Connection.NotifFunc_Light_Created -= fCreated;
                HDRLightStudio5Connection.NotifFunc_Light_Transformed -= fTransformed;
                HDRLightStudio5Connection.NotifFunc_Light_Properties -= fProperties;
                HDRLightStudio5Connection.NotifFunc_Light_Deleted -= fDeleted;
            }
            // Compared in order and by value: each received struct is a copy rebuilt from native
            // memory, so equality shows that every field, the name string included, survived the
            // round trip.
            Assert.Equal(new object[] { created, transformed, properties, deleted }, received);

            // With no handler left the editor is answered as handled.
            Assert.Equal(OK, EditorUser.Notify(eDllMsg.HDRLS_NOTIF_LIGHT_CREATED, created));
        }

        [Fact]
        public void LightImageFilesArriveAsEvents()
        {
            CHDRLSLightUpdateFiles files = new CHDRLSLightUpdateFiles();
            files.ID = 3;
            files.eLightImageDataFormat = eHDRLSLightImageDataFormat.HDRLS_LIDF_RGB_AAA_PAIR;
            files.Filename1 = "/tmp/light3.rgb.tiff";
            files.Filename2 = "/tmp/light3.a.tiff";

            var live = new List<CHDRLSLightUpdateFiles>();
            var production = new List<CHDRLSLightUpdateFiles>();
            NotifFunc_Light_LiveUpdate_File fLive = light => { live.Add(light); return OK; };
            NotifFunc_Light_ProductionRenderUpdate fProduction = light => { production.Add(light); return OK; };
            HDRLightStudio5Connection.NotifFunc_Light_LiveUpdateFile += fLive;
            HDRLightStudio5Connection.NotifFunc_Light_ProductionRenderUpdate += fProduction;
            try
            {
                Assert.Equal(OK, EditorUser.Notify(eDllMsg.HDRLS_NOTIF_LIGHT_LIVEUPDATE_FILE, files));
                // The live update reaches only the live event, although both events carry the same
                // CHDRLSLightUpdateFiles type.
                Assert.Equal(new[] { files }, live);
                Assert.Empty(production);

                Assert.Equal(OK, EditorUser.Notify(eDllMsg.HDRLS_NOTIF_LIGHT_PRODUCTION_RENDER_UPDATE, files));
                Assert.Equal(new[] { files }, production);
            }
            finally
            {
                HDRLightStudio5Connection.NotifFunc_Light_LiveUpdateFile -= fLive;
                HDRLightStudio5Connection.NotifFunc_Light_ProductionRenderUpdate -= fProduction;
            }
        }

        [Fact]
        public void EnvironmentMapFilesArriveAsEvents()
        {
            var envMaps = new List<string>();
            var liveFiles = new List<string>();
            NotifFunc_EnvmapUpdate fEnvMap = strFilename => { envMaps.Add(strFilename); return OK; };
            NotifFunc_LiveUpdateFile fLiveFile = strFilename => { liveFiles.Add(strFilename); return OK; };
            HDRLightStudio5Connection.NotifFunc_EnvmapUpdate += fEnvMap;
            HDRLightStudio5Connection.NotifFunc_LiveUpdateFile += fLiveFile;
            try
            {
                // These use the string overload of Notify; the connection turns the pointer back
                // into the same string.
                Assert.Equal(OK, EditorUser.Notify(eDllMsg.HDRLS_NOTIF_ENVMAP_UPDATE, "/tmp/env.exr"));
                Assert.Equal(OK, EditorUser.Notify(eDllMsg.HDRLS_NOTIF_LIVEUPDATE_FILE, "/tmp/live.hdr"));
            }
            finally
            {
                HDRLightStudio5Connection.NotifFunc_EnvmapUpdate -= fEnvMap;
                HDRLightStudio5Connection.NotifFunc_LiveUpdateFile -= fLiveFile;
            }
            Assert.Equal(new[] { "/tmp/env.exr" }, envMaps);
            Assert.Equal(new[] { "/tmp/live.hdr" }, liveFiles);
        }

        [Fact]
        public void MessagesBeforeStartAreNotInitialised()
        {
            // The constructor started the editor; exiting first makes the calls below run against
            // a stopped editor.
            HDRLightStudio5Connection.MessageEXIT();

            Assert.Equal(eDllReturn.HDRLS_NOT_INTIALISED, HDRLightStudio5Connection.MessageSHOW());
            Assert.Equal(eDllReturn.HDRLS_NOT_INTIALISED, HDRLightStudio5Connection.MessageLOAD_PROJECT("<HDRLSProject/>"));
            string strSaved;
            Assert.Equal(eDllReturn.HDRLS_NOT_INTIALISED, HDRLightStudio5Connection.MessageSAVE_PROJECT(out strSaved));
            // SAVE_PROJECT still assigns its out string, which is null here because no text came
            // back.
            Assert.Null(strSaved);
        }

        [Fact]
        public void StartWithANewerVersionThanTheEditorKnowsIsUnsupported()
        {
            HDRLightStudio5Connection.MessageEXIT();

            // One past HDRLS_LIVE_CURRENT_VERSION is refused, and the editor stays stopped.
            Assert.Equal(eDllReturn.HDRLS_UNSUPPORTED_VERSION,
                HDRLightStudio5Connection.MessageINIT_EX((int)eHdrlsVersions.HDRLS_LIVE_CURRENT_VERSION + 1, "3dsMax2017", "2016.1208"));
            Assert.Contains("started=0", EditorUser.State);
        }

        [Fact]
        public void LoadingAMissingSceneFileIsFileNotFound()
        {
            // A fresh Guid file name gives a path in the temp folder that does not exist.
            string strMissing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fbx");

            Assert.Equal(eDllReturn.HDRLS_FILE_NOT_FOUND, HDRLightStudio5Connection.MessageLOAD_SCENE(strMissing, true));
        }
    }
}
