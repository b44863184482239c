// Replaces NGUI's UICamera: turns the Input touches into OnPress/OnDrag/OnClick messages to the collider under them.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	// Object pressed per finger.
	Dictionary<int, GameObject> mPressed = new Dictionary<int, GameObject>();

	void Update ()
	{
		Camera cam = GetComponent<Camera>();
		for (int i = 0; i < Input.touchCount; ++i)
		{
			Touch t = Input.GetTouch(i);
			GameObject go;
			mPressed.TryGetValue(t.fingerId, out go);
			if (t.phase == TouchPhase.Began)
			{
				go = Hit(cam, t.position);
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
				if (t.phase == TouchPhase.Ended && Hit(cam, t.position) == go)
					go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	static GameObject Hit (Camera cam, Vector2 pos)
	{
		RaycastHit hit;
		return cam != null && Physics.Raycast(cam.ScreenPointToRay(pos), out hit) ? hit.collider.gameObject : null;
	}
}
