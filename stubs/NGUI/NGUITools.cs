// Replaces NGUI's NGUIMath.CalculateRelativeWidgetBounds and NGUITools.SetActive.
using UnityEngine;

public static class NGUIMath
{
	// Bounds of the widgets under t (t's own included), in t's local space; a widget is a unit square
	// around its pivot, scaled by its transform (NGUI 2.x: localScale is the pixel size).
	public static Bounds CalculateRelativeWidgetBounds (Transform t)
	{
		UIWidget[] widgets = t.gameObject.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (UIWidget w in widgets)
		{
			for (int i = 0; i < 4; ++i)
			{
				Vector3 p = new Vector3(w.pivotOffset.x + (i % 2 == 0 ? -0.5f : 0.5f), w.pivotOffset.y + (i < 2 ? -0.5f : 0.5f), 0f);
				for (Transform c = w.transform; c != t && c != null; c = c.parent)
				{
					Vector3 s = c.localScale;
					p = c.localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z) + c.localPosition;
				}
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}

public static class NGUITools
{
	// Activates or deactivates the object and all its children.
	public static void SetActive (GameObject go, bool state) { go.SetActiveRecursively(state); }
}
