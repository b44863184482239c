// Stands in for the tracker: tracker manager, image tracker, data sets read from their dataset XML, and the state manager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public enum TrackableType { IMAGE_TARGET, MULTI_TARGET }

public class Trackable
{
	public int ID { get; private set; }
	public TrackableType Type { get; private set; }

	internal Trackable(int id, TrackableType type)
	{
		ID = id;
		Type = type;
	}
}

public class TrackerManager
{
	public static TrackerManager Instance { get; } = new TrackerManager();

	readonly ImageTracker m_ImageTracker = new ImageTracker();
	readonly StateManager m_StateManager = new StateManager();

	public Tracker GetTracker(Tracker.Type type)
	{
		return m_ImageTracker;
	}

	public Tracker InitTracker(Tracker.Type type)
	{
		return m_ImageTracker;
	}

	public StateManager GetStateManager()
	{
		return m_StateManager;
	}

	internal void Clear()
	{
		m_ImageTracker.m_Active.Clear();
		m_ImageTracker.TargetFinder.Clear();
		m_StateManager.m_Behaviours.Clear();
		m_StateManager.m_NextID = 0;
	}
}

public class Tracker
{
	public enum Type { IMAGE_TRACKER }
}

public class ImageTracker : Tracker
{
	internal readonly List<DataSet> m_Active = new List<DataSet>();

	public TargetFinder TargetFinder { get; } = new TargetFinder();

	public DataSet CreateDataSet()
	{
		return new DataSet();
	}

	public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
	{
		m_Active.Remove(dataSet);
		TrackerManager.Instance.GetStateManager().Remove(dataSet.m_Behaviours, destroyTrackables);
		dataSet.m_Behaviours.Clear();
		return true;
	}

	public bool ActivateDataSet(DataSet dataSet)
	{
		if (dataSet == null)
			return false;
		if (!m_Active.Contains(dataSet))
			m_Active.Add(dataSet);
		return true;
	}

	public bool DeactivateDataSet(DataSet dataSet)
	{
		return m_Active.Remove(dataSet);
	}

	public IEnumerable<DataSet> GetActiveDataSets()
	{
		return m_Active.ToList();
	}
}

public class DataSet
{
	public enum StorageType { STORAGE_ABSOLUTE }

	internal readonly List<TrackableBehaviour> m_Behaviours = new List<TrackableBehaviour>();

	public static bool Exists(string path, StorageType storageType)
	{
		return File.Exists(path);
	}

	/// <summary>
	/// Only the dataset XML is read here, for target names and sizes; Vuforia's loader also needs
	/// the matching .dat file next to it.
	/// </summary>
	public bool Load(string path, StorageType storageType)
	{
		List<XElement> targets;
		Dictionary<string, Vector2> sizes = new Dictionary<string, Vector2>();
		try
		{
			XElement root = XDocument.Load(path).Root;
			if (root.Name.LocalName != "QCARConfig")
				return false;
			targets = root.Descendants().Where(e => e.Name.LocalName == "ImageTarget" || e.Name.LocalName == "MultiTarget").ToList();
			foreach (XElement e in targets.Where(e => e.Name.LocalName == "ImageTarget"))
			{
				float[] s = ((string)e.Attribute("size")).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
				sizes[(string)e.Attribute("name")] = new Vector2(s[0], s[1]);
			}
		}
		catch (Exception)
		{
			return false;
		}
		StateManager sm = TrackerManager.Instance.GetStateManager();
		foreach (XElement e in targets)
		{
			string name = (string)e.Attribute("name");
			if (e.Name.LocalName == "ImageTarget")
			{
				m_Behaviours.Add(sm.Create(typeof(ImageTargetBehaviour), name, name, TrackableType.IMAGE_TARGET, sizes[name], this));
				continue;
			}
			float w = 1f;
			foreach (XElement p in e.Elements().Where(p => p.Name.LocalName == "Part"))
			{
				Vector2 s;
				if (sizes.TryGetValue((string)p.Attribute("name") ?? "", out s) && s.x > w)
					w = s.x;
			}
			m_Behaviours.Add(sm.Create(typeof(MultiTargetBehaviour), name, name, TrackableType.MULTI_TARGET, new Vector2(w, w), this));
		}
		return true;
	}

