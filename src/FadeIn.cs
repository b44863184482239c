using UnityEngine;

/// <summary>
/// Fades the alpha of this object's NGUI widgets from 1 down to 0 over duration (at once when
/// duration <= 0), then removes itself. MainMenu adds it to what it hides; FadeOut fades up.
/// </summary>
public class FadeIn : MonoBehaviour
{
	public float duration = 0.5f;

	private float m_Elapsed = 0f;
	private UIWidget[] m_Widgets;

	protected virtual float TargetAlpha
	{
		get { return 0f; }
	}

	void Start()
	{
		// The newest fade wins: an older FadeIn or FadeOut still running here would undo it.
		foreach (FadeIn fade in GetComponents<FadeIn>())
		{
			if (fade != this)
			{
				Destroy(fade);
			}
		}
		m_Widgets = GetComponentsInChildren<UIWidget>();
	}

	void Update()
	{
		m_Elapsed += Time.deltaTime;
		float t = (duration <= 0f) ? 1f : Mathf.Clamp01(m_Elapsed / duration);
		foreach (UIWidget w in m_Widgets)
		{
			Color c = w.color;
			c.a = Mathf.Lerp(1f - TargetAlpha, TargetAlpha, t);
			w.color = c;
		}
		if (t >= 1f)
		{
			Destroy(this);
		}
	}
}
