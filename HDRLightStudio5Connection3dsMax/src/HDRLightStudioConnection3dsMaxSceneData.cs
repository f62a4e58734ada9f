/*
 * Holds the HDR Light Studio data saved with a 3ds Max scene: one project XML string per
 * environment hook, keyed by the hook's UniqueIdentifier, plus dialog UI settings. Callers store
 * and fetch by hook through AddProjectDataFromHook and GetProjectDataFromHook. Both go through a
 * lookup that returns the first entry whose identifier matches. The types carry XmlSerializer
 * attributes and parameterless constructors so the whole graph can be read and written as XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Max;
using System.Xml.Serialization;
using System.Drawing;

namespace HDRLightStudio5Connection3dsMax
{
    [XmlRoot("3dsMaxHdrlsSceneData")]
    public class CHdrlsSceneData
    {
        /// <summary>
        /// Null when the object is built by the parameterless constructor.
        /// </summary>
        [XmlIgnore]
        private HDRLightStudioConnection3dsMaxPlugin m_iMaxPlugin;
        [XmlElement("EnvHookHdrlsProjectData")]
        private List<CHdrlsProjectData> m_ProjectData;
        [XmlElement("UiData")]
        private CUiSettings m_UiSettings;
        [XmlIgnore]
        private static string sHdrlsGlobalDataId = "HDRLS_GLOBAL";

        /// <summary>
        /// Parameterless constructor for XmlSerializer; it starts with an empty project list and
        /// zeroed UI settings, with no plugin attached.
        /// </summary>
        public CHdrlsSceneData()
        {
            m_ProjectData = new List<CHdrlsProjectData>();

            m_UiSettings = new CUiSettings();
        }
        public CHdrlsSceneData(HDRLightStudioConnection3dsMaxPlugin iMaxPlugin)
        {
            m_iMaxPlugin = iMaxPlugin;
            m_ProjectData = new List<CHdrlsProjectData>();

            m_UiSettings = new CUiSettings();
        }
        public List<CHdrlsProjectData> ProjectData
        {
            get { return m_ProjectData; }
            set { m_ProjectData = value; }
        }
        public CUiSettings UiSettings
        {
            get { return m_UiSettings; }
            set { m_UiSettings = value; }
        }
        private HDRLightStudioConnection3dsMaxPlugin MaxPlugin { get { return m_iMaxPlugin; } }
        public static string HdrlsGlobalDataId { get { return sHdrlsGlobalDataId; } }

        /// <summary>
        /// Empties the project list and zeroes the dialog location; the plugin reference is kept.
        /// </summary>
        public void Reset()
        {
            m_ProjectData.Clear();
            m_UiSettings.Reset();
        }
        /// <summary>
        /// Returns false only for a null hook. An existing entry with the same identifier is
        /// overwritten in place; otherwise a new one is appended, so repeated calls for one hook
        /// keep a single entry.
        /// </summary>
        public bool AddProjectDataFromHook( CEnvHookBase hook, String strHdrlsXmlData )
        {
            if (hook == null)
            {
                return false;
            }

            string strNodeId = hook.UniqueIdentifier();
            CHdrlsProjectData projData = GetProjectDataForNode(strNodeId);
            if (projData == null)
            {
                // node does not exist in supporting data script value - add it.
                ProjectData.Add(new CHdrlsProjectData(strNodeId, strHdrlsXmlData));
            }
            else
            {
                // node exists in supporting data script value - update it.
                projData.ProjectData = strHdrlsXmlData;
            }

            return true;
        }
        /// <summary>
        /// Distinguishes two misses: a null hook gives null, while a hook with no saved entry, or
        /// one saved with null data, gives an empty string.
        /// </summary>
        public string GetProjectDataFromHook( CEnvHookBase hook )
        {
            if (hook == null)
            {
                return null;
            }

            string strHdrlsXmlData = GetProjectXmlForNode(hook.UniqueIdentifier());

            if (strHdrlsXmlData == null)
            {
                strHdrlsXmlData = "";
            }

            return strHdrlsXmlData;
        }

        /// <summary>
        /// Linear scan that returns the first entry whose NodeIdentifier equals strNodeId exactly,
        /// using case-sensitive ordinal string equality. The LINQ query is lazy, so the loop stops
        /// at the first match.
        /// </summary>
        private CHdrlsProjectData GetProjectDataForNode(string strNodeId)
        {
            if (ProjectData == null)
            {
                return null;
            }

            IEnumerable<CHdrlsProjectData> nodeProjectData
                = from data in ProjectData
                  where data.NodeIdentifier == strNodeId
                  select data;

            foreach (CHdrlsProjectData data in nodeProjectData)
            {
                return data;
            }

            return null;
        }
        private String GetProjectXmlForNode(String strNodeId)
        {
            CHdrlsProjectData data = GetProjectDataForNode(strNodeId);
            if (data == null)
            {
                return null;
            }

            return data.ProjectData;
        }
    }

    public class CUiSettings
    {
        [XmlElement("Location")]
        private Point dialogLocation;
        [XmlElement("LastSelectedEnvHook")]
        private string strLastSelectedEnvHook;

        public CUiSettings()
        {
            Reset();
        }
        /// <summary>
        /// Only the dialog location is reset to (0, 0); LastSelectedEnvHook keeps its value.
        /// </summary>
        public void Reset()
        {
            dialogLocation.X = 0;
            dialogLocation.Y = 0;
        }
        public Point DialogLocation
        {
            get { return dialogLocation; }
            set { dialogLocation = value; }
        }
        public string LastSelectedEnvHook
        {
            get { return strLastSelectedEnvHook; }
            set { strLastSelectedEnvHook = value; }
        }
    }

    /// <summary>
    /// One saved record: the hook identifier and the raw HDR Light Studio project XML, held as an
    /// opaque string.
    /// </summary>
    public class CHdrlsProjectData
    {
        [XmlElement("Identifier")]
        private string strIdentifier;
        [XmlElement("HdrlsProjectData")]
        private string strProjectData;

        /// <summary>
        /// Lets XmlSerializer create instances while reading.
        /// </summary>
        public CHdrlsProjectData() { }
        public CHdrlsProjectData(string strNodeIdentifier, string strData)
        {
            NodeIdentifier = strNodeIdentifier;
            ProjectData = strData;
        }

        public string NodeIdentifier
        {
            get { return strIdentifier; }
            set { strIdentifier = value; }
        }
        public string ProjectData
        {
            get { return strProjectData; }
            set { strProjectData = value; }
        }
    }
}
