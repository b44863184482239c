using UnityEngine;

/// <summary>
/// Simple button script. Attach to the colliders that should respond to OnHover(bool) and OnPress(bool) events.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button")]
public class UIButton : UIButtonColor
{
	/// <summary>
	/// Whether the button will work if its collider component is turned off.
	/// </summary>

	public bool isEnabled
	{
		get
		{
			// The enabled state is the collider's; with no collider the button reads as disabled
			// and the setter does nothing.
			Collider col = collider;
			return col && col.enabled;
		}
		set
		{
			Collider col = collider;
			if (!col) return;

			// The color is only retinted when the state actually changes.
			if (col.enabled != value)
			{
				col.enabled = value;
				UpdateColor(value, false);
			}
		}
	}

	/// <summary>
	/// Ensure that the clicking checks the collider's 'enabled' status.
	/// </summary>

	protected override void OnEnable () { if (isEnabled) base.OnEnable(); else UpdateColor(false, true); }

	/// <summary>
	/// Tween the button's color to reflect whether it is enabled.
	/// </summary>

	void UpdateColor (bool shouldBeEnabled, bool immediate)
	{
		if (tweenTarget)
		{
			// Init runs first if not yet done, before defaultColor is read.
			if (!mInitDone) Init();

			Color c = defaultColor;

			if (!shouldBeEnabled)
			{
				// Disabled darkens RGB to 65% and keeps alpha: white becomes (0.65, 0.65, 0.65).
				c.r *= 0.65f;
				c.g *= 0.65f;
				c.b *= 0.65f;
			}

			TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, c);
			// Immediate snaps to the final color and stops the tween.
			if (immediate) { tc.color = c; tc.enabled = false; }
		}
	}
}
