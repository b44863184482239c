// Replaces NGUI's UICamera: turns the Input touches into OnPress/OnDrag/OnClick messages to the collider under them.
// A touch is handled once for all UICameras: the cameras are tried from the highest depth down, and the nearest hit
// of the first camera whose ray hits takes it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	// The enabled UICameras; the first one handles the touches for all.
	static List<UICamera> mList = new List<UICamera>();
	// Object pressed per finger.
	static Dictionary<int, GameObject> mPressed = new Dictionary<int, GameObject>();

	void OnEnable () { mList.Add(this); }

	void OnDisable () { mList.Remove(this); }

	void Update ()
	{
		if (mList[0] != this) return;
		for (int i = 0; i < Input.touchCount; ++i)
		{
			Touch t = Input.GetTouch(i);
			GameObject go;
			mPressed.TryGetValue(t.fingerId, out go);
			if (t.phase == TouchPhase.Began)
			{
				go = Hit(t.position);
				mPressed[t.fingerId] = go;
				if (go != null) go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			}
			else if (t.phase == TouchPhase.Moved)
			{
				if (go != null) go.SendMessage("OnDrag", t.deltaPosition, SendMessageOptions.DontRequireReceiver);
			}
			else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
			{
				mPressed.Remove(t.fingerId);
				if (go == null) continue;
				go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				if (t.phase == TouchPhase.Ended && Hit(t.position) == go)
					go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	static GameObject Hit (Vector2 pos)
	{
		foreach (Camera cam in mList.Select(c => c.GetComponent<Camera>()).Where(c => c != null).OrderByDescending(c => c.depth))
		{
			RaycastHit hit;
			if (Physics.Raycast(cam.ScreenPointToRay(pos), out hit)) return hit.collider.gameObject;
		}
		return null;
	}
}
