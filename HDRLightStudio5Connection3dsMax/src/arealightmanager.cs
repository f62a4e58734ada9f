/*
 * Keeps the list of area lights currently mirrored in the scene and routes each incoming light
 * message to the matching light by ID. While a project loads, SetLoadingProject collects tagged
 * nodes from the given candidates as orphans and empties the active list. LightCreated then lets a
 * new light adopt the orphan with the same ID, and SetLoadingProjectComplete deletes the nodes of
 * orphans that were not adopted. Outside loading, a creation message for a known ID only refreshes
 * the existing light.
 */
using System;
using System.Collections.Generic;
using Autodesk.Max;

using HDRLightStudio5;

namespace HDRLightStudio5Connection3dsMax
{
    public sealed class AreaLightManager
    {
        /// <summary>
        /// True between SetLoadingProject and SetLoadingProjectComplete; only during that span does
        /// LightCreated look at orphans.
        /// </summary>
        private bool m_bLoadingProject;
        private List<CAreaLightBase> m_vecAreaLights;

        public bool IsLoadingProject
        {
            get { return m_bLoadingProject; }
        }

        private List<CAreaLightOrphan> m_vecOrphanLights;

        internal HDRLightStudioConnection3dsMaxPlugin Hdrls3dsMaxPlugin { get; set; }

        public AreaLightManager(HDRLightStudioConnection3dsMaxPlugin cHDRLSPlugin)
        {
            Hdrls3dsMaxPlugin       = cHDRLSPlugin;
            m_vecAreaLights         = new List<CAreaLightBase>();
            m_bLoadingProject       = false;
            m_vecOrphanLights       = new List<CAreaLightOrphan>();
        }

        /// <summary>
        /// Uses the light-to-uint == operator and returns the first match or null.
        /// </summary>
        internal CAreaLightBase FindLight( uint nLightID )
        {
            return m_vecAreaLights.Find( delegate( CAreaLightBase light ) {
                return ( light == nLightID ); 
            } ); 
        }

        internal CAreaLightOrphan FindOrphanLight( uint nLightID )
        {
            return m_vecOrphanLights.Find( delegate( CAreaLightOrphan light ) {
                return ( light == nLightID );
            } );
        }

        /// <summary>
        /// Orphans are gathered before the active list is cleared. Clearing only drops the entries;
        /// no node is deleted here.
        /// </summary>
        public void SetLoadingProject( ref List<IINode> vecPotentialAreaLights )
        {
            m_bLoadingProject = true;
            FindOrphanLights( ref vecPotentialAreaLights );
            m_vecAreaLights.Clear();
        }

        /// <summary>
        /// Any orphan still listed at this point was not reused, and its node is removed from the
        /// scene.
        /// </summary>
        public void SetLoadingProjectComplete()
        {
            m_bLoadingProject = false;
            DeleteOrphanLights();
        }

        void FindOrphanLights( ref List<IINode> vecPotentialLights )
        {
            m_vecOrphanLights.Clear();

            foreach( IINode lightNode in vecPotentialLights )
            {
                // A node must carry both the ID property and the baked property written by
                // SetupTags. The ID is stored as an int and cast back, so a stored -1 reads as
                // 4294967295.
                if ( !Hdrls3dsMaxPlugin.UserPropExists( lightNode, ref CAreaLightBase.IDPropName ) )
                    continue;
                else if ( !Hdrls3dsMaxPlugin.UserPropExists( lightNode, ref CAreaLightBase.BakedPropName ) )
                    continue;

                uint ID = (uint) Hdrls3dsMaxPlugin.GetUserPropInt( lightNode, ref CAreaLightBase.IDPropName );
                m_vecOrphanLights.Add( new CAreaLightOrphan( Hdrls3dsMaxPlugin, ID, lightNode ) );
            }
        }

        void DeleteOrphanLights()
        {
            foreach (CAreaLightOrphan cAreaLightOrphan in m_vecOrphanLights)
            {
                cAreaLightOrphan.Delete();
            }
            m_vecOrphanLights.Clear();
        }

        public void DeleteAllAreaLights()
        {
            foreach (CAreaLightBase cAreaLight in m_vecAreaLights)
            {
                cAreaLight.Delete();
            }
            m_vecAreaLights.Clear();
        }

