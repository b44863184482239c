// The host: builds the app's scene, then steps frames (1/30 s of game time each, paced to real time) on typed commands.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
	const string Usage = "commands: frames N | see NAME | lose | tap X Y | pause | resume | ok | close | quit";
	static int s_Movies, s_URLs;

	static void Main(string[] args)
	{
		// --fresh starts as a first run: no saved settings, no cached packages.
		if (Array.IndexOf(args, "--fresh") >= 0) {
			foreach (string dir in new string[] { EngineHost.PersistentDataPath, EngineHost.TemporaryCachePath })
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			EngineHost.Reset();
		}
		Console.WriteLine(Usage);
		HostScene.Build();
		Step(1);
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (Console.IsInputRedirected)
				Console.WriteLine("> " + line);
			string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0)
				continue;
			try {
				switch (a[0]) {
				case "frames": Step(int.Parse(a[1])); break;
				case "see": QCARHost.See(a[1]); Step(1); break;
				case "lose": QCARHost.Lose(); Step(1); break;
				case "tap": EngineHost.Tap(Num(a[1]), Num(a[2])); Step(2); break;
				case "pause": EngineHost.Pause(true); break;
				case "resume": EngineHost.Pause(false); Step(1); break;
				case "ok": EtceteraAndroid.PressAlertButton(); Step(1); break;
				case "close": EtceteraAndroid.CloseWebView(); Step(1); break;
				case "quit": return;
				default: Console.WriteLine(Usage); break;
				}
			} catch (IndexOutOfRangeException) {
				Console.WriteLine(Usage);
			} catch (FormatException) {
				Console.WriteLine(Usage);
			}
		}
	}

	static float Num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static void Step(int frames)
	{
		Stopwatch clock = Stopwatch.StartNew();
		for (int i = 1; i <= frames; i++) {
			EngineHost.Step(1f / 30f);
			Show();
			int ahead = i * 1000 / 30 - (int)clock.ElapsedMilliseconds;
			if (ahead > 0)
				Thread.Sleep(ahead);
		}
	}

	// What the phone shows that the stand-ins don't log: movies and links opened in the browser.
	static void Show()
	{
		for (; s_Movies < EngineHost.Movies.Count; s_Movies++)
			Console.WriteLine("[phone] full-screen movie: " + EngineHost.Movies[s_Movies] + " (type pause, then resume when it has ended)");
		for (; s_URLs < EngineHost.OpenedURLs.Count; s_URLs++)
			Console.WriteLine("[phone] browser opens " + EngineHost.OpenedURLs[s_URLs]);
	}
}
