/*
 * Plays star scale animations on the first Animation found on this object or its children when
 * focus is gained or lost. GetAnim caches that lookup and retries it on each call until one is
 * found.
 */
using UnityEngine;

public class SparkVisual : MonoBehaviour
{
	
	// Local cache
	private Animation m_Anim;
	
	// Use this for initialization
	void Start () {
		GetAnim();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	bool GetAnim() {
		if(null == m_Anim) {
			m_Anim = gameObject.GetComponentInChildren<Animation>();
		}
		return (null != m_Anim);
	}
	
	public void OnGainFocus(int sparkDescIndex) {
		if(!GetAnim()) {
			return;
		}
		m_Anim.Play("StarScaleUp");
		// Blend fades StarAnim2 in alongside the scale-up instead of stopping it.
		m_Anim.Blend("StarAnim2");
	}
	
	public void OnLoseFocus(int sparkDescIndex) {
		if(!GetAnim()) {
			return;
		}
		m_Anim.Play("StarScaleDown");
	}
	
	public void OnTappedWhileFocused(int sparkDescIndex) {
	}
}
