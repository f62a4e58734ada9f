/*
 * Implements LightPaint inside 3ds Max: a viewport click becomes a world ray that is hit-tested
 * against every scene node, and the result is converted to a direction, UV position and positions
 * that are sent to HDR Light Studio. The constructor subscribes to the click event of the command
 * mode's mouse handler and to the mode's enter and exit events, and Shutdown removes the same
 * subscriptions. LightPaintState, set from outside, selects how the direction is formed: the ray
 * itself for Rim, the surface normal for Illumination, or the mirrored ray for Reflection. Clicks
 * are ignored while the state is Off, and leaving the mode resets it to Off and notifies the live
 * dialog.
 */
using System;
using System.Collections.Generic;
using Autodesk.Max;
using System.Windows;

namespace HDRLightStudio5Connection3dsMax
{
  public class LightPaint
  {
    #region Object Management

    public LightPaint( HDRLightStudioConnection3dsMaxPlugin maxPlugin )
    {
      this.m_3DSMaxPlugin = maxPlugin;
      // Subscriptions are made only when the plugin and its command mode exist. The mouse-handler
      // subscription also goes through MouseHandler, which the command mode creates on first
      // access.
      if(( this.m_3DSMaxPlugin != null ) && ( ( this.m_3DSMaxPlugin.LightPaintCommandMode ) != null ) )
			{
        if( this.m_3DSMaxPlugin.LightPaintCommandMode.MouseHandler != null)
				{
          this.m_3DSMaxPlugin.LightPaintCommandMode.MouseHandler.LightPaintEvent += new LightPaintMouseHandler.LightPaintMouseClickEventHandler( this.MouseEventFired );
				}

        this.m_3DSMaxPlugin.LightPaintCommandMode.LightPaintEnterEvent += new LightPaintCommandMode.LightPaintModeEnteredEventHandler( this.LightPaintModeEnteredEventFired );
        this.m_3DSMaxPlugin.LightPaintCommandMode.LightPaintExitEvent += new LightPaintCommandMode.LightPaintModeExitedEventHandler( this.LightPaintModeExitedEventFired );
			}
    }

    ~LightPaint()
    {
    }

    public void Shutdown()
    {
      if( ( this.m_3DSMaxPlugin != null ) && ( ( this.m_3DSMaxPlugin.LightPaintCommandMode ) != null ) )
			{
				if( this.m_3DSMaxPlugin.LightPaintCommandMode.MouseHandler != null)
				{
          // A new delegate over the same target and method compares equal to the one that was
          // added, so these -= lines remove the constructor's subscriptions.
          this.m_3DSMaxPlugin.LightPaintCommandMode.MouseHandler.LightPaintEvent -= new LightPaintMouseHandler.LightPaintMouseClickEventHandler( this.MouseEventFired );
				}

        this.m_3DSMaxPlugin.LightPaintCommandMode.LightPaintEnterEvent -= new LightPaintCommandMode.LightPaintModeEnteredEventHandler( this.LightPaintModeEnteredEventFired );
        this.m_3DSMaxPlugin.LightPaintCommandMode.LightPaintExitEvent -= new LightPaintCommandMode.LightPaintModeExitedEventHandler( this.LightPaintModeExitedEventFired );
			}
    }
    #endregion

    #region Class Properties
    public LightPaintState LightPaintState
    {
      get
      {
        return m_LightPaintState;
      }
      set
      {
        m_LightPaintState = value;
      }
    }
    #endregion

    #region Event Methods

