/*
 * Defines plain reply and status holders, a TargetPackage that tears down its TargetInfos and
 * tracker data set, and the cloud TargetMgr. In TargetVWSMgr, PerformIRScan starts a recognition,
 * and ProcessPendingIR later reads the finder's results and enables the target found. Update polls
 * the image tracker every frame and turns changes in the tracked ID into acquire and lose events.
 * m_CloudTargetID links these steps, because UpdateActiveTarget treats every other trackable as no
 * target. SetSecretAndAccessKeys must run before the first scan, since the finder is initialised
 * with those keys.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using QCARInt;
using UnityEngine;

public class json_image
{
	public String tid = null;
	public String pid = null;
	public int error = 0;
	public String errormsg = null;
	public String errorref = null;
}

public class json_target_json
{
	public String tid = null;
	public long updated = 0;
	
	public int error = 0;
	public String errormsg = null;
	public String errorref = null;
}

public class json_simple_page_json
{
	public String tid = null;
	public String pid = null;
	public String xtype = null;
	public String url = null;
	public long updated = 0;
	
	public int error = 0;
	public String errormsg = null;
	public String errorref = null;
}


/******************************************************************/
public class TargetPackageStatus
{
	public bool				m_IsDone;
	public string			m_Error;
	public TargetPackage	m_Package;
	public bool				m_IsReload;
	public bool				m_WasInCache;
}

/******************************************************************/
public class TargetInfoStatus
{
	public TargetPackage	m_Pkg;
	public TargetInfo		m_TargetInfo;
}

/******************************************************************/
public class TargetPackage
{
	public string								m_tid;
	public string								m_QCARName;
	public ulong								m_EpochTime;
	public IDataSet								m_DataSet;
	public TargetInfoStatus						m_PendingTargetInfo;
	public Dictionary<string, TargetInfo>		m_TargetInfos =
													new Dictionary<string, TargetInfo> ();
	
	/// <summary>
	/// Clears the pending entry's back reference, invalidates every TargetInfo and leaves
	/// m_TargetInfos null, so any later use of the dictionary needs a null check.
	/// </summary>
	public void Invalidate()
	{
		if(m_PendingTargetInfo != null) {
			m_PendingTargetInfo.m_Pkg = null;
			m_PendingTargetInfo = null;
		}

		m_tid = null;
		m_QCARName = null;
		if (null != m_TargetInfos) {
			foreach(TargetInfo Info in m_TargetInfos.Values) {
				Info.Invalidate ();
			}
			m_TargetInfos = null;
		}
		if (null != m_DataSet) {
			// If there is no tracker, the data set reference is only dropped, not destroyed.
			dImageTracker Tracker = dImageTracker.GetImageTracker ();
			if (null != Tracker) {
				Tracker.DestroyDataSet (m_DataSet);
			}
			m_DataSet = null;
		}
	}
}

/******************************************************************/
public class IRScanStatus
{
	public bool		m_IsDone;
	public string	m_Error;
	public string	m_JSON;
	public string	m_tid;
	public string	m_pid;
	
	public void Invalidate()
	{
		m_Error = null;
		m_JSON = null;
		m_tid = null;
		m_pid = null;
	}
}

/******************************************************************/
/// <summary>
/// The cloud-recognition TargetMgr: a scan runs the tracker's TargetFinder with the VWS keys, the
/// result found is enabled for tracking with a TargetInfo made from its metadata, and acquire,
/// resume and lose of that target are reported to TargetMgr as TargetPackageMgr does.
/// </summary>
public class TargetVWSMgr : TargetMgr
{
	private string			m_SecretKey					= null;
	private string			m_AccessKey					= null;
	private bool			m_FinderInited				= false;

	/// <summary>
	/// -1 means no target. The last ID and time are kept after a loss, so a quick return can count
	/// as a resume.
	/// </summary>
	private int				m_ActiveTargetID			= -1;
	private int				m_LastActiveTargetID		= -1;
	private float			m_LastActiveTargetTime		= 0f;

	// the cloud target enabled from the last result
	private int				m_CloudTargetID				= -1;
	private string			m_CloudTargetUID			= null;
	private TrackableEx		m_CloudTarget				= null;
	private TargetInfo		m_CloudTargetInfo			= null;

	/// <summary>
	/// Public, so Unity shows it in the Inspector. It is the window, in seconds, within which a
	/// return counts as a resume.
	/// </summary>
	public float			m_MinSecondsBeforeRestart	= 4.0f;

