/*
 * Checks how CHdrlsSceneData stores one project text per environment hook, how it keeps UI
 * settings, and how it survives an XML round trip. Each Hook returns its given string for both
 * UniqueIdentifier and GetGuiDisplayName, so tests can make distinct or matching hooks without a
 * scene. The round-trip test writes the data with XmlSerializer, using the writer settings and the
 * newline stripping set out in its own comments, then reads it back and checks what survives.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using HDRLightStudio5Connection3dsMax;
using Xunit;

namespace HDRLightStudio5Connection3dsMax.Tests
{
    public class SceneDataTests
    {
        /// <summary>
        /// Passes null to the base constructor and reports a valid texture, so only the string
        /// identity matters in these tests.
        /// </summary>
        class Hook : CEnvHookBase
        {
            readonly string m_strId;
            public Hook(string strId) : base(null) { m_strId = strId; }
            public override string UniqueIdentifier() { return m_strId; }
            public override string GetGuiDisplayName() { return m_strId; }
            public override bool HasValidTextureBound(ref string strError) { return true; }
        }

        [Fact]
        public void KeepsOneDesignPerHook_UpdatedInPlaceWhenSavedAgain()
        {
            CHdrlsSceneData data = new CHdrlsSceneData();
            Assert.True(data.AddProjectDataFromHook(new Hook("1234"), "<Dome/>"));
            Assert.True(data.AddProjectDataFromHook(new Hook("SceneEnvironment"), "<Env/>"));
            // A second save for id 1234 replaces the first design rather than adding another, so
            // the count stays 2.
            Assert.True(data.AddProjectDataFromHook(new Hook("1234"), "<Dome2/>"));

            Assert.Equal(2, data.ProjectData.Count);
            Assert.Equal("<Dome2/>", data.GetProjectDataFromHook(new Hook("1234")));
            Assert.Equal("<Env/>", data.GetProjectDataFromHook(new Hook("SceneEnvironment")));
            // A hook without a design loads an empty project; no hook at all is told apart.
            Assert.Equal("", data.GetProjectDataFromHook(new Hook("5678")));
            // With a null hook, get answers null and add answers false without storing anything,
            // so the count is unchanged.
            Assert.Null(data.GetProjectDataFromHook(null));
            Assert.False(data.AddProjectDataFromHook(null, "<Lost/>"));
            Assert.Equal(2, data.ProjectData.Count);
        }

        [Fact]
        public void ResetDropsTheDesignsAndDialogLocation_ButKeepsTheLastSelectedHook()
        {
            CHdrlsSceneData data = new CHdrlsSceneData();
            data.AddProjectDataFromHook(new Hook("1234"), "<Dome/>");
            data.UiSettings.LastSelectedEnvHook = "1234";
            data.UiSettings.DialogLocation = new System.Drawing.Point(10, 20);

            // Reset clears the designs and sets the dialog location back to 0,0, yet the last
            // selected hook survives.
            data.Reset();

            Assert.Empty(data.ProjectData);
            Assert.Equal("", data.GetProjectDataFromHook(new Hook("1234")));
            Assert.Equal(new System.Drawing.Point(0, 0), data.UiSettings.DialogLocation);
            Assert.Equal("1234", data.UiSettings.LastSelectedEnvHook);
        }

        [Fact]
        public void RoundTripsThroughTheSceneRootProperty()
        {
            CHdrlsSceneData data = new CHdrlsSceneData();
            // The design contains CRLF pairs, which the line-joining step below removes, so it
            // reads back as one line.
            data.AddProjectDataFromHook(new Hook("1234"), "<HDRLSProject>\r\n<Light name=\"Key\"/>\r\n</HDRLSProject>");
            // An empty design is still stored as an entry and reads back as empty.
            data.AddProjectDataFromHook(new Hook("SceneEnvironment"), "");
            data.UiSettings.LastSelectedEnvHook = "SceneEnvironment";
            data.UiSettings.DialogLocation = new System.Drawing.Point(30, 40);

            // Written as WriteProjectDataToMax writes it: ASCII, unindented, one line.
            XmlSerializer cSerializer = new XmlSerializer(typeof(CHdrlsSceneData));
            XmlWriterSettings cWriterSettings = new XmlWriterSettings();
            cWriterSettings.Encoding = new System.Text.ASCIIEncoding();
            cWriterSettings.Indent = false;
            cWriterSettings.OmitXmlDeclaration = false;
            string strData;
            using (StringWriter cStringWriter = new StringWriter())
            {
                using (XmlWriter cXmlWriter = XmlWriter.Create(cStringWriter, cWriterSettings))
                    cSerializer.Serialize(cXmlWriter, data);
                // Both newline characters are stripped so the stored text is a single line; the
                // project above becomes <HDRLSProject><Light name="Key"/></HDRLSProject>.
                strData = cStringWriter.ToString().Replace("\n", "").Replace("\r", "");
            }

            // Read back as InitialiseProjectDataFromMax reads it.
            CHdrlsSceneData read;
            using (StringReader cStringReader = new StringReader(strData))
            using (XmlReader cXmlReader = XmlReader.Create(cStringReader, new XmlReaderSettings()))
                read = (CHdrlsSceneData)cSerializer.Deserialize(cXmlReader);

            // Both entries, the selected hook and the dialog location all come back from the
            // single-line text.
            Assert.Equal(2, read.ProjectData.Count);
            Assert.Equal("<HDRLSProject><Light name=\"Key\"/></HDRLSProject>", read.GetProjectDataFromHook(new Hook("1234")));
            Assert.Equal("", read.GetProjectDataFromHook(new Hook("SceneEnvironment")));
            Assert.Equal("SceneEnvironment", read.UiSettings.LastSelectedEnvHook);
            Assert.Equal(new System.Drawing.Point(30, 40), read.UiSettings.DialogLocation);
        }
    }
}