    /// <summary>
    /// Per click: ignore the click when Off, and build a world ray from the viewport point. Rim
    /// then uses the ray alone; the other states find the nearest hit among all scene nodes and
    /// process that one. When nothing is hit, nothing is sent.
    /// </summary>
    public void MouseEventFired( IntPtr vpt, IIPoint2 p )
    {
      if( this.LightPaintState != LightPaintState.Off )
			{
        IGlobal iGlobalInstance = null;
        IInterface IMaxInterface = null;

        iGlobalInstance = GlobalInterface.Instance;
        if( iGlobalInstance == null )
				{
					return;
				}

        IMaxInterface = iGlobalInstance.COREInterface14;
        if( IMaxInterface == null )
				{
					return;
				}

        IViewExp iViewExp = this.m_3DSMaxPlugin.I3dsMaxInterface.GetViewExp( vpt );

        IRay iWorldRay = this.m_3DSMaxPlugin.I3dsMaxGlobal.Ray.Create();
        iViewExp.MapScreenToWorldRay( p.X, p.Y, iWorldRay );

        // Rim gets a default CollisionData whose WorldHitPosition is null, which makes
        // ProcessLightPaintInput send a zero world position.
        if( this.LightPaintState == LightPaintState.Rim ) // Rim does not care about collision
        {
          CollisionData tNull = new CollisionData();
          ProcessLightPaintInput( iWorldRay, tNull );
        }
        else
        {
          List<IINode> vecSceneObjects = GetSceneNodes();
          if( vecSceneObjects == null )
					{
						return;
					}

          if( vecSceneObjects.Count == 0 )
					{
						return;
					}

          List<CollisionData> vecCollisions = TestCollisions( iWorldRay, vecSceneObjects );
          if( vecCollisions != null )
					{
            if( vecCollisions.Count != 0 )
						{
              // -1 comes only from an empty list, which the Count check has already excluded.
              int iClosest = FindClosestCollision( vecCollisions );
              if( iClosest != -1)
							{
                CollisionData closestCollision = vecCollisions[iClosest];
                ProcessLightPaintInput( iWorldRay, closestCollision );
							}

              vecCollisions.Clear();
              vecCollisions = null;
						}
					}

          vecSceneObjects.Clear();
          vecSceneObjects = null;
				}

        iWorldRay = null;
        iViewExp = null;
			}
		}

    public void LightPaintModeEnteredEventFired()
    {
      if( this.m_3DSMaxPlugin != null)
			{
        IInterface iInterface = this.m_3DSMaxPlugin.I3dsMaxInterface;
			}
    }

    public void LightPaintModeExitedEventFired()
    {
      if( ( this.m_3DSMaxPlugin == null ) || ( this.m_3DSMaxPlugin.I3dsMaxInterface == null ) )
			{
				return;
			}

      IInterface i3dsMax = this.m_3DSMaxPlugin.I3dsMaxInterface;
      i3dsMax.PopPrompt();
      this.LightPaintState = LightPaintState.Off;
      this.m_3DSMaxPlugin.HdrlsLiveDlg.LightPaintExited();
    }
    #endregion

    #region Support Methods

    private List<IINode> GetSceneNodes()
    {
      if( ( this.m_3DSMaxPlugin == null ) || ( this.m_3DSMaxPlugin.I3dsMaxInterface == null) || ( this.m_3DSMaxPlugin.I3dsMaxInterface.RootNode == null ) )
			{
        // invalid node
        return null;
			}

      IINode iRootNode = this.m_3DSMaxPlugin.I3dsMaxInterface.RootNode;
      List<IINode> vecNodeChildren = new List<IINode>();
      // The list holds the root node itself, followed by its descendants in depth-first,
      // parent-before-child order.
      GetChildNodesRecurse( iRootNode, ref vecNodeChildren );
      return vecNodeChildren;
    }

    private void GetChildNodesRecurse(IINode node, ref List<IINode> vec )
    {
      if( node == null )
			{
        return;
			}
      vec.Add( node );

      for( int i = 0; i < node.NumChildren; i++ )
			{
        GetChildNodesRecurse( node.GetChildNode( i ), ref vec );
			}
    }


