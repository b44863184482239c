/*
 * Every frame copies one value from a source onto one property of this object: the source is a
 * coordinate or scale of hookTo, the clip size of hookTo's UIPanel, or the screen size, and the
 * value written is source times multiplier plus offset. Targets are this object's local position
 * or scale, its own UIPanel clip size, or the height of its UISlider and box collider. With
 * multiplier 0.5 and offset -10, an 800 pixel screen width writes 390.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIHook : MonoBehaviour {
	
	public enum Param {
		LocalPosX,
		LocalPosY,
		LocalPosZ,
		LocalScaleX,
		LocalScaleY,
		LocalScaleZ,
		PanelW,
		PanelH,
		ScreenW,
		ScreenH,
		UISliderH
	}
	
	public Transform hookTo;
	public Param hookToParam;
	public Param localParamToChange;
	public float offset;
	public float multiplier = 1f;
	
	private UIPanel hookToPanel;
	private UIPanel thisPanel;
	private UISlider thisSlider;
	
	void Update () {
		
		// Without hookTo only the screen sizes can be read, so every other source skips the frame.
		if (hookTo == null && hookToParam != Param.ScreenW && hookToParam != Param.ScreenH) {
			return;
		}

		// Components are looked up once and cached; hookToPanel is only fetched when hookTo is
		// set.
		if (hookToPanel == null && hookTo != null) {
			hookToPanel = hookTo.GetComponent<UIPanel>();
		}
		if (thisPanel == null) {
			thisPanel = GetComponent<UIPanel>();
		}

		float hookToValue = 0;
		switch (hookToParam) {
			case Param.LocalPosX:
				hookToValue = hookTo.localPosition.x;
				break;
			case Param.LocalPosY:
				hookToValue = hookTo.localPosition.y;
				break;
			case Param.LocalPosZ:
				hookToValue = hookTo.localPosition.z;
				break;
			case Param.LocalScaleX:
				hookToValue = hookTo.localScale.x;
				break;
			case Param.LocalScaleY:
				hookToValue = hookTo.localScale.y;
				break;
			case Param.LocalScaleZ:
				hookToValue = hookTo.localScale.z;
				break;
			case Param.PanelW:
				hookToValue = hookToPanel.clipRange.z;
				break;
			case Param.PanelH:
				hookToValue = hookToPanel.clipRange.w;
				break;
			case Param.ScreenW:
				hookToValue = Screen.width;
				break;
			case Param.ScreenH:
				hookToValue = Screen.height;
				break;
		}
		
		float newValue = hookToValue * multiplier + offset;
		
		Vector3 localPosition = transform.localPosition;
		Vector3 localScale = transform.localScale;
		Vector4 clipRange = (thisPanel != null ? thisPanel.clipRange : new Vector4());
		switch (localParamToChange) {
			case Param.LocalPosX:
				localPosition.x = newValue;
				transform.localPosition = localPosition;
				break;
			case Param.LocalPosY:
				localPosition.y = newValue;
				transform.localPosition = localPosition;
				break;
			case Param.LocalPosZ:
				localPosition.z = newValue;
				transform.localPosition = localPosition;
				break;
			case Param.LocalScaleX:
				localScale.x = newValue;
				transform.localScale = localScale;
				break;
			case Param.LocalScaleY:
				localScale.y = newValue;
				transform.localScale = localScale;
				break;
			case Param.LocalScaleZ:
				localScale.z = newValue;
				transform.localScale = localScale;
				break;
			case Param.PanelW:
				// Clip sizes are truncated to whole units and kept at least 1, so 0.7 becomes 0
				// and then 1.
				clipRange.z = Mathf.Max(1, (int)newValue);
				thisPanel.clipRange = clipRange;
				break;
			case Param.PanelH:
				clipRange.w = Mathf.Max(1, (int)newValue);
				thisPanel.clipRange = clipRange;
				break;
			case Param.UISliderH:
				if (thisSlider == null) {
					thisSlider = GetComponent<UISlider>();
				}
			
				BoxCollider boxCollider = base.collider as BoxCollider;
				thisSlider.fullSize = new Vector2(thisSlider.fullSize.x, newValue);
				boxCollider.size = new Vector3(boxCollider.size.x, newValue, boxCollider.size.z);
				// The collider center moves to half the new height so its bottom stays at local y
				// 0 as the height changes.
				boxCollider.center = new Vector3(boxCollider.center.x, newValue / 2f, boxCollider.center.z);
				break;
		}
		
		
	}
}
