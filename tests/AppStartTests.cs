/*
 * Runs the app's start in the host engine and checks what it leaves behind. The first-run
 * instructions movie plays, and the overlay scenes load after it. The start package is downloaded,
 * cached with a virtual file time and activated as the tracker's data set, then reused or fetched
 * again on later runs. Server and connection failures show up as alerts. Launch points the app at
 * the test server and builds the host scene, and StepUntil then advances frames until a condition
 * such as Active holds. Tests that cover later runs call Restart before each new Launch and read
 * the cached files through CachedXml.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using QCARInt;
using UnityEngine;
using Xunit;

public class AppStartTests : EngineTest
{
	string m_OwnDir;

	/// <summary>
	/// The start package counts as ready once the tracker has an active data set and the package
	/// manager has no download in progress.
	/// </summary>
	static bool Active() => dImageTracker.GetImageTracker() != null && dImageTracker.GetImageTracker().GetActiveDataSet() != null
		&& !TargetMgr.GetInstance().PackageDownloadInProgress();

	/// <summary>
	/// A download is recognised only by its log line, so a run that takes the package from the
	/// cache leaves this false.
	/// </summary>
	static bool Downloaded() => EngineHost.LogLines.Contains("Package will be downloaded: demo");

	static string CachedXml => Path.Combine(TargetMgr.GetPackagesFolder(), "pkg_demo", "demo.xml");

	void Launch()
	{
		UseServer();
		HostScene.Build();
	}

	void SetServerTime(DateTime t)
	{
		// Gives every file of the demo package in this test's own server folder the same write
		// time, which the cache test treats as the package's server time.
		foreach (string f in Directory.GetFiles(Path.Combine(m_OwnDir, "packages", "demo"))) File.SetLastWriteTimeUtc(f, t);
	}

	// app start
	[Fact]
	public void FirstRunPlaysTheInstructionsOnceAndTheResumeLoadsTheOverlays()
	{
		Launch();
		// One frame does not start the instructions. Five frames later the movie has played once
		// and shown_about is set, but no overlay has loaded yet.
		Step();
		Assert.Empty(EngineHost.Movies);
		Step(5);
		Assert.Equal(new[] { "instructions.m4v" }, EngineHost.Movies);
		Assert.Equal(1, PlayerPrefs.GetInt("shown_about"));
		Assert.Empty(EngineHost.LoadedLevels);
		// The overlays load on resume, and the second unpause checks that a repeated resume does
		// not load them again.
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		EngineHost.Pause(false);
		Assert.Equal(new[] { "MainMenu", "LogPanel" }, EngineHost.LoadedLevels);
		Assert.NotNull(GameObject.Find("Button0 (button_open_menu)"));
		// shown_about survives the restart, so the second launch plays no movie and has both
		// overlays within ten frames.
		Restart();
		Launch();
		Step(10);
		Assert.Empty(EngineHost.Movies);
		Assert.Equal(new[] { "MainMenu", "LogPanel" }, EngineHost.LoadedLevels);
	}

	[Fact]
	public void WithoutFirstTimeInstructionsTheOverlaysLoadAtOnceSkippingEmptyNames()
	{
		EngineHost.RegisterScene("LogPanel", HostScene.BuildLogPanel);
		GameObject go = Make("galdarixStart", typeof(galdarixStart));
		galdarixStart s = go.GetComponent<galdarixStart>();
		s.m_DoFirstTimeInstructions = false;
		// The empty and null names are skipped, so only LogPanel loads. shown_about stays 0
		// because the instructions are off.
		s.m_SceneOverlays = new string[] { "", null, "LogPanel" };
		go.active = true;
		Step(10);
		Assert.Empty(EngineHost.Movies);
		Assert.Equal(0, PlayerPrefs.GetInt("shown_about"));
		Assert.Equal(new[] { "LogPanel" }, EngineHost.LoadedLevels);
		Assert.NotNull(GameObject.Find("LogPanelScene"));
	}

	// start package
	[Fact]
	public void TheStartPackageIsDownloadedUnzippedStampedAndActivated()
	{
		Launch();
		Assert.True(StepUntil(Active));
		Assert.True(Downloaded());
		Assert.True(File.Exists(Path.ChangeExtension(CachedXml, ".dat")));
		DateTime newest = Directory.GetFiles(Path.Combine(ContentFolder, "packages", "demo")).Max(File.GetLastWriteTimeUtc);
		// The virtual time is whole seconds since the Unix epoch of the newest server file. The
		// milliseconds are divided as an integer, so a newest file at 5.999 s gives 5999 ms and
		// then 5.
		Assert.Equal((ulong)((long)(newest - DateTime.UnixEpoch).TotalMilliseconds / 1000), FileCacheMgr.GetVirtDateTime(CachedXml));
		IDataSet ds = dImageTracker.GetImageTracker().GetActiveDataSet();
		Assert.Equal(new[] { "page1", "page2", "page3" }, Enumerable.Range(0, ds.GetNumTrackables()).Select(i => ds.GetTrackable(i).GetTrackableName()));
		Assert.True(ds.GetTrackable(0).GetGameObject().active);
		Assert.Equal("demo", PlayerPrefs.GetString("tid"));
		Assert.Null(EtceteraAndroid.ProgressMessage);
		Assert.Null(EtceteraAndroid.AlertMessage);
	}

	[Fact]
	public void TheCachedPackageIsKeptWithinTwoSecondsOfTheServerTimeAcrossRestarts()
	{
		m_OwnDir = OwnServer();
		DateTime t = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		ulong t0 = (ulong)(t - DateTime.UnixEpoch).TotalSeconds;
		SetServerTime(t);
		Launch();
		Assert.True(StepUntil(Active));
		Assert.Equal(t0, FileCacheMgr.GetVirtDateTime(CachedXml));
		// Trace: the cache holds t0. A server at +0 or +2 keeps it, and +3 downloads and restamps
		// it to +3. A server at +1 is then 2 s off and kept, and +0 is 3 s off, so it downloads
		// again, in both directions.
		foreach (var (secs, download) in new[] { (0, false), (2, false), (3, true), (1, false), (0, true) })
		{
			SetServerTime(t.AddSeconds(secs));
			Restart();
			Launch();
			Assert.True(StepUntil(Active));
			Assert.Equal(download, Downloaded());
			// Every restart first finds the package in the cache, also on the runs where the time
			// gap then forces a download.
			Assert.Contains("_LoadPackageFromCacheOrDownload: demo was in cache.", EngineHost.LogLines);
		}
		// The last download at +0 restamps the cache back to t0.
		Assert.Equal(t0, FileCacheMgr.GetVirtDateTime(CachedXml));
	}

	[Fact]
	public void ACachedPackageWithAChangedOrMissingFileIsDownloadedAgain()
	{
		Launch();
		Assert.True(StepUntil(Active));
		string dat = Path.ChangeExtension(CachedXml, ".dat");
		// Each spoiler breaks the cached pair in one way: the DAT time is shifted 10 s from the
		// XML, or the DAT is deleted. Each logs its own reason and forces a new download.
		foreach (var (spoil, why) in new (Action, string)[] {
			(() => File.SetLastWriteTimeUtc(dat, File.GetLastWriteTimeUtc(dat).AddSeconds(10)), "XML and DAT files have mismatching filetimes: demo"),
			(() => File.Delete(dat), "Package is missing DAT file: demo") })
		{
			spoil();
			Restart();
			Launch();
			Assert.True(StepUntil(Active));
			Assert.Contains(why, EngineHost.LogLines);
			Assert.True(Downloaded());
			// After the new download the XML and DAT files carry the same virtual time again.
			Assert.Equal(FileCacheMgr.GetVirtDateTime(CachedXml), FileCacheMgr.GetVirtDateTime(dat));
		}
	}

	[Fact]
	public void ServerErrorsWithNothingCachedBecomeAlerts()
	{
		UseServer();
		Preferences.Instance.tid = "nosuch";
		HostScene.Build();
		Assert.True(StepUntil(() => EtceteraAndroid.AlertMessage != null));
		// The server's message is shown after the serverReportedError prefix. Once it is dismissed
		// no download runs and no data set is active.
		Assert.Equal(Preferences.Instance.serverReportedError + "unknown tid: nosuch", EtceteraAndroid.AlertMessage);
		EtceteraAndroid.PressAlertButton();
		Step();
		TargetPackageMgr mgr = (TargetPackageMgr)TargetMgr.GetInstance();
		Assert.False(mgr.PackageDownloadInProgress());
		Assert.Null(dImageTracker.GetImageTracker().GetActiveDataSet());

		// Opening and at once stopping a listener on port 0 yields a free loopback port, so the
		// next request to it is refused.
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		Preferences.Instance.fileServerUrl = "http://127.0.0.1:" + port + "/api/";
		// The call returns true because it starts the download; the refused connection only shows
		// later, as the connectionError alert.
		Assert.True(mgr.LoadPackageFromCacheOrDownload("demo"));
		Assert.True(StepUntil(() => EtceteraAndroid.AlertMessage != null));
		Assert.Equal(Preferences.Instance.connectionError, EtceteraAndroid.AlertMessage);
		EtceteraAndroid.PressAlertButton();
		Step();

		// With no network the call returns false at once and starts no download, and the alert
		// reads connectionError.
		EngineHost.InternetReachability = NetworkReachability.NotReachable;
		Assert.False(mgr.LoadPackageFromCacheOrDownload("demo"));
		Assert.Equal(Preferences.Instance.connectionError, EtceteraAndroid.AlertMessage);
		Assert.False(mgr.PackageDownloadInProgress());
	}
}
