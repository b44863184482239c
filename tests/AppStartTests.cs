using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using QCARInt;
using UnityEngine;
using Xunit;

public class AppStartTests : EngineTest, IDisposable
{
	readonly (FieldInfo f, object v)[] m_Statics;
	ContentServer m_Own;
	string m_OwnDir;

	public AppStartTests()
	{
		m_Statics = typeof(galdarixStart).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
			.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToArray();
	}

	public new void Dispose()
	{
		if (m_Own != null) m_Own.Stop();
		if (m_OwnDir != null) Directory.Delete(m_OwnDir, true);
		base.Dispose();
	}

	static bool StepUntil(Func<bool> done, int max = 3000)
	{
		for (int i = 0; i < max && !done(); i++) { Step(); Thread.Sleep(1); }
		return done();
	}

	static bool Active() => dImageTracker.GetImageTracker() != null && dImageTracker.GetImageTracker().GetActiveDataSet() != null
		&& !TargetMgr.GetInstance().PackageDownloadInProgress();

	static bool Downloaded() => EngineHost.LogLines.Contains("Package will be downloaded: demo");

	static string CachedXml => Path.Combine(TargetMgr.GetPackagesFolder(), "pkg_demo", "demo.xml");

	// The app closes and starts again: objects gone, the app's statics back at their start values, files and prefs kept.
	void Restart()
	{
		EngineHost.Reset();
		QCARHost.Reset();
		EtceteraAndroid.Reset();
		foreach (var (f, v) in m_Statics)
		{
			if (v is IList l) l.Clear();
			else if (v is IDictionary d) d.Clear();
			f.SetValue(null, v);
		}
	}

	void Launch()
	{
		if (m_Own == null) UseServer();
		else
		{
			Preferences.Instance.fileServerUrl = m_Own.BaseUrl + "api/";
			Preferences.Instance.targetMetaDataUrl = m_Own.BaseUrl;
		}
		HostScene.Build();
	}

	// A server of its own over a copy of the content whose "demo" files all carry the time t.
	void OwnServer()
	{
		m_OwnDir = Path.Combine(Path.GetTempPath(), "galdarix-appstart-" + Guid.NewGuid().ToString("N"));
		foreach (string f in Directory.GetFiles(ContentFolder, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(m_OwnDir, Path.GetRelativePath(ContentFolder, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		m_Own = new ContentServer();
		m_Own.Start(m_OwnDir);
	}

	void SetServerTime(DateTime t)
	{
		foreach (string f in Directory.GetFiles(Path.Combine(m_OwnDir, "packages", "demo"))) File.SetLastWriteTimeUtc(f, t);
	}

	// job 1: app start
	[Fact]
	public void FirstRunPlaysTheInstructionsOnceAndTheResumeLoadsTheOverlays()
	{
		Launch();
		Step();
		Assert.Empty(EngineHost.Movies);
		Step(5);
		Assert.Equal(new[] { "instructions.m4v" }, EngineHost.Movies);
		Assert.Equal(1, PlayerPrefs.GetInt("shown_about"));
		Assert.Empty(EngineHost.LoadedLevels);
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		EngineHost.Pause(false);
		Assert.Equal(new[] { "MainMenu", "LogPanel" }, EngineHost.LoadedLevels);
		Assert.NotNull(GameObject.Find("Button0 (button_open_menu)"));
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
		s.m_SceneOverlays = new string[] { "", null, "LogPanel" };
		go.active = true;
		Step(10);
		Assert.Empty(EngineHost.Movies);
		Assert.Equal(0, PlayerPrefs.GetInt("shown_about"));
		Assert.Equal(new[] { "LogPanel" }, EngineHost.LoadedLevels);
		Assert.NotNull(GameObject.Find("LogPanelScene"));
	}

	// job 2: start package
	[Fact]
	public void TheStartPackageIsDownloadedUnzippedStampedAndActivated()
	{
		Launch();
		Assert.True(StepUntil(Active));
		Assert.True(Downloaded());
		Assert.True(File.Exists(Path.ChangeExtension(CachedXml, ".dat")));
		DateTime newest = Directory.GetFiles(Path.Combine(ContentFolder, "packages", "demo")).Max(File.GetLastWriteTimeUtc);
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
		OwnServer();
		DateTime t = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		ulong t0 = (ulong)(t - DateTime.UnixEpoch).TotalSeconds;
		SetServerTime(t);
		Launch();
		Assert.True(StepUntil(Active));
		Assert.Equal(t0, FileCacheMgr.GetVirtDateTime(CachedXml));
		foreach (var (secs, download) in new[] { (0, false), (2, false), (3, true), (1, false), (0, true) })
		{
			SetServerTime(t.AddSeconds(secs));
			Restart();
			Launch();
			Assert.True(StepUntil(Active));
			Assert.Equal(download, Downloaded());
			Assert.Contains("_LoadPackageFromCacheOrDownload: demo was in cache.", EngineHost.LogLines);
		}
		Assert.Equal(t0, FileCacheMgr.GetVirtDateTime(CachedXml));
	}

	[Fact]
	public void ACachedPackageWithAChangedOrMissingFileIsDownloadedAgain()
	{
		Launch();
		Assert.True(StepUntil(Active));
		string dat = Path.ChangeExtension(CachedXml, ".dat");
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
		Assert.Equal(Preferences.Instance.serverReportedError + "unknown tid: nosuch", EtceteraAndroid.AlertMessage);
		EtceteraAndroid.PressAlertButton();
		Step();
		TargetPackageMgr mgr = (TargetPackageMgr)TargetMgr.GetInstance();
		Assert.False(mgr.PackageDownloadInProgress());
		Assert.Null(dImageTracker.GetImageTracker().GetActiveDataSet());

		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		Preferences.Instance.fileServerUrl = "http://127.0.0.1:" + port + "/api/";
		Assert.True(mgr.LoadPackageFromCacheOrDownload("demo"));
		Assert.True(StepUntil(() => EtceteraAndroid.AlertMessage != null));
		Assert.Equal(Preferences.Instance.connectionError, EtceteraAndroid.AlertMessage);
		EtceteraAndroid.PressAlertButton();
		Step();

		EngineHost.InternetReachability = NetworkReachability.NotReachable;
		Assert.False(mgr.LoadPackageFromCacheOrDownload("demo"));
		Assert.Equal(Preferences.Instance.connectionError, EtceteraAndroid.AlertMessage);
		Assert.False(mgr.PackageDownloadInProgress());
	}
}
