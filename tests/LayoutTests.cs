/*
 * Checks layout and small UI components on the 800x480 screen that EngineTest sets up. Each helper
 * builds the component inactive through Make, fills its fields and activates it, and one Step lets
 * it lay out. Most expected values come from padding 10, 20, 30 and 40 (left, right, top, bottom),
 * a widget size of 100x50 and a free-axis position of (7, 9). Warnings are checked as substrings
 * of EngineHost.LogLines.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class LayoutTests : EngineTest
{
	/// <summary>
	/// Stores the value sent to it through an OnMinWidth message, so a test can read what
	/// UIPanelAutoSetCenter reported.
	/// </summary>
	class Receiver : MonoBehaviour { public float got; void OnMinWidth(float d) { got = d; } }

	/// <summary>
	/// RectOffset takes left, right, top, bottom, so the padded screen is 800 - 30 = 770 wide and
	/// 480 - 70 = 410 high.
	/// </summary>
	static RectOffset Pad() => new RectOffset(10, 20, 30, 40);

	/// <summary>
	/// The position (7, 9, 2) shows which axes a side leaves alone, and the scale 100x50 is the
	/// widget size that is subtracted from the space on the right and bottom.
	/// </summary>
	static GameObject Stick(UIAnchor.Side side, bool force, Transform container = null)
	{
		GameObject go = Make("Stick", typeof(UIStick));
		go.transform.localPosition = new Vector3(7, 9, 2);
		go.transform.localScale = new Vector3(100, 50, 1);
		UIStick s = go.GetComponent<UIStick>();
		s.side = side; s.forceCenter = force; s.container = container; s.padding = Pad();
		go.active = true;
		return go;
	}

	static GameObject Fill(Transform container, params Type[] types)
	{
		// UIFill is appended last, so UIPanel or UILabel already exists when UIFill is added.
		GameObject go = Make("Fill", types.Append(typeof(UIFill)).ToArray());
		go.GetComponent<UIFill>().container = container;
		go.GetComponent<UIFill>().padding = Pad();
		go.active = true;
		return go;
	}

	static UIPanel Clip(GameObject go, float w, float h, bool clipped = true)
	{
		// Reuses a UIPanel already on the object, so Fill(…, typeof(UIPanel)) followed by Clip
		// adjusts that same panel.
		UIPanel p = go.GetComponent<UIPanel>() ?? go.AddComponent<UIPanel>();
		p.clipping = clipped ? UIDrawCall.Clipping.SoftClip : UIDrawCall.Clipping.None;
		p.clipRange = new Vector4(0, 0, w, h);
		return p;
	}

	/// <summary>
	/// Its position (5, 6) and its scale of w by h are what a container measures.
	/// </summary>
	static GameObject Box(float w, float h)
	{
		GameObject box = new GameObject("Box");
		box.transform.localPosition = new Vector3(5, 6, 0);
		box.transform.localScale = new Vector3(w, h, 1);
		return box;
	}

	static void Near(float x, float y, Vector3 p) { Assert.Equal(x, p.x, 3); Assert.Equal(y, p.y, 3); }
	/// <summary>
	/// Compares the formatted strings, so Vector4 values match only to the precision ToString
	/// prints.
	/// </summary>
	static void Near(float x, float y, float z, float w, Vector4 v) { Assert.Equal(new Vector4(x, y, z, w).ToString(), v.ToString()); }
	static bool Warned(string s) => EngineHost.LogLines.Any(l => l.Contains(s));

	// UI layout
	[Fact]
	public void UIStickKeepsAWidgetInTheScreensBottomRightCorner()
	{
		GameObject go = Stick(UIAnchor.Side.BottomRight, false);
		Step();
		// x = 800 - 20 - 100 = 680 and y = -(480 - 40 - 50) = -390; z keeps 2. At width 1000 the
		// next frame gives 1000 - 120 = 880.
		Near(680, -390, go.transform.localPosition);
		Assert.Equal(2, go.transform.localPosition.z);
		EngineHost.ScreenWidth = 1000;
		Step();
		Near(880, -390, go.transform.localPosition);
	}

	[Fact]
	public void UIStickSidesCentreInTheirPaddedBoundsAndKeepTheFreeAxis()
	{
		GameObject tl = Stick(UIAnchor.Side.TopLeft, false), top = Stick(UIAnchor.Side.Top, false),
			right = Stick(UIAnchor.Side.Right, false), bl = Stick(UIAnchor.Side.BottomLeft, false),
			centre = Stick(UIAnchor.Side.Center, true);
		Step();
		Near(10, -30, tl.transform.localPosition);
		Near(7, -30, top.transform.localPosition);
		Near(680, 9, right.transform.localPosition);
		Near(10, -390, bl.transform.localPosition);
		// TopLeft lands at (10, -30); Top and Right keep their free axis (x 7, y 9). The forced
		// centre is x = 10 + (770 - 100) / 2 = 345 and y = -(30 + (410 - 50) / 2) = -210.
		Near(345, -210, centre.transform.localPosition);
	}

	[Fact]
	public void UIStickMeasuresContainersAndSkipsUnclippedPanels()
	{
		GameObject inBox = Stick(UIAnchor.Side.BottomRight, false, Box(300, 200).transform);
		GameObject panel = new GameObject("Panel");
		panel.transform.localPosition = new Vector3(50, 50, 0);
		Clip(panel, 400, 300);
		GameObject inPanel = Stick(UIAnchor.Side.BottomRight, false, panel.transform);
		GameObject open = new GameObject("Open");
		Clip(open, 400, 300, false);
		GameObject inOpen = Stick(UIAnchor.Side.BottomRight, false, open.transform);
		GameObject grow = Stick(UIAnchor.Side.TopLeft, false);
		grow.GetComponent<UIStick>().alterSizeInsteadOfPosition = true;
		UIPanel own = Clip(grow, 100, 50);
		Step();
		// Inside the box: x = 5 + 300 - 20 - 100 = 185, y = 6 - (200 - 40 - 50) = -104. In the
		// clipped 400x300 panel the expected value is (400 - 120, -(300 - 90)) = (280, -210),
		// without the panel's (50, 50) position.
		Near(185, -104, inBox.transform.localPosition);
		Near(280, -210, inPanel.transform.localPosition);
		// A container panel without clipping leaves the widget at (7, 9) and logs the warning.
		Near(7, 9, inOpen.transform.localPosition);
		Assert.True(Warned("Container UIPanel has no clipping set. UIStick"));
		Near(7, 9, grow.transform.localPosition);
		// With alterSizeInsteadOfPosition the position stays (7, 9) while the clip range changes;
		// turning clipping off keeps the last range and logs a warning.
		Near(0, 0, 103, 11, own.clipRange);
		own.clipping = UIDrawCall.Clipping.None;
		Step();
		Assert.True(Warned("Space filling UIPanel has no clipping set. UIStick"));
		Near(0, 0, 103, 11, own.clipRange);
	}

	[Fact]
	public void UIFillShiftsOnlyAScreenFillingPanelByHalfItsSize()
	{
		GameObject panel = Fill(null, typeof(UIPanel));
		UIPanel p = Clip(panel, 1, 1);
		GameObject plain = Fill(null);
		Step();
		// The panel's clip range is centred at half the padded size (385, -205), and its position
		// is the padded top-left (10, -30) minus that half, (-375, 175). A plain object instead
		// goes to (10, -30) with scale 770x410.
		Near(-375, 175, panel.transform.localPosition);
		Near(385, -205, 770, 410, p.clipRange);
		Near(10, -30, plain.transform.localPosition);
		Near(770, 410, plain.transform.localScale);
	}

	[Fact]
	public void UIFillInAContainerPinsTopLeftAndStretches()
	{
		Transform box = Box(300.7f, 200).transform;
		GameObject plain = Fill(box);
		GameObject label = Fill(box, typeof(UILabel));
		label.transform.localPosition = new Vector3(1, 2, 0);
		GameObject container = new GameObject("Container");
		Clip(container, 400, 300);
		GameObject panel = Fill(container.transform, typeof(UIPanel));
		UIPanel p = Clip(panel, 1, 1);
		GameObject flat = Fill(box);
		flat.GetComponent<UIFill>().fillVertically = false;
		flat.transform.localPosition = new Vector3(0, 4, 0);
		GameObject open = Fill(box, typeof(UIPanel));
		Clip(open, 1, 1, false);
		Step();
		Near(10, -30, plain.transform.localPosition);
		// Size comes from the box scale less padding, 300.7 - 30 = 270.7 and 200 - 70 = 130, but
		// the position is still (10, -30) with no box offset.
		Near(270.7f, 130, plain.transform.localScale);
		// A label keeps its own y of 2 and gets a whole-number line width of 270 from 270.7.
		Near(10, 2, label.transform.localPosition);
		Assert.Equal(270, label.GetComponent<UILabel>().lineWidth);
		Near(10, -30, panel.transform.localPosition);
		// In the 400x300 container the panel gets 370x230, centred at (185, -115).
		Near(185, -115, 370, 230, p.clipRange);
		// With fillVertically off, y keeps 4 and the height scale stays 1.
		Near(10, 4, flat.transform.localPosition);
		Near(270.7f, 1, flat.transform.localScale);
		// An unclipped filling panel keeps its clip range and logs the warning.
		Near(0, 0, 1, 1, open.GetComponent<UIPanel>().clipRange);
		Assert.True(Warned("Space filling UIPanel has no clipping set. UIFill"));
	}

	[Fact]
	public void UIFillOnceRefillsOnlyWhenTheContainerSizeChanges()
	{
		GameObject go = Make("Once", typeof(UIFillOnce));
		go.GetComponent<UIFillOnce>().padding = Pad();
		go.active = true;
		GameObject open = new GameObject("Open");
		Clip(open, 400, 300, false);
		GameObject none = Make("None", typeof(UIFillOnce));
		none.GetComponent<UIFillOnce>().container = open.transform;
		none.GetComponent<UIFillOnce>().padding = Pad();
		none.active = true;
		Step();
		Near(10, -30, go.transform.localPosition);
		Near(770, 410, go.transform.localScale);
		// Resetting the scale by hand is not undone while the screen size stays the same. A height
		// of 600 makes it refill to 600 - 70 = 530.
		go.transform.localScale = Vector3.one;
		Step();
		Assert.Equal(Vector3.one, go.transform.localScale);
		EngineHost.ScreenHeight = 600;
		Step();
		Near(770, 530, go.transform.localScale);
		Assert.True(Warned("UILogPanelResizer is not used"));
		// A container panel without clipping leaves this object unscaled.
		Assert.Equal(Vector3.one, none.transform.localScale);
	}

	[Fact]
	public void UIHookCopiesAScaledValueIntoPositionPanelOrSlider()
	{
		// Creates a UIHook that reads the from value on to (or on the screen), multiplies it by
		// mul, adds off and writes the result to change; any extra types are added before it.
		GameObject Hook(Transform to, UIHook.Param from, UIHook.Param change, float mul, float off, params Type[] types)
		{
			GameObject go = Make("Hook", types.Append(typeof(UIHook)).ToArray());
			UIHook h = go.GetComponent<UIHook>();
			h.hookTo = to; h.hookToParam = from; h.localParamToChange = change; h.multiplier = mul; h.offset = off;
			go.active = true;
			return go;
		}
		GameObject source = new GameObject("Source");
		source.transform.localScale = new Vector3(1, 0.3f, 1);
		Clip(source, 250.9f, 10);
		GameObject x = Hook(null, UIHook.Param.ScreenW, UIHook.Param.LocalPosX, 0.5f, -10);
		GameObject h = Hook(source.transform, UIHook.Param.PanelW, UIHook.Param.PanelH, 1, 0, typeof(UIPanel));
		GameObject w = Hook(source.transform, UIHook.Param.LocalScaleY, UIHook.Param.PanelW, 1, 0.4f, typeof(UIPanel));
		GameObject idle = Hook(null, UIHook.Param.LocalPosY, UIHook.Param.LocalPosX, 1, 5);
		GameObject s = Hook(null, UIHook.Param.ScreenH, UIHook.Param.UISliderH, 1, 0, typeof(BoxCollider), typeof(UISlider));
		Step();
		// 800 × 0.5 - 10 = 390.
		Assert.Equal(390, x.transform.localPosition.x, 3);
		// The source panel width of 250.9 arrives as a height of 250.
		Assert.Equal(250, h.GetComponent<UIPanel>().clipRange.w);
		Assert.Equal(1, w.GetComponent<UIPanel>().clipRange.z);
		// Despite the offset of 5, this hook is expected to leave x at 0.
		Assert.Equal(0, idle.transform.localPosition.x);
		// Screen height 480 becomes the slider's full height and the collider's height, with the
		// collider centre at half of it, 240.
		Assert.Equal(480, s.GetComponent<UISlider>().fullSize.y);
		Assert.Equal(480, ((BoxCollider)s.collider).size.y);
		Assert.Equal(240, ((BoxCollider)s.collider).center.y);
	}

	[Fact]
	public void UIPanelAutoSetCenterCentresTheClipAndEnforcesMinWidth()
	{
		GameObject r = Make("Receiver", typeof(Receiver));
		r.active = true;
		GameObject go = Make("Panel", typeof(UIPanel), typeof(UIPanelAutoSetCenter));
		Clip(go, 300, 200);
		go.GetComponent<UIPanelAutoSetCenter>().minWidth = 400;
		go.GetComponent<UIPanelAutoSetCenter>().minWidthEventReceiver = r;
		go.active = true;
		Step();
		// The clip width of 300 is short of minWidth 400 by 100, which is reported as -100.
		Assert.Equal(-100, r.GetComponent<Receiver>().got);
		// The first frame widens the clip to 400 while the centre still comes from the old 300
		// width (150, -100). On the next frame the centre follows the new width, becoming 200.
		Near(150, -100, 400, 200, go.GetComponent<UIPanel>().clipRange);
		Step();
		Near(200, -100, 400, 200, go.GetComponent<UIPanel>().clipRange);
	}

	/// <summary>
	/// Returns the scale given to the buttons panel and the menu position. Padding (20, 30) and
	/// offsets (5, 7) let the tests see which band was chosen.
	/// </summary>
	static (float scale, Vector3 at) Devices(RuntimePlatform p, int w, int h)
	{
		EngineHost.Platform = p; EngineHost.ScreenWidth = w; EngineHost.ScreenHeight = h;
		GameObject buttons = new GameObject("Buttons");
		GameObject go = Make("Menu", typeof(AnchorBehaviour), typeof(SmallDevicesException));
		go.GetComponent<AnchorBehaviour>().m_padding = new Vector2(20, 30);
		SmallDevicesException s = go.GetComponent<SmallDevicesException>();
		s.m_panelObject = new[] { buttons };
		s.m_PaddingOffSetX = 5; s.m_PaddingOffSetY = 7;
		go.active = true;
		Step();
		return (buttons.transform.localScale.x, go.transform.localPosition);
	}

	[Fact]
	public void SmallDevicesExceptionSizesAndroidMenusByScreenBand()
	{
		DisplayMetricsAndroid.DensityDPI = 320;
		// At 320 dpi, 854x480 gives 0.85 with padding plus offsets (25, -37). 480x320 gives 0.45,
		// and 1920x1080 keeps scale 1 and the plain padding.
		Assert.Equal((0.85f, new Vector3(25, -37, 0)), Devices(RuntimePlatform.Android, 854, 480));
		Assert.Equal((0.45f, new Vector3(6, -21, 0)), Devices(RuntimePlatform.Android, 480, 320));
		Assert.Equal((1f, new Vector3(20, -30, 0)), Devices(RuntimePlatform.Android, 1920, 1080));
		DisplayMetricsAndroid.DensityDPI = 240;
		// At 240 dpi, 1024x600 is left at full size.
		Assert.Equal((1f, new Vector3(20, -30, 0)), Devices(RuntimePlatform.Android, 1024, 600));
	}

	[Fact]
	public void SmallDevicesExceptionSizesIPhoneAndIPadMenus()
	{
		try
		{
			Assert.Equal((0.45f, new Vector3(6, -21, 0)), Devices(RuntimePlatform.IPhonePlayer, 320, 480));
			Assert.Equal((0.85f, new Vector3(25, -37, 0)), Devices(RuntimePlatform.IPhonePlayer, 960, 640));
			Assert.Equal((0.5f, new Vector3(20, -30, 0)), Devices(RuntimePlatform.IPhonePlayer, 1024, 768));
			// At 2048x1536 the padding is doubled to (40, -60) at scale 1; 1024x768 keeps the
			// padding at scale 0.5.
			Assert.Equal((1f, new Vector3(40, -60, 0)), Devices(RuntimePlatform.IPhonePlayer, 2048, 1536));
		}
		finally { EngineHost.Platform = RuntimePlatform.Android; }
	}

	[Fact]
	public void UIButtonDimsWhileItsColliderIsOff()
	{
		GameObject go = Make("Button", typeof(BoxCollider), typeof(UISprite), typeof(UIButton));
		go.active = true;
		Step();
		UIButton b = go.GetComponent<UIButton>();
		b.isEnabled = false;
		Step(10);
		Assert.False(go.collider.enabled);
		// While disabled, the collider is off and after 10 frames the sprite is tinted to grey
		// 0.65; enabling it fades back to white.
		Assert.Equal(new Color(0.65f, 0.65f, 0.65f, 1f).ToString(), go.GetComponent<UISprite>().color.ToString());
		b.isEnabled = true;
		Step(10);
		Assert.Equal(Color.white.ToString(), go.GetComponent<UISprite>().color.ToString());
		// A button whose collider is already off when it activates shows the dimmed colour at
		// once, with no colour tween running.
		GameObject off = Make("Off", typeof(BoxCollider), typeof(UISprite), typeof(UIButton));
		off.collider.enabled = false;
		off.GetComponent<UIButton>().tweenTarget = off;
		off.active = true;
		Assert.Equal(0.65f, off.GetComponent<UISprite>().color.r, 4);
		Assert.False(off.GetComponent<TweenColor>().enabled);
	}

	[Fact]
	public void LanguageSelectionListsTheLanguagesAndSwitchesOnSelection()
	{
		GameObject loc = Make("Localization", typeof(Localization));
		Localization l = loc.GetComponent<Localization>();
		// The null entry is skipped, so the list holds two names, and the current language is
		// preselected.
		l.languages = new[] { new TextAsset("") { name = "English" }, null, new TextAsset("") { name = "Deutsch" } };
		l.currentLanguage = "Deutsch";
		loc.active = true;
		GameObject go = Make("Languages", typeof(LanguageSelection));
		go.active = true;
		Step();
		UIPopupList list = go.GetComponent<UIPopupList>();
		Assert.Equal(new[] { "English", "Deutsch" }, list.items);
		Assert.Equal("Deutsch", list.selection);
		// Setting the popup selection switches the Localization language directly.
		list.selection = "English";
		Assert.Equal("English", l.currentLanguage);
	}

	// fullscreen instructions
	[Fact]
	public void InstructionsShowTheScreensImageAndATapClosesThem()
	{
		EngineHost.ScreenWidth = 960; EngineHost.ScreenHeight = 640;
		InstructionsHelper.Instance.StartInstructionsSlideShow();
		Step();
		GameObject root = InstructionsHelper.Instance.m_Instructions;
		// At 960x640 the image for that size is chosen.
		Assert.Equal("instructions_960X640", root.GetComponentInChildren<UITexture>().material.mainTexture.name);
		Tap(480, 320);
		Assert.False(root.activeInHierarchy);
		InstructionsHelper.Instance.StartInstructionsSlideShow();
		// After a tap hides the instructions, starting the slide show again makes the first slide
		// active.
		Assert.True(root.transform.GetChild(0).gameObject.activeInHierarchy);
	}

	static UITexture Instruction(int w, int h, string blank = null)
	{
		EngineHost.ScreenWidth = w; EngineHost.ScreenHeight = h;
		GameObject go = Make("Instruction", typeof(FullscreenInstruction));
		// blank replaces the 960x640 image name for the tests on empty names.
		if (blank != null) go.GetComponent<FullscreenInstruction>().imageName960X640 = blank;
		UITexture t = go.GetComponent<UITexture>();
		t.material = new Material(Shader.Find("Unlit/Transparent Colored"));
		// A 1x1 texture that the chosen instruction image must replace.
		t.material.mainTexture = new Texture2D(1, 1);
		go.active = true;
		Step();
		return t;
	}

	[Fact]
	public void InstructionsPickTheNearestImageSetAndFollowRotation()
	{
		(int, int, string)[] cases = {
			(1136, 640, "instructions_1136X640"), (640, 1136, "instructions_640X1136"), (960, 640, "instructions_960X640"),
			(1080, 1920, "instructions_640X1136"), (1024, 640, "instructions_960X640"), (480, 800, "instructions_640X1136"),
			(1024, 720, "instructions_960X640"), (1000, 740, "instructions_2048X1536") };
		// Screens without their own image take the nearest set. For example, 1080x1920 and 480x800
		// take 640X1136, 1024x640 and 1024x720 take 960X640, and 1000x740 takes 2048X1536.
		foreach (var (w, h, image) in cases)
			Assert.Equal(image, Instruction(w, h).material.mainTexture.name);
		UITexture t = Instruction(1024, 768);
		Assert.Equal("instructions_2048X1536", t.material.mainTexture.name);
		// Rotating to portrait switches the image on the next frame.
		EngineHost.ScreenWidth = 768; EngineHost.ScreenHeight = 1024;
		Step();
		Assert.Equal("instructions_1536x2048", t.material.mainTexture.name);
		// A 4 x 3 image on an unrecognized screen stretches the start scale once, not every frame.
		((Texture2D)Resources.Load("instructions/instructions_2048X1536")).LoadImage(new Texture2D(4, 3).EncodeToPNG());
		t = Instruction(1000, 740);
		Step(3);
		Assert.Equal(new Vector3(1, 4 / 3f, 1).ToString(), t.transform.localScale.ToString());
	}

	[Fact]
	public void ABlankInstructionImageNameLeavesThatOrientationEmpty()
	{
		// An empty name leaves the landscape texture empty, yet rotating to 640x960 still loads
		// the portrait image, and no exception is logged.
		UITexture t = Instruction(960, 640, "");
		Assert.Null(t.material.mainTexture);
		EngineHost.ScreenWidth = 640; EngineHost.ScreenHeight = 960;
		Step();
		Assert.Equal("instructions_640X960", t.material.mainTexture.name);
		Assert.Empty(EngineHost.LogLines.Where(l => l.Contains("Exception")));
	}
}
