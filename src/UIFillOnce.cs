/*
 * Fills this object to its container the way UIFill does, but only on frames where the measured
 * container size differs from the last one recorded, so manual edits to the object persist until
 * the screen, clip size or scale changes. Update measures first and Fill then reads the stored
 * size, so that order is needed. The stored size starts at zero, making the first nonzero
 * measurement a change.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIFillOnce : MonoBehaviour
{
	public Transform container;		// Container serves as set of restraints for this object
	public RectOffset padding;
	private float containerWidth;
	private float containerHeight;
	public bool fillVertically = true;
	public bool fillHorizontally = true;
	
	
	void Update ()
	{
		if (ContainerSizeChanged())
			Fill();
	}
	
	private void Fill()
	{
		float width = containerWidth - padding.horizontal;
		float height = containerHeight - padding.vertical;
		
		UIPanel fillPanel = GetComponent<UIPanel>();
		if (fillPanel != null)
		{
			if (fillPanel.clipping == UIDrawCall.Clipping.None)
			{
				Debug.LogWarning("Space filling UIPanel has no clipping set. UIFill is not used.");
				return;
			}
			
			Vector3 newPosition = fillPanel.transform.localPosition;
			Vector4 newClipRange = fillPanel.clipRange;
			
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
			Vector3 newPosition = transform.localPosition;
			Vector3 newScale = transform.localScale;
			
			if (fillHorizontally)
			{	
				// Stick to Left and fill 
				newPosition.x = padding.left; 
				newScale.x = width;
			}
			if (fillVertically)
			{
				// Stick to Top and fill 
				newPosition.y = -padding.top;
				newScale.y = height;
			}
			
			transform.localPosition = newPosition;	
			transform.localScale = newScale;	
		}
	}
	
	private bool ContainerSizeChanged()
	{
		bool changed = false;
		
		float width = 0;
		float height = 0;
		GetContainerSize(ref width, ref height);
		
		// Exact float comparison: any change, however small, counts, and the new size is stored
		// whether or not it changed.
		if (containerWidth != width || containerHeight != height)
			changed = true;
		
		containerWidth = width;
		containerHeight = height;
		
		return changed;		
	}
	
	
	private void GetContainerSize(ref float width, ref float height)
	{
		if (container == null)
		{
			width = Screen.width;
			height = Screen.height;
		}
		else
		{
			UIPanel containerPanel = container.GetComponent<UIPanel>();
			if (containerPanel != null)
			{
				// This early return leaves width and height at the 0 the caller passed, so the
				// stored size becomes zero and a later clipped size is seen as a change.
				if (containerPanel.clipping == UIDrawCall.Clipping.None)
				{
					Debug.LogWarning("Container UIPanel has no clipping set. UILogPanelResizer is not used.");
					return;
				}
				width = containerPanel.clipRange.z;
				height = containerPanel.clipRange.w;
			}
			else
			{
				width = container.localScale.x;
				height = container.localScale.y;
			}			
		}
	}
	
}