	void Start()
	{
		ImageTrackerEx.Init();
	}

	void Update()
	{
		UpdateActiveTarget();
	}

	public override void SetSecretAndAccessKeys(string secretKey, string accessKey)
	{
		m_SecretKey = secretKey;
		m_AccessKey = accessKey;
	}

	private static TargetFinder GetTargetFinder()
	{
		return ((ImageTracker)TrackerManager.Instance.GetTracker(Tracker.Type.IMAGE_TRACKER)).TargetFinder;
	}

	private void UpdateActiveTarget()
	{
		// Example with the default of 4 seconds: target 7 last seen at 10.0 and back at 12.5 gives
		// a resume (2.5 < 4), while back at 15.0 gives a fresh acquire.
		dImageTracker imageTracker = dImageTracker.GetImageTracker();
		if (imageTracker == null) {
			return;
		}

		// Only the cloud target counts here.
		int lastID = imageTracker.GetActiveTrackableID();
		// Any other trackable, or none, is folded to -1 and so reads as a loss.
		if (lastID != m_CloudTargetID) {
			lastID = -1;
		}

		// No change means no event. While the target is tracked, the time is refreshed every
		// frame, so it ends up as the moment the target was last seen.
		if (lastID == m_ActiveTargetID) {
			if (lastID != -1) {
				m_LastActiveTargetTime = Time.realtimeSinceStartup;
			}
			return;
		}

		m_ActiveTargetID = lastID;
		if (lastID != -1) {
			// Seen again within m_MinSecondsBeforeRestart of being lost: a resume.
			bool isResume = (lastID == m_LastActiveTargetID &&
				Time.realtimeSinceStartup - m_LastActiveTargetTime < m_MinSecondsBeforeRestart);
			m_LastActiveTargetID = lastID;
			m_LastActiveTargetTime = Time.realtimeSinceStartup;
			TargetMgr.HandleOnTargetAcquired(isResume, lastID, m_CloudTargetUID);
		}
		else {
			// m_LastActiveTargetID was set on acquire, so this names the target just lost.
			TargetMgr.HandleOnTargetLost(m_LastActiveTargetID);
		}
	}

	public override TargetInfo GetActiveTargetInfo()
	{
		// The info and the trackable are handed out only while the cloud target is tracked.
		return (m_ActiveTargetID != -1) ? m_CloudTargetInfo : null;
	}

	public override ITrackable GetActiveTarget()
	{
		return (m_ActiveTargetID != -1) ? m_CloudTarget : null;
	}

	public override bool PackageDownloadInProgress()
	{
		return false;
	}

	public override bool PerformIRScan()
	{
		TargetFinder finder = GetTargetFinder();
		// One recognition at a time, and none before the settings are in.
		if (!Preferences.Instance.AcquiredServerConfig || finder.IsRequesting()) {
			return false;
		}

		MyLog.Log("PerformIRScan (cloud)");
		// Init is retried on each scan until StartInit succeeds, and the && starts recognition
		// only after that.
		if (!m_FinderInited) {
			m_FinderInited = finder.StartInit(m_AccessKey, m_SecretKey);
		}
		return m_FinderInited && finder.StartRecognition();
	}

	public override bool ProcessPendingIR(bool bCreateTargetFromResult = true)
	{
		TargetFinder finder = GetTargetFinder();
		// Only the first result is used, because the loop returns on it. The finder is stopped
		// even when no target is created, and no results gives false.
		foreach (TargetFinder.TargetSearchResult result in finder.GetResults()) {
			finder.Stop();
			if (bCreateTargetFromResult) {
				MyLog.Log("Cloud target found: " + result.TargetName);
				// One cloud target is tracked at a time, so the last one is dropped.
				finder.ClearTrackables(true);
				ImageTargetBehaviour itb = finder.EnableTracking(result, result.TargetName);
				m_CloudTargetID = itb.Trackable.ID;
				m_CloudTargetUID = result.UniqueTargetId;
				m_CloudTarget = new TrackableEx(itb);
				m_CloudTargetInfo = new TargetInfo();
				m_CloudTargetInfo.m_TargetName = result.TargetName;
				// The metadata is kept as raw JSON, and TargetInfo.GetJson parses it when asked.
				m_CloudTargetInfo.m_JSON = result.MetaData;
			}
			return true;
		}
		return false;
	}
}
