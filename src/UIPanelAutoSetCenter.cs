using UnityEngine;

[ExecuteInEditMode]
public class UIPanelAutoSetCenter : MonoBehaviour  
{


	// If the panel width falls below minWidth, the receiver is notified and the width is reset to minWidth
	public int minWidth;
	public GameObject minWidthEventReceiver;
	public string minWidthEventMethod = "OnMinWidth";
	private UIPanel panel;
	
	void OnEnable()
	{
		panel = GetComponent<UIPanel>();
	}
	
	void Update()
	{
		// Ensure panel center is set where it should be
		if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
			panel.clipRange = new Vector4(panel.clipRange.z / 2f, -panel.clipRange.w / 2f, panel.clipRange.z, panel.clipRange.w);
		
		
		// Check width for minimum and send an event if changed
		if (panel != null && panel.clipRange.z < minWidth)
		{
			Vector4 oldRange = panel.clipRange;
			if (minWidthEventReceiver != null)
				minWidthEventReceiver.SendMessage(minWidthEventMethod, oldRange.z - minWidth, SendMessageOptions.DontRequireReceiver);
			
			oldRange.z = minWidth;
			panel.clipRange = oldRange;
		}
		
	}
}
