/*
 * Drives the app's user interface in the host engine and checks several parts of it: alerts and
 * the busy indicator, the loader's progress ring, the log panel overlay, the main menu's buttons,
 * and how a dragged menu sticks to a screen side. Helpers build the pieces. App starts the full
 * app on a later run so the overlays are present. Ring sets up a loader. DropMenu builds a camera,
 * a sticking panel and a one-button menu, which Drop then drags through Touch. Taps and touches go
 * through the host engine, and Step or StepUntil advance frames between input and checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class AppUiTests : EngineTest
{
	// The app's scene on a later run, so its overlays (main menu, log panel) load at start.
	static void App()
	{
		UseServer();
		PlayerPrefs.SetInt("shown_about", 1);
		HostScene.Build();
		// Two frames run before the test goes on.
		Step(2);
	}

	// alerts and busy indicator
	// The start image is in the cache already; the video's download fails.
	[Fact]
	public void AFailedVideoDownloadShowsTheBusyDialogThenAnAlertThatHoldsTheSparksUntilOkay()
	{
		App();
		QCARHost.See("page1");
		// The test waits until page1's spark video object exists and more than 1.1 s of game time
		// has passed.
		Assert.True(StepUntil(() => GameObject.Find("SparkVisualVid(Clone)") != null && Time.time > 1.1f));
		// The copy goes into the pkg_demo folder of the temporary cache and gets a virtual time so
		// it counts as cached. Pointing the file server at /gone/ instead of /api/ makes the
		// video's download fail.
		string start = Path.Combine(EngineHost.TemporaryCachePath, "pkgs", "pkg_demo", "start1");
		File.Copy(Path.Combine(ContentFolder, "files", "demo", "start1"), start);
		FileCacheMgr.SetUtcDateTime(start, 1700000000, true);
		string files = Preferences.Instance.fileServerUrl;
		Preferences.Instance.fileServerUrl = files.Replace("/api/", "/gone/");
		EngineHost.Tap(400, 240);
		Assert.True(StepUntil(() => EtceteraAndroid.ProgressMessage != null));
		Assert.Equal("Downloading Video", EtceteraAndroid.ProgressMessage);
		Assert.True(StepUntil(() => EtceteraAndroid.AlertButton != null));
		Assert.Null(EtceteraAndroid.ProgressMessage);
		Assert.Equal("Alert", EtceteraAndroid.AlertTitle);
		Assert.Equal("Okay", EtceteraAndroid.AlertButton);
		Assert.StartsWith(Preferences.Instance.downloadError, EtceteraAndroid.AlertMessage);
		Preferences.Instance.fileServerUrl = files;
		// The URL is restored, yet thirty-one frames later a tap still does not enter the
		// experience while the alert is open. Only after Okay does the same tap enter it.
		Step(31);
		Tap(400, 240);
		Assert.False(SparkMgr.m_InsideExperience);
		EtceteraAndroid.PressAlertButton();
		Step();
		Tap(400, 240);
		Assert.True(SparkMgr.m_InsideExperience);
	}

	[Fact]
	public void ABusyDelegateReplacesTheDialogAndAnAlertWhileOneIsOpenIsDropped()
	{
		// Without a delegate the busy indicator is the progress dialog, and false with an empty
		// message closes it.
		GaldarixUtils.SetBusyIndicator(true, "Loading");
		Assert.Equal("Loading", EtceteraAndroid.ProgressMessage);
		GaldarixUtils.SetBusyIndicator(false, "");
		Assert.Null(EtceteraAndroid.ProgressMessage);
		List<bool> drawn = new List<bool>();
		// Once a delegate is set, it gets the calls instead and no dialog opens.
		GaldarixUtils.SetDrawBusyIndicatorDelegate(b => drawn.Add(b));
		GaldarixUtils.SetBusyIndicator(true, "Loading");
		Assert.Null(EtceteraAndroid.ProgressMessage);
		Assert.Equal(new[] { true }, drawn);

		string closed = "";
		// The second argument is the title, and Alert is used when it is empty. An alert raised
		// while one is open is dropped with its callback, so closed ends as 12. One raised from a
		// close callback is shown, and InsideAlert stays true until it is closed too.
		GaldarixUtils.Alert("one", "", () => { closed += "1"; GaldarixUtils.Alert("two", "Next", () => closed += "2"); });
		GaldarixUtils.Alert("dropped", "X", () => closed += "x");
		Assert.Equal("Alert", EtceteraAndroid.AlertTitle);
		Assert.Equal("one", EtceteraAndroid.AlertMessage);
		EtceteraAndroid.PressAlertButton();
		Assert.Equal("Next", EtceteraAndroid.AlertTitle);
		Assert.True(GaldarixUtils.InsideAlert());
		EtceteraAndroid.PressAlertButton();
		Assert.False(GaldarixUtils.InsideAlert());
		Assert.Equal("12", closed);
	}

	// The progress ring as the scene holds it: two half rings and a percent text, hidden at zero scale.
	static Loader Ring()
	{
		GameObject go = Make("Loader", typeof(Loader));
		Loader l = go.GetComponent<Loader>();
		l.circleGray1 = Child(go, "CircleGray1");
		l.circleGray2 = Child(go, "CircleGray2");
		l.percentText = Child(go, "PercentText", typeof(TextMesh)).GetComponent<TextMesh>();
		// scale is the size shown while loading; the zero local scale keeps the ring hidden until
		// StartLoader.
		l.scale = Vector3.one;
		go.transform.localScale = Vector3.zero;
		go.active = true;
		Step();
		return l;
	}

	// loader progress ring
	[Fact]
	public void TheRingTurnsAHalfPerHalfOfThePercentAndHidesHalfASecondAfter100()
	{
		Loader l = Ring();
		Loader.StartLoader();
		Assert.Equal(Vector3.one, l.transform.localScale);
		// Trace: 25% is half of the first half, so circleGray1 turns a quarter turn, which reads
		// back as 270 degrees. At 75% the first half is done, so circleGray1 hides and circleGray2
		// stands at the same 270.
		Loader.PercentLoaded = 25;
		Step();
		Assert.Equal("25%", l.percentText.text);
		Assert.True(l.circleGray1.active && l.circleGray2.active);
		Assert.Equal(270, l.circleGray1.transform.localEulerAngles.z, 1);
		Loader.PercentLoaded = 75;
		Step();
		Assert.False(l.circleGray1.active);
		Assert.Equal(270, l.circleGray2.transform.localEulerAngles.z, 1);
		// At 100% both halves hide, but IsReady only turns true half a second later. Then the ring
		// is scaled to zero and the percent reset; StepUntil allows 30 frames for it.
		Loader.PercentLoaded = 100;
		Step();
		float t = Time.time;
		Assert.Equal("100%", l.percentText.text);
		Assert.False(l.circleGray1.active || l.circleGray2.active);
		Assert.False(Loader.IsReady);
		Assert.True(StepUntil(() => Loader.IsReady, 30));
		Assert.True(Time.time - t > 0.49f);
		Assert.Equal(Vector3.zero, l.transform.localScale);
		Assert.Equal(0f, Loader.PercentLoaded);
	}

	[Fact]
	public void AStartDuringALoadKeepsItsPercentAndOnlyLoadsPast10PercentCountAsProgressed()
	{
		Loader l = Ring();
		Loader.StartLoader();
		// 5% is below the 10% mark and does not count as progress; 40% does.
		Loader.PercentLoaded = 5;
		Step();
		Assert.False(Loader.Progressed);
		Loader.PercentLoaded = 40;
		Step();
		Assert.True(Loader.Progressed);
		// A second StartLoader during a load keeps the 40%. EndLoader finishes at once and hides
		// the ring, and the next StartLoader clears Progressed.
		Loader.StartLoader();
		Assert.Equal(40f, Loader.PercentLoaded);
		Loader.EndLoader();
		Assert.True(Loader.IsReady);
		Assert.Equal(Vector3.zero, l.transform.localScale);
		Loader.StartLoader();
		Assert.False(Loader.Progressed);
	}

	static GameObject LogCamera() => GameObject.Find("LogPanelScene").transform.Find("Camera").gameObject;

	// log panel
	[Fact]
	public void TheLogPanelLoadedAtStartShowsTheAppLogOverTheCameraImage()
	{
		App();
		Assert.Contains(HostScene.LogPanelOverlay, EngineHost.LoadedLevels);
		GameObject cam = LogCamera();
		Assert.True(cam.active);
		// Clear flags of Nothing draw the log over the camera image without clearing it. The
		// StartsWith check proves the whole log begins with the label's text.
		Assert.Equal(CameraClearFlags.Nothing, cam.camera.clearFlags);
		MyLog.Log("hello panel");
		Step();
		UILabel label = GameObject.Find("LogLabel").GetComponent<UILabel>();
		Assert.Contains("hello panel\n", label.text);
		Assert.StartsWith(label.text, MyLog.myLog);
	}

	[Fact]
	public void WithoutAnARCameraOrWithTheLogOffThePanelKeepsClearingAndStaysHiddenUntilShown()
	{
		// Only the log panel is built, with no AR camera, and log output is off.
		Preferences.Instance.outputMyLog = false;
		HostScene.BuildLogPanel();
		Step(2);
		GameObject cam = LogCamera();
		UILabel label = cam.GetComponentsInChildren<UILabel>(true).Single();
		Assert.False(cam.active);
		Assert.NotEqual(CameraClearFlags.Nothing, cam.camera.clearFlags);
		MyLog.Log("while hidden");
		Step();
		// Nothing reaches the label while it is hidden. Once m_IsVisible is set, the camera comes
		// on and the label shows the whole log, the hidden line included.
		Assert.Null(label.text);
		MyLog.m_IsVisible = true;
		MyLog.Log("shown");
		Step();
		Assert.True(cam.active);
		Assert.Equal(MyLog.myLog, label.text);
		Assert.EndsWith("while hidden\nshown\n", label.text);
	}

	[Fact]
	public void TheLogPanelClipsToTheWholeWidthAndHalfTheHeightOfItsContainer()
	{
		GameObject go = Make("LogPanel", typeof(UIPanel), typeof(LogPanel));
		UIPanel panel = go.GetComponent<UIPanel>();
		panel.clipping = UIDrawCall.Clipping.SoftClip;
		go.active = true;
		Step();
		Assert.Contains(" res is: SD", MyLog.myLog);
		// With no container, the range traces an 800 by 480 area: x is half the width, y is minus
		// a quarter of the height, and the size is the full width by half the height.
		Assert.Equal(new Vector4(400, -120, 800, 240), panel.clipRange);
		GameObject box = Make("Box");
		box.transform.localScale = new Vector3(600, 300, 1);
		go.GetComponent<LogPanel>().container = box.transform;
		Step();
		// A 600 by 300 box gives 300, -75, 600, 150 by the same rule.
		Assert.Equal(new Vector4(300, -75, 600, 150), panel.clipRange);
		// With clipping None the range is no longer updated, and a warning is logged instead.
		panel.clipping = UIDrawCall.Clipping.None;
		box.transform.localScale = new Vector3(200, 100, 1);
		Step();
		Assert.Equal(new Vector4(300, -75, 600, 150), panel.clipRange);
		Assert.Contains(EngineHost.LogLines, l => l.StartsWith("This UIPanel has no clipping set"));
	}

	static MainMenu Menu() => GameObject.Find("Button0 (button_open_menu)").GetComponent<MainMenu>();

	// main menu
	[Fact]
	public void TheMenuOpensAndEachButtonActsThroughTheHandler()
	{
		App();
		MainMenu m = Menu();
		// The label reads galdarix while closed and back while open; twenty frames let the opening
		// animation end.
		Assert.Equal("galdarix", m.label.text);
		Assert.False(m.buttons[0].active);
		Tap(640, 96);
		Step(20);
		Assert.Equal("back", m.label.text);
		Assert.All(m.buttons, b => Assert.True(b.active));
		// Taps from y 168 downward, 60 px apart, hit the instructions movie, the offers web view,
		// the instructions page and the torch.
		Tap(640, 168);
		Assert.Equal("instructions.m4v", EngineHost.Movies.Single());
		Tap(640, 228);
		Assert.True(StepUntil(() => EtceteraAndroid.WebViewUrl != null));
		Assert.Equal(Preferences.Instance.offersUrl, EtceteraAndroid.WebViewUrl);
		EtceteraAndroid.CloseWebView();
		Tap(640, 288);
		Assert.NotNull(GameObject.Find("Instructions"));
		// While the instructions page is open, a tap at y 348 only closes it; the next taps there
		// turn the torch on and off.
		Tap(640, 348);
		Assert.Null(GameObject.Find("Instructions"));
		Assert.False(QCARHost.TorchOn);
		Tap(640, 348);
		Assert.True(QCARHost.TorchOn);
		Tap(640, 348);
		Assert.False(QCARHost.TorchOn);
		Tap(640, 96);
		Step(20);
		Assert.Equal("galdarix", m.label.text);
	}

	// Without offers, instructions come up to its place (y 228); the torch stays at y 288 but takes no taps.
	[Fact]
	public void AHiddenButtonLeavesTheRowAndTheOthersMoveUpWhileAHiddenTorchOnlyLosesInput()
	{
		App();
		MainMenu m = Menu();
		GameObject offers = m.buttons[1];
		m.HideOffersButton();
		m.HideTorchButton();
		Step();
		// The hidden offers button leaves the list, so three remain. The torch, now at index 2,
		// stays active but has its collider and sprite off.
		Assert.Equal(3, m.buttons.Count);
		Tap(640, 96);
		Step(20);
		Assert.False(offers.active);
		Assert.True(m.buttons[2].active);
		Assert.False(m.torchCollider.enabled || m.torchSlicedSprite.enabled);
		Tap(640, 228);
		Assert.Null(EtceteraAndroid.WebViewUrl);
		Assert.NotNull(GameObject.Find("Instructions"));
		Tap(640, 288);
		Assert.False(QCARHost.TorchOn);
	}

	// A menu on a panel that sticks to a side of a 16 x 10 unit screen, seen from 10 units (48 px a unit).
	static MainMenu DropMenu(bool onPanel = false)
	{
		GameObject cam = Make("UICamera", typeof(Camera), typeof(UICamera));
		// A 53.13 degree field of view has a half-angle tangent of 0.5, so from 10 units away the
		// view is 10 units high.
		cam.camera.fieldOfView = 53.13f;
		cam.transform.position = new Vector3(0, 0, -10);
		GameObject panel = Make("Panel", typeof(MainMenuUIStick));
		MainMenuUIStick stick = panel.GetComponent<MainMenuUIStick>();
		stick.side = UIAnchor.Side.BottomRight;
		// Padding starts as left 1, right 2, top 3, bottom 4, which the drop test follows as the
		// side changes.
		stick.padding = new RectOffset(1, 2, 3, 4);
		stick.targetResolution = new Vector2(16, 10);
		GameObject open = Child(panel, "Open", typeof(BoxCollider));
		if (onPanel) {
			panel.AddComponent<UIPanel>();
			stick.ObjectwithUIScript = open.transform;
			open.AddComponent<UISprite>();
			open.transform.localScale = new Vector3(2, 2, 1);
		}
		GameObject button = Make("Button", typeof(TweenPosition));
		button.GetComponent<TweenPosition>().enabled = false;
		MainMenu m = open.AddComponent<MainMenu>();
		m.busySprite = Child(open, "Busy");
		m.animationDuration = 0.5f;
		m.offsetY = 1.5f;
		m.stepy = 1.25f;
		m.panelObject = panel;
		m.ParentObjectsToRotate = new List<GameObject>();
		m.buttons = new List<GameObject> { button };
		cam.active = button.active = panel.active = true;
		Step();
		return m;
	}

	static void Touch(Vector2 at, TouchPhase phase)
	{
		EngineHost.Touches.Clear();
		// Each touch carries a 5 px delta, and a frame runs so the menu reads it.
		EngineHost.Touches.Add(new Touch { position = at, deltaPosition = new Vector2(5, 5), phase = phase });
		Step();
	}

	// The finger takes the menu from where it stands and lets it go at this point of the screen.
	static void Drop(MainMenu m, Vector3 to)
	{
		Step();
		Vector2 at = GameObject.Find("UICamera").camera.WorldToScreenPoint(m.transform.position);
		Touch(at, TouchPhase.Began);
		Touch(at + new Vector2(5, 5), TouchPhase.Moved);
		// The drag moves the panel's parent to the drop point just before the finger lifts at the
		// screen centre. The last frame lets the stick settle.
		m.transform.parent.position = to;
		Touch(new Vector2(400, 240), TouchPhase.Ended);
		EngineHost.Touches.Clear();
		Step();
	}

	// Dropped top left, then (opened, so the drag closes it) bottom left.
	[Fact]
	public void AMenuDroppedHighSlipsDownDroppedLowSlipsUpAndItsPaddingFollowsTheSide()
	{
		MainMenu m = DropMenu();
		MainMenuUIStick stick = m.panelObject.GetComponent<MainMenuUIStick>();
		TweenPosition tween = m.buttons[0].GetComponent<TweenPosition>();
		Drop(m, new Vector3(-5, 3, 0));
		Assert.Equal(UIAnchor.Side.TopLeft, stick.side);
		Assert.True(stick.enabled);
		// Trace: from bottom right to top left both axes flip, so left and right swap to 2, 1 and
		// top and bottom to 4, 3. At the top the menu slips down, and its button tween ends at
		// offsetY, 1.5.
		Assert.Equal(new[] { 2, 1, 4, 3 }, new[] { stick.padding.left, stick.padding.right, stick.padding.top, stick.padding.bottom });
		Assert.Equal(MainMenu.EMenuAnimationType.EMenuAnimation_SlipDown, m.GetAnimationType());
		Assert.Equal(1.5f, tween.to.y, 3);
		Vector2 at = GameObject.Find("UICamera").camera.WorldToScreenPoint(m.transform.position);
		Tap(at.x, at.y);
		Assert.True(m.buttons[0].active);
		// Dropping while open closes the menu. Going from top to bottom swaps only top and bottom
		// back to 3, 4, and the tween target turns to -1.5.
		Drop(m, new Vector3(-5, -3, 0));
		Assert.False(m.buttons[0].active);
		Assert.Equal(UIAnchor.Side.BottomLeft, stick.side);
		Assert.Equal(new[] { 2, 1, 3, 4 }, new[] { stick.padding.left, stick.padding.right, stick.padding.top, stick.padding.bottom });
		Assert.Equal(MainMenu.EMenuAnimationType.EMenuAnimation_Slip, m.GetAnimationType());
		Assert.Equal(-1.5f, tween.to.y, 3);
	}

	// On a panel of its own the 2 x 2 menu stands in the padded bottom right corner by half its size.
	[Fact]
	public void AMenuOnItsOwnPanelStandsInItsCornerByHalfItsSize()
	{
		MainMenu m = DropMenu(true);
		// The two positions are compared through their ToString forms rather than component by
		// component.
		Assert.Equal(new Vector3(6.5f, -3.5f, 0).ToString(), m.panelObject.transform.localPosition.ToString());
	}
}
