using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh engine, tracker and device, fresh folders, and the app's static
/// fields back at their start values, as on a fresh start of the app.
/// </summary>
public abstract class EngineTest : IDisposable
{
	static readonly string Root = Path.Combine(Path.GetTempPath(), "galdarix-tests-" + Environment.ProcessId);
	static readonly (FieldInfo field, object value)[] Statics = typeof(galdarixStart).Assembly.GetTypes()
		.Where(t => !t.ContainsGenericParameters)
		.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
		.Where(f => !f.IsLiteral && !f.IsInitOnly)
		.Select(f => (f, f.GetValue(null))).ToArray();

	protected EngineTest()
	{
		Restart();
		if (Directory.Exists(Root)) Directory.Delete(Root, true);
		EngineHost.DataPath = Path.Combine(Root, "data");
		EngineHost.PersistentDataPath = Path.Combine(Root, "persistent");
		EngineHost.TemporaryCachePath = Path.Combine(Root, "cache");
		EngineHost.ScreenWidth = 800;
		EngineHost.ScreenHeight = 480;
		EngineHost.Platform = RuntimePlatform.Android;
		EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		EngineHost.Reset();
		DisplayMetricsAndroid.DensityDPI = 240;
	}

	public void Dispose()
	{
		if (s_Own != null) s_Own.Stop();
		s_Own = null;
		EngineHost.Reset();
	}

	/// <summary>The app closes and starts again: objects gone, the app's statics back at their start values, files and prefs kept.</summary>
	protected static void Restart()
	{
		EngineHost.Reset();
		foreach (var (field, value) in Statics)
		{
			if (value is IList list) list.Clear();
			else if (value is IDictionary dict) dict.Clear();
			field.SetValue(null, value);
		}
		QCARHost.Reset();
		EtceteraAndroid.Reset();
	}

	protected static void Step(int frames = 1)
	{
		for (int i = 0; i < frames; i++) EngineHost.Step();
	}

	/// <summary>Steps frames until done holds (replies arrive on other threads), at most max frames.</summary>
	protected static bool StepUntil(Func<bool> done, int max = 3000)
	{
		for (int i = 0; i < max && !done(); i++) { Step(); Thread.Sleep(1); }
		return done();
	}

	/// <summary>A tap: the touch begins in one frame and ends in the next.</summary>
	protected static void Tap(float x, float y)
	{
		EngineHost.Tap(x, y);
		Step(2);
	}

	/// <summary>The sample content that the content server stand-in serves (stubs/content).</summary>
	protected static readonly string ContentFolder = FindContent();

	static string FindContent()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "stubs", "content"))) dir = Path.GetDirectoryName(dir);
		return Path.Combine(dir, "stubs", "content");
	}

	static ContentServer s_Server, s_Own;

	/// <summary>Points the settings at this test's own server if it has one, else at the shared one, started once on a free port.</summary>
	protected static void UseServer()
	{
		if (s_Server == null)
		{
			s_Server = new ContentServer();
			s_Server.Start(ContentFolder);
		}
		ContentServer server = s_Own ?? s_Server;
		Preferences.Instance.fileServerUrl = server.BaseUrl + "api/";
		Preferences.Instance.targetMetaDataUrl = server.BaseUrl;
	}

	/// <summary>A server of this test's own over a copy of the sample content that the test may change; gives the copy's folder.</summary>
	protected static string OwnServer()
	{
		string dir = Path.Combine(Root, "content");
		if (s_Own == null)
		{
			foreach (string f in Directory.GetFiles(ContentFolder, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(dir, Path.GetRelativePath(ContentFolder, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to, true);
			}
			s_Own = new ContentServer();
			s_Own.Start(dir);
		}
		UseServer();
		return dir;
	}

	/// <summary>An inactive object gets its components and fields first, then is activated, as a scene loads.</summary>
	protected static GameObject Make(string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.active = false;
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	/// <summary>A child object under parent, with these components.</summary>
	protected static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}
}
