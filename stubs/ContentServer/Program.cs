// Runs the content server stand-in: serves stubs/content on 127.0.0.1:8765 until Ctrl+C (args: [folder] [port]).
using System;
using System.IO;
using System.Threading;

static class Program
{
	static void Main(string[] args)
	{
		string folder = args.Length > 0 ? args[0] : Path.Combine("stubs", "content");
		if (args.Length == 0 && !Directory.Exists(folder))
			folder = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "content");
		int port = args.Length > 1 ? int.Parse(args[1]) : 8765;
		ContentServer server = new ContentServer();
		server.Log = Console.WriteLine;
		server.Start(folder, port);
		Console.WriteLine("[server] serving " + Path.GetFullPath(folder) + " at " + server.BaseUrl);
		ManualResetEventSlim done = new ManualResetEventSlim();
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
		AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
		done.Wait();
		server.Stop();
	}
}