	public IEnumerable<Trackable> GetTrackables()
	{
		return m_Behaviours.Select(b => b.m_Trackable).ToList();
	}

	public bool Contains(Trackable trackable)
	{
		return m_Behaviours.Exists(b => b.m_Trackable == trackable);
	}
}

public class StateManager
{
	internal readonly Dictionary<int, TrackableBehaviour> m_Behaviours = new Dictionary<int, TrackableBehaviour>();
	internal int m_NextID;

	public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
	{
		return m_Behaviours.Values.Where(b => b != null).ToList();
	}

	public Dictionary<int, TrackableBehaviour> GetTrackableBehavioursDict()
	{
		return m_Behaviours;
	}

	// The targets the host sees, of active data sets or enabled from cloud results, each posed in front of the main camera.
	public IEnumerable<TrackableBehaviour> GetActiveTrackableBehaviours()
	{
		List<TrackableBehaviour> res = m_Behaviours.Values.Where(IsTracked).ToList();
		foreach (TrackableBehaviour b in res)
			Pose(b);
		return res;
	}

	internal bool IsTracked(TrackableBehaviour b)
	{
		List<DataSet> active = ((ImageTracker)TrackerManager.Instance.GetTracker(Tracker.Type.IMAGE_TRACKER)).m_Active;
		return b != null && QCARHost.SeenTarget != null && b.m_Name == QCARHost.SeenTarget && m_Behaviours.ContainsValue(b)
			&& (b.m_DataSet == null || active.Contains(b.m_DataSet));
	}

	internal TrackableBehaviour Create(Type type, string objectName, string name, TrackableType trackableType, Vector2 size, DataSet dataSet)
	{
		TrackableBehaviour b = (TrackableBehaviour)new GameObject(objectName).AddComponent(type);
		b.m_Name = name;
		b.m_Size = size;
		b.m_DataSet = dataSet;
		b.m_Trackable = new Trackable(++m_NextID, trackableType);
		m_Behaviours[m_NextID] = b;
		if (QCARHost.SeenTarget == name)
			GetActiveTrackableBehaviours();
		return b;
	}

	internal void Remove(IEnumerable<TrackableBehaviour> behaviours, bool destroy)
	{
		foreach (TrackableBehaviour b in behaviours.ToList())
		{
			m_Behaviours.Remove(b.m_Trackable.ID);
			if (destroy && b != null)
				UnityEngine.Object.Destroy(b.gameObject);
		}
	}

	// The seen target is the world centre, as the tracker's first-target mode keeps it: the camera is moved to look at it
	// along its local -Y (+Z up the screen), from the distance where its width fills the screen's width.
	static void Pose(TrackableBehaviour b)
	{
		Camera cam = Camera.main;
		if (cam == null)
			return;
		Vector3 c = Direction(cam.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0)));
		Vector3 r = Direction(cam.ScreenPointToRay(new Vector3(Screen.width, Screen.height / 2f, 0)));
		float cos = c.x * r.x + c.y * r.y + c.z * r.z;
		if (cos >= 1f)
			return;
		Transform t = b.transform, ct = cam.transform;
		t.position = Vector3.zero;
		t.rotation = Quaternion.identity;
		ct.rotation = Quaternion.Euler(90f, 0f, 0f);
		ct.position = ct.rotation * new Vector3(0f, 0f, -b.m_Size.x / 2f * cos / (float)Math.Sqrt(1f - cos * cos));
	}

	static Vector3 Direction(Ray ray)
	{
		return ray.direction * (1f / Vector3.Distance(ray.direction, Vector3.zero));
	}
}