    /// <summary>
    /// Each node's object is evaluated at time 0 and tested with the world ray carried into that
    /// object's local space. Hits are recorded with their world position and normal; misses and
    /// nodes without an object are skipped.
    /// </summary>
    private List<CollisionData> TestCollisions( IRay iWorldRay, List<IINode> vecSceneObjects )
    {
      if( ( this.m_3DSMaxPlugin == null ) || ( this.m_3DSMaxPlugin.I3dsMaxGlobal == null ) )
			{
        return null;
			}

      List<CollisionData> vecCollisions = new List<CollisionData>();

      // go through each object in the scene
      for( int i = 0; i < vecSceneObjects.Count; i++)
			{
        IINode iCurrentNode = vecSceneObjects[i];
        if( iCurrentNode == null )
				{
          continue;
				}

        IObjectState iObjectState = iCurrentNode.EvalWorldState( 0, false );
        IObject iObject = iObjectState.Obj;
        if( iObject == null )
				{
          continue;
				}

        IPoint3 iWorldHitNormal = this.m_3DSMaxPlugin.I3dsMaxGlobal.Point3.Create();
        float fDistFromRayOrigin = 0f;
        IMatrix3 iObjectMatrix = iCurrentNode.GetObjTMAfterWSM( 0, null ); // transform local to world
        // The same object transform is fetched a second time so it can be inverted in place while
        // iObjectMatrix stays intact. iObjectMatrix is still needed to bring the hit point and
        // normal back to world space.
        IMatrix3 iInverseWorldMatrix = iCurrentNode.GetObjTMAfterWSM( 0, null ); // transform world to local
        iInverseWorldMatrix.Invert();
        IRay iLocalRay = this.m_3DSMaxPlugin.I3dsMaxGlobal.Ray.Create();

        // this will transform the world's ray position and direction vector into the local coordiante system for testing against the object
        IPoint3 vecLocalDir = iInverseWorldMatrix.VectorTransform( iWorldRay.Dir );
        IPoint3 vecLocalPos = iInverseWorldMatrix.PointTransform( iWorldRay.P );
        iLocalRay.Dir = vecLocalDir;
        iLocalRay.P = vecLocalPos;

        // intersect the object with the ray
        bool bHit = false;

        // GetTimeValue yields 0, matching the time used for EvalWorldState and GetObjTMAfterWSM
        // above.
        if( iObject.IntersectRay( GetTimeValue(), iLocalRay, ref fDistFromRayOrigin, iWorldHitNormal ) )
				{
          bHit = true;
				}

        // if we intersected, we need to cache the collision data
        if( bHit )
				{
          // compute the local position of the hit, then transform to world space
          float localPositionX = iLocalRay.P.X + iLocalRay.Dir.X * fDistFromRayOrigin;
          float localPositionY = iLocalRay.P.Y + iLocalRay.Dir.Y * fDistFromRayOrigin;
          float localPositionZ = iLocalRay.P.Z + iLocalRay.Dir.Z * fDistFromRayOrigin;

          IPoint3 vecLocalHitPos = this.m_3DSMaxPlugin.I3dsMaxGlobal.Point3.Create( localPositionX, localPositionY, localPositionZ );

          IPoint3 vecHitWorldPos = iObjectMatrix.PointTransform( vecLocalHitPos );

          // transform the normal to world space and normalize it
          IPoint3 vecWorldNormal = iObjectMatrix.VectorTransform( iWorldHitNormal );
          // VectorTransform drops translation but keeps any scale in the object transform, so the
          // length is reset to 1 here.
          vecWorldNormal = vecWorldNormal.Normalize; // since it's a dir

          // store the collision data in a vector
          CollisionData cData = new CollisionData( iObject, vecHitWorldPos, fDistFromRayOrigin, vecWorldNormal );

          // Distance is the IntersectRay parameter along the local-space ray, and it is the value
          // FindClosestCollision compares across objects.
          vecCollisions.Add( cData );
				}
			} // end for each object in scene

      return vecCollisions;
    }

    /// <summary>
    /// A linear scan keeps the smallest Distance. The strict &gt; keeps the earlier entry on ties,
    /// so distances [5, 2, 2] give index 1; an empty list gives -1.
    /// </summary>
    private int FindClosestCollision( List<CollisionData> collisions )
    {
      int iClosestIndex = -1;

      if( collisions.Count != 0 )
			{
        iClosestIndex = 0;
        for( int i = 1; i < collisions.Count; i++)
				{
          if( collisions[iClosestIndex].Distance > collisions[i].Distance)
					{
            iClosestIndex = i;
					}
				}
      return iClosestIndex;
			}

      return iClosestIndex;
    }

