/*
 * Keeps a clipped panel sized to its container and, at start, swaps in a font matched to screen
 * resolution. Each Update reads the container size from the screen, the container panel's clip
 * range, or the container's scale. When that differs from the last reading, Resize rewrites this
 * object's clip range. It also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LogPanel : MonoBehaviour 
{
	public Transform container;

	private float containerWidth;
	private float containerHeight;
	
	//original font properties
	public UIFont referenceFont;		//the font at edit time
	
	void Awake()
	{
		//load high-res fonts
		MyLog.Log("Setting up texture atlas");
		string fontres = "SD";
		// Screens whose longer side exceeds 1024 pixels get the HD font set, all others SD.
		if (Mathf.Max (Screen.currentResolution.width, Screen.currentResolution.height) >1024) fontres = "HD";
			
		MyLog.Log (" res is: " + fontres);
		
		if (referenceFont != null)
		{
			//Note: this is an assumption on the name of replacement fonts.
			string fontName = referenceFont.name.Substring (0, referenceFont.name.Length -3);
			// Example: a reference font named LabelSD gives Label and then Fonts/LabelHD on a
			// large screen; a name shorter than three characters makes Substring throw.
			string fontDir = "Fonts/" + fontName + fontres;
			MyLog.Log (" will load: " + fontDir);

			UIFont hdFont = Resources.Load(fontDir, typeof(UIFont)) as UIFont;
			
			if (hdFont != null)
			{
				referenceFont.replacement = hdFont;			
				MyLog.Log (" font was loaded");
			} else {
				MyLog.Log (" could not load the font");
			}
			
		}
		
	}
	
	void Update() {
		if (ContainerSizeChanged())
            		Resize();
	}
	
	
	bool ContainerSizeChanged() {
		bool changed = false;
		float width = 0;
		float height = 0;
		GetContainerSize(ref width, ref height);
		if (containerWidth != width || containerHeight != height) {
			changed = true;
		}
		containerWidth = width;
		containerHeight = height;
		return changed == true;
	}
	
	void GetContainerSize (ref float width, ref float height) {
		if (container == null) {
			width = Screen.width;
			height = Screen.height;
		} else {
			UIPanel panel = container.GetComponent<UIPanel>();
			if(panel != null) {
				if( panel.clipping == UIDrawCall.Clipping.None ) {
					Debug.LogWarning("Container UIPanel has no clipping set. UILogPanelResizer is not used.");
					// Returning here leaves width and height at 0, which ContainerSizeChanged then
					// stores as the container size.
					return;
				} else {
					width = panel.clipRange[2];
					height = panel.clipRange[3];
				}
			} else {
				width = container.localScale.x;
				height = container.localScale.y;
			}
		}
	}
	
	void Resize () {
		UIPanel panel = this.GetComponent<UIPanel>();
		if( panel != null ) {
			if( panel.clipping == UIDrawCall.Clipping.None ) {
				Debug.LogWarning("This UIPanel has no clipping set. UILogPanelResizer is not used.");
				return;
			}
			Vector4 range = panel.clipRange;
			// The clip range holds centre x, centre y, width and height: a container of 800 by 600
			// gives centre (400, -150) and size 800 by 300, half the container height.
			range[0] = containerWidth/2;
			range[2] = containerWidth;
			range[1] = -containerHeight/4;
			range[3] = containerHeight/2f;
			panel.clipRange = range;
		}
	}
	
	bool ContainerVertical()
    	{
        	return containerWidth < containerHeight;
    	}
}
