// Replaces NGUI's tweeners: while enabled they ease over duration (game time), then call back and stop (Style.Once).
using System;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float duration = 1f;
	public GameObject eventReceiver;
	public string callWhenFinished;

	float mFactor;
	float mDir = 1f;

	public void Play (bool forward)
	{
		mDir = forward ? 1f : -1f;
		enabled = true;
	}

	// Back to the start of the current direction.
	public void Reset () { mFactor = mDir > 0f ? 0f : 1f; }

	void Update ()
	{
		// Advances by Time.deltaTime, so it follows the time scale, whereas NGUI's tweeners ignore
		// the time scale by default.
		mFactor += duration > 0f ? mDir * Time.deltaTime / duration : mDir;
		if (style == Style.Loop) mFactor -= (float)Math.Floor(mFactor);
		else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mDir = -mDir;
		}
		bool done = style == Style.Once && (mFactor >= 1f || mFactor <= 0f);
		if (done) mFactor = mFactor >= 1f ? 1f : 0f;
		Apply(mFactor);
		if (done)
		{
			enabled = false;
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	protected void Apply (float f)
	{
		const float h = (float)(Math.PI / 2);
		if (method == Method.EaseIn) f = 1f - (float)Math.Cos(f * h);
		else if (method == Method.EaseOut) f = (float)Math.Sin(f * h);
		else if (method == Method.EaseInOut) f = f - (float)Math.Sin(f * 4f * h) / (4f * h);
		Sample(f);
	}

	protected abstract void Sample (float f);
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;
	protected override void Sample (float f) { transform.localPosition = Vector3.Lerp(from, to, f); }
}

// from and to are Euler angles; they are interpolated as angles.
public class TweenRotation : UITweener
{
	public Vector3 from, to;
	protected override void Sample (float f)
	{
		// Lerps the Euler angles themselves where NGUI slerps between the two rotations, so a
		// tween from 0 to 270 turns the long way here.
		Vector3 e = Vector3.Lerp(from, to, f);
		transform.localRotation = Quaternion.Euler(e.x, e.y, e.z);
	}
}

// Tints the widget on its object (keeps the colour itself when there is none).
public class TweenColor : UITweener
{
	public Color from = new Color(1f, 1f, 1f, 1f), to = new Color(1f, 1f, 1f, 1f);
	Color mColor = new Color(1f, 1f, 1f, 1f);

	public Color color
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.color : mColor; }
		set { mColor = value; UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
	}

	protected override void Sample (float f) { color = Color.Lerp(from, to, f); }

	public static TweenColor Begin (GameObject go, float duration, Color color)
	{
		TweenColor tc = go.GetComponent<TweenColor>();
		if (tc == null) tc = go.AddComponent<TweenColor>();
		tc.from = tc.color;
		tc.to = color;
		tc.duration = duration;
		tc.Play(true);
		tc.Reset();
		return tc;
	}
}