    private void ProcessLightPaintInput( IRay ray, CollisionData collision )
    {
      if( ( this.m_3DSMaxPlugin == null ) || ( this.m_3DSMaxPlugin.I3dsMaxGlobal == null ) )
			{
        return;
			}

      // calculate the vector theta & phi for the reflected ray direction
      IPoint3 vecPoint3 = null;

      // rim light is an edge case not affected by collision object
      if( this.LightPaintState == LightPaintState.Rim )
			{
        vecPoint3 = this.m_3DSMaxPlugin.I3dsMaxGlobal.Point3.Create( ray.Dir );
			}
      else if( this.LightPaintState == LightPaintState.Illumination )
			{
        vecPoint3 = this.m_3DSMaxPlugin.I3dsMaxGlobal.Point3.Create( collision.WorldNormal );
			}
      else if( this.LightPaintState == LightPaintState.Reflection )
			{
        // The ray is flipped to point back toward the camera before ReflectRay. ReflectRay negates
        // its own result, so the net direction is the incoming ray mirrored about the surface
        // normal.
        IPoint3 iInvWorldDir = this.m_3DSMaxPlugin.I3dsMaxGlobal.Point3.Create( ray.Dir );
        iInvWorldDir = this.m_3DSMaxPlugin.I3dsMaxGlobal.Point3.Create( iInvWorldDir.X * -1f, iInvWorldDir.Y * -1f, iInvWorldDir.Z * -1f );
        IPoint3 vecWorldNormal = this.m_3DSMaxPlugin.I3dsMaxGlobal.Point3.Create( collision.WorldNormal );

        vecPoint3 = ReflectRay( iInvWorldDir, vecWorldNormal );
			}

      // calculate theta/phi
      if( vecPoint3 == null )
			{
        return;
			}

      // Converts the unit direction to spherical angles, with phi measured from +Z and theta as
      // the azimuth. Example (0, 0, 1): phi = acos(1) = 0, sinTheta is 0 so theta = asin(0 / 1) =
      // 0, neither quadrant test matches, and theta becomes pi/2.
      double phi = Math.Acos( ClampValue( vecPoint3.Z ) );
      double sinTheta = Math.Sin( phi );
      double theta = 0.0;
      double pi = Math.PI;

      // When sinTheta is 0 (direction along +Z or -Z), the division of X by it is avoided and asin
      // of Y / cos(phi) is used instead.
      if( sinTheta != 0.0 )
        theta = Math.Acos( ClampValue( vecPoint3.X / sinTheta ) );
			else
        theta = Math.Asin( ClampValue( vecPoint3.Y / Math.Cos( phi ) ) );

      // A quadrant fix-up of the acos result so that theta can cover the full circle; the wrap
      // below keeps it within 0 to 2 pi.
      if( ( vecPoint3.X >= 0.0 ) && ( vecPoint3.Y < 0.0 ) )
        theta = pi / 2.0 - theta;
      else if( ( vecPoint3.X < 0.0 ) && ( vecPoint3.Y <= 0.0 ) )
        theta = pi - theta + 3.0 * pi / 2.0;
			else
        theta = pi / 2.0 + theta;

      if( theta < 0.0 )
        theta += 2.0f * pi;
      else if( theta > 2.0f * pi )
        theta -= 2.0f * pi;
      // end convert to theta/phi

      float fU = (float) ( 1.0 - ( theta / ( 2.0 * pi ) ) );
      // fU is flipped twice, so its net value is theta / (2 pi). The (0, 0, 1) example gives UV
      // (0.25, 0). For (0, -1, 0): phi = pi/2, acos(0) = pi/2, and the first quadrant case gives
      // theta = 0, so UV (0, 0.5).
      float fV = (float) ( phi / pi );
      fU = 1.0f - fU;

      HDRLightStudio5.CHDRLSLightPaint lightPaintInput = new HDRLightStudio5.CHDRLSLightPaint();
      switch( this.LightPaintState)
			{
        case LightPaintState.Reflection:
          lightPaintInput.eLPOperation = HDRLightStudio5.eHDRLSLightPaintOperation.HDRLS_LPO_REFLECTION;
          break;

        case LightPaintState.Illumination:
          lightPaintInput.eLPOperation = HDRLightStudio5.eHDRLSLightPaintOperation.HDRLS_LPO_ILLUMINATION;
          break;

        case LightPaintState.Rim:
          lightPaintInput.eLPOperation = HDRLightStudio5.eHDRLSLightPaintOperation.HDRLS_LPO_RIM;
          break;

        default:
          break;
			}


      // for max negate and swap x/y when transfering to app
      lightPaintInput.CameraPos.X = -ray.P.Y;
      lightPaintInput.CameraPos.Y = -ray.P.X;
      lightPaintInput.CameraPos.Z = ray.P.Z;
      // Only Rim arrives here with a null hit position, because its CollisionData is
      // default-constructed.
      if( collision.WorldHitPosition != null)
			{
        lightPaintInput.WorldPos.X = -collision.WorldHitPosition.Y;
        lightPaintInput.WorldPos.Y = -collision.WorldHitPosition.X;
        lightPaintInput.WorldPos.Z = collision.WorldHitPosition.Z;
			}
			else
			{
        lightPaintInput.WorldPos.X = 0f;
        lightPaintInput.WorldPos.Y = 0f;
        lightPaintInput.WorldPos.Z = 0f;
			}

      lightPaintInput.UVPos.X = fU;
      lightPaintInput.UVPos.Y = fV;

      // A non-OK return is reported in a blocking message box. The no-node-selected code has its
      // own message, and every other code is reported as a missing connection.
      HDRLightStudio5.eDllReturn lError = HDRLightStudio5.HDRLightStudio5Connection.MessageLIGHTPAINT( lightPaintInput ); // send data over

      if( lError != HDRLightStudio5.eDllReturn.HDRLS_OK )
			{
        if( lError == HDRLightStudio5.eDllReturn.HDRLS_NO_NODE_SELECTED)
				{
          MessageBox.Show( "No node is currently selected in HDR Light Studio 5 for LightPaint to position.", "No Node Selected", MessageBoxButton.OK );
				}
				else
				{
          MessageBox.Show( "No connection present for HDR Light Studio 5." + Environment.NewLine + "Please start a new session of HDR Light Studio 5 Connection for 3DS Max from your tool bar.", "Error", MessageBoxButton.OK );
				}
			}
    }

