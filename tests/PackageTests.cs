/*
 * Exercises the target managers end to end: package download and cache, push and pop, refresh and
 * reset, page-info fetches, image-recognition scans and cloud recognition. Launch sets the
 * preferences, builds the host scene, subscribes to TargetMgr's static acquired and lost events
 * into m_Events, and waits until a data set is active. Tests then make QCARHost see or lose named
 * trackables and poll with StepUntil on Active, on log lines or on Preferences. Download counts
 * and error cases are read from EngineHost.LogLines, so the exact log texts are part of what these
 * tests check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QCARInt;
using UnityEngine;
using Xunit;

public class PackageTests : EngineTest
{
	/// <summary>
	/// Each entry is "new " or "resume " plus the package tid, or "lost"; comparing the whole list
	/// checks both the order and the number of events.
	/// </summary>
	readonly List<string> m_Events = new List<string>();
	/// <summary>
	/// True only once a tracker exists, it has an active data set and no package download is
	/// running, that is, once a package has finished loading.
	/// </summary>
	static bool Active() => dImageTracker.GetImageTracker() != null && dImageTracker.GetImageTracker().GetActiveDataSet() != null
		&& !TargetMgr.GetInstance().PackageDownloadInProgress();

	/// <summary>
	/// Counts the exact log lines that announce a download of tid, so loading from the cache leaves
	/// the count unchanged.
	/// </summary>
	static int Downloads(string tid) => EngineHost.LogLines.Count(l => l == "Package will be downloaded: " + tid);

	// The app's scene with the start package "demo" active; the target events are recorded.
	TargetMgr Launch(bool scanning = false, bool packages = true)
	{
		UseServer();
		Preferences.Instance.performIrScanning = scanning;
		// With scanning on, SparkMgr picks the cloud manager unless a package manager already exists.
		if (scanning && packages)
			TargetMgr.CreateInstance(new GameObject("Targets"), false, null, null);
		// The scene is built and stepped once before the handlers are added, so nothing raised
		// during that first step is recorded.
		HostScene.Build();
		Step();
		TargetMgr.m_OnTargetAcquired += (resume, id, tid) => m_Events.Add((resume ? "resume " : "new ") + tid);
		TargetMgr.m_OnTargetLost += id => m_Events.Add("lost");
		// Without packages, as in cloud mode, there is no data set to wait for, so the wait is
		// skipped.
		if (packages)
			Assert.True(StepUntil(Active));
		return TargetMgr.GetInstance();
	}

	void See(string name)
	{
		// See and Lose each step once so the tracker change is processed before the caller
		// asserts.
		QCARHost.See(name);
		Step();
	}

	void Lose()
	{
		QCARHost.Lose();
		Step();
	}

	// target tracking and packages
	[Fact]
	public void SeeingATargetRaisesAcquiredAndFetchesItsPage()
	{
		TargetMgr mgr = Launch();
		See("page1");
		// The acquired event carries the package tid "demo", while GetActiveTarget gives the
		// trackable name.
		Assert.Equal(new[] { "new demo" }, m_Events);
		Assert.Equal("page1", mgr.GetActiveTarget().GetTrackableName());
		// The page info arrives some steps after the sighting, so it is polled for.
		Assert.True(StepUntil(() => mgr.GetActiveTargetInfo() != null));
		TargetInfo info = mgr.GetActiveTargetInfo();
		Assert.Equal("page1", info.m_TargetName);
		Assert.Equal(1700000000, info.m_utime);
		Assert.Contains("\"title\":\"Demo page 1\"", info.m_JSON);
		Lose();
		Assert.Equal(new[] { "new demo", "lost" }, m_Events);
		// Losing the target clears both the active target and its info together with the lost
		// event.
		Assert.Null(mgr.GetActiveTargetInfo());
		Assert.Null(mgr.GetActiveTarget());
	}

	[Fact]
	public void OnlyTheSameTargetSeenAgainWithinFourSecondsIsAResume()
	{
		Launch();
		See("page1");
		Lose();
		// A sighting 110 steps after a loss counts as a resume, and one 121 steps after does not;
		// page2 seen right after page1 is lost is new, so only the same target can resume.
		Step(110);
		See("page1");
		Lose();
		Step(121);
		See("page1");
		Lose();
		See("page2");
		Assert.Equal(new[] { "new demo", "lost", "resume demo", "lost", "new demo", "lost", "new demo" }, m_Events);
	}

	[Fact]
	public void PushLoadsAPackageOnTopAndPopReturnsToTheOneBelow()
	{
		TargetPackageMgr mgr = (TargetPackageMgr)Launch();
		mgr.m_MinSecondsBeforeRestart = 1000f;
		See("page1");
		Lose();
		Assert.False(mgr.CanPopTargetPackage());
		// Push refuses the package already current and refuses demo3 while demo2 is still loading;
		// only demo2 is accepted.
		Assert.False(mgr.PushTargetPackage("demo"));
		Assert.True(mgr.PushTargetPackage("demo2"));
		Assert.False(mgr.PushTargetPackage("demo3"));
		Assert.True(StepUntil(Active));
		// A successful push also makes the pushed package the current tid in Preferences.
		Assert.Equal("demo2", Preferences.Instance.tid);
		See("page1");
		See("poster");
		// Only one acquisition is recorded for the two sightings under demo2, and CanPop is true
		// only while a package sits above demo.
		Assert.True(mgr.CanPopTargetPackage());
		Lose();
		// PopTargetPackage switches tid back without a step, and the lower package serves the very
		// next sighting.
		mgr.PopTargetPackage();
		Assert.Equal("demo", Preferences.Instance.tid);
		Assert.False(mgr.CanPopTargetPackage());
		See("page1");
		Assert.Equal(new[] { "new demo", "lost", "new demo2", "lost", "new demo" }, m_Events);
	}

	[Fact]
	public void ResumeAndRefreshDownloadOnlyWhenForcedAndHardResetStartsOver()
	{
		TargetPackageMgr mgr = (TargetPackageMgr)Launch();
		// An app pause and resume triggers an unforced refresh, which finds the in-memory version
		// current and downloads nothing.
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.True(StepUntil(() => EngineHost.LogLines.Any(l => l.StartsWith("_RefreshTargetPackage(): Current in-memory version is already up to date"))));
		// Forced, the refresh downloads demo again, taking the count from 1 to 2.
		Assert.True(mgr.RefreshTargetPackage(true));
		Assert.True(StepUntil(() => Downloads("demo") == 2 && Active()));
		string pkg = Path.Combine(TargetMgr.GetPackagesFolder(), "pkg_demo");
		// HardReset removes the cached package file and the active data set at once; the package
		// is then fetched a third time.
		Assert.True(mgr.HardReset());
		Assert.False(File.Exists(Path.Combine(pkg, "demo.xml")));
		Assert.Null(dImageTracker.GetImageTracker().GetActiveDataSet());
		Assert.True(StepUntil(() => Downloads("demo") == 3 && Active()));
		See("page1");
		Assert.Equal("new demo", m_Events.Last());
	}

	[Fact]
	public void SwitchingToAnUnknownTidKeepsThePackageAndAKnownOneReplacesTheStack()
	{
		TargetPackageMgr mgr = (TargetPackageMgr)Launch();
		// An unknown tid fails at the json step and leaves the current package and tid as they
		// were.
		mgr.SwitchToNewTID("nosuch");
		Assert.True(StepUntil(() => EngineHost.LogLines.Contains("SwitchToNewTID(): error with json")));
		Assert.Equal("demo", Preferences.Instance.tid);
		Assert.True(Active());
		mgr.PushTargetPackage("demo2");
		Assert.True(StepUntil(Active));
		// Switching to a known tid drops the pushed stack at once, so CanPop is false, and loads
		// demo from the cache: the download count stays 1.
		mgr.SwitchToNewTID("demo");
		Assert.Equal("demo", Preferences.Instance.tid);
		Assert.True(StepUntil(Active));
		Assert.False(mgr.CanPopTargetPackage());
		Assert.Equal(1, Downloads("demo"));
		See("page1");
		Assert.Equal(new[] { "new demo" }, m_Events);
	}

	[Fact]
	public void APageRequestThatFailedIsMadeAgainWhenTheTargetIsSeenAgain()
	{
		TargetMgr mgr = Launch();
		string files = Preferences.Instance.fileServerUrl;
		// Pointing the file server at a missing path makes this sighting's page_json request fail.
		Preferences.Instance.fileServerUrl = files.Replace("/api/", "/gone/");
		See("page1");
		Assert.True(StepUntil(() => EngineHost.LogLines.Contains("Error retrieving page_json for: (demo,page1)")));
		Preferences.Instance.fileServerUrl = files;
		// With the URL restored, a new sighting of the same target makes the request again instead
		// of keeping the failure.
		Lose();
		See("page1");
		Assert.True(StepUntil(() => mgr.GetActiveTargetInfo() != null));
	}

	// A reload of the active package that is up to date keeps it; one of a package no longer active drops its data set.
	[Fact]
	public void AReloadKeepsACurrentActivePackageAndDropsOneThatIsNoLongerActive()
	{
		TargetPackageMgr mgr = (TargetPackageMgr)Launch();
		// Reloading the active, up-to-date package logs a cache hit and must not throw.
		Assert.True(mgr.LoadPackageFromCacheOrDownload("demo", true));
		Assert.True(StepUntil(() => EngineHost.LogLines.Any(l => l.StartsWith("Version in our cache is already up to date")) && Active()));
		Assert.DoesNotContain(EngineHost.LogLines, l => l.Contains("Exception"));
		Assert.True(mgr.PushTargetPackage("demo2"));
		Assert.True(StepUntil(Active));
		// With demo no longer active, this reload with the third argument set downloads demo again
		// (count 2); exactly one page1 trackable behaviour remains, and the current tid stays
		// demo2.
		Assert.True(mgr.LoadPackageFromCacheOrDownload("demo", true, true));
		Assert.True(StepUntil(() => Downloads("demo") == 2 && Active()));
		Assert.Single(TrackerManager.Instance.GetStateManager().GetTrackableBehaviours(), b => b.TrackableName == "page1");
		Assert.Equal("demo2", Preferences.Instance.tid);
	}

	// While the alert of a failed load shows, the next failed load waits; a load asked for then is refused.
	[Fact]
	public void ALoadAskedForWhileAFailedOneWaitsBehindAnAlertIsRefused()
	{
		TargetPackageMgr mgr = (TargetPackageMgr)Launch();
		// A push of an unknown tid is accepted, then fails and raises an alert.
		Assert.True(mgr.PushTargetPackage("nosuch"));
		Assert.True(StepUntil(() => GaldarixUtils.InsideAlert()));
		// A second push is still accepted while that alert shows; both json requests fail, but
		// only one alert is up at a time.
		Assert.True(mgr.PushTargetPackage("nosuch2"));
		Assert.True(StepUntil(() => EngineHost.LogLines.Count(l => l.StartsWith("target_json request failed")) == 2));
		// A direct load asked for while the failed loads are pending is refused.
		Assert.False(mgr.LoadPackageFromCacheOrDownload("demo2"));
		// Dismissing the first alert brings up the second failure's alert; once that is dismissed
		// too, no download is running and a push works again.
		EtceteraAndroid.PressAlertButton();
		Assert.True(StepUntil(() => GaldarixUtils.InsideAlert()));
		EtceteraAndroid.PressAlertButton();
		Assert.True(StepUntil(() => !mgr.PackageDownloadInProgress() && !GaldarixUtils.InsideAlert()));
		Assert.True(mgr.PushTargetPackage("demo2"));
		Assert.True(StepUntil(() => Preferences.Instance.tid == "demo2" && Active()));
	}

	// image-recognition scan
	[Fact]
	public void AScannedPosterSwitchesToItsPackage()
	{
		TargetMgr mgr = Launch(true);
		// The camera frame comes from a raw grey image in the content folder; a tap starts the
		// scan, and the match switches the current package to demo2.
		QCARHost.CameraImage = new Image(64, 48, File.ReadAllBytes(Path.Combine(ContentFolder, "ir", "poster.raw")));
		Tap(400, 240);
		Assert.True(StepUntil(() => Preferences.Instance.tid == "demo2" && Active()));
		See("poster");
		// The first sighting after the switch is reported under demo2 and fetches the poster's
		// page.
		Assert.Equal(new[] { "new demo2" }, m_Events);
		Assert.True(StepUntil(() => mgr.GetActiveTargetInfo() != null));
		Assert.Contains("Demo poster", mgr.GetActiveTargetInfo().m_JSON);
	}

	[Fact]
	public void AScanWithoutAFrameOrWithoutAMatchKeepsThePackage()
	{
		Launch(true);
		// With no camera image set, the scan fails before any match is tried; a blank 64x48 frame
		// is sent but matches nothing, and neither case changes or re-downloads the package.
		Tap(400, 240);
		Assert.True(StepUntil(() => EngineHost.LogLines.Contains("IRScan error: Unable to acquire camera image")));
		QCARHost.CameraImage = new Image(64, 48, new byte[64 * 48]);
		Tap(400, 240);
		Assert.True(StepUntil(() => EngineHost.LogLines.Contains("IRScan error: no match")));
		Assert.Equal("demo", Preferences.Instance.tid);
		Assert.Equal(1, Downloads("demo"));
	}

	[Fact]
	public void ScanFramesAreScaledTo320OnTheLongSide()
	{
		// The own server folder gets, for each orientation, a reference frame and the answer to
		// give when that frame is matched.
		string own = OwnServer();
		// Each 2x2 tile of a frame is one grey, so its half-size image is the same whatever the filter.
		byte[] Frame(int w, int h, int s, int div) => Enumerable.Range(0, w * h).Select(i => (byte)((i % w / div + s * (i / w / div)) % 251)).ToArray();
		// Pixel value is (column/div + s*(row/div)) mod 251; with div 2, column 5 and row 3 give 2
		// + 3*1 = 5, the same as column 2, row 1 with div 1, so halving the 640x480 frame yields
		// wide.raw exactly.
		File.WriteAllBytes(Path.Combine(own, "ir", "wide.raw"), Frame(320, 240, 3, 1));
		File.WriteAllText(Path.Combine(own, "ir", "wide.json"), "{\"tid\":\"demo2\",\"pid\":\"poster\",\"error\":0}");
		File.WriteAllBytes(Path.Combine(own, "ir", "tall.raw"), Frame(240, 320, 7, 1));
		File.WriteAllText(Path.Combine(own, "ir", "tall.json"), "{\"tid\":\"demo\",\"pid\":\"page1\",\"error\":0}");
		Launch(true);
		// The 640x480 frame has its long side brought to 320, giving 320x240; reaching wide.json's
		// tid demo2 shows it was scaled that way.
		QCARHost.CameraImage = new Image(640, 480, Frame(640, 480, 3, 2));
		Tap(400, 240);
		Assert.True(StepUntil(() => Preferences.Instance.tid == "demo2" && Active()));
		// The portrait 480x640 frame scales to 240x320 and must match tall.raw, whose different s
		// keeps it apart from the wide reference.
		QCARHost.CameraImage = new Image(480, 640, Frame(480, 640, 7, 2));
		Tap(400, 240);
		Assert.True(StepUntil(() => Preferences.Instance.tid == "demo" && Active()));
	}

	[Fact]
	public void ResizeAveragesWindowsThatStayInsideEachTile()
	{
		// Expected averages step-by-step blocks of this 1280-wide image in row-major order, with
		// integer division, for an output w wide and 3w/4 high.
		byte[] img = Enumerable.Range(0, 1280 * 960).Select(i => (byte)(i * 7 % 251)).ToArray();
		byte[] Expected(int w, int step) => Enumerable.Range(0, w * (w * 3 / 4)).Select(i => (byte)(Enumerable.Range(0, step * step)
			.Sum(k => img[((i / w) * step + k / step) * 1280 + (i % w) * step + k % step]) / (step * step))).ToArray();
		// Going from 1280x960 to 640x480 and to 320x240 averages 2x2 and 4x4 blocks; the same size
		// returns the image unchanged.
		Assert.Equal(Expected(640, 2), new Resize(img, 1280, 960, 640, 480).get_result());
		Assert.Equal(Expected(320, 4), new Resize(img, 1280, 960, 320, 240).get_result());
		Assert.Equal(img, new Resize(img, 1280, 960, 1280, 960).get_result());
		// 4 to 3: 2x2 windows at offsets 0, 1 and 2 of each 4x4 tile.
		Assert.Equal(new byte[] { 2, 3, 4, 6, 7, 8, 10, 11, 12 }, new Resize(Enumerable.Range(0, 16).Select(i => (byte)i).ToArray(), 4, 4, 3, 3).get_result());
		Resize r = new Resize(new byte[1], 1, 1, 1, 1);
		// calc_gcd gives 160 in either argument order for 640 and 480, 1 for 7 and 5, and 0 when
		// one argument is 0.
		Assert.Equal(new[] { 160, 160, 1, 0 }, new[] { r.calc_gcd(640, 480), r.calc_gcd(480, 640), r.calc_gcd(7, 5), r.calc_gcd(0, 5) });
	}

	// cloud recognition mode
	[Fact]
	public void ACloudScanTracksTheFoundTargetWithSparksFromItsMetadata()
	{
		// Scanning without a package manager makes Launch return the cloud manager, and no data
		// set is waited for.
		TargetMgr mgr = Launch(true, false);
		Assert.IsType<TargetVWSMgr>(mgr);
		// The metadata holds a single json_data entry: a link spark placed at 50% by 50%.
		QCARHost.AddCloudTarget("cover", "{\"name\":\"cover\",\"title\":\"Cover\",\"json_data\":[{\"name\":\"Cover link\",\"spark_x_p\":50,\"spark_y_p\":50,"
			+ "\"content\":{\"type\":\"link\",\"url\":\"https://example.com/cover\"}}]}", 200f);
		// Seeing a cloud target raises nothing by itself; the tap at (10, 10) starts recognition,
		// after which the target is active and exactly one acquisition is recorded.
		See("cover");
		Assert.Empty(m_Events);
		Tap(10, 10);
		Assert.True(StepUntil(() => mgr.GetActiveTargetInfo() != null));
		Assert.Equal("cover", mgr.GetActiveTarget().GetTrackableName());
		Assert.Equal(1, m_Events.Count);
		Assert.StartsWith("new ", m_Events[0]);
		// The single metadata entry yields one spark child under SparkMgrBaseObj.
		Assert.True(StepUntil(() => GameObject.Find("SparkMgrBaseObj") != null && GameObject.Find("SparkMgrBaseObj").transform.childCount == 1));
		Step(30);
		// After 30 steps, a tap at (400, 240), where the centred spark sits, opens its link in the
		// web view.
		Tap(400, 240);
		Assert.True(StepUntil(() => EtceteraAndroid.WebViewUrl != null, 10));
		Assert.Equal("https://example.com/cover", EtceteraAndroid.WebViewUrl);
		Lose();
		Assert.Equal("lost", m_Events.Last());
	}
}
