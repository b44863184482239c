/*
 * Every frame, in edit mode as well as play mode, stretches this object over a rectangle sized by
 * the screen, by a clipped container UIPanel's clip size, or by a plain container's local scale,
 * less the padding. A clipped UIPanel gets a new clip range and is moved to the padded top-left
 * corner, a UILabel gets its line width, and any other object has its local scale stretched.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIFill : MonoBehaviour
{
	public Transform container;		// Container serves as set of restraints for this object
	public RectOffset padding;
	public bool fillVertically = true;
	public bool fillHorizontally = true;
	
	
	
	void Update ()
	{
		float width, height;
		bool containerIsScreen = false;
		if (container == null)
		{
			width = Screen.width - padding.horizontal;
			height = Screen.height - padding.vertical;
			containerIsScreen = true;
		}
		else
		{
			UIPanel containerPanel = container.GetComponent<UIPanel>();
			if (containerPanel != null)
			{
				// A container panel with no clipping gives no usable size, so nothing is changed
				// this frame.
				if (containerPanel.clipping == UIDrawCall.Clipping.None)
				{
					Debug.LogWarning("Container UIPanel has no clipping set. UIFill is not used.");
					return;
				}
				width = containerPanel.clipRange.z - padding.horizontal;
				height = containerPanel.clipRange.w - padding.vertical;
			}
			else
			{
				width = container.localScale.x - padding.horizontal;
				height = container.localScale.y - padding.vertical;
			}			
		}
		
		
		UIPanel fillPanel = GetComponent<UIPanel>();
		UILabel fillLabel = GetComponent<UILabel>();
		if (fillPanel != null)
		{
			if (containerIsScreen == false)
			{
				
				if (fillPanel.clipping == UIDrawCall.Clipping.None)
				{
					Debug.LogWarning("Space filling UIPanel has no clipping set. UIFill is not used.");
					return;
				}
				
				Vector3 newPosition = fillPanel.transform.localPosition;
				Vector4 newClipRange = fillPanel.clipRange;
				
				// Clip center x is half the width and clip size is the width, so the clip
				// rectangle's left edge sits at the panel's local origin, which is placed at
				// padding.left.
				if (fillHorizontally)
				{	
					newPosition.x = padding.left;
					newClipRange.x = width / 2f;
					newClipRange.z = width;
				}
				if (fillVertically)
				{	
					newPosition.y = -padding.top;
					newClipRange.y = -height / 2f;
					newClipRange.w = height;
				}
				
				transform.localPosition = newPosition;
				fillPanel.clipRange = newClipRange;
			}
			else
			{
				
				if (fillPanel.clipping == UIDrawCall.Clipping.None)
				{
					Debug.LogWarning("Space filling UIPanel has no clipping set. UIFill is not used.");
					return;
				}
				
				Vector3 newPosition = fillPanel.transform.localPosition;
				Vector4 newClipRange = fillPanel.clipRange;
				
				// Against the screen the position is also shifted by half the filled size; with an
				// 800 pixel screen and 10 pixel side paddings, width is 780 and x becomes 10 - 390
				// = -380, while the clip center stays at 390.
				if (fillHorizontally)
				{	
					// Stick to Left and fill 
					newPosition.x = padding.left - width / 2f;
					
					newClipRange.x = width / 2f;
					newClipRange.z = width;
				}
				if (fillVertically)
				{
					// Stick to Top and fill
					newPosition.y = -padding.top + height / 2f;
					newClipRange.y = -height / 2f;
					newClipRange.w = height;
				}
				
				transform.localPosition = newPosition;
				fillPanel.clipRange = newClipRange;
			}
		}
		else if (fillLabel != null)
		{
			Vector3 newPosition = transform.localPosition;
			
			if (fillHorizontally)
			{	
				// Stick to Left and stretch to width
				newPosition.x = padding.left; 
				// Truncated to whole units, so a 780.6 width gives a line width of 780; labels are
				// filled horizontally only.
				fillLabel.lineWidth = (int)width;
			}
			
			transform.localPosition = newPosition;
		}
		else
		{
			Vector3 newPosition = transform.localPosition;
			Vector3 newScale = transform.localScale;
			
			if (fillHorizontally)
			{	
				// Stick to Left and stretch to width
				newPosition.x = padding.left; 
				newScale.x = width;
			}
			if (fillVertically)
			{
				// Stick to Top and stretch to height 
				newPosition.y = -padding.top;
				newScale.y = height;
			}
			
			transform.localPosition = newPosition;	
			transform.localScale = newScale;	
		}
		
		
	}
}