    /// <summary>
    /// Computes d - 2(d.n)n in double precision and returns it negated. With d = -r as passed in,
    /// the result is r - 2(r.n)n. For r = (0, 0, -1) and n = (0, 0, 1), r.n = -1 and the result is
    /// (0, 0, 1).
    /// </summary>
    private IPoint3 ReflectRay( IPoint3 vecInvRay, IPoint3 vecNormal )
    {
      if( ( this.m_3DSMaxPlugin == null ) || ( this.m_3DSMaxPlugin.I3dsMaxGlobal == null ) )
			{
        return null;
			}

      // R = d - 2(d.n)n
      IDPoint3 vecDInvRay = this.m_3DSMaxPlugin.I3dsMaxGlobal.DPoint3.Create( vecInvRay );
      IDPoint3 vecDNormal = this.m_3DSMaxPlugin.I3dsMaxGlobal.DPoint3.Create( vecNormal );

      double dP = this.m_3DSMaxPlugin.I3dsMaxGlobal.DotProd( vecDInvRay, vecDNormal );
      dP = -2.0 * dP;
      IDPoint3 vecTemp = vecDNormal.MultiplyBy( dP );
      vecTemp = vecTemp.Add( vecDInvRay );

      return this.m_3DSMaxPlugin.I3dsMaxGlobal.Point3.Create( vecTemp.X * -1f, vecTemp.Y * -1f, vecTemp.Z * -1f );
    }

    /// <summary>
    /// Returns 0 on both paths, so intersection tests always use time 0.
    /// </summary>
    private int GetTimeValue()
    {
      if( ( this.m_3DSMaxPlugin == null ) || ( this.m_3DSMaxPlugin.I3dsMaxInterface == null ) )
			{
        return 0;
			}

      return 0;
    }

    /// <summary>
    /// Keeps acos and asin arguments inside [-1, 1]. Float rounding could otherwise push a value
    /// such as 1.0000001 out of range, and Math.Acos would return NaN.
    /// </summary>
    private double ClampValue( double dValue, double dMin = -1d, double dMax = 1d )
    {
      double clampedValue = 0.0;

      if (dValue < dMin)
        clampedValue = dMin;
      else if (dValue > dMax)
        clampedValue = dMax;
      else
        clampedValue = dValue;

      return clampedValue;
    }

    #endregion

    #region Class Data
    /// <summary>
    /// A per-hit record built by TestCollisions. Rim uses the default value, in which every
    /// reference field is null and Distance is 0.
    /// </summary>
    private struct CollisionData
    {
      public CollisionData( IObject obj, IPoint3 hitP, float dist, IPoint3 norm)
			{
        Object = obj;
        WorldHitPosition = hitP;
        Distance = dist;
        WorldNormal = norm;
			}

      public IObject Object; // don't need this really, only if we were doing some operations on the actual object, keeping it for romaing debug
      public IPoint3 WorldHitPosition; // the hit pos (world)
      public float Distance; // return value of the IntersectRay call, the hit distance
      public IPoint3 WorldNormal; // the hit normal (world)

    }

    /// <summary>
    /// Set from outside to choose the paint operation, and reset to Off when the command mode
    /// exits.
    /// </summary>
    private LightPaintState m_LightPaintState;
    private HDRLightStudioConnection3dsMaxPlugin m_3DSMaxPlugin;
    #endregion
  }

}
