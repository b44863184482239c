/*
 * Each frame this code follows the tracked target. When a new target info arrives it rebuilds
 * interactive "sparks" from the page JSON and positions them under a base object parented to the
 * target. It then turns screen-center focus and taps into video, link or AR experiences. While no
 * target is active it runs server-side IR scans on a timer or on touch. Start must run first,
 * because it sets the static instance and subscribes to the TargetMgr events that set or clear
 * m_ActiveTargetID. Static flags such as m_InsideExperience and m_IsPlayingVideo gate Update until
 * an experience closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using QCARInt;

public class SparkMgr : MonoBehaviour
{
	/// <summary>
	/// Set by CreateSparkDescs when an auto_start spark is added, and cleared when Update launches
	/// it, so the auto-start launch happens once per rebuilt page.
	/// </summary>
	private bool m_LaunchAutoStart;
	/// <summary>
	/// Index into m_SparkDescs of the auto_start spark, or -1. If several elements are auto_start,
	/// the last one wins. While it is not -1, Update skips focus and tap handling and
	/// HandleNewTargetInfo creates no visuals.
	/// </summary>
	private int m_AutoStart = -1;

	/// <summary>
	/// Maps spark name to file for video elements named with a leading "#" or flagged is_ar_video.
	/// These are kept out of m_SparkDescs and served through ARVideoToIRFileDesc and ARVideoPath.
	/// </summary>
	private static Dictionary<string, IRFileDesc> m_ARVideos = new Dictionary<string, IRFileDesc>();

	/// <summary>
	/// Fraction of the smaller screen side. At 1920x1080, 0.25 gives a focus radius of 270 pixels.
	/// </summary>
	public float m_MinSparkFocusDistance = 0.25f;
	public string m_SparkVisualPrefabName;

	private TargetMgr m_TargetMgr;
	/// <summary>
	/// -1 means no acquired target. OnTargetAcquired sets it and Invalidate resets it, and Update
	/// reads target info only while it is not -1.
	/// </summary>
	private int m_ActiveTargetID = -1;
	private string m_ActiveTargetTID;
	private TargetInfo m_TargetInfo;
	/// <summary>
	/// The m_utime of the last handled target info. A value of -1 forces the next info to count as
	/// new.
	/// </summary>
	private long m_LastTargetInfoTime = -1;
	private string m_LastTargetName;
	private trackable_image m_PageJSON = null;

	private List<SparkDesc> m_SparkDescs = new List<SparkDesc>();
	/// <summary>
	/// Index into m_SparkDescs, or -1. It must be reset whenever the list is cleared, because other
	/// methods index the list with it directly.
	/// </summary>
	private int m_FocusedSparkIndex = -1;

	public static bool m_InsideExperience;
	public static bool m_IsPlayingVideo;
	/// <summary>
	/// Parented to the target's transform. Spark visuals are its children, so they move with the
	/// tracked image.
	/// </summary>
	private GameObject m_BaseObj;
	private GameObject m_BaseObjIdentity;

	private Vector2 m_TargetSize; // "Dimensions" of target

	public static bool m_ManualIRScan = false;
	public float m_ServerSideScanFrequency = 3;
	public static bool m_PerformIRScanning = false;
	/// <summary>
	/// Refreshed whenever scanning must not happen, so the m_ServerSideScanFrequency interval
	/// counts from when scanning became possible again.
	/// </summary>
	private float m_LastIRScanTime;
	
	private float m_LastTapTime;
	/// <summary>
	/// Stops Update from starting a second HandleNewTargetInfo coroutine while one is suspended on
	/// JSON parsing.
	/// </summary>
	private bool processing_targetinfo = false;

	public static bool inMultiTarget = false;
	/// <summary>
	/// When inMultiTarget is true, LaunchExperience launches MultiTargetSpark instead of the spark
	/// that was tapped or auto-started.
	/// </summary>
	public static SparkDesc MultiTargetSpark = null;

	/// <summary>
	/// The spark handed to LaunchExperience, recorded before any multi-target substitution.
	/// _ResetVideoExperience reads its auto_start flag.
	/// </summary>
	public static SparkDesc ActiveSparkDescs = null;

	private CachedFileRequest m_FileRequest = new CachedFileRequest();
	/// <summary>
	/// The AR file waiting for AR video preloading. Clearing it through CancelPendingARExperience
	/// stops the launch when preloading ends.
	/// </summary>
	private IRFileDesc m_PendingARExperience = null;

	private static SparkMgr instance = null;
			
	private void OnApplicationPause( bool pause )
	{
		// Runs on both pause and resume, restarting the scan interval so a resume does not trigger
		// an immediate scan.
		m_LastIRScanTime = Time.time;
	}

	private void Awake()
	{
		// Because the 1-second tap cooldown in CheckForSparkTap measures from here, taps in the
		// first second after Awake are ignored.
		m_LastTapTime = Time.time;
	}

	private void Start()
	{
		instance = this;		
		m_PerformIRScanning = Preferences.Instance.performIrScanning;
		string secretKey = Preferences.Instance.vwsSecretKey;
		string accessKey = Preferences.Instance.vwsAccessKey;
		// Lost and invalidated targets share one handler, and both end in a full Invalidate.
		m_TargetMgr = TargetMgr.CreateInstance( this.gameObject, m_PerformIRScanning, secretKey, accessKey );
		TargetMgr.m_OnPackageDeactivated += OnPackageDeactivated;
		TargetMgr.m_OnTargetAcquired += OnTargetAcquired;
		TargetMgr.m_OnTargetLost += OnTargetLostOrInvalidated;
		TargetMgr.m_OnTargetInvalidated += OnTargetLostOrInvalidated;

		if( string.IsNullOrEmpty( m_SparkVisualPrefabName ) )
			m_SparkVisualPrefabName = "Prefabs/DefaultSparkVisual";

		m_LastIRScanTime = Time.time;
	}

	/// <summary>
	/// Forgets the last target name and time, so the next target info is handled as new even if it
	/// has the same utime.
	/// </summary>
	private void HandleNullTargetInfo()
	{
		if( m_LastTargetInfoTime >= 0 && !string.IsNullOrEmpty( m_LastTargetName ) )
		{
			m_LastTargetName = null;
			m_LastTargetInfoTime = -1;
		}
	}
	
	/// <summary>
	/// Records the info's utime and name so later frames see it as handled. It parses the JSON
	/// through a temporary TargetInfo, waiting for that coroutine, and logs analytics. It then
	/// tears down the previous page's sparks and base objects and rebuilds them for the active
	/// target.
	/// </summary>
	private IEnumerator HandleNewTargetInfo()
	{
		processing_targetinfo = true;
		Debug.Log("HANDLENEWTARGETINFO");
		if(m_TargetInfo != null)
		{
			Debug.Log("TARGET INFO NOT NULL");
			m_LastTargetInfoTime = m_TargetInfo.m_utime;
			m_LastTargetName = m_TargetInfo.m_TargetName;
		}
		if( m_LastTargetInfoTime >= 0 && !string.IsNullOrEmpty( m_LastTargetName ) )
			GaldarixAnalytics.Instance.LogEvent("target_acquired", new Dictionary<string, string>{{"Target Name", m_LastTargetName},},false);

		if(m_TargetInfo.m_JSON != null)
		{
			Debug.Log("ENTERING LOGIC  TO ASSIGN JSON");
			TargetInfo tempTargetInfo = new TargetInfo();
			// The coroutine pauses here until parsing finishes. Only after that is
			// m_trackable_image read.
			yield return StartCoroutine(tempTargetInfo.ProcessTargetMetadata(m_TargetInfo.m_JSON));
			m_PageJSON = tempTargetInfo.m_trackable_image;	
			if(m_TargetInfo != null)
			{
				processing_targetinfo = false;
			}

			if( Preferences.Instance.verboseLogging && m_PageJSON != null )
				Debug.Log( m_PageJSON.ToString() + " PAGEJSON");
			
			if( m_PageJSON != null && m_PageJSON.json_data != null && m_PageJSON.json_data.Length > 0 )
			{
				Debug.Log("Spark : " + m_PageJSON.json_data[0].content.type);
				// The project TID comes from the first element's ir_file_data when the element,
				// its content and that data are all present. Otherwise it is an empty string.
				GaldarixAnalytics.Instance.LogEvent("Target json acquired", new Dictionary<string, string>{{"JSON Data", tempTargetInfo.m_JSON},
					{"Project Name", m_PageJSON.title},
					{"Project TID", m_PageJSON.json_data[0] != null && m_PageJSON.json_data[0].content != null && m_PageJSON.json_data[0].content.ir_file_data != null ? m_PageJSON.json_data[0].content.ir_file_data.tid : string.Empty},
					{"Target Name", m_PageJSON.name},
					{"Target Unique Name", m_PageJSON.image_file_name},},false);
			}
			else if( m_PageJSON != null )
			{
				Debug.LogWarning("Spark : Missing!");
				GaldarixAnalytics.Instance.LogEvent("Target json acquired", new Dictionary<string, string>{{"JSON Data", tempTargetInfo.m_JSON},
					{"Project Name", m_PageJSON.title},
					{"Target Name", m_PageJSON.name},
					{"Target Unique Name", m_PageJSON.image_file_name},},false);
			}
		}

		// Teardown order matters. SetInsideExperience(false) runs while the old sparks are still
		// listed, so any playing video is stopped before DestroySparkDescs clears the list and
		// resets the focus index.
		CancelPendingARExperience();

		SetInsideExperience( false );
		DestroySparkDescs();
		if( null != m_BaseObj )
		{
			Destroy( m_BaseObj );
			m_BaseObj = null;
		}
		if( null != m_BaseObjIdentity )
		{
			Destroy( m_BaseObjIdentity );
			m_BaseObjIdentity = null;
		}

		QCARInt.ITrackable target = m_TargetMgr.GetActiveTarget();
		if( null != target )
		{
			bool bIsImageTarget = ( target.GetTrackableType() == QCARInt.TrackableType.kImageTarget );

			// CreateBaseObj must run before CreateSparkDescs because it sets m_TargetSize, which
			// the percent-to-position conversion uses. Visuals go only on image targets, and only
			// when no spark auto-starts.
			CreateBaseObj( target );
			CreateSparkDescs();
			if( bIsImageTarget && m_AutoStart == -1)
			{
				CreateSparkVisuals();
			}
		}
		processing_targetinfo = false;
		yield return null;
	}

	private void Update()
	{		
		if( m_InsideExperience || GaldarixUtils.InsideAlert() )
		{
			m_LastIRScanTime = Time.time;
			return; // Ignore QCAR until experience closed
		}
		{
			// Target info is queried only while a target is acquired. Otherwise the null branch
			// below handles scanning.
			m_TargetInfo = (m_ActiveTargetID != -1) ? m_TargetMgr.GetActiveTargetInfo() : null;
		}
		if( m_TargetInfo != null )
		{
			m_LastIRScanTime = Time.time;
			// While any download or pending AR experience exists, the frame does nothing else. The
			// scan timer was already refreshed above.
			if( m_TargetMgr.PackageDownloadInProgress() || ARExperienceMgr.HavePendingExperience() || FileCacheMgr.DownloadInProgress() )
			{
				return;
			}

			// For example, -1 means nothing has been handled yet, so the info is new. A stored
			// utime equal to the info's m_utime means the page is already built.
			bool isNewTargetInfo = (m_LastTargetInfoTime == -1) || (m_LastTargetInfoTime != m_TargetInfo.m_utime);
			if( isNewTargetInfo )
			{
				if(!processing_targetinfo)
				{
					StartCoroutine(HandleNewTargetInfo());
				}
			}
			else
			{
				// The auto-start spark is launched instead of focus handling. After
				// _ResetVideoExperience sets returnVideoExperience, the page falls back to normal
				// focus and tap handling.
				if( (m_AutoStart != -1) && !returnVideoExperience )
				{									
					if(m_LaunchAutoStart)
					{
						m_LaunchAutoStart = false;
						if ( m_SparkDescs[m_AutoStart] != null )
						{
							LaunchExperience(m_SparkDescs[m_AutoStart]);
						}
					}
				}
				else
				{
					CheckSparkFocus();
					CheckForSparkTap();
				}
			}
		}
		else
		{
			// No target info: clear the handled-target memory and drop any AR launch waiting on
			// preloads.
			HandleNullTargetInfo();
			CancelPendingARExperience();

			if( !m_PerformIRScanning )
			{
				// Must refresh this so that the IR scan grace period is refreshed properly on app log back in
				m_LastIRScanTime = Time.time;
				return;
			}

			// If there may be IR results to handle ...
			if( m_TargetMgr.ProcessPendingIR( m_PerformIRScanning ) )
			{
				m_LastIRScanTime = Time.time;
				return;
			}
			
			// Perform server-side scan for targets if we are waiting on a pending target
			if( m_ActiveTargetID == -1 )
			{
				// No active targets AND no pending targets, let's scan
				if( m_TargetMgr.PackageDownloadInProgress() || ARExperienceMgr.HavePendingExperience() || FileCacheMgr.DownloadInProgress() )
				{
					m_LastIRScanTime = Time.time;
					return;
				}
				
				// Only a touch that began this frame counts, so a held finger triggers at most one
				// scan.
				bool bTouchDown = false;
				for( int i = 0; i < Input.touchCount; ++i )
				{
					Touch t = Input.GetTouch( i );
					if( t.phase == TouchPhase.Began )
					{
						bTouchDown = true;
						break;
					}
				}

				// In manual mode only a touch scans. Otherwise a touch or the interval does: with
				// a frequency of 3 and a last scan at 10.0, the scan happens at 13.0. The timer
				// resets only when PerformIRScan returns true, so a refused scan is retried next
				// frame.
				bool bPerformIRScan = ( m_ManualIRScan ? bTouchDown : 
					( bTouchDown || ( Time.time - m_LastIRScanTime >= m_ServerSideScanFrequency ) ) );
				if( bPerformIRScan && m_TargetMgr.PerformIRScan() )
				{
					m_LastIRScanTime = Time.time;
				}
			}
		}
	}

	/// <summary>
	/// Finds the spark nearest the screen center within the focus radius. When focus changes, it
	/// sends OnLoseFocus to the old visual and OnGainFocus to the new one.
	/// </summary>
	private void CheckSparkFocus()
	{
		Camera cam = Camera.main;
		if( null == cam )
			return;

		Vector2 screenCenter = new Vector2( (float)Screen.width * 0.5f, (float)Screen.height * 0.5f );
		float minSparkFocusDist = m_MinSparkFocusDistance * Math.Min( (float)Screen.width, (float)Screen.height );
		int newFocusedSparkIndex = GetClosestSparkIndex( screenCenter, minSparkFocusDist );
		if( m_FocusedSparkIndex != newFocusedSparkIndex )
		{
			if( m_FocusedSparkIndex != -1 )
			{
				SparkDesc oldSparkDesc = m_SparkDescs[ m_FocusedSparkIndex ];
				if( null != oldSparkDesc && null != oldSparkDesc.m_Visual )
				{
					oldSparkDesc.m_Visual.BroadcastMessage( "OnLoseFocus", m_FocusedSparkIndex,
						SendMessageOptions.DontRequireReceiver );
				}
			}

			m_FocusedSparkIndex = newFocusedSparkIndex;
			if( m_FocusedSparkIndex != -1 && null != m_SparkDescs[ m_FocusedSparkIndex ] )
			{
				MyLog.Log( string.Format( "Focused on spark {0}", m_FocusedSparkIndex ) );

				SparkDesc newSparkDesc = m_SparkDescs[ m_FocusedSparkIndex ];
				if( null != newSparkDesc.m_Visual )
				{
					newSparkDesc.m_Visual.BroadcastMessage( "OnGainFocus", m_FocusedSparkIndex,
						SendMessageOptions.DontRequireReceiver );
				}
			}
		}
	}
	
	/// <summary>
	/// Takes the first touch that began this frame. It ignores it within 1 second of the last
	/// successful tap, then launches the spark closest to the touch within a fixed radius of 0.25
	/// of the smaller screen side. m_LastTapTime updates only when a spark was hit.
	/// </summary>
	private void CheckForSparkTap()
	{
		int tappingTouchId = -1;
		for( int i = 0; i < Input.touchCount; ++i )
		{
			Touch t = Input.GetTouch( i );
			if( t.phase == TouchPhase.Began )
			{
				tappingTouchId = i;
				break;
			}
		}

		
		float curTime = Time.time;
		float timeSinceLastTap = curTime - m_LastTapTime;
		
		if( timeSinceLastTap < 1.0f )
			return;

		if( tappingTouchId != -1 )
		{
			float minSparkFocusDist = 0.25f * Math.Min( (float)Screen.width, (float)Screen.height );
			int clickedSparkIndex = GetClosestSparkIndex( Input.GetTouch( tappingTouchId ).position, minSparkFocusDist );
			if( clickedSparkIndex >= 0 )
			{				
				SparkDesc clickedSpark = m_SparkDescs[ clickedSparkIndex ];
				OnTappedWhileFocused(clickedSpark);
				m_LastTapTime = curTime;
			}
		}
	}

	private void OnTappedWhileFocused( SparkDesc sparkDesc )
	{
		if( null != sparkDesc.m_Visual )
		{
			sparkDesc.m_Visual.BroadcastMessage( "OnTappedWhileFocused", m_FocusedSparkIndex,
				SendMessageOptions.DontRequireReceiver );
		}

		LaunchExperience(sparkDesc);
	}

	/// <summary>
	/// Video prefers a cached file over a URL, and links open with OnWebViewClose as the close
	/// callback. AR sparks that use AR videos preload every page AR video first. Image, sound and
	/// gallery sparks launch nothing here.
	/// </summary>
	private void LaunchExperience(SparkDesc sparkDesc)
	{
		ActiveSparkDescs = sparkDesc;

		if(inMultiTarget)
		{
			sparkDesc = MultiTargetSpark;
		}
		if(sparkDesc != null)
		{
			Debug.Log("Launch Experience");
			switch ( sparkDesc.m_Type )
			{
			case SparkType.kVideo:
			
				// Video from file
				if( null != sparkDesc.m_FileDesc )
				{
					GaldarixAnalytics.Instance.LogEvent("spark_launch", new Dictionary<string, string>{{"page_video", sparkDesc.m_Name},{"autostart", sparkDesc.SparkJsonInfo.auto_start.ToString()},},true);
					PlayVideoFile(sparkDesc);
				}
				else if( !string.IsNullOrEmpty( sparkDesc.m_URL ) )
				{
					GaldarixAnalytics.Instance.LogEvent("spark_launch", new Dictionary<string, string>{{"fullscreen_video", sparkDesc.m_Name},{"video_url", sparkDesc.m_URL},{"autostart", sparkDesc.SparkJsonInfo.auto_start.ToString()},},true);
					PlayVideoURL(sparkDesc.m_URL);
				}
				break;

			case SparkType.kLink:
				if( !string.IsNullOrEmpty( sparkDesc.m_URL ) )
				{
					GaldarixAnalytics.Instance.LogEvent("spark_launch", new Dictionary<string, string>{{"link", sparkDesc.m_Name},{"link_url", sparkDesc.m_URL},{"autostart", sparkDesc.SparkJsonInfo.auto_start.ToString()},},true);
					GaldarixUtils.OpenURL( sparkDesc.m_URL, OnWebViewClose );
				}
				break;
			
			case SparkType.kAR:
				if ( sparkDesc.m_FileDesc != null )
				{
					// The "#" prefix test matches the one CreateSparkDescs uses to divert AR
					// videos into m_ARVideos.
					bool is_ar_with_video = sparkDesc.m_Name.StartsWith("#") || sparkDesc.SparkJsonInfo.content.uses_ar_video;
					// There are AR videos and AR video should be preloaded
					if( is_ar_with_video && m_ARVideos.Count > 0 )
					{
						GaldarixAnalytics.Instance.LogEvent("spark_launch", new Dictionary<string, string>{{"arexperience_withvideo", sparkDesc.m_Name},{"numberofvideos", m_ARVideos.Count.ToString()},{"autostart", sparkDesc.SparkJsonInfo.auto_start.ToString()},},true);
						StartCoroutine( PreloadARVideosThenLaunchARExperience( sparkDesc.m_FileDesc ) );
					}
					else
					{
						GaldarixAnalytics.Instance.LogEvent("spark_launch", new Dictionary<string, string>{{"arexperience", sparkDesc.m_Name},{"autostart", sparkDesc.SparkJsonInfo.auto_start.ToString()},},true);
						PlayARExperience( sparkDesc.m_FileDesc ); 
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Returns the index of the spark whose visual's screen position is nearest pos within minDist,
	/// or -1. The focused spark gets hysteresis, so focus does not flicker at the edge of the
	/// radius or between close neighbours.
	/// </summary>
	private int GetClosestSparkIndex( Vector2 pos, float minDist )
	{
		Camera cam = Camera.main;
		if( null == cam )
			return -1;

		int closestIndex = -1;
		float closestDist = 10000.0f;
		float focusedDistanceFromPoint = 10000.0f;

		// add some padding to the closest distance if the spark is already focused
		// in order to avoid focus flickering on edge cases
		float paddedMinDist = minDist * 1.2f;

		for( int i = 0; i < m_SparkDescs.Count; ++i )
		{
			SparkDesc sparkDesc = m_SparkDescs[ i ];

			GameObject visual = sparkDesc.m_Visual;
			if( null == visual )
				continue;

			Vector2 visLoc_screen = (Vector2)cam.WorldToScreenPoint( visual.transform.position );
			float dist = Vector2.Distance( visLoc_screen, pos );
			// The focused spark stays a candidate up to 1.2 times minDist. With minDist 270, a
			// focused spark at 300 pixels is still considered.
			if( dist > minDist && 
			    !( ( i == m_FocusedSparkIndex ) && dist < paddedMinDist ) )
				continue;

			if( i == m_FocusedSparkIndex )
				focusedDistanceFromPoint = dist;
			
			if( dist < closestDist )
			{
				closestDist = dist;
				closestIndex = i;
			}
		}

		// if the spark is already focused and within a certain threshold of another spark
		// continue supporting focus on this spark to avoid focus flickering
		if( m_FocusedSparkIndex != -1 && closestIndex != m_FocusedSparkIndex && closestIndex != -1 )
		{
			float distFromClosestSpark = focusedDistanceFromPoint - closestDist;
			
			if( distFromClosestSpark < (minDist* 0.125) )
			{
				return m_FocusedSparkIndex;
			}
		}

		return closestIndex;
	}

	private void OnWebViewClose()
	{
		SetInsideExperience( false );
	}

	/// <summary>
	/// AR videos belong to the same page, so they are cleared together with the sparks.
	/// </summary>
	private void DestroySparkDescs()
	{
		foreach( SparkDesc sparkDesc in m_SparkDescs )
		{
			if( null != sparkDesc )
				sparkDesc.Invalidate();
		}
		m_SparkDescs.Clear();
		m_ARVideos.Clear();
		m_FocusedSparkIndex = -1;
	}

	/// <summary>
	/// Reuses or creates the two base objects and parents them to the target. It also stores the
	/// target's size for the position conversions.
	/// </summary>
	private void CreateBaseObj( QCARInt.ITrackable target )
	{
		if( null == m_BaseObj )
		{
			m_BaseObj = new GameObject( "SparkMgrBaseObj" );
		}
		if( null == m_BaseObjIdentity )
		{
			m_BaseObjIdentity = new GameObject( "SparkMgrBaseObjIdentity" );
		}

		if( m_BaseObj != null )
		{
			Transform tr = m_BaseObj.transform;
			tr.localScale = Vector3.one;
			tr.localPosition = Vector3.zero;
			tr.localRotation = Quaternion.identity;
			tr.parent = target.GetTransform();
			// Assigning parent keeps the world pose, so local position and rotation are reset
			// again to sit exactly at the target's origin.
			tr.localPosition = Vector3.zero;
			tr.localRotation = Quaternion.identity;
		}

		if( m_BaseObjIdentity != null)
		{
			m_BaseObjIdentity.transform.localScale = Vector3.one;
			m_BaseObjIdentity.transform.localPosition = Vector3.zero;
			m_BaseObjIdentity.transform.localRotation = Quaternion.identity;
			if(target != null)
			{
				m_BaseObjIdentity.transform.parent = target.GetTransform();
				if(target != null)
				{
					m_TargetSize = target.GetSize();
				}
			}
			m_BaseObjIdentity.transform.localPosition = Vector3.zero;
			m_BaseObjIdentity.transform.localRotation = Quaternion.identity;
		}
	}
	
	/// <summary>
	/// Builds one SparkDesc per usable json_data element. An AR video with a file desc is stored in
	/// m_ARVideos instead; without one, it falls through as an ordinary video spark. Elements of
	/// unknown type are skipped.
	/// </summary>
	private void CreateSparkDescs()
	{
		m_AutoStart = -1;
		returnVideoExperience = false;
		m_LaunchAutoStart = false;


		if( null == m_PageJSON || null == m_PageJSON.json_data )
			return;

		int sparkCount = m_PageJSON.json_data.Length;
		for( int i=0; i<sparkCount; ++i )
		{
			if( m_PageJSON.json_data[ i ] != null )
			{
				page_element pe = m_PageJSON.json_data[ i ];
				string sparkName = ( pe.name == null ) ? string.Empty : pe.name;

				if( pe.content.type == "video" )
				{
					// There are AR videos, let's store them for preloading
					if( sparkName.StartsWith( "#" ) || pe.content.is_ar_video )
					{
						IRFileDesc fileDesc = GetFileDesc( pe, false );
						if ( fileDesc != null )
						{
							m_ARVideos[ sparkName ] = fileDesc;						
							continue; // Skip adding ARVideo to the list of sparks
						}
					}
				}

				bool sparkContentIsPlatformSpecific = false;
				SparkDesc sparkDesc = new SparkDesc();
				sparkDesc.SparkJsonInfo = pe;
				sparkDesc.m_Type = SparkType.kNothing;

				if( pe.content.type == "video" )
				{
					sparkDesc.m_Type = SparkType.kVideo;
				}
				else if( pe.content.type == "link" )
				{
					sparkDesc.m_Type = SparkType.kLink;
				}
				else if( pe.content.type == "image" )
				{
					sparkDesc.m_Type = SparkType.kImage;
				}
				else if( pe.content.type == "sound" )
				{
					sparkDesc.m_Type = SparkType.kSound;
				}
				else if( pe.content.type == "gallery" )
				{
					sparkDesc.m_Type = SparkType.kGallery;
				}
				else if( pe.content.type == "ar" )
				{
					sparkDesc.m_Type = SparkType.kAR;
					sparkContentIsPlatformSpecific = true;
				}
				else
				{
					MyLog.Log( "Unknown type of experience: " + pe.content.type );
					continue;
				}

				if( SparkType.kNothing == sparkDesc.m_Type )
					continue;

				sparkDesc.m_Name = sparkName;

				// If the page has no scale_fixup, version 1+ content on a portrait target uses the
				// aspect ratio. For example, a 1 x 1.5 target gives 1.5; otherwise it is 1.
				float scaleFixup = m_PageJSON.scale_fixup;
				if( scaleFixup <= 0.0f )
				{
					// No stored value from Page, resort to calculating locally
					if( pe.content.version >= 1 && m_TargetSize.y > m_TargetSize.x )
					{
						scaleFixup = ( m_TargetSize.y / m_TargetSize.x );
					}
					else
					{
						scaleFixup = 1.0f;
					}
				}

				sparkDesc.m_SparkPosX = PctToImageX( pe.spark_x_p, scaleFixup );
				sparkDesc.m_SparkPosY = PctToImageY( pe.spark_y_p, scaleFixup );

				// The four values hold left x, top y, right x and bottom y of the region, from
				// region_x_p and region_y_p plus the width and height. PlayVideoFile packs them in
				// the order BottomLeft, BottomRight, UpperLeft, UpperRight.
				sparkDesc.videoCornerBottomLeft = PctToImageX(pe.region_x_p,scaleFixup);
				sparkDesc.videoCornerUpperRight = PctToImageY(pe.region_y_p,scaleFixup);
				sparkDesc.videoCornerUpperLeft = PctToImageX(pe.region_x_p+pe.region_width_p,scaleFixup);
				sparkDesc.videoCornerBottomRight = PctToImageY(pe.region_y_p+pe.region_height_p,scaleFixup);

				sparkDesc.m_FileDesc = GetFileDesc( pe, sparkContentIsPlatformSpecific );
				GetAdditionalFileDescs( sparkDesc, pe );
				sparkDesc.m_URL = GetURL( pe );

				if( pe.auto_start == true )
				{
					// Storing Count before the Add makes m_AutoStart the index this spark is about
					// to get.
					m_AutoStart = m_SparkDescs.Count;
					m_LaunchAutoStart = true;
				}

				m_SparkDescs.Add( sparkDesc );
			}
		}
	}

	/// <summary>
	/// Attaches a video's start_image as the single extra file, which PlayVideoFile reads as
	/// m_ExtraFiles[0].
	/// </summary>
	private void GetAdditionalFileDescs( SparkDesc sparkDesc, page_element pe )
	{
		if( null != pe && null != sparkDesc )
		{
			if( pe.content.type == "video" )
			{
				if( pe.content.start_image != null )
				{
					IRFileDesc staticImageFileDesc = Convert( pe.content.start_image );

					if( null != staticImageFileDesc )
					{
						sparkDesc.m_ExtraFiles = new IRFileDesc[ 1 ];
						Debug.Log(sparkDesc.m_ExtraFiles.ToString());
						sparkDesc.m_ExtraFiles[ 0 ] = staticImageFileDesc;
					}
				}
			}
			else if( pe.content.type == "ar" )
			{
			}
		}
	}

	private IRFileDesc Convert( json_file_desc src )
	{
		if( null != src )
		{
			return  new IRFileDesc( ) {
				file_id = src.file_id,
				tid = src.tid,
				m_FileSize = src.size,
				m_FileUTime = src.utime
			};
		}

		return null;
	}

	/// <summary>
	/// Maps a 0–100 percent to a position centered on the target and scaled. For example, 75% of
	/// width 1.0 with fixup 1 gives 0.25.
	/// </summary>
	private float PctToImageX( float pct, float scaleFixup )
	{
		float camX = ( ( pct * 0.01f * m_TargetSize.x ) - 0.5f * m_TargetSize.x ) * scaleFixup;
		return camX;
	}

	private float PctToImageY( float pct, float scaleFixup )
	{
		// The result is negated, so 75% of height 1.5 gives -0.375. Visuals use this value as
		// local z.
		float camY = ( ( pct * 0.01f * m_TargetSize.y ) - 0.5f * m_TargetSize.y ) * scaleFixup;
		return -camY;
	}

	/// <summary>
	/// The url field takes priority over video_url. It returns null when both are empty or the
	/// content is missing.
	/// </summary>
	string GetURL( page_element pe )
	{
		page_element_content pec = pe.content;
		if( null == pec )
			return null;
		if( !string.IsNullOrEmpty( pec.url ) )
			return pec.url;
		if( !string.IsNullOrEmpty( pec.video_url ) )
			return pec.video_url;
		return null;
	}

	/// <summary>
	/// The Android-specific file fields are used only on Android and only when requested, which
	/// CreateSparkDescs does for AR. The time and size come from the content fields, not from the
	/// file object.
	/// </summary>
	IRFileDesc GetFileDesc( page_element pe, bool isPlatformSpecific )
	{
		if( null != pe.content )
		{
			page_element_content pec = pe.content;

			if( Application.platform == RuntimePlatform.Android && isPlatformSpecific )
			{
				json_file_data file = pec.ir_file_data_android;
				if( null == file )
					return null;
				
				return new IRFileDesc() {
					file_id = file.file_id,
					tid = file.tid,
					m_FileUTime = pec.ir_file_utime_android,
					m_FileSize = pec.ir_file_size_android
				};
			}
			else
			{
				json_file_data file = pec.ir_file_data;
				if( null == file )
					return null;

				return new IRFileDesc() {
					file_id = file.file_id,
					tid = file.tid,
					m_FileUTime = pec.ir_file_utime,
					m_FileSize = pec.ir_file_size
				};
			}
		}

		return null;
	}

	/// <summary>
	/// Loads a prefab per spark type, falling back to m_SparkVisualPrefabName. Each visual is
	/// placed on the target plane at y = 0 under m_BaseObj, so CreateBaseObj must have run.
	/// </summary>
	private void CreateSparkVisuals()
	{
		foreach( SparkDesc sparkDesc in m_SparkDescs )
		{
			if( null == sparkDesc )
				continue;

			string prefabName = null;
			switch( sparkDesc.m_Type )
			{
			case SparkType.kVideo:	prefabName = "Prefabs/SparkVisualVid"; break;
			case SparkType.kAR:		prefabName = "Prefabs/SparkVisualAR"; break;
			case SparkType.kLink:	prefabName = "Prefabs/SparkVisualWeb"; break;
			default:
				prefabName = m_SparkVisualPrefabName;
				break;
			}

			if( null == prefabName )
				continue;
			
			UnityEngine.Object sparkVisPrefab = Resources.Load( prefabName );
			if( null == sparkVisPrefab )
			{
				MyLog.Log( "CreateSparkVisuals(): Resource.Load() failed: " + prefabName );
				continue;
			}

			GameObject sparkVisGo = ( GameObject )Instantiate( sparkVisPrefab );
			if( null == sparkVisGo )
			{
				MyLog.Log( "CreateSparkVisuals(): Could not create visual: " + prefabName );
				continue;
			}

			sparkDesc.m_Visual = sparkVisGo;
			sparkVisGo.transform.parent = m_BaseObj.transform;
			sparkVisGo.transform.localPosition = new Vector3( sparkDesc.m_SparkPosX, 0.0f, sparkDesc.m_SparkPosY );

			// A scale component of 0 means "not set" and becomes 1. The JSON scale multiplies the
			// prefab's own scale rather than replacing it.
			Vector3 scale = new Vector3 (sparkDesc.SparkJsonInfo.sparkScaleX != 0 ? sparkDesc.SparkJsonInfo.sparkScaleX : 1, sparkDesc.SparkJsonInfo.sparkScaleY != 0 ? sparkDesc.SparkJsonInfo.sparkScaleY : 1, sparkDesc.SparkJsonInfo.sparkScaleZ != 0 ? sparkDesc.SparkJsonInfo.sparkScaleZ : 1);
			sparkVisGo.transform.localScale = new Vector3(sparkVisGo.transform.localScale.x * scale.x, sparkVisGo.transform.localScale.y * scale.y, sparkVisGo.transform.localScale.z * scale.z);
			if(sparkDesc.SparkJsonInfo.sparkRotation != 0)
				sparkVisGo.transform.RotateAroundLocal(Vector3.up, sparkDesc.SparkJsonInfo.sparkRotation * (float)Math.PI / 180f);

		}
	}

	/// <summary>
	/// Full reset of target and page state. Clearing m_ActiveTargetID stops Update from reading
	/// target info until the next OnTargetAcquired.
	/// </summary>
	private void Invalidate()
	{
		m_ActiveTargetID = -1;
		m_ActiveTargetTID = string.Empty;
		m_LastTargetInfoTime = -1;
		m_LastTargetName = null;
		m_TargetInfo = null;
		m_AutoStart = -1;
		returnVideoExperience = false;
		m_LaunchAutoStart = false;

		SetInsideExperience( false );
		ARExperienceMgr.DeactivateCurrentStorePendingExperiences();
		DestroySparkDescs();
		
		if( null != m_BaseObj )
		{
			Destroy( m_BaseObj );
			m_BaseObj = null;
		}

		if( null != m_BaseObjIdentity )
		{
			Destroy( m_BaseObjIdentity );
			m_BaseObjIdentity = null;
		}
	}

	private void OnTargetAcquired( bool bWasReacquired, int targetID, string tid )
	{
		m_ActiveTargetID = targetID;
		m_ActiveTargetTID = tid;
	}

	private void OnTargetLostOrInvalidated( int targetID )
	{
		GaldarixAnalytics.Instance.LogEvent("target_lost", new Dictionary<string, string>{{"Target Name", m_LastTargetName},},false);

		if( m_InsideExperience )
		{
			m_InsideExperience = false;
		}

		Invalidate();
	}

	/// <summary>
	/// Invalidates only when the deactivated package belongs to the active target. ARExperienceMgr
	/// is notified for every package.
	/// </summary>
	private void OnPackageDeactivated( string tid )
	{
		if( !string.IsNullOrEmpty( m_ActiveTargetTID ) && m_ActiveTargetTID == tid )
		{
			Invalidate();
		}

		ARExperienceMgr.OnPackageDeactivated( tid );
	}

	/// <summary>
	/// The video is attached to m_BaseObj with the region corners. The inside state is set only
	/// when the start succeeds, so a failed start leaves the sparks interactive.
	/// </summary>
	private void PlayVideoFile( SparkDesc sparkDesc )
	{
		float[] spatialPoints = new float[]{
			sparkDesc.videoCornerBottomLeft,
			sparkDesc.videoCornerBottomRight,
			sparkDesc.videoCornerUpperLeft,
			sparkDesc.videoCornerUpperRight
		};
		IRFileDesc staticImageFileDesc = ( null != sparkDesc.m_ExtraFiles ) ? sparkDesc.m_ExtraFiles[ 0 ] : null;
		GaldarixUtils.Log( string.Format( 
		    "SparkMgr.PlayVideoFile(): videoBorderThickness={0} / videoBorderColor={1} / secondsToFadeIn={2} / secondsToFadeOut={3} / keyFrameColor={4}", 
		    sparkDesc.SparkJsonInfo.videoBorderThickness, 
		    sparkDesc.SparkJsonInfo.videoBorderColor, 
		    sparkDesc.SparkJsonInfo.secondsToFadeIn, 
		    sparkDesc.SparkJsonInfo.secondsToFadeOut,
		    sparkDesc.SparkJsonInfo.keyFrameColor ) );
		if( null != sparkDesc.m_FileDesc && null != m_BaseObj )
		{
			m_IsPlayingVideo = VideoExperienceMgr.StartVideoExperience( 
			    sparkDesc.m_FileDesc, m_BaseObj.transform, spatialPoints, OnVideoExperienceCompleted,
			    staticImageFileDesc );
			
			if( m_IsPlayingVideo )
			{
				SetInsideExperience( true );
			}
		}
	}

	private void OnVideoExperienceCompleted()
	{
		SetInsideExperience( false );
	}

	private void PlayVideoURL( string url )
	{
		VideoManager videoMgr = VideoManager.Instance;
		if( null != videoMgr && videoMgr.enabled && !string.IsNullOrEmpty( url ) )
		{
			// Full-screen URL playback does not set m_InsideExperience, so spark handling carries
			// on.
			videoMgr.PlayMovieFullScreen( url, true ); // Always allow skip for web videos
		}
	}
	
	/// <summary>
	/// Matches by reference, so it finds only the exact IRFileDesc instance stored in a SparkDesc,
	/// such as the m_FileDesc passed from LaunchExperience.
	/// </summary>
	private page_element DetermineCurrentJsonInfo( IRFileDesc currentObject )
	{
		foreach( SparkDesc desc in m_SparkDescs )
		{
			if( ( desc != null ) && ( desc.m_FileDesc == currentObject ) )
			{
				return desc.SparkJsonInfo;
			}
		}
		return null;
	}

	private void PlayARExperience( IRFileDesc fileDesc )
	{
		// Refuses while another AR experience is pending or active, or while no target is
		// acquired.
		if( ARExperienceMgr.HavePendingExperience() || ARExperienceMgr.HaveActiveExperience() || m_ActiveTargetID == -1 )
		{
			return;
		}

		if( null != fileDesc )
		{
			// The experience is parented to the target's transform, the base object's parent,
			// rather than to m_BaseObj itself.
			Transform parentTransform = m_BaseObj.transform.parent;
			page_element jsonInfo = DetermineCurrentJsonInfo( fileDesc );
			if( null != jsonInfo )
			{
				ARExperienceMgr.CreateExperience( parentTransform, fileDesc, jsonInfo, OnARExperienceClosed );
			}

			if( ARExperienceMgr.HavePendingExperience() || ARExperienceMgr.HaveActiveExperience() )
			{
				SetInsideExperience( true );
			}
		}
	}

	private void OnARExperienceClosed()
	{
		SetInsideExperience( false );
	}

	/// <summary>
	/// Entering an experience drops focus and tells the focused visual. Leaving one stops a playing
	/// video experience. Visuals are hidden while inside and shown again outside.
	/// </summary>
	private void SetInsideExperience( bool bInside )
	{
		MyLog.Log( "SetInsideExperience():" + bInside.ToString());
		bool bOutside = !bInside;

		if( bInside )
		{
			if( m_FocusedSparkIndex != -1 )
			{
				SparkDesc focusedSparkDesc = m_SparkDescs[ m_FocusedSparkIndex ];
				if( null != focusedSparkDesc.m_Visual )
				{
					focusedSparkDesc.m_Visual.BroadcastMessage( "OnLoseFocus", m_FocusedSparkIndex,
						SendMessageOptions.DontRequireReceiver );
				}
				m_FocusedSparkIndex = -1;
			}
		}
		else
		{
			if( m_IsPlayingVideo )
			{
				m_IsPlayingVideo = false;
				VideoExperienceMgr.StopVideoExperience();
			}
		}

		m_InsideExperience = bInside;
		for( int i = 0; i < m_SparkDescs.Count; ++i )
		{
			SparkDesc sparkDesc = m_SparkDescs[ i ];
			if( sparkDesc.m_Visual != null )
			{
				sparkDesc.m_Visual.SetActiveRecursively( bOutside );
			}
		}
		MyLog.Log( "SetInsideExperience() End");
	}

	// The name is supposed to match what appears in the Page app
	public static
	IRFileDesc ARVideoToIRFileDesc( string name )
	{
		// A null name is looked up as an empty key. The result is null when no AR video of that
		// name exists on the current page.
		if( null == name )
			name = string.Empty;
	
		IRFileDesc fileDesc = null;
		m_ARVideos.TryGetValue( name, out fileDesc );
		
		if( null == fileDesc )
		{
			MyLog.Log( "ARVideoToIRFileDesc: video not found: " + name );
		}

		return fileDesc;
	}

	/// <summary>
	/// Returns null while any download runs, when the name is unknown, or when the file is not in
	/// the cache. On iPhone it returns a relative path built from tid and file_id instead of the
	/// cache path.
	/// </summary>
	public static string ARVideoPath( string name )
	{
		if( FileCacheMgr.DownloadInProgress() )
		{
			MyLog.Log( "ARVideoPath(): Asset download is in progress, will not return video path" );
			return null;
		}
	
		if( null == name )
			name = string.Empty;
		
		// get IRFileDesc
		IRFileDesc fileDesc = ARVideoToIRFileDesc( name );
		if( null == fileDesc )
		{
			MyLog.Log( "fileDesc is null" );
			return null;
		}
		
		string cachePath = fileDesc.GetCachePath();

		// Check existence
		if( !File.Exists( cachePath ) )
		{
			MyLog.Log( "ARVideoPath(): Video does not exist in cache: " + cachePath );
			return null;
		}

		string retPath;
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			MyLog.Log( "CachePath = " + cachePath );
			retPath = "../../../Library/Caches/pkgs/pkg_" + fileDesc.tid + "/" + fileDesc.file_id;
		}
		else
		{
			retPath = cachePath;
		}

		return retPath;
	}

	private IEnumerator PreloadARVideosThenLaunchARExperience( IRFileDesc ARFileDesc )
	{
		m_PendingARExperience = ARFileDesc;
		// The values are copied to an array, so the loop does not enumerate the dictionary, which
		// DestroySparkDescs may clear during the yields below.
		IRFileDesc[] vids = new IRFileDesc[m_ARVideos.Count];
		m_ARVideos.Values.CopyTo( vids, 0 );
		foreach( IRFileDesc fileDesc in vids )
		{
			m_FileRequest.Reset();

			GaldarixAnalytics.Instance.LogEvent("video_download", new Dictionary<string, string>{{"file_id", fileDesc.file_id},{"file_size", fileDesc.m_FileSize.ToString()},},true);
			// Videos download one at a time through the shared m_FileRequest, which is reset for
			// each file.
			yield return StartCoroutine( FileCacheMgr.GetCachedFilePath( m_FileRequest, fileDesc, "Downloading Video" ) );

			while( FileCacheMgr.DownloadInProgress() )
			{
				yield return null;
			}
			
			// The first failing download shows an alert and abandons the launch.
			if( !string.IsNullOrEmpty( m_FileRequest.m_Error ) )
			{
				GaldarixAnalytics.Instance.LogEvent("video_download_error", new Dictionary<string, string>{{"file_id", fileDesc.file_id},{"file_size", fileDesc.m_FileSize.ToString()},{"error", m_FileRequest.m_Error},},true);
				GaldarixUtils.Alert( m_FileRequest.m_Error, null, null );
				m_PendingARExperience = null;
				yield break;
			}

			GaldarixAnalytics.Instance.LogEvent("video_download_complete", new Dictionary<string, string>{{"file_id", fileDesc.file_id},{"file_size", fileDesc.m_FileSize.ToString()},},true);
		}

		// A new target info or a lost target clears the pending file during preloading. In that
		// case nothing is launched.
		if( null == m_PendingARExperience )
			yield break;

		PlayARExperience( m_PendingARExperience );
		m_PendingARExperience = null;
	}
	
	private void CancelPendingARExperience()
	{
		m_PendingARExperience = null;
	}

	/// <summary>
	/// The static entry points forward to the instance set in Start and do nothing before it.
	/// </summary>
	public static void ResetVideoExperience()
	{
		if( instance != null )
		{
			instance._ResetVideoExperience();
		}
	}

	public static void CloseExperience()
	{
		if( null != instance )
		{
			instance._CloseExperience();
		}		
	}

	private void _CloseExperience()
	{
		if( !m_InsideExperience )
			return;

		CloseARExperience();
		CloseVideoExperience();
	}

	/// <summary>
	/// Set once an experience has been reset, and cleared by CreateSparkDescs and Invalidate. While
	/// true, Update uses focus and tap instead of auto-start. Visuals are created only on the first
	/// reset of an auto-started page, since none were made for it before.
	/// </summary>
	private bool returnVideoExperience = false;
	private void _ResetVideoExperience()
	{
		if( !m_InsideExperience )
			return;

		CloseARExperience();
		CloseVideoExperience();

		if(ActiveSparkDescs.SparkJsonInfo.auto_start && !returnVideoExperience)
		{
			CreateSparkVisuals();
		}
		returnVideoExperience = true;
	}

	private void CloseARExperience()
	{
		if( ARExperienceMgr.HavePendingExperience() || ARExperienceMgr.HaveActiveExperience() )
		{
			ARExperienceMgr.DeactivateCurrentStorePendingExperiences();
			SetInsideExperience( false );
		}
	}

	private void CloseVideoExperience()
	{
		if( m_IsPlayingVideo )
		{
			VideoExperienceMgr.StopVideoExperience();
			SetInsideExperience( false );
		}
	}
}
