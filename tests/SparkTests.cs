/*
 * Drives the spark scene end to end through the engine test host and checks spark objects, the
 * model loader ring, the video player and the web view. Each test taps, pinches and steps frames
 * against content that is either served by UseServer or written by Serve. Serve puts page JSON
 * under pages/demo and raw files under files/demo, using text built by Page, Spark, Video and AR
 * with single quotes that Serve turns into double quotes. Open builds the scene and must come
 * before See, which waits until the new page's sparks stand. Cached names where a downloaded file
 * lands, so tests can prefill it or compare it with the served bytes.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using State = VideoPlayerHelper.MediaState;

public class SparkTests : EngineTest
{
	/// <summary>
	/// File time in seconds, used as ir_file_utime and as the base for the cached file times that
	/// tests set; Page writes 'updated' as the same number with three zeros appended, in
	/// milliseconds.
	/// </summary>
	const ulong T = 1700000000;

	// A content server on a copy of the sample content, with these pages (page1..3) and files of package demo.
	static void Serve(params string[] nameText)
	{
		// Pages go to pages/demo/<name>.json and files go to files/demo/<name> with no extension,
		// in this test's own copy of the content.
		string own = OwnServer();
		// Arguments come in name and text pairs, so an odd count throws on nameText[i + 1].
		for (int i = 0; i < nameText.Length; i += 2)
		{
			// Any name starting with "page" is taken as a page, so a file id must not start that
			// way.
			bool page = nameText[i].StartsWith("page");
			// Every single quote becomes a double quote, so a text cannot hold a literal
			// apostrophe.
			File.WriteAllText(Path.Combine(own, page ? "pages" : "files", "demo", nameText[i] + (page ? ".json" : "")), nameText[i + 1].Replace('\'', '"'));
		}
	}

	/// <summary>
	/// A 200 by 150 page whose json_data array holds the given sparks joined by commas.
	/// </summary>
	static string Page(string name, params string[] sparks) => "{'tid':'demo','name':'" + name + "','title':'T','image_file_name':'" + name
		+ ".jpg','updated':1700000000000,'size_x':200,'size_y':150,'json_data':[" + string.Join(",", sparks) + "]}";
	/// <summary>
	/// Spark x is a percentage across the page at height 50, with an 80 by 80 percent region at
	/// 10,10; extra is added to the spark's own fields and must start with a comma, as in
	/// ",'isExitButtonVisible':true".
	/// </summary>
	static string Spark(int x, string content, string extra = "") => "{'name':'S" + x + "','spark_x_p':" + x
		+ ",'spark_y_p':50,'region_x_p':10,'region_y_p':10,'region_width_p':80,'region_height_p':80" + extra + ",'content':{" + content + "}}";
	/// <summary>
	/// Content playing file video1 with time T; end is appended after that time and must start with
	/// a comma or be empty.
	/// </summary>
	static string Video(string end) => "'type':'video','ir_file_data':{'tid':'demo','file_id':'video1'},'ir_file_utime':" + T + end;
	/// <summary>
	/// Android AR content for file id with time T; y_position 10 is what puts the model at local y
	/// 10.
	/// </summary>
	static string AR(string id) => "'type':'ar','ir_file_data_android':{'tid':'demo','file_id':'" + id + "'},'ir_file_utime_android':" + T + ",'y_position':10";

	static Transform[] Sparks()
	{
		GameObject b = GameObject.Find("SparkMgrBaseObj");
		// Returns the children of SparkMgrBaseObj in order, or none when no page has been seen.
		return b == null ? new Transform[0] : b.transform.Cast<Transform>().ToArray();
	}

	/// <summary>
	/// A spark with no clip reads as not focused, because ?. yields null there.
	/// </summary>
	static bool Focused(Transform t) => t.GetComponent<Animation>().clip?.name == "StarScaleUp";

	// The app's scene on a later run, the camera on this page.
	static void Open(string page, int sparks)
	{
		// Marks the about screen as shown before the scene is built, as on a later run.
		PlayerPrefs.SetInt("shown_about", 1);
		HostScene.Build();
		See(page, sparks);
	}

	// The camera leaves the page it was on, then sees this one until its sparks stand and a tap is taken again (a second on).
	static void See(string page, int sparks)
	{
		// Losing the target first makes the next find a fresh one, even when it is the same page.
		QCARHost.Lose();
		Step();
		QCARHost.See(page);
		float t = Time.time;
		// Two parents up from a spark is the page (spark, SparkMgrBaseObj, page), and the wait of
		// over 1.1 s lets taps be taken again.
		Assert.True(StepUntil(() => Sparks().Length == sparks && Sparks()[0].parent.parent.name == page && Time.time > t + 1.1f));
		Step();
	}

	static string Cached(string id) => Path.Combine(EngineHost.TemporaryCachePath, "pkgs", "pkg_demo", id);

	// A tap on the seen page's AR spark places its model; the camera then loses the page and the model hides.
	static GameObject LaunchModelAndLose()
	{
		// The point 400,240 is where these tests tap a page's single spark.
		Tap(400, 240);
		Assert.True(StepUntil(() => GameObject.Find("DemoModel(Clone)") != null));
		GameObject model = GameObject.Find("DemoModel(Clone)");
		QCARHost.Lose();
		// The model is only hidden, not destroyed, so the reference stays usable for later checks.
		Assert.True(StepUntil(() => !model.active));
		return model;
	}

	/// <summary>
	/// Passes when the two points are less than 0.01 apart; the message shows both.
	/// </summary>
	static void Near(Vector3 want, Vector3 got) => Assert.True(Vector3.Distance(want, got) < 0.01f, want + " != " + got);

	/// <summary>
	/// Gives false if StepUntil gives up before the state is PLAYING.
	/// </summary>
	static bool Plays() => StepUntil(() => VideoManager.Instance.CurrentState == State.PLAYING);

	// sparks
	[Fact]
	public void APageGetsItsSparksOnTheTargetTheCentreOneFocusedAndATapLaunchesOne()
	{
		UseServer();
		Open("page1", 3);
		Transform[] s = Sparks();
		// Sample page1 holds a video, a link and an AR spark, and they are built in that order.
		Assert.Equal(new[] { "SparkVisualVid(Clone)", "SparkVisualWeb(Clone)", "SparkVisualAR(Clone)" }, s.Select(t => t.name));
		// The centre spark sits at local x 0 and the other two at -70 and 70.
		Assert.Equal(new[] { 0f, -70f, 70f }, s.Select(t => t.localPosition.x));
		Assert.Equal(new[] { true, false, false }, s.Select(Focused));
		// The point 680,240 lands on the right-hand AR spark.
		Tap(680, 240);
		Assert.Equal("Demo model", SparkMgr.ActiveSparkDescs.m_Name);
		Assert.True(SparkMgr.m_InsideExperience);
		// Every spark is hidden while inside an experience.
		Assert.All(s, t => Assert.False(t.gameObject.active));
	}

	// Sparks at x 60, 200 (focused) and 340: a tap picks within 100 px, 120 for the focused one, which also wins unless another is 12.5 px closer.
	[Fact]
	public void AFocusedSparkKeepsTapsAFifthBeyondTheRadiusAndAgainstASlightlyCloserOne()
	{
		// At width 400 the link, video and AR sparks fall at screen x 60, 200 and 340.
		EngineHost.ScreenWidth = 400;
		UseServer();
		Open("page1", 3);
		// This tap is 110 px from the link at 60,240, which is over 100, and about 178 px from the
		// video, which is over 120, so nothing launches.
		Tap(60, 350);
		Step(3);
		Assert.Null(SparkMgr.ActiveSparkDescs);
		Assert.Null(EtceteraAndroid.WebViewUrl);
		// This tap is 40 px from the link and 100 px from the focused video; the link is more than
		// 12.5 px closer, so it wins.
		Tap(100, 240);
		Assert.True(StepUntil(() => EtceteraAndroid.WebViewUrl != null));
		Assert.Equal("Demo link", SparkMgr.ActiveSparkDescs.m_Name);
		EtceteraAndroid.CloseWebView();
		float t = Time.time;
		// Waits for the view to come back after the web view closes: the 1.1 s delay, three
		// sparks, the centre one focused and the camera object present.
		Assert.True(StepUntil(() => Time.time > t + 1.1f && Sparks().Length == 3 && Focused(Sparks()[0]) && GameObject.Find("ARCamera") != null));
		// This tap is about 98.9 px from the link and 109.6 px from the video, so both are in
		// range; the link is only 10.7 px closer, so the focused video wins.
		Tap(122, 317);
		Assert.Equal("Demo video", SparkMgr.ActiveSparkDescs.m_Name);
		Assert.True(SparkMgr.m_IsPlayingVideo);
	}

	// The last case goes straight from one page to another, as the tracker may.
	[Fact]
	public void AnotherPageReplacesTheSparksAndALostTargetTakesThemAway()
	{
		UseServer();
		Open("page1", 3);
		GameObject old = Sparks()[1].gameObject;
		See("page2", 1);
		// Unity's == reports a destroyed object as null.
		Assert.True(old == null);
		GameObject link = Sparks()[0].gameObject;
		Assert.Equal("SparkVisualWeb(Clone)", link.name);
		Assert.True(Focused(link.transform));
		QCARHost.Lose();
		Assert.True(StepUntil(() => link == null));
		// Losing the target also removes the sparks' base object.
		Assert.Null(GameObject.Find("SparkMgrBaseObj"));
		See("page1", 3);
		// Here page3 follows page1 with no lost target in between, so the wait has a longer limit.
		QCARHost.See("page3");
		Assert.True(StepUntil(() => Sparks().Length == 1 && Sparks()[0].parent.parent.name == "page3", 600));
	}

	// The camera goes straight on to a page whose data does not parse: the last page's sparks go.
	[Fact]
	public void APageWhoseDataDoesNotParseTakesTheLastPagesSparksAway()
	{
		// Here json_data is an object, not an array; Serve sets up the content, so UseServer is
		// not needed.
		Serve("page2", "{'tid':'demo','name':'page2','updated':1700000100000,'json_data': {},'size_x':200,'size_y':150}");
		Open("page1", 3);
		QCARHost.See("page2");
		// The base object moves under page2 but holds no sparks.
		Assert.True(StepUntil(() => Sparks().Length == 0 && GameObject.Find("SparkMgrBaseObj")?.transform.parent.name == "page2"));
	}

	[Fact]
	public void AnUnknownTypeIsSkippedALinkWithoutURLDoesNothingAndOneWithAVideoURLOpensIt()
	{
		// A link with no URL at 50 and an unknown type at 85; only the link becomes a spark.
		Serve("page1", Page("page1", Spark(50, "'type':'link'"), Spark(85, "'type':'hologram'")),
			"page2", Page("page2", Spark(50, "'type':'link','video_url':'http://127.0.0.1/v.mp4'")));
		Open("page1", 1);
		Assert.Contains("Unknown type of experience: hologram", MyLog.myLog);
		// Tapping the link without a URL opens no web view and leaves the camera on.
		Tap(400, 240);
		Step(3);
		Assert.Null(EtceteraAndroid.WebViewUrl);
		Assert.True(GameObject.Find("ARCamera").active);
		See("page2", 1);
		Tap(400, 240);
		Assert.True(StepUntil(() => EtceteraAndroid.WebViewUrl != null));
		// A video_url on a link is what the web view opens.
		Assert.Equal("http://127.0.0.1/v.mp4", EtceteraAndroid.WebViewUrl);
	}

	// AR experience
	[Fact]
	public void AnARSparkDownloadsTheBundleWithTheRingPlacesItOnTheTargetAndCachesTheFile()
	{
		UseServer();
		Open("page3", 1);
		Transform ring = GameObject.Find("Loader").transform;
		Tap(400, 240);
		// The ring shows at full scale right after the tap, while the bundle downloads.
		Assert.Equal(Vector3.one, ring.localScale);
		Assert.True(StepUntil(() => GameObject.Find("DemoModel(Clone)") != null));
		Transform model = GameObject.Find("DemoModel(Clone)").transform;
		Assert.Equal("page3", model.parent.name);
		Near(new Vector3(0, 10, 0), model.localPosition);
		Near(Vector3.one, model.localScale);
		Assert.True(ARExperienceMgr.HaveActiveExperience());
		// The ring is hidden again once the model stands.
		Assert.Equal(Vector3.zero, ring.localScale);
		Assert.Equal(File.ReadAllBytes(Path.Combine(ContentFolder, "files", "demo", "bundle1")), File.ReadAllBytes(Cached("bundle1")));
		// The cached copy takes the spark's ir_file_utime as its time.
		Assert.Equal(T, FileCacheMgr.GetVirtDateTime(Cached("bundle1")));
	}

	[Fact]
	public void ACachedBundleIsUsedWhenItsTimeIsUnder4SecondsOffElseDownloaded()
	{
		// The file "near" is served as plain text, not a bundle, and "far" is served as a bundle
		// of FarModel.
		Serve("near", "x", "far", "UnityAssetBundle\nFarModel",
			"page1", Page("page1", Spark(50, AR("near"))), "page2", Page("page2", Spark(50, AR("far"))));
		Open("page1", 1);
		foreach (string id in new[] { "near", "far" })
		{
			File.WriteAllText(Cached(id), "UnityAssetBundle\nCachedModel");
			// Near is 3 s off T, under 4, so its cached copy is used; far is 4 s off, not under 4,
			// so it is downloaded again.
			FileCacheMgr.SetUtcDateTime(Cached(id), id == "near" ? T - 3 : T + 4, true);
		}
		Tap(400, 240);
		// CachedModel shows that the copy with the near time was loaded rather than the served
		// text.
		Assert.True(StepUntil(() => GameObject.Find("CachedModel(Clone)") != null));
		See("page2", 1);
		Tap(400, 240);
		Assert.True(StepUntil(() => GameObject.Find("FarModel(Clone)") != null));
		Assert.Equal("page2", GameObject.Find("FarModel(Clone)").transform.parent.name);
		// The fresh download resets the cached time to T.
		Assert.Equal(T, FileCacheMgr.GetVirtDateTime(Cached("far")));
	}

	[Fact]
	public void ACachedFileThatIsNoBundleIsFetchedAgainAndADownloadThatIsNoneClosesTheExperience()
	{
		Serve("page1", Page("page1", Spark(50, AR("bundle1"))), "page2", Page("page2", Spark(50, AR("video1"))));
		Open("page1", 1);
		// The cached bundle1 has a matching time but is not a bundle, yet DemoModel still appears
		// because the file is fetched again.
		File.WriteAllText(Cached("bundle1"), "no bundle");
		FileCacheMgr.SetUtcDateTime(Cached("bundle1"), T, true);
		Tap(400, 240);
		Assert.True(StepUntil(() => GameObject.Find("DemoModel(Clone)") != null));
		See("page2", 1);
		// Page2's AR spark points at video1, which downloads but is not a bundle.
		Tap(400, 240);
		Assert.True(SparkMgr.m_InsideExperience);
		Assert.True(StepUntil(() => !SparkMgr.m_InsideExperience));
		Assert.Contains("Error downloading content: file is not an AssetBundle", MyLog.myLog);
		Assert.False(ARExperienceMgr.HaveActiveExperience());
		Assert.True(Sparks()[0].gameObject.active);
		// After that failure the spark is visible again and the ring is hidden.
		Assert.Equal(Vector3.zero, GameObject.Find("Loader").transform.localScale);
	}

	// The failed download leaves no request behind that would keep the ring at 100% and hide the next one's.
	[Fact]
	public void AfterAFailedDownloadTheNextShowsTheRingUntilHalfASecondAfterItsEnd()
	{
		UseServer();
		Open("page3", 1);
		string files = Preferences.Instance.fileServerUrl;
		// Changing /api/ to /gone/ makes the file download return 404.
		Preferences.Instance.fileServerUrl = files.Replace("/api/", "/gone/");
		Tap(400, 240);
		Assert.True(StepUntil(() => !SparkMgr.m_InsideExperience));
		Assert.Contains("Error downloading content: 404", MyLog.myLog);
		Preferences.Instance.fileServerUrl = files;
		// The following 40 steps give the failed experience time to close before the next tap.
		Step(40);
		Transform ring = GameObject.Find("Loader").transform;
		Tap(400, 240);
		Assert.Equal(Vector3.one, ring.localScale);
		float t = Time.time;
		Assert.True(StepUntil(() => ring.localScale == Vector3.zero));
		// The ring must stay up for over 0.4 s after the tap, not be left hidden by the failed
		// request.
		Assert.True(Time.time > t + 0.4f, "hidden after " + (Time.time - t) + " s");
		Assert.True(StepUntil(() => GameObject.Find("DemoModel(Clone)") != null));
	}

	[Fact]
	public void AClosedModelIsKeptForItsNextLaunchAndALoadIsDroppedWhenItsPackageGoes()
	{
		UseServer();
		Open("page3", 1);
		Tap(400, 240);
		// A load is pending right after the tap.
		Assert.True(ARExperienceMgr.HavePendingExperience());
		// Switching to the same package drops the pending load, leaves the cache empty and places
		// no model.
		TargetMgr.GetInstance().SwitchToNewTID("demo");
		Assert.True(StepUntil(() => !ARExperienceMgr.HavePendingExperience()));
		Assert.Contains("Experience was aborted", MyLog.myLog);
		Assert.Empty(GameObject.Find("ARExperienceMgr").GetComponent<ARExperienceMgr>().m_ExperienceCache);
		Assert.Null(GameObject.Find("DemoModel(Clone)"));
		See("page3", 1);
		GameObject model = LaunchModelAndLose();
		Assert.True(model != null);
		See("page3", 1);
		Tap(400, 240);
		// The next launch reuses the same hidden model object and places it under page3 again.
		Assert.True(model.active);
		Assert.Equal("page3", model.transform.parent.name);
	}

	// The reloaded package takes the cached model with its old target; a failed fetch of a new one blocks no later one.
	[Fact]
	public void AModelGoneWithItsTargetIsFetchedAgainAfterAFailedFetch()
	{
		UseServer();
		Open("page3", 1);
		GameObject model = LaunchModelAndLose();
		TargetPackageMgr mgr = (TargetPackageMgr)TargetMgr.GetInstance();
		// Reloads the package; the model cached with the old target is destroyed.
		Assert.True(mgr.LoadPackageFromCacheOrDownload("demo", true, true));
		Assert.True(StepUntil(() => model == null && !mgr.PackageDownloadInProgress()));
		See("page3", 1);
		// With the cached file deleted and the server path broken, this fetch fails.
		File.Delete(Cached("bundle1"));
		string files = Preferences.Instance.fileServerUrl;
		Preferences.Instance.fileServerUrl = files.Replace("/api/", "/gone/");
		Tap(400, 240);
		Assert.True(StepUntil(() => !SparkMgr.m_InsideExperience));
		Preferences.Instance.fileServerUrl = files;
		Step(40);
		// Once the URL is restored, a tap fetches the file again.
		Tap(400, 240);
		Assert.True(StepUntil(() => GameObject.Find("DemoModel(Clone)") != null));
	}

	// video on the target
	[Fact]
	public void AVideoSparkDownloadsItsFilesAndPlaysOnTheTargetFadingInAndATapPausesIt()
	{
		UseServer();
		Open("page1", 3);
		Tap(400, 240);
		VideoManager v = VideoManager.Instance;
		Assert.True(Plays());
		// The video spark caches both start1 and video1.
		Assert.True(File.Exists(Cached("start1")) && File.Exists(Cached("video1")));
		Assert.Equal("SparkMgrBaseObj", v.transform.parent.name);
		Vector3[] inner = v.GetComponent<MeshFilter>().mesh.vertices, outer = v.border.GetComponent<MeshFilter>().mesh.vertices;
		// Region 80 % of the 200 by 150 page gives 160 by 120, so the outer corners sit at ±80,
		// ±60; the inner mesh is inset 6 on each side, and y 0.01 lifts both meshes off the
		// target.
		Near(new Vector3(-74, 0.01f, -54), inner[0]);
		Near(new Vector3(74, 0.01f, 54), inner[3]);
		Near(new Vector3(-80, 0.01f, -60), outer[0]);
		Near(new Vector3(80, 0.01f, 60), outer[3]);
		// The video fades in from below 1 and reaches full alpha 1 within 20 steps.
		Assert.True(v.renderer.material.GetFloat("_AlphaVal") < 1f);
		Step(20);
		Assert.Equal(1f, v.renderer.material.GetFloat("_AlphaVal"));
		VideoControlSwitcher sw = GameObject.Find("MenuPlane").GetComponent<VideoControlSwitcher>();
		Assert.False(sw.buttonPlay.gameObject.active);
		// Tapping a playing video pauses it and shows the play button; tapping again resumes.
		Tap(400, 240);
		Assert.Equal(State.PAUSED, v.CurrentState);
		Assert.True(sw.buttonPlay.gameObject.active);
		Tap(400, 240);
		Assert.True(Plays());
		Assert.False(sw.buttonPlay.gameObject.active);
	}

	[Fact]
	public void AtItsEndAVideoLoopsOnReplayOpensTheURLOnOpenURLAndClosesWithoutControls()
	{
		// A one-second video, so 60 steps are enough to pass its end.
		QCARHost.VideoLength = 1f;
		Serve("page1", Page("page1", Spark(50, Video(",'onVideoEnded':'replay'"))),
			"page2", Page("page2", Spark(50, Video(",'onVideoEnded':'Open URL','onVideoEndedUrl':'http://127.0.0.1/end'"))),
			"page3", Page("page3", Spark(50, Video(",'onVideoEnded':'showControls'"))));
		Open("page1", 1);
		Tap(400, 240);
		Assert.True(Plays());
		Step(60);
		Assert.Contains("HandleStateChange REACHED_END", EngineHost.LogLines);
		// With 'replay' the video is still playing after REACHED_END.
		Assert.Equal(State.PLAYING, VideoManager.Instance.CurrentState);
		Assert.True(SparkMgr.m_IsPlayingVideo);
		See("page2", 1);
		Tap(400, 240);
		Assert.True(StepUntil(() => EtceteraAndroid.WebViewUrl != null));
		Assert.Equal("http://127.0.0.1/end", EtceteraAndroid.WebViewUrl);
		EtceteraAndroid.CloseWebView();
		See("page3", 1);
		Tap(400, 240);
		Assert.True(Plays());
		// With showControls but no videoEndedControls, the end closes the experience, detaches the
		// player and turns its renderer off.
		Assert.True(StepUntil(() => !SparkMgr.m_InsideExperience));
		Assert.Null(VideoManager.Instance.transform.parent);
		Assert.False(VideoManager.Instance.renderer.enabled);
	}

	[Fact]
	public void TheEndControlsStandInARowAndReplayLinkAndExitAct()
	{
		QCARHost.VideoLength = 1f;
		Serve("page1", Page("page1", Spark(50, Video(",'onVideoEnded':'showControls','videoEndedControls':"
			+ "{'isReplayButtonVisible':true,'isExitButtonVisible':true,'webLinkUrl':'http://127.0.0.1/more'}"))));
		Open("page1", 1);
		Tap(400, 240);
		VideoControlSwitcher sw = GameObject.Find("MenuPlane").GetComponent<VideoControlSwitcher>();
		Transform[] row = { sw.buttonReplay, sw.buttonLink, sw.buttonEndExit };
		Assert.True(StepUntil(() => sw.buttonLink.gameObject.active));
		Assert.All(row, b => Assert.True(b.gameObject.active));
		Assert.False(sw.buttonPlay.gameObject.active || sw.buttonPause.gameObject.active || sw.buttonExit.gameObject.active);
		// Positions are rounded to 3 places before comparing, so the row reads -1.1, 0 and 1.1.
		Assert.Equal(new[] { -1.1f, 0f, 1.1f }, row.Select(b => (float)Math.Round(b.localPosition.x, 3)));
		// Taps are aimed at a button by turning its world position into screen coordinates.
		Func<Transform, Vector3> at = b => Camera.main.WorldToScreenPoint(b.position);
		Tap(at(sw.buttonLink).x, at(sw.buttonLink).y);
		Assert.True(StepUntil(() => EtceteraAndroid.WebViewUrl != null));
		Assert.Equal("http://127.0.0.1/more", EtceteraAndroid.WebViewUrl);
		EtceteraAndroid.CloseWebView();
		Assert.True(StepUntil(() => GameObject.Find("ARCamera") != null));
		Tap(at(sw.buttonReplay).x, at(sw.buttonReplay).y);
		Assert.True(Plays());
		// After replay, the end controls show again once the one-second video ends.
		Assert.True(StepUntil(() => sw.buttonEndExit.gameObject.active, 90));
		Tap(at(sw.buttonEndExit).x, at(sw.buttonEndExit).y);
		Assert.False(SparkMgr.m_InsideExperience);
		Assert.Null(VideoManager.Instance.transform.parent);
		Assert.True(Sparks()[0].gameObject.active);
	}

	static void Pinch(float from, float to)
	{
		// Two touches around 400,240, d pixels apart, all in phase p.
		Func<float, TouchPhase, Touch[]> two = (d, p) => new[] {
			new Touch { fingerId = 0, position = new Vector2(400 - d / 2, 240), phase = p },
			new Touch { fingerId = 1, position = new Vector2(400 + d / 2, 240), phase = p } };
		// A pinch takes three steps: both fingers down at from, both lifted at to, then a step
		// with no touches.
		EngineHost.Touches.AddRange(two(from, TouchPhase.Began));
		Step();
		EngineHost.Touches.Clear();
		EngineHost.Touches.AddRange(two(to, TouchPhase.Ended));
		Step();
		EngineHost.Touches.Clear();
		Step();
	}

	[Fact]
	public void APinchInClosesTheVideoAndAPinchOutPlaysItFullScreen()
	{
		UseServer();
		Open("page1", 3);
		Tap(400, 240);
		Assert.True(Plays());
		// A pinch from 300 to 290 keeps the video, while 300 to 200 closes it.
		Pinch(300, 290);
		Assert.True(SparkMgr.m_InsideExperience);
		Pinch(300, 200);
		Assert.False(SparkMgr.m_InsideExperience);
		Assert.Null(VideoManager.Instance.transform.parent);
		// Waits 31 steps after closing before tapping the spark again.
		Step(31);
		Tap(400, 240);
		Assert.True(Plays());
		// Pinching out from 300 to 400 plays the cached video1 file full screen.
		Pinch(300, 400);
		Assert.True(StepUntil(() => EngineHost.Movies.Count > 0));
		Assert.Equal(Cached("video1"), EngineHost.Movies[0]);
	}

	// A looping video closed by its exit button, then one with no end option: a pinch keeps it, its end closes it.
	[Fact]
	public void AfterALoopingVideoClosedByItsExitTheNextVideoKeepsThroughAPinchAndClosesAtItsEnd()
	{
		QCARHost.VideoLength = 1f;
		// Here isExitButtonVisible is a spark field, placed before content through extra.
		Serve("page1", Page("page1", Spark(50, Video(",'onVideoEnded':'replay'"), ",'isExitButtonVisible':true")),
			"page2", Page("page2", Spark(50, Video(""))));
		Open("page1", 1);
		Tap(400, 240);
		Assert.True(Plays());
		Vector3 at = Camera.main.WorldToScreenPoint(GameObject.Find("MenuPlane").GetComponent<VideoControlSwitcher>().buttonExit.position);
		Tap(at.x, at.y);
		Assert.False(SparkMgr.m_InsideExperience);
		See("page2", 1);
		Tap(400, 240);
		Assert.True(Plays());
		Pinch(300, 290);
		Assert.True(SparkMgr.m_InsideExperience);
		// The second video has no end option, so a small pinch keeps it and its end closes it
		// within 60 steps.
		Assert.True(StepUntil(() => !SparkMgr.m_InsideExperience, 60));
	}

	// links
	[Fact]
	public void ALinkShowsTheWebViewWithTheCameraOffAndClosingItBringsBothBack()
	{
		UseServer();
		Open("page2", 1);
		GameObject cam = GameObject.Find("ARCamera");
		Tap(400, 240);
		Assert.True(StepUntil(() => EtceteraAndroid.WebViewUrl != null));
		Assert.Equal("https://example.com/demo", EtceteraAndroid.WebViewUrl);
		Assert.False(cam.active);
		// While the web view shows, the camera is off and portrait autorotation is disabled.
		Assert.False(Screen.autorotateToPortrait);
		// Keeping the log length lets the check look only at lines written after the close.
		int n = MyLog.myLog.Length;
		EtceteraAndroid.CloseWebView();
		Assert.Contains("SetInsideExperience():False", MyLog.myLog.Substring(n));
		Assert.True(Screen.autorotateToPortrait);
		// The camera stays off for at least 10 steps after the close and comes back within 30
		// more.
		Step(10);
		Assert.False(cam.active);
		Assert.True(StepUntil(() => cam.active, 30));
		Assert.True(StepUntil(() => Sparks().Length == 1 && Sparks()[0].gameObject.active));
	}
}
