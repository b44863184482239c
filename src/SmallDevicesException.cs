using UnityEngine;

/// <summary>
/// This script adjusts the desired size for GALDARIX specific screens.
/// Currently supports adjustments for small and high density Android screens
/// and for iPhone and iPad screens.
/// </summary>
public class SmallDevicesException : MonoBehaviour
{
    public GameObject[] m_panelObject;

	public float m_PaddingOffSetX;
	public float m_PaddingOffSetY;
		
	/// <summary>
	/// Runs once in Awake, so later resolution or rotation changes are not followed. Platforms
	/// other than Android and iOS are left unchanged.
	/// </summary>
	private void Awake ()
	{		
		// Max/Min make the size bands orientation-independent: 480x320 and 320x480 both give
		// minDim 320 and maxDim 480.
		int maxDim = Mathf.Max (Screen.height, Screen.width);
		int minDim = Mathf.Min (Screen.height, Screen.width);
		if (Application.platform == RuntimePlatform.Android) {
			
			Debug.Log ("minDim, maxDim: " + minDim + "x" + maxDim);
			if (minDim <= 320){ // HVGA or WQVGA
				

				Debug.Log ("Decreasing menu button sizes");
				foreach (GameObject g in m_panelObject){
					g.transform.localScale = new Vector3 (0.45f, 0.45f, 0.45f);
				}
				// Halves the padding and then shifts it; for example, padding (20, 30) becomes (6,
				// 21). Requires an AnchorBehaviour on this object.
				GetComponent<AnchorBehaviour>().m_padding.x = GetComponent<AnchorBehaviour>().m_padding.x/2 - 4;
				GetComponent<AnchorBehaviour>().m_padding.y = GetComponent<AnchorBehaviour>().m_padding.y/2 + 6;
			} 
			else if ((minDim >= 480) && (maxDim <= 1280)) // FVGA or WSVGA/qHD
			{					
				Debug.Log ("Android DPI: "  + DisplayMetricsAndroid.DensityDPI.ToString() + ", dimensions: " + minDim.ToString() + "x" + maxDim.ToString());
				// Only high-density screens in this band are enlarged. Short sides of 321-479, or
				// long sides over 1280, get no change at all.
				if (DisplayMetricsAndroid.DensityDPI > 240) 
				{
					Debug.Log ("Increasing menu button sizes");
					foreach (GameObject g in m_panelObject){
						g.transform.localScale = new Vector3 (0.85f, 0.85f, 0.85f);
					}
					GetComponent<AnchorBehaviour>().m_padding.x = GetComponent<AnchorBehaviour>().m_padding.x + m_PaddingOffSetX;
					GetComponent<AnchorBehaviour>().m_padding.y = GetComponent<AnchorBehaviour>().m_padding.y + m_PaddingOffSetY;
				}
			}
		} 
		else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			// iOS pixel resolution refs: http://en.wikipedia.org/wiki/IPhone#Display
			// http://en.wikipedia.org/wiki/IPad#Display  
			if (minDim <= 320){ // iPhone 2G, 3G, or 3GS  
				Debug.Log ("Decreasing menu button sizes");
				foreach (GameObject g in m_panelObject){
					g.transform.localScale = new Vector3 (0.45f, 0.45f, 0.45f);
				}
				GetComponent<AnchorBehaviour>().m_padding.x = GetComponent<AnchorBehaviour>().m_padding.x/2 - 4;
				GetComponent<AnchorBehaviour>().m_padding.y = GetComponent<AnchorBehaviour>().m_padding.y/2 + 6;
			}
			else {
				
				// Reached only when minDim is over 320, so this band is 321-960 on the long side.
				if (maxDim <= 960){ // iPhone 4 or 4S
					//960 x 640 (3:2 ratio)	
					Debug.Log ("SDE: iPhone4");
					foreach (GameObject g in m_panelObject){
						g.transform.localScale = new Vector3 (0.85f, 0.85f, 0.85f);
					}
					GetComponent<AnchorBehaviour>().m_padding.x = GetComponent<AnchorBehaviour>().m_padding.x + m_PaddingOffSetX;
					GetComponent<AnchorBehaviour>().m_padding.y = GetComponent<AnchorBehaviour>().m_padding.y + m_PaddingOffSetY;
				}
				else if (maxDim < 2048){ // iPad 1 or iPad 2
					//1024 x 768 (4:3 ratio)
					Debug.Log ("SDE: iPad2");
					foreach (GameObject g in m_panelObject){
						g.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
					}
					// Multiplying by 1 keeps the padding as authored; only the scale changes in
					// this band.
					GetComponent<AnchorBehaviour>().m_padding.x = GetComponent<AnchorBehaviour>().m_padding.x * 1;
					GetComponent<AnchorBehaviour>().m_padding.y = GetComponent<AnchorBehaviour>().m_padding.y * 1;
				}
				else {
					//2048 x 1536 (4:3 ratio)				
					Debug.Log ("SDE: iPad3");
					foreach (GameObject g in m_panelObject){
						g.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
					}
					// The largest band doubles the padding, for example (20, 30) to (40, 60), and
					// restores full scale.
					GetComponent<AnchorBehaviour>().m_padding.x = GetComponent<AnchorBehaviour>().m_padding.x * 2;
					GetComponent<AnchorBehaviour>().m_padding.y = GetComponent<AnchorBehaviour>().m_padding.y * 2;
				}
			}	
		}
	}
}