        /// <summary>
        /// Appends the other manager's lights without clearing either list, so the same objects are
        /// then held by both managers.
        /// </summary>
        public void TransferAreaLights( AreaLightManager cOtherAreaLightManager )
        {
            foreach (CAreaLightBase cAreaLight in cOtherAreaLightManager.m_vecAreaLights)
            {
                m_vecAreaLights.Add( cAreaLight );
            }
        }

        /// <summary>
        /// Three paths. During loading, an orphan with the same ID is reused and the light moves
        /// into the active list. Otherwise a light already known by that ID is refreshed and the
        /// passed object is not stored. Otherwise the passed light creates its own node and is
        /// added. The passed object is only added when its own create or reuse succeeds.
        /// </summary>
        public bool LightCreated(CHDRLSLightCreated cLightCreated, CAreaLightBase cAreaLightBase)
        {
            CAreaLightOrphan cOrphanLight;
            if (IsLoadingProject)
            {
                cOrphanLight = FindOrphanLight(cLightCreated.ID);
                if (cOrphanLight != null)
                {
                    if (!cAreaLightBase.ReuseOrphanLight(cLightCreated, cOrphanLight))
                        return false;

                    m_vecOrphanLights.Remove(cOrphanLight);
                    m_vecAreaLights.Add(cAreaLightBase);
                    return true;
                }
            }
 
            CAreaLightBase cFoundLight = FindLight(cLightCreated.ID);
            if (cFoundLight != null)
            {
                cAreaLightBase = cFoundLight;
                cAreaLightBase.UpdateFromCreated(cLightCreated);
                return true;
            }

            if (!cAreaLightBase.Created(cLightCreated))
                return false;

            m_vecAreaLights.Add(cAreaLightBase);
            return true;
        }

        public bool LightDeleted(CHDRLSLightDeleted cLightDeleted)
        {
            return DeleteLight( cLightDeleted.ID );
        }

        /// <summary>
        /// The light leaves the list before its node is deleted, so it is gone from the list even
        /// when Delete returns false.
        /// </summary>
        bool DeleteLight( uint nLightID )
        {
            CAreaLightBase cFoundLight = FindLight(nLightID);
            if (cFoundLight == null)
                return false;

            m_vecAreaLights.Remove(cFoundLight);

            return cFoundLight.Delete();
        }

        /// <summary>
        /// Transform, property and file messages for an unknown ID return false without effect.
        /// </summary>
        public bool LightTransformed(CHDRLSLightTransformed cLightTransformed)
        {
            CAreaLightBase cFoundLight = FindLight(cLightTransformed.ID);
            if (cFoundLight == null)
                return false;

            return cFoundLight.TransformUpdate(cLightTransformed);
        }

        public bool LightProperties( CHDRLSLightProperties cLightProperties)
        {
            CAreaLightBase cFoundLight = FindLight(cLightProperties.ID);
            if (cFoundLight == null)
                return false;

            return cFoundLight.PropertyUpdate(cLightProperties);
        }

        public bool LightUpdateFile( CHDRLSLightUpdateFiles cLightUpdateFile )
        {
            CAreaLightBase cFoundLight = FindLight(cLightUpdateFile.ID);
            if (cFoundLight == null)
                return false;

            return cFoundLight.FileUpdate(cLightUpdateFile);
        }

        public bool AreaLightUnsupportedFeatures()
        {
            foreach (CAreaLightBase cLightBase in m_vecAreaLights)
            {
                if (cLightBase.UnsupportedFeatures())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each light with unsupported features adds "nodeName: details\n", and because the details
        /// already end with a newline each entry ends with a blank line, e.g. "Light01: Camera
        /// visibility not supported. \n\n".
        /// </summary>
        public string GetAreaLightUnsupportedFeaturesDetails()
        {
            string str = "";
            foreach (CAreaLightBase cLightBase in m_vecAreaLights)
            {
                if (cLightBase.UnsupportedFeatures())
                {
                    string strDetail = cLightBase.GetUnsupportedFeaturesDetails();
                    str += String.Format("{0}: {1}\n", cLightBase.SceneNodeName, strDetail);
                }
            }
            return str;
        }
    }
}
