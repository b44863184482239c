// Stands in for the cloud target finder and the wrapper calls that start and stop it; it answers from the host's cloud database (QCARHost.AddCloudTarget).
using System.Collections.Generic;
using UnityEngine;

public class TargetFinder
{
	public struct TargetSearchResult
	{
		public string TargetName;
		public string UniqueTargetId;
		public string MetaData;
		public float TargetSize;
	}

	bool m_Initialized, m_Recognizing;
	readonly List<TrackableBehaviour> m_Enabled = new List<TrackableBehaviour>();

	/// <summary>
	/// StartInit here succeeds at once whenever both keys are non-empty; Vuforia's finder only
	/// starts an asynchronous initialisation, whose state is then polled.
	/// </summary>
	public bool StartInit(string userAuth, string secretAuth)
	{
		m_Initialized = !string.IsNullOrEmpty(userAuth) && !string.IsNullOrEmpty(secretAuth);
		return m_Initialized;
	}

	public bool StartRecognition()
	{
		m_Recognizing = m_Initialized;
		return m_Recognizing;
	}

	public bool Stop()
	{
		m_Recognizing = false;
		return true;
	}

	public bool IsRequesting()
	{
		return m_Recognizing;
	}

	// While recognition runs: the seen cloud target, unless it is already tracked.
	public IEnumerable<TargetSearchResult> GetResults()
	{
		List<TargetSearchResult> res = new List<TargetSearchResult>();
		TargetSearchResult r;
		string seen = QCARHost.SeenTarget;
		if (m_Recognizing && seen != null && QCARHost.Cloud.TryGetValue(seen, out r) && !m_Enabled.Exists(b => b != null && b.m_Name == seen))
			res.Add(r);
		return res;
	}

	public ImageTargetBehaviour EnableTracking(TargetSearchResult result, string gameObjectName)
	{
		TrackableBehaviour b = TrackerManager.Instance.GetStateManager().Create(typeof(ImageTargetBehaviour), gameObjectName, result.TargetName,
			TrackableType.IMAGE_TARGET, new Vector2(result.TargetSize, result.TargetSize), null);
		m_Enabled.Add(b);
		return (ImageTargetBehaviour)b;
	}

	public void ClearTrackables(bool destroyGameObjects)
	{
		TrackerManager.Instance.GetStateManager().Remove(m_Enabled, destroyGameObjects);
		m_Enabled.Clear();
	}

	internal void Clear()
	{
		m_Initialized = m_Recognizing = false;
		m_Enabled.Clear();
	}
}

public class QCARWrapper
{
	public static QCARWrapper Instance { get; } = new QCARWrapper();

	static TargetFinder Finder
	{
		get { return ((ImageTracker)TrackerManager.Instance.GetTracker(Tracker.Type.IMAGE_TRACKER)).TargetFinder; }
	}

	public void TargetFinderStartRecognition()
	{
		Finder.StartRecognition();
	}

	public void TargetFinderStop()
	{
		Finder.Stop();
	}
}
