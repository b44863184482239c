/*
 * Runs the app's tap, gesture, timed, slide, multi-target and setup behaviours in stepped scenes
 * and checks what they do to objects, clips, textures, transforms and host records. SceneTest
 * supplies the shared pieces: a tagged main camera, inactive boxes with colliders 10 units in
 * front of it at a chosen x, taps projected from an object's world position, single moved touches,
 * and helpers for distinct textures and near-equal vectors. Most tests build inactive objects,
 * configure their components, activate them together and step once so their start code runs. They
 * then tap, touch or step and assert. Several behaviours act only while the AR camera is on, so
 * tests switch it to show that.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>Helpers of the script tests: the AR camera, boxes in front of it, taps on them.</summary>
public abstract class SceneTest : EngineTest
{
	protected static GameObject Cam()
	{
		// Tagging it MainCamera is what lets Camera.main, which TapOn relies on, find it.
		GameObject cam = Make("ARCamera", typeof(Camera));
		cam.tag = "MainCamera";
		cam.active = true;
		return cam;
	}

	// An inactive object with a box collider 10 units in front of the camera, at x.
	protected static GameObject Box(string name, float x, params Type[] types)
	{
		// BoxCollider is put first so a tap's raycast has something to hit, and the depth of 10
		// keeps the box in front of the camera.
		GameObject go = Make(name, types.Prepend(typeof(BoxCollider)).ToArray());
		go.transform.position = new Vector3(x, 0, 10);
		return go;
	}

	// A tap on the object's centre, then a frame with no touch.
	protected static void TapOn(GameObject go)
	{
		// Projecting the world position through Camera.main gives the screen point of the object's
		// centre, so tests need no screen coordinates; Cam must have been called first.
		Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
		Tap(p.x, p.y);
		Step();
	}

	protected static void Touch(float x, float y, float dx = 0, float dy = 0)
	{
		// Replaces any current touches with one moved touch but does not step, so callers step to
		// let behaviours see it.
		EngineHost.Touches.Clear();
		EngineHost.Touches.Add(new Touch { position = new Vector2(x, y), deltaPosition = new Vector2(dx, dy), phase = TouchPhase.Moved, tapCount = 1 });
	}

	protected static void Lift()
	{
		// Clearing the touches and stepping once is what ends a gesture such as a swipe.
		EngineHost.Touches.Clear();
		Step();
	}

	protected static Texture Tex(GameObject go) => go.renderer.material.mainTexture;
	/// <summary>
	/// Gives n distinct 1x1 textures, so Assert.Same can tell which slide or frame is shown.
	/// </summary>
	protected static Texture[] Textures(int n) => Enumerable.Range(0, n).Select(i => (Texture)new Texture2D(1, 1)).ToArray();
	/// <summary>
	/// A distance tolerance of 0.001 is enough for transforms rebuilt from rotations, where exact
	/// equality would fail.
	/// </summary>
	protected static void Near(Vector3 e, Vector3 a) => Assert.True(Vector3.Distance(e, a) < 1e-3f, "expected " + e + " got " + a);
}

public class ScriptTests : SceneTest
{
	// tap-to-act scripts
	[Fact]
	public void TapAppliesTheListsOnlyOnTheObjectAndWhileTheArCameraIsOn()
	{
		GameObject cam = Cam();
		GameObject on = Make("on"), child = new GameObject("child"), off = new GameObject("off"), both = new GameObject("both");
		child.transform.parent = on.transform;
		child.active = false;
		GameObject sw = Box("switch", -2, typeof(TouchEnableDisable)), sw2 = Box("switch2", 2, typeof(TouchEnableDisable2));
		TouchEnableDisable t = sw.GetComponent<TouchEnableDisable>();
		t.EnableObjects = new[] { on, both };
		t.DisableObjects = new[] { off, both };
		TouchEnableDisable2 t2 = sw2.GetComponent<TouchEnableDisable2>();
		t2.EnableObjects = new[] { off };
		t2.DisableObjects = new[] { on };
		sw.active = sw2.active = true;
		Step();
		// A tap near the top edge, away from both boxes, applies nothing.
		Tap(400, 470);
		Step();
		Assert.False(on.active);
		// Enabling is recursive, so the inactive child comes on; for an object in both lists the
		// disable list wins, so both ends off.
		TapOn(sw);
		Assert.True(on.active && child.active);
		Assert.False(off.active || both.active);
		// TouchEnableDisable2 reverses it with its own lists.
		TapOn(sw2);
		Assert.True(off.active);
		Assert.False(on.active);
		// The screen point is taken while the camera is still on, because Camera.main needs an
		// active main camera.
		Vector3 p = Camera.main.WorldToScreenPoint(sw2.transform.position);
		cam.active = false;
		// With the AR camera off, a tap on the switch changes nothing.
		Tap(p.x, p.y);
		Step();
		Assert.True(on.active == false && off.active);
		// Once the camera is back on and a step has passed, taps act again.
		cam.active = true;
		Step();
		TapOn(sw);
		Assert.True(on.active);
	}

	[Fact]
	public void PressPlaysOneClipReleaseTheOtherAndSlidingOffCancelsTheLists()
	{
		Cam();
		GameObject target = new GameObject("target");
		GameObject b = Box("button", 0, typeof(Animation), typeof(TouchAndReleaseEnableDisable));
		TouchAndReleaseEnableDisable t = b.GetComponent<TouchAndReleaseEnableDisable>();
		t.PressAnimation = "down";
		t.ReleaseAnimation = "up";
		t.EnableObjects = new GameObject[0];
		t.DisableObjects = new[] { target };
		b.active = true;
		Step();
		// Pressing on the button plays the press clip; sliding the finger off to (780, 460) plays
		// the release clip and cancels the lists, so target stays active.
		Touch(400, 240);
		Step();
		Assert.Equal("down", b.animation.clip.name);
		Touch(780, 460);
		Step();
		Assert.Equal("up", b.animation.clip.name);
		Assert.True(target.active);
		Lift();
		// A full tap, press then release on the button, ends on the release clip and applies the
		// disable list.
		TapOn(b);
		Assert.Equal("up", b.animation.clip.name);
		Assert.False(target.active);
	}

	[Fact]
	public void TapPlaysTheNamedClipHereOrOnAnotherAndAnEmptyNameOnlyLogs()
	{
		Cam();
		GameObject other = Make("other", typeof(Animation));
		GameObject a = Box("a", -2, typeof(Animation), typeof(TouchForAnimation)), b = Box("b", 2, typeof(TouchToAnimateOther));
		a.GetComponent<TouchForAnimation>().AnimationName = "spin";
		TouchToAnimateOther o = b.GetComponent<TouchToAnimateOther>();
		o.AnimateObject = other;
		// An empty AnimationName only logs a message and plays nothing on the other object.
		o.AnimationName = "";
		other.active = a.active = b.active = true;
		Step();
		TapOn(a);
		Assert.Equal("spin", a.animation.clip.name);
		TapOn(b);
		Assert.False(other.animation.isPlaying);
		Assert.Contains("No Animation Defined", EngineHost.LogLines);
		o.AnimationName = "wave";
		TapOn(b);
		Assert.Equal("wave", other.animation.clip.name);
	}

	[Fact]
	public void SequencePlaysOnePairATapAndAfterTheLastWaitsForReenable()
	{
		Cam();
		GameObject x = Make("x", typeof(Animation)), y = Make("y", typeof(Animation));
		GameObject s = Box("seq", 0, typeof(TouchAnimationSequence));
		TouchAnimationSequence q = s.GetComponent<TouchAnimationSequence>();
		q.AnimateObject = new[] { x, y };
		q.AnimationName = new[] { "one", "two" };
		x.active = y.active = s.active = true;
		Step();
		// Each tap plays the next pair in order: x with "one", then y with "two".
		TapOn(s);
		Assert.Equal("one", x.animation.clip.name);
		Assert.False(y.animation.isPlaying);
		TapOn(s);
		Assert.Equal("two", y.animation.clip.name);
		x.animation.Stop();
		// After the last pair a tap plays nothing until the sequence object is disabled and
		// re-enabled, which starts it over at the first pair.
		TapOn(s);
		Assert.False(x.animation.isPlaying);
		s.active = false;
		s.active = true;
		TapOn(s);
		Assert.True(x.animation.isPlaying);
	}

	[Fact]
	public void TapPlaysTheSoundAndSound2SilencesTheOthersFirst()
	{
		Cam();
		GameObject a = Box("a", -2, typeof(TouchForSound)), b = Box("b", 2, typeof(TouchForSound2));
		a.active = b.active = true;
		Step();
		TapOn(a);
		Assert.True(a.audio.isPlaying);
		// TouchForSound2 silences a before playing its own sound.
		TapOn(b);
		Assert.True(b.audio.isPlaying);
		Assert.False(a.audio.isPlaying);
	}

	[Fact]
	public void TapOpensTheUrlInTheChosenBrowserAndAnEmptyUrlOnlyLogs()
	{
		GameObject cam = Cam();
		GameObject a = Box("a", -3, typeof(TouchToSite)), b = Box("b", 0, typeof(TouchToSite2)), c = Box("c", 3, typeof(TouchToSite2));
		a.GetComponent<TouchToSite>().URL = "http://127.0.0.1/a";
		TouchToSite2 ext = b.GetComponent<TouchToSite2>();
		ext.URL = "http://127.0.0.1/b";
		ext.UseExternalBrowser = true;
		a.active = b.active = c.active = true;
		Step();
		// c has no URL, so tapping it only logs.
		TapOn(c);
		Assert.Contains("No URL Defined", EngineHost.LogLines);
		// UseExternalBrowser sends the URL to the host's OpenURL record and not to the web view.
		TapOn(b);
		Assert.Equal(new[] { "http://127.0.0.1/b" }, EngineHost.OpenedURLs);
		Assert.Null(EtceteraAndroid.WebViewUrl);
		// By default the URL opens in the in-app web view and the AR camera goes off; OpenedURLs
		// still holds only b's URL.
		TapOn(a);
		Assert.Equal("http://127.0.0.1/a", EtceteraAndroid.WebViewUrl);
		Assert.False(cam.active);
		Assert.Single(EngineHost.OpenedURLs);
	}

	[Fact]
	public void TapPlaysTheLocalVideoFullscreenWithTheArCameraOff()
	{
		GameObject cam = Cam();
		Make("GaldarixUtils", typeof(GaldarixUtils)).active = true;
		GameObject v = Box("v", 0, typeof(TouchToPlayFullscreenVideo));
		v.GetComponent<TouchToPlayFullscreenVideo>().VideoFile = "/sdcard/clip.mp4";
		v.active = true;
		Step();
		TapOn(v);
		// The file is handed to full-screen playback and the AR camera goes off.
		Assert.Equal(new[] { "/sdcard/clip.mp4" }, EngineHost.Movies);
		Assert.False(cam.active);
		// AutoPlay asks for its video once.
		cam.active = true;
		v.GetComponent<TouchToPlayFullscreenVideo>().AutoPlay = true;
		Step(5);
		// With AutoPlay set and the camera back on, five steps add exactly one more request, two
		// in all.
		Assert.Equal(2, EngineHost.Movies.Count);
	}

	[Fact]
	public void PlaneRaycastCyclesTheCubeTextureAndOpensTheTargetInfoUrl()
	{
		Cam().AddComponent<Touch_Plane_Raycast>();
		Texture[] tex = Textures(2);
		GameObject cube = Box("cube", -2, typeof(MeshRenderer), typeof(CubeTexture)), link = Box("link", 2, typeof(Target_Info));
		// The tags route the hits from the camera's raycast: "ColorCube" cycles Textures and
		// "touch" opens Target_Info's URL.
		cube.tag = "ColorCube";
		cube.GetComponent<CubeTexture>().Textures = tex;
		link.tag = "touch";
		link.GetComponent<Target_Info>().URL = "http://127.0.0.1/offer";
		cube.active = link.active = true;
		Step();
		// With two textures, the cycle goes to index 1 and then wraps back to 0.
		TapOn(cube);
		Assert.Same(tex[1], Tex(cube));
		TapOn(cube);
		Assert.Same(tex[0], Tex(cube));
		TapOn(link);
		Assert.Equal("http://127.0.0.1/offer", EtceteraAndroid.WebViewUrl);
	}

	[Fact]
	public void ToggleComponentFlipsTheNamedComponentOncePerDebounce()
	{
		Cam();
		GameObject lamp = Make("lamp", typeof(Light)), sw = Box("switch", 0, typeof(ToggleComponent));
		ToggleComponent t = sw.GetComponent<ToggleComponent>();
		t.ObjWithComponent = lamp;
		t.NameComponent = "Light";
		t.DebounceTime = 0.5f;
		lamp.active = sw.active = true;
		Step();
		TapOn(sw);
		// The first tap turns the Light off, and a second tap within DebounceTime 0.5 is ignored;
		// after 15 more steps, the next tap turns it back on.
		Assert.False(lamp.light.enabled);
		TapOn(sw);
		Assert.False(lamp.light.enabled);
		Step(15);
		TapOn(sw);
		Assert.True(lamp.light.enabled);
	}

	static GameObject Toggle(string name, float x)
	{
		// Both boxes are built alike, so the test can show that a tap affects only the tapped
		// box's rotation and tween.
		GameObject go = Box(name, x, typeof(TouchRotate), typeof(TouchTween), typeof(ToggleScripts));
		TouchTween t = go.GetComponent<TouchTween>();
		t.objToMove = go;
		t.posMoveTo = Vector3.up;
		t._time = 0.5f;
		return go;
	}

	[Fact]
	public void ToggleScriptsGiveRotationAndTheOutTweenToTheTappedObjectOnly()
	{
		Cam();
		GameObject a = Toggle("a", -2), b = Toggle("b", 2);
		a.active = b.active = true;
		Step();
		// Tapping a moves it one unit down from (-2, 0, 10) within 20 steps and enables only its
		// TouchRotate.
		TapOn(a);
		Step(20);
		Near(new Vector3(-2, -1, 10), a.transform.position);
		Assert.True(a.GetComponent<TouchRotate>().enabled);
		Assert.False(b.GetComponent<TouchRotate>().enabled);
		// Tapping b moves b down, returns a to its start and hands rotation over to b.
		TapOn(b);
		Step(20);
		Near(new Vector3(-2, 0, 10), a.transform.position);
		Near(new Vector3(2, -1, 10), b.transform.position);
		Assert.False(a.GetComponent<TouchRotate>().enabled);
		Assert.True(b.GetComponent<TouchRotate>().enabled);
	}

	[Fact]
	public void LenticularProgressRunsFromOneAtTheLeftEdgeToZeroAtTheRight()
	{
		Cam();
		GameObject c = Box("cover", 0, typeof(MeshRenderer), typeof(LenticularCover));
		c.transform.localScale = new Vector3(4, 2, 0.01f);
		c.active = true;
		// The cover is 4 units wide and centred on x 0, so it spans -2 to 2; a touch over x 1 is 3
		// units, three quarters of the width, from the left edge, and progress is 1 - 0.75 = 0.25.
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(1, 0, 10));
		Touch(p.x, p.y);
		Step();
		Assert.Equal(0.25f, c.renderer.material.GetFloat("_Progress"), 2);
	}

	// gestures
	static void Pinch(float from, float to)
	{
		// Positions are where the fingers end up and each delta is half the spread change, so the
		// previous spread was from and the current one is to; Pinch(100, 200) puts them at 300 and
		// 500, each having moved 50.
		float d = (to - from) / 2;
		EngineHost.Touches.Clear();
		EngineHost.Touches.Add(new Touch { position = new Vector2(400 - to / 2, 240), deltaPosition = new Vector2(-d, 0), phase = TouchPhase.Moved });
		EngineHost.Touches.Add(new Touch { fingerId = 1, position = new Vector2(400 + to / 2, 240), deltaPosition = new Vector2(d, 0), phase = TouchPhase.Moved });
		Step();
	}

	[Fact]
	public void PinchScalesByTheSpreadWithinTheLimitsAndDoubleTapRestores()
	{
		GameObject g = Make("model", typeof(PinchScale));
		PinchScale p = g.GetComponent<PinchScale>();
		p.zoomModifier = 10;
		p.ScaleMin = 0.5f;
		p.ScaleMax = 3;
		g.active = true;
		Step();
		Pinch(100, 200);
		// Spreading by 100 with zoomModifier 10 gives 1 + 100 / 10 / 30, about 1.333.
		Assert.Equal(1 + 100f / 10 / 30, g.transform.localScale.x, 3);
		// Closing by 400 would take the scale below ScaleMin, so it is held at 0.5 on all axes.
		Pinch(400, 0);
		Near(new Vector3(0.5f, 0.5f, 0.5f), g.transform.localScale);
		EngineHost.Touches.Clear();
		// A double tap restores scale 1.
		EngineHost.Touches.Add(new Touch { tapCount = 2 });
		Step();
		Near(Vector3.one, g.transform.localScale);
	}

	[Fact]
	public void SwipeLeftPlaysTheNextClipSwipeRightThePreviousBothWrapping()
	{
		GameObject g = Make("model", typeof(SwipeAnimate));
		// The current clip is "c", the last in the list.
		g.animation.clip = new AnimationClip { name = "c" };
		g.GetComponent<SwipeAnimate>().animations = new[] { "a", "b", "c" };
		g.active = true;
		Step();
		// A leftward move does nothing until the finger lifts; then "c" advances and wraps to "a".
		Touch(400, 240, -60);
		Step();
		Assert.Equal("c", g.animation.clip.name);
		Lift();
		Assert.Equal("a", g.animation.clip.name);
		// A rightward swipe steps back from "a" and wraps to "c".
		Touch(400, 240, 60);
		Step();
		Lift();
		Assert.Equal("c", g.animation.clip.name);
	}

	[Fact]
	public void DragRotatesAboutTheMappedAxesAndVerticalMotionWins()
	{
		Cam();
		GameObject g = Make("model", typeof(TouchRotate));
		TouchRotate r = g.GetComponent<TouchRotate>();
		r.XforZ = r.XforY = r.YforY = true;
		g.active = true;
		Step();
		// With delta (30, 10), the 30 horizontal pixels turn about z by 30 * 1.6 * 7 / 30 = 11.2
		// degrees and the 10 vertical pixels turn about y by about 3.73; although XforY is set
		// too, y follows the vertical motion.
		Touch(400, 240, 30, 10);
		Step();
		Near(new Vector3(0, 10 * 1.6f * 7 / 30, 30 * 1.6f * 7 / 30), g.transform.eulerAngles);
	}

	[Fact]
	public void MouseOrbitTurnsAroundTheTargetAtItsDistanceAndClampsThePitch()
	{
		GameObject t = new GameObject("target");
		t.transform.position = new Vector3(1, 2, 3);
		GameObject c = Make("orbit", typeof(MouseOrbit));
		c.GetComponent<MouseOrbit>().target = t.transform;
		c.active = true;
		// Mouse X 1.2 gives a yaw of 10, and Mouse Y -30 drives the pitch to 80, where it stays;
		// the camera sits 10 units from the target, so its height is 2 + 10 * sin 80°.
		EngineHost.Axes["Mouse X"] = 1.2f;
		EngineHost.Axes["Mouse Y"] = -30f;
		Step();
		Near(new Vector3(80, 10, 0), c.transform.eulerAngles);
		Assert.Equal(10f, Vector3.Distance(t.transform.position, c.transform.position), 3);
		Assert.Equal(2 + 10 * (float)Math.Sin(80 * Math.PI / 180), c.transform.position.y, 3);
		GameObject up = Make("up", typeof(MouseOrbit));
		// A starting pitch of -10 with no input is kept; Unity reports it as 350 degrees.
		up.transform.rotation = Quaternion.Euler(-10, 0, 0);
		up.GetComponent<MouseOrbit>().target = t.transform;
		up.active = true;
		EngineHost.Axes.Clear();
		Step();
		Assert.Equal(350, up.transform.eulerAngles.x, 2);
	}

	// slides and sequences
	[Fact]
	public void SlideShowAdvancesOnItsOwnAndArrowsAndSwipesStepIt()
	{
		Cam().AddComponent<Touch_Plane_Raycast>();
		Texture[] s = Textures(3);
		GameObject show = Make("SlideShowPlane", typeof(MeshRenderer), typeof(SlideShow)), left = Box("left", -3), right = Box("right", 3);
		show.GetComponent<SlideShow>().Slides = s;
		left.tag = "leftarrow";
		right.tag = "rightarrow";
		show.active = left.active = right.active = true;
		// No slide shows for the first 205 steps, and the first is up by step 220.
		Step(205);
		Assert.Null(Tex(show));
		Step(15);
		Assert.Same(s[0], Tex(show));
		// The right arrow advances and the left steps back, each change visible 33 steps later.
		TapOn(right);
		Step(33);
		Assert.Same(s[1], Tex(show));
		TapOn(left);
		Step(33);
		Assert.Same(s[0], Tex(show));
		// A leftward swipe in the screen corner, away from both arrows, goes from the first slide
		// to the last, so it steps back and wraps.
		Touch(10, 10, -50);
		Step();
		Lift();
		Step(33);
		Assert.Same(s[2], Tex(show));
	}

	[Fact]
	public void SlideShow2WaitsItsStartDelayAndSlideButtonsChooseTheDirection()
	{
		Cam();
		Texture[] s = Textures(3);
		GameObject show = Make("show", typeof(MeshRenderer), typeof(SlideShow2));
		SlideShow2 ss = show.GetComponent<SlideShow2>();
		ss.Slides = s;
		// StartDelay 1 keeps the screen empty through 110 steps; the first slide is up by step
		// 135.
		ss.StartDelay = 1;
		ss.ImageShowDelay = 2;
		ss.TransitionTime = 0.5f;
		GameObject back = Box("back", -3, typeof(TouchToChangeSlide)), next = Box("next", 3, typeof(TouchToChangeSlide));
		// Reverse marks the back button, and both buttons drive the same show.
		back.GetComponent<TouchToChangeSlide>().Reverse = true;
		back.GetComponent<TouchToChangeSlide>().SlideShowObject = next.GetComponent<TouchToChangeSlide>().SlideShowObject = show;
		show.active = back.active = next.active = true;
		Step(110);
		Assert.Null(Tex(show));
		Step(25);
		Assert.Same(s[0], Tex(show));
		TapOn(next);
		Step(18);
		Assert.Same(s[1], Tex(show));
		TapOn(back);
		Step(18);
		Assert.Same(s[0], Tex(show));
	}

	[Fact]
	public void TextureSequencePlaysOnceHoldsTheLastAndRestartsOnReenable()
	{
		Texture[] f = Textures(3);
		GameObject screen = Make("screen", typeof(MeshRenderer)), seq = Make("seq", typeof(TextureSequence));
		TextureSequence t = seq.GetComponent<TextureSequence>();
		t.FPS = 10;
		t.SequenceObject = screen;
		t.SequenceImages = f;
		t.ResetOnEnable = true;
		screen.active = seq.active = true;
		// At FPS 10, each 0.1 s step shows the next frame, f[0] then f[1]; after five steps it
		// holds f[2] instead of looping.
		EngineHost.Step(0.1f);
		Assert.Same(f[0], Tex(screen));
		EngineHost.Step(0.1f);
		Assert.Same(f[1], Tex(screen));
		for (int i = 0; i < 3; i++) EngineHost.Step(0.1f);
		Assert.Same(f[2], Tex(screen));
		// Disabling resets the screen to the first frame at once; once re-enabled, two steps reach
		// f[1].
		seq.active = false;
		Assert.Same(f[0], Tex(screen));
		seq.active = true;
		EngineHost.Step(0.1f);
		EngineHost.Step(0.1f);
		Assert.Same(f[1], Tex(screen));
	}

	[Fact]
	public void SpriteSheetsPickTheTileByTimeWrappingOverTheSheet()
	{
		GameObject a = Make("sprite", typeof(MeshRenderer), typeof(SpriteAnimation)), b = Make("fx", typeof(MeshRenderer), typeof(AnimateTextureUV));
		SpriteAnimation sa = a.GetComponent<SpriteAnimation>();
		sa.uvAnimationTileX = 4;
		sa.uvAnimationTileY = 2;
		a.active = b.active = true;
		for (int i = 0; i < 11; i++) EngineHost.Step(0.1f);
		// The asserted offsets fit one tile per 0.1 s: at 1.1 s the 4x2 sheet is on tile 11 mod 8
		// = 3, so x is 3 * 0.25 = 0.75, and at 1.2 s tile 4 starts the other row at x 0.
		Assert.Equal(0.75f, a.renderer.material.GetTextureOffset("_MainTex").x, 3);
		Assert.Equal(new Vector2(0.25f, 0.5f), a.renderer.material.GetTextureScale("_MainTex"));
		EngineHost.Step(0.1f);
		Assert.True(Vector2.Distance(Vector2.zero, a.renderer.material.GetTextureOffset("_MainTex")) < 1e-3f);
		for (int i = 0; i < 12; i++) EngineHost.Step(0.1f);
		// b's strip has tiles 1/24 wide: after 24 steps it wraps to offset 0, and six more give
		// 6/24 = 0.25.
		Assert.True(Vector2.Distance(Vector2.zero, b.renderer.material.GetTextureOffset("_MainTex")) < 1e-3f);
		for (int i = 0; i < 6; i++) EngineHost.Step(0.1f);
		Assert.Equal(0.25f, b.renderer.material.GetTextureOffset("_MainTex").x, 3);
		Assert.Equal(1f / 24, b.renderer.material.GetTextureScale("_MainTex").x, 5);
		// The 0.15 s step brings both to 3.15 s: a is on tile 31 mod 8 = 7, x 0.75 with y 0, and b
		// is on tile 31 mod 24 = 7, offset 7/24.
		EngineHost.Step(0.15f);
		Near(new Vector2(0.75f, 0), a.renderer.material.GetTextureOffset("_MainTex"));
		Near(new Vector2(7f / 24, 0), b.renderer.material.GetTextureOffset("_MainTex"));
	}

	// timed scripts
	[Fact]
	public void TimedListsAndClipsFireOnceAfterTheirTimeWithTheArCameraOn()
	{
		GameObject cam = Cam();
		// The camera starts off, and the 60 steps with it off fire nothing; firing needs between
		// 20 and 40 steps after it is turned on.
		cam.active = false;
		GameObject on = Make("on"), off = new GameObject("off"), anim = Make("anim", typeof(Animation));
		GameObject timer = Make("timer", typeof(TimeEnableDisable), typeof(TimedAnimationPlay));
		TimeEnableDisable te = timer.GetComponent<TimeEnableDisable>();
		te.EnableObjects = new[] { on };
		te.DisableObjects = new[] { off };
		te.ActivateTime = 1;
		TimedAnimationPlay ta = timer.GetComponent<TimedAnimationPlay>();
		ta.AnimateObject = anim;
		ta.AnimationName = "intro";
		ta.ActivateTime = 1;
		anim.active = timer.active = true;
		Step(60);
		cam.active = true;
		Step(20);
		Assert.False(on.active || anim.animation.isPlaying);
		Step(20);
		Assert.True(on.active && !off.active);
		Assert.Equal("intro", anim.animation.clip.name);
		// Each fires only once: after being undone by hand, nothing repeats within 60 steps.
		on.active = false;
		anim.animation.Stop();
		Step(60);
		Assert.False(on.active || anim.animation.isPlaying);
		// Disabling and re-enabling the timer object restarts both timers.
		timer.active = false;
		timer.active = true;
		Step(40);
		Assert.True(on.active && anim.animation.isPlaying);
		// With ActivateTime 0, both fire on the first step after enabling, and again only once.
		te.ActivateTime = ta.ActivateTime = 0;
		timer.active = false;
		timer.active = true;
		Step();
		Assert.True(on.active && anim.animation.isPlaying);
		on.active = false;
		anim.animation.Stop();
		Step();
		Assert.False(on.active || anim.animation.isPlaying);
	}

	[Fact]
	public void TimedObjectsHideOrDestroyThemselvesAndDisableOnEnableHidesItsList()
	{
		GameObject hint = Make("hint", typeof(TimeFade)), boom = Make("boom", typeof(TimedSelfDestruct));
		GameObject part = new GameObject("part"), listed = new GameObject("listed"), panel = Make("panel", typeof(DisableOnEnable));
		part.transform.parent = hint.transform;
		hint.GetComponent<TimeFade>().TimeDelay = 1;
		boom.GetComponent<TimedSelfDestruct>().timeBeforeDestroy = 0.5f;
		panel.GetComponent<DisableOnEnable>().ObjectsToDisableOnEnable = new[] { listed };
		hint.active = boom.active = true;
		// TimedSelfDestruct destroys boom within 20 steps, which Unity's destroyed-object check
		// reports as false, while the hint with TimeDelay 1 is still shown; by 40 steps the hint
		// and its child are hidden.
		Step(20);
		Assert.False(boom);
		Assert.True(hint.active);
		Step(20);
		Assert.False(hint.active || part.active);
		// Reactivating the hint and its child keeps them shown for the next 20 steps.
		hint.SetActiveRecursively(true);
		Step(20);
		Assert.True(hint.active);
		// DisableOnEnable hides its list each time it is enabled, without needing a step.
		panel.active = true;
		Assert.False(listed.active);
		listed.active = true;
		panel.active = false;
		panel.active = true;
		Assert.False(listed.active);
	}

	// multi target
	const string MultiXml = "<QCARConfig><Tracking><ImageTarget name=\"front\" size=\"100 80\"/><MultiTarget name=\"box\"><Part name=\"front\"/></MultiTarget></Tracking></QCARConfig>";

	static MultiTargetEnabler Enabler(string xml)
	{
		GameObject go = Make("multi", typeof(MultiTargetEnabler));
		MultiTargetEnabler m = go.GetComponent<MultiTargetEnabler>();
		// The xml and dat contents are handed over base64-encoded; the dat bytes end up in
		// MultiTarget.dat under temporaryCachePath.
		m.xmlFile = Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
		m.datFile = Convert.ToBase64String(new byte[] { 1, 2, 3 });
		m.prefab = (GameObject)Resources.Load("Prefabs/DefaultSparkVisual");
		go.active = true;
		return m;
	}

	[Fact]
	public void MultiTargetEnablerLoadsTheDataSetAndHangsThePrefabOnTheMultiTarget()
	{
		// Loading happens on activation, with no step: box gets the event handler and one prefab
		// clone, while its part front stays empty.
		Enabler(MultiXml);
		GameObject box = GameObject.Find("box");
		Assert.NotNull(box.GetComponent<DefaultTrackableEventHandler>());
		Assert.Equal("DefaultSparkVisual(Clone)", box.transform.GetChild(0).name);
		Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Application.temporaryCachePath, "MultiTarget.dat")));
		Assert.Equal(0, GameObject.Find("front").transform.childCount);
	}

	// The tracker's handler on each multi target shows the model under it only while that target is tracked.
	[Fact]
	public void EachMultiTargetModelShowsOnlyWhileItsOwnTargetIsTracked()
	{
		Enabler(MultiXml);
		Enabler(MultiXml.Replace("box", "can"));
		// Each model gives "1" when both its renderer and collider are enabled, "0" when neither
		// is, and "?" for a mix, so "10" means only box's model is fully shown.
		Func<string> shown = () => string.Concat(new[] { "box", "can" }.Select(n => GameObject.Find(n).transform.GetChild(0))
			.Select(m => m.renderer.enabled && m.collider.enabled ? "1" : m.renderer.enabled || m.collider.enabled ? "?" : "0"));
		Step();
		Assert.Equal("00", shown());
		foreach (string seen in new[] { "box", "can" })
		{
			QCARHost.See(seen);
			Step();
			Assert.Equal(seen == "box" ? "10" : "01", shown());
			QCARHost.Lose();
			Step();
			Assert.Equal("00", shown());
		}
	}

	[Fact]
	public void MultiTargetEnablerLogsABlankAnUnloadableAndATargetlessDataSet()
	{
		// An empty xml stops at the blank check, and a non-config xml fails to load; a config
		// without a MultiTarget loads but has nothing to attach to, so solo stays without a child.
		Enabler("");
		Assert.Contains("Multi Target Enabler: XML or DAT files are blank.", EngineHost.LogLines);
		Enabler("<NotAConfig/>");
		Assert.Contains("Failed to load Multi Target.", EngineHost.LogLines);
		Enabler("<QCARConfig><Tracking><ImageTarget name=\"solo\" size=\"10 10\"/></Tracking></QCARConfig>");
		Assert.Contains("Failed to acquire trackable.", EngineHost.LogLines);
		Assert.Equal(0, GameObject.Find("solo").transform.childCount);
	}

	// camera focus
	[Fact]
	public void FocusModeIsSetAtStartAndATouchTriggersAutofocusOutsideExperiences()
	{
		Make("ARCamera", typeof(CameraFocusMode)).active = true;
		Step();
		// Starting the component sets continuous autofocus.
		Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, QCARHost.FocusMode);
		// Inside an experience a tap leaves the mode alone; outside, it triggers autofocus and
		// logs an analytics event.
		SparkMgr.m_InsideExperience = true;
		Tap(400, 240);
		Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, QCARHost.FocusMode);
		SparkMgr.m_InsideExperience = false;
		Tap(400, 240);
		Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO, QCARHost.FocusMode);
		Assert.Contains("Analytics: camera_focus", EngineHost.LogLines);
	}

	// small behaviours
	[Fact]
	public void FollowersTrackTheirTargetsEveryFrame()
	{
		GameObject cam = Cam();
		GameObject target = new GameObject("target");
		target.transform.position = new Vector3(0, 0, 2);
		GameObject looker = Make("looker", typeof(LookAtTarget)), lamp = Make("lamp", typeof(LightRangeScale)), vcam = Make("videoCam", typeof(Camera), typeof(VideoCameraControl));
		looker.GetComponent<LookAtTarget>().Target = lamp.GetComponent<LightRangeScale>().ScaleTarget = target;
		looker.active = lamp.active = vcam.active = true;
		Step();
		// The followers are set up while the target is at (0, 0, 2); the moves made afterwards
		// must be picked up on the next step.
		target.transform.position = new Vector3(4, 0, 0);
		cam.transform.position = new Vector3(1, 2, 3);
		cam.transform.rotation = Quaternion.Euler(0, 30, 0);
		cam.camera.projectionMatrix = new Matrix4x4 { m00 = 2, m11 = 3 };
		Step();
		// The looker now faces +x, towards the moved target.
		Near(Vector3.right, looker.transform.forward);
		Assert.Equal(20f, lamp.light.range, 3);
		// The video camera copies the AR camera's position, orientation and projection matrix.
		Near(cam.transform.position, vcam.transform.position);
		Near(cam.transform.forward, vcam.transform.forward);
		Assert.Equal(cam.camera.projectionMatrix, vcam.camera.projectionMatrix);
	}

	[Fact]
	public void SetupBehavioursApplyRenderQueueCutoffAndClearFlags()
	{
		// A MainMenuFixupCameraClearFlags camera started before any AR camera exists keeps Skybox;
		// one started after Cam gets Nothing.
		GameObject early = Make("menuCamera", typeof(Camera), typeof(MainMenuFixupCameraClearFlags));
		early.active = true;
		Step();
		Cam();
		GameObject menu = Make("menuCamera2", typeof(Camera), typeof(MainMenuFixupCameraClearFlags));
		GameObject overlay = Make("overlay", typeof(MeshRenderer), typeof(RenderOrder)), busy = Make("busy", typeof(MeshRenderer), typeof(GUIText), typeof(ActivityIndicator));
		// RenderOrder writes its value into the material's render queue.
		overlay.GetComponent<RenderOrder>().renderOrder = 3100;
		// After 75 steps the indicator's material cutoff is 0.5 and its text ends with " 50%".
		busy.GetComponent<ActivityIndicator>().message = busy.GetComponent<GUIText>();
		menu.active = overlay.active = busy.active = true;
		Step(75);
		Assert.Equal(CameraClearFlags.Skybox, early.camera.clearFlags);
		Assert.Equal(CameraClearFlags.Nothing, menu.camera.clearFlags);
		Assert.Equal(3100, overlay.renderer.material.renderQueue);
		Assert.Equal(0.5f, busy.renderer.material.GetFloat("_Cutoff"), 3);
		Assert.EndsWith(" 50%", busy.GetComponent<GUIText>().text);
	}

	[Fact]
	public void SparkVisualsSwitchTheirLookOnFocusMessages()
	{
		// The prefab instance, SparkVisual2 and SparkRaycastFocus all receive the same broadcast
		// focus messages below.
		GameObject star = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/DefaultSparkVisual"));
		Material grey = new Material(), lit = new Material();
		GameObject star2 = Make("star2", typeof(SparkVisual2)), plane = new GameObject("StarPlane");
		plane.AddComponent<MeshRenderer>();
		plane.transform.parent = star2.transform;
		SparkVisual2 v2 = star2.GetComponent<SparkVisual2>();
		v2.materialGrayed = grey;
		v2.materialFocused = lit;
		GameObject ray = Make("ray", typeof(SparkRaycastFocus)), focus = new GameObject("focus"), unfocus = new GameObject("unfocus");
		SparkRaycastFocus rf = ray.GetComponent<SparkRaycastFocus>();
		rf.focusState = focus;
		rf.unfocusState = unfocus;
		star2.active = ray.active = true;
		Step();
		// Before any message, SparkVisual2 shows the greyed material and the focus state object is
		// off.
		Assert.Same(grey, plane.renderer.sharedMaterial);
		Assert.False(focus.active);
		// OnGainFocus plays the scale-up clip, swaps in the focused material and shows only the
		// focus state; OnLoseFocus reverses each of these.
		foreach (GameObject g in new[] { star, star2, ray }) g.BroadcastMessage("OnGainFocus", 0, SendMessageOptions.DontRequireReceiver);
		Assert.Equal("StarScaleUp", star.animation.clip.name);
		Assert.Same(lit, plane.renderer.sharedMaterial);
		Assert.True(focus.active && !unfocus.active);
		foreach (GameObject g in new[] { star, star2, ray }) g.BroadcastMessage("OnLoseFocus", 0, SendMessageOptions.DontRequireReceiver);
		Assert.Equal("StarScaleDown", star.animation.clip.name);
		Assert.Same(grey, plane.renderer.sharedMaterial);
		Assert.True(unfocus.active && !focus.active);
	}
}
