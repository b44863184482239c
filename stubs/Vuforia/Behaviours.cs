// Stands in for the tracker's scene components: trackable behaviours (image and multi targets), the AR camera's QCARBehaviour, and the plain event handler and cloud components.
using UnityEngine;

public interface IEditorImageTargetBehaviour
{
	float AspectRatio { get; }
}

public abstract class TrackableBehaviour : MonoBehaviour
{
	internal Trackable m_Trackable;
	internal string m_Name;
	internal Vector2 m_Size;
	internal DataSet m_DataSet;

	public Trackable Trackable { get { return m_Trackable; } }
	public string TrackableName { get { return m_Name; } }
}

public abstract class DataSetTrackableBehaviour : TrackableBehaviour
{
}

public class ImageTargetBehaviour : DataSetTrackableBehaviour, IEditorImageTargetBehaviour
{
	public float AspectRatio { get { return m_Size.y / m_Size.x; } }

	public Vector2 GetSize()
	{
		return m_Size;
	}
}

public class MultiTargetBehaviour : DataSetTrackableBehaviour
{
}

// Poses the seen targets each frame while enabled, as the AR camera does.
public class QCARBehaviour : MonoBehaviour
{
	void Update()
	{
		TrackerManager.Instance.GetStateManager().GetActiveTrackableBehaviours();
	}
}

// Shows the renderers and colliders under its trackable while the tracker tracks it, and hides them while it does not.
public class DefaultTrackableEventHandler : MonoBehaviour
{
	bool? m_Tracked;

	void Update()
	{
		bool tracked = TrackerManager.Instance.GetStateManager().IsTracked(GetComponent<TrackableBehaviour>());
		if (m_Tracked == tracked)
			return;
		m_Tracked = tracked;
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			r.enabled = tracked;
		foreach (Collider c in GetComponentsInChildren<Collider>(true))
			c.enabled = tracked;
	}
}

public class CloudRecoBehaviour : MonoBehaviour
{
}
