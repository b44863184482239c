/*
 * Starts and stops playback of a downloaded video on a tracked target. The static
 * StartVideoExperience refuses while an alert is up or no instance exists, checks its inputs and
 * VideoManager, then starts a coroutine. That coroutine fetches the optional start image and then
 * the video through FileCacheMgr, reusing one request object, and hands the paths to
 * VideoManager.SetTarget. StopVideoExperience raises a cancel flag that the coroutine checks after
 * each download, and removes the current target at once.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class VideoExperienceMgr : MonoBehaviour
{
	static VideoExperienceMgr m_Instance;
	
	/// <summary>
	/// Reset before each download, so the start image path must be read before the video request
	/// begins.
	/// </summary>
	CachedFileRequest m_FileRequest = new CachedFileRequest();
	/// <summary>
	/// Checked only after a download returns, so a stop during a download takes effect then. It is
	/// cleared when consumed and at each coroutine start.
	/// </summary>
	bool m_CancelVideo;
	System.Action m_OnVideoEnd = null;

	void Awake()
	{
		m_Instance = this;
	}
	
	/// <summary>
	/// True means only that the download coroutine was started, not that playback began.
	/// </summary>
	static public bool StartVideoExperience(IRFileDesc fileDesc, Transform xfrm, float[] corners, System.Action callback, IRFileDesc startImageFileDesc)
	{
		if (GaldarixUtils.InsideAlert())
			return false;
		
		if (null != m_Instance)
			return m_Instance._StartVideoExperience(fileDesc, xfrm, corners, callback, startImageFileDesc);
		
		return false;
	}
	
	bool _StartVideoExperience(IRFileDesc fileDesc, Transform xfrm, float[] corners, System.Action callback, IRFileDesc startImageFileDesc)
	{
		if (null == fileDesc) {
			MyLog.Log("VideoExperienceMgr.StartVideoExperience(): fileDesc is null, will ignore start request");
			return false;
		}
		if (null == xfrm) {
			MyLog.Log("VideoExperienceMgr.StartVideoExperience(): xfrm is null, will ignore start request");
			return false;
		}
		VideoManager videoManager = VideoManager.Instance;
		if (null == videoManager) {
			MyLog.Log("VideoExperienceMgr.StartVideoExperience(): VideoManager is null, will ignore start request");
			return false;
		}
		if (!videoManager.enabled) {
			MyLog.Log("VideoExperienceMgr.StartVideoExperience(): VideoManager is not enabled, will ignore start request");
			return false;
		}
		if (FileCacheMgr.DownloadInProgress()) {
			MyLog.Log("VideoExperienceMgr.StartVideoExperience(): asset download in progress, will ignore start request");
			return false;
		}
		
		// Returns before any download finishes; failures are reported later through the callback
		// and an alert.
		StartCoroutine(_DownloadVideoAndPlay(fileDesc, xfrm, corners, callback, startImageFileDesc));
		return true;
	}
	
	IEnumerator _DownloadVideoAndPlay(IRFileDesc fileDesc, Transform xfrm, float[] corners, System.Action callback, IRFileDesc startImageFileDesc)
	{
		m_CancelVideo = false;
		
		string cachePath = null;
		byte[] startImageBytes = null;
		
		// The start image is fetched first, so its failure ends the experience before the video
		// download starts.
		if (null != startImageFileDesc) {
			m_FileRequest.Reset();
			yield return StartCoroutine(FileCacheMgr.GetCachedFilePath(m_FileRequest, startImageFileDesc, string.Empty));
			if (!String.IsNullOrEmpty(m_FileRequest.m_Error)) {
				// On either download failure the callback runs before the alert, and SetTarget is
				// never reached.
				if (null != callback)
					callback();
				GaldarixUtils.Alert(m_FileRequest.m_Error, null, null);
				yield break;
			}
			Debug.Log (m_FileRequest.m_CachePath);
			startImageBytes = System.IO.File.ReadAllBytes(m_FileRequest.m_CachePath);
		}
		if (m_CancelVideo) {
			m_CancelVideo = false;
			yield break;
		}
		
		m_FileRequest.Reset();
		yield return StartCoroutine(FileCacheMgr.GetCachedFilePath(m_FileRequest, fileDesc, "Downloading Video"));
		if (!String.IsNullOrEmpty(m_FileRequest.m_Error)) {
			if (null != callback)
				callback();
			GaldarixUtils.Alert(m_FileRequest.m_Error, null, null);
			yield break;
		}
		if (m_CancelVideo) {
			m_CancelVideo = false;
			yield break;
		}
		
		cachePath = m_FileRequest.m_CachePath;

		string videoPath;
		// On iPhone the play path is built from the file descriptor's tid and file_id, while
		// cachePath is still passed to SetTarget separately.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			videoPath = "../../../Library/Caches/pkgs/pkg_" + fileDesc.tid + "/" + fileDesc.file_id;
		else
			videoPath = cachePath;
		
		MyLog.Log("Will attempt to play: " + videoPath);

		VideoManager.Instance.SetTarget(xfrm, videoPath, cachePath, corners, callback, startImageBytes);
	}	
	
	static public void StopVideoExperience()
	{
		// The flag is set only when an instance exists, but RemoveTarget is called either way.
		if (m_Instance)
			m_Instance.m_CancelVideo = true;
		
		MyLog.Log("Calling VideoManager.RemoveTarget()");
    	VideoManager.Instance.RemoveTarget();
	}
}
