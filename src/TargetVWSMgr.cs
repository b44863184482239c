using System;
using System.Collections.Generic;
using JsonFx.Json;
using QCARInt;
using UnityEngine;

/// <summary>
/// Field names match the server's JSON keys for JsonFx. Renaming one stops it from being filled.
/// </summary>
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
	/// Detaches the pending info, invalidates every TargetInfo and destroys the data set.
	/// m_TargetInfos is left null, so the package cannot take new targets afterwards.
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
			dImageTracker Tracker = dImageTracker.GetImageTracker ();
			// Without an image tracker, the data set reference is dropped without being destroyed.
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
	
	/// <summary>
	/// m_IsDone is not reset here, so callers must clear it themselves before a new scan.
	/// </summary>
	public void Invalidate()
	{
		m_Error = null;
		m_JSON = null;
		m_tid = null;
		m_pid = null;
	}
}
