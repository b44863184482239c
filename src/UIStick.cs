using UnityEngine;

[ExecuteInEditMode]
public class UIStick : MonoBehaviour
{
	public Transform container;		// Container serves as set of restraints for this object
	public UIAnchor.Side side;
	public bool forceCenter;	// If true UIStick will ignore the direction of side when positioning on chosen side
	public bool alterSizeInsteadOfPosition;
	public RectOffset padding;
	
	void Update ()
	{
		// Bounds default to the padded screen, with x and y measured as left and top insets.
		Rect bounds = new Rect(padding.left, padding.top, Screen.width - (padding.horizontal),
			Screen.height - (padding.vertical));
		
		if (container != null)
		{
			UIPanel containerPanel = container.GetComponent<UIPanel>();
			if (containerPanel != null)
			{
				if (containerPanel.clipping == UIDrawCall.Clipping.None)
				{
					Debug.LogWarning("Container UIPanel has no clipping set. UIStick is not used.");
					return;
				}
				// A clipped container panel gives bounds from its padding only; its own position
				// is not added.
				bounds.x = padding.left;
				bounds.y = padding.top;
				bounds.width = containerPanel.clipRange.z - padding.horizontal;
				bounds.height = containerPanel.clipRange.w - padding.vertical;
			}
			else 
			{
				// A plain container offsets by its localPosition. y is negated into a downward
				// inset, which is negated back later.
				bounds.x = container.localPosition.x + padding.left;
				bounds.y = -container.localPosition.y + padding.top;
				bounds.width = container.localScale.x - padding.horizontal;
				bounds.height = container.localScale.y - padding.vertical;
			}
		}
		
		
		UIPanel thisPanel = GetComponent<UIPanel>();
		Vector2 contentPosition;
		
		if (thisPanel != null)
		{
			if (thisPanel.clipping == UIDrawCall.Clipping.None)
			{
				Debug.LogWarning("Space filling UIPanel has no clipping set. UIStick is not used.");
				return;
			}
			
			// Content size comes from the clip range for panels and from localScale otherwise.
			Vector2 contentSize = new Vector2(thisPanel.clipRange.z, thisPanel.clipRange.w);
			contentPosition = GetContentPosition(bounds, contentSize, side);
		}
		else
		{
			contentPosition = GetContentPosition(bounds, transform.localScale, side);
		}
		

		
		// If not forced to center position respectively over 1 axis, then preserve this axis
		if (!forceCenter)
		{
			if (side == UIAnchor.Side.Top || side == UIAnchor.Side.Bottom)
				contentPosition.x = transform.localPosition.x;
			if (side == UIAnchor.Side.Left || side == UIAnchor.Side.Right)
				contentPosition.y = transform.localPosition.y;
		}

		
		
		if (!alterSizeInsteadOfPosition)
		{
			transform.localPosition = new Vector3(contentPosition.x, contentPosition.y, transform.localPosition.z);
		}
		else
		{
			// Instead of moving, this grows the clip size by the distance the position would have
			// moved. It needs a UIPanel on this object.
			thisPanel.clipRange = new Vector4(thisPanel.clipRange.x, thisPanel.clipRange.y, thisPanel.clipRange.z + (contentPosition.x - transform.localPosition.x), 
				thisPanel.clipRange.w + (contentPosition.y - transform.localPosition.y));
		}
		
	}
	
	
	//Stick to container
	//stickTo.x = The x coordinate from the edge of the container - paddingLeft
	//stickTo.y = The y coordinate from the edge of the container - paddingTop
	//stickTo.width = The width of the container - paddingHorizontal
	//stickTo.height = The height of the container - paddingVertical
	
	static private Vector2 GetContentPosition(Rect stickTo, Vector2 contentSize, UIAnchor.Side side) 
	{
		// Any side not listed stays at 0 on that axis.
		Vector2 contentPos = Vector2.zero;
		
		// Get X position
		switch (side)
		{
			case UIAnchor.Side.BottomLeft:
				contentPos.x = stickTo.x;
				break;
			case UIAnchor.Side.Left:
				contentPos.x = stickTo.x;
				break;
			case UIAnchor.Side.TopLeft:
				contentPos.x = stickTo.x;
				break;
			case UIAnchor.Side.Top:
				// The centered x is measured from stickTo.x; x 10, width 400 and content 100 give
				// 160.
				contentPos.x = stickTo.x + .5f * (stickTo.width - contentSize.x);
				break;
			case UIAnchor.Side.Bottom:
				contentPos.x = stickTo.x + .5f * (stickTo.width - contentSize.x);
				break;
			case UIAnchor.Side.Center:
				contentPos.x = stickTo.x + .5f * (stickTo.width - contentSize.x);
				break;
			case UIAnchor.Side.TopRight:
				contentPos.x = stickTo.x + stickTo.width - contentSize.x;
				break;
			case UIAnchor.Side.Right:
				contentPos.x = stickTo.x + stickTo.width - contentSize.x;
				break;
			case UIAnchor.Side.BottomRight:
				contentPos.x = stickTo.x + stickTo.width - contentSize.x;
				break;
		}
		

		
		// Get Y Position
		switch (side)
		{
			case UIAnchor.Side.TopLeft:
				// Bounds y grows downward while local y grows upward, hence the negation.
				contentPos.y = -stickTo.y;						
				break;
			case UIAnchor.Side.Top:
				contentPos.y = -stickTo.y;
				break;
			case UIAnchor.Side.TopRight:
				contentPos.y = -stickTo.y;
				break;
			case UIAnchor.Side.Left:
				contentPos.y = -(stickTo.y + .5f * (stickTo.height - contentSize.y));
				break;
			case UIAnchor.Side.Center:
				contentPos.y = -(stickTo.y + .5f * (stickTo.height - contentSize.y));
				break;
			case UIAnchor.Side.Right:
				contentPos.y = -(stickTo.y + .5f * (stickTo.height - contentSize.y));
				break;
			case UIAnchor.Side.BottomLeft:
				// Bottom edge: y 10, height 300 and content 50 give -260.
				contentPos.y = -(stickTo.y + stickTo.height - contentSize.y);
				break;
			case UIAnchor.Side.BottomRight:
				contentPos.y = -(stickTo.y + stickTo.height - contentSize.y);
				break;
			case UIAnchor.Side.Bottom:
				contentPos.y = -(stickTo.y + stickTo.height - contentSize.y);
				break;
			
		}
		
		return contentPos;
		
	}
}
