// Replaces NGUI's button scripts: UIButtonColor (base of src UIButton), UIButtonTween, and plain scale/offset/sound components.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	// The object whose widget is tinted; this object by default.
	public GameObject tweenTarget;

	protected bool mInitDone;
	Color mColor = new Color(1f, 1f, 1f, 1f);

	public Color defaultColor
	{
		get { if (!mInitDone) Init(); return mColor; }
		set { if (!mInitDone) Init(); mColor = value; }
	}

	void Start () { if (!mInitDone) Init(); }

	protected void Init ()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = tweenTarget.GetComponent<UIWidget>();
		if (w != null) mColor = w.color;
	}

	// Back to the default colour when enabled again.
	protected virtual void OnEnable ()
	{
		if (mInitDone && tweenTarget != null) TweenColor.Begin(tweenTarget, 0.15f, mColor);
	}
}

public class UIButtonScale : MonoBehaviour { }

public class UIButtonOffset : MonoBehaviour { }

public class UIButtonSound : MonoBehaviour { }

// A click plays the target's tweens forward, the next one back, and so on.
public class UIButtonTween : MonoBehaviour
{
	public GameObject tweenTarget;
	bool mForward;

	void OnClick ()
	{
		if (!enabled) return;
		mForward = !mForward;
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		foreach (UITweener tw in go.GetComponents<UITweener>()) tw.Play(mForward);
	}
}
