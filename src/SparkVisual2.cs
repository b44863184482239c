/*
 * Swaps the star plane between grayed and focused materials on focus changes and plays the
 * matching scale animation, if a child Animation exists.
 */
using UnityEngine;

public class SparkVisual2 : MonoBehaviour
{
	Transform m_StarPlane;
	public Material materialGrayed;
	public Material materialFocused;
	
	// Local cache
	private Animation m_Anim;
	
	// Use this for initialization
	void Start()
	{
		// FindChild searches only direct children by name; the focus handlers use m_StarPlane
		// without a check, so they rely on Start having found it.
		m_StarPlane = gameObject.transform.FindChild("StarPlane");
		
		m_StarPlane.renderer.material = materialGrayed;
	}

	void OnEnable()
	{
	}
	
	public void OnGainFocus(int sparkDescIndex) {
		m_StarPlane.renderer.material = materialFocused;
		if(!GetAnim()) {
			return;
		}
		m_Anim.Play("StarScaleUp");
	}
	
	public void OnLoseFocus(int sparkDescIndex) {
		m_StarPlane.renderer.material = materialGrayed;
		if(!GetAnim()) {
			return;
		}
		m_Anim.Play("StarScaleDown");
	}
		
	public void OnTappedWhileFocused(int sparkDescIndex) {
	}
	
	bool GetAnim()
	{
		if(null == m_Anim) {
			m_Anim = gameObject.GetComponentInChildren<Animation>();
		}
		return (null != m_Anim);
	}
}
