// Stands in for the app's content and image-recognition server: serves a content folder over HTTP on 127.0.0.1.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class ContentServer
{
	HttpListener m_Listener;
	string m_Folder;

	public int Port { get; private set; }
	public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
	public Action<string> Log;

	// port 0 picks a free port.
	public void Start(string contentFolder, int port = 0)
	{
		m_Folder = Path.GetFullPath(contentFolder);
		for (int attempt = 0; ; attempt++) {
			int p = port;
			if (p == 0) {
				TcpListener tl = new TcpListener(IPAddress.Loopback, 0);
				tl.Start();
				p = ((IPEndPoint)tl.LocalEndpoint).Port;
				tl.Stop();
			}
			HttpListener l = new HttpListener();
			l.Prefixes.Add("http://127.0.0.1:" + p + "/");
			try {
				l.Start();
			} catch (HttpListenerException) {
				l.Close();
				if (port != 0 || attempt > 8)
					throw;
				continue;
			}
			m_Listener = l;
			Port = p;
			break;
		}
		Task.Run(Loop);
	}

	public void Stop()
	{
		HttpListener l = m_Listener;
		m_Listener = null;
		if (l != null)
			l.Close();
	}

	async Task Loop()
	{
		HttpListener l = m_Listener;
		while (l != null && l.IsListening) {
			HttpListenerContext ctx;
			try {
				ctx = await l.GetContextAsync();
			} catch (Exception) {
				return;
			}
			_ = Task.Run(() => Handle(ctx));
		}
	}

	void Handle(HttpListenerContext ctx)
	{
		int status = 200;
		string type = "application/json";
		byte[] body;
		try {
			body = Answer(ctx.Request, ref status, ref type);
		} catch (Exception e) {
			status = 500;
			type = "text/plain";
			body = Encoding.UTF8.GetBytes(e.Message);
		}
		if (Log != null)
			Log("[server] " + ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " -> " + status + " (" + body.Length + " bytes)");
		try {
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = type;
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		} catch (Exception) {
		}
	}

	byte[] Answer(HttpListenerRequest req, ref int status, ref string type)
	{
		string[] segs = req.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
		if (segs[0] == "api")
			segs = segs.Skip(1).ToArray();
		string kind = segs.Length > 0 ? segs[0] : "";
		string tid = req.QueryString["tid"];
		switch (kind) {
		case "target_json":
			string pkg = Dir("packages", tid);
			if (pkg == null || !Directory.EnumerateFiles(pkg).Any())
				return Error("unknown tid: " + tid);
			DateTime newest = Directory.GetFiles(pkg).Max(f => File.GetLastWriteTimeUtc(f));
			long ms = (long)(newest - DateTime.UnixEpoch).TotalMilliseconds;
			return Text("{\"tid\":\"" + tid + "\",\"updated\":" + ms + ",\"error\":0}");
		case "target_zip":
			pkg = Dir("packages", tid);
			if (pkg == null)
				return NotFound(ref status, ref type);
			type = "application/zip";
			using (MemoryStream zipped = new MemoryStream()) {
				using (ZipArchive zip = new ZipArchive(zipped, ZipArchiveMode.Create, true)) {
					foreach (string f in Directory.GetFiles(pkg)) {
						using (Stream s = zip.CreateEntry(Path.GetFileName(f)).Open())
							s.Write(File.ReadAllBytes(f));
					}
				}
				return zipped.ToArray();
			}
		case "page_json":
			string name = req.QueryString["imagename"];
			// constructed form: page_json/USER/KEY/TID/imagename/NAME
			if (segs.Length >= 6 && segs[4] == "imagename") {
				tid = segs[3];
				name = segs[5];
			}
			string page = FilePath("pages", tid, name + ".json");
			if (page == null)
				return Error("no page " + name + " for tid: " + tid);
			return File.ReadAllBytes(page);
		case "file":
			string file = FilePath("files", tid, req.QueryString["file_id"]);
			if (file == null)
				return NotFound(ref status, ref type);
			type = "application/octet-stream";
			return File.ReadAllBytes(file);
		case "ir":
			byte[] image = ImageField(req);
			string irDir = Path.Combine(m_Folder, "ir");
			if (image != null && Directory.Exists(irDir)) {
				foreach (string raw in Directory.GetFiles(irDir, "*.raw")) {
					if (File.ReadAllBytes(raw).AsSpan().SequenceEqual(image))
						return File.ReadAllBytes(Path.ChangeExtension(raw, ".json"));
				}
			}
			return Error(image == null ? "no image posted" : "no match");
		}
		return NotFound(ref status, ref type);
	}

	// Only plain names: a tid or file id never leaves its folder.
	static bool Plain(string s)
	{
		return !string.IsNullOrEmpty(s) && s.IndexOfAny(new char[] { '/', '\\' }) < 0 && s != "." && s != "..";
	}

	string Dir(string area, string tid)
	{
		string d = Plain(tid) ? Path.Combine(m_Folder, area, tid) : null;
		return d != null && Directory.Exists(d) ? d : null;
	}

	string FilePath(string area, string tid, string name)
	{
		string d = Dir(area, tid);
		string f = d != null && Plain(name) ? Path.Combine(d, name) : null;
		return f != null && File.Exists(f) ? f : null;
	}

	static byte[] Text(string s)
	{
		return Encoding.UTF8.GetBytes(s);
	}

	static byte[] Error(string msg)
	{
		return Text("{\"error\":1,\"errormsg\":\"" + msg.Replace("\"", "'") + "\"}");
	}

	static byte[] NotFound(ref int status, ref string type)
	{
		status = 404;
		type = "text/plain";
		return Text("not found");
	}

	// The bytes of the multipart/form-data field "image".
	static byte[] ImageField(HttpListenerRequest req)
	{
		string ct = req.ContentType ?? "";
		int b = ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
		if (req.HttpMethod != "POST" || b < 0)
			return null;
		byte[] boundary = Encoding.ASCII.GetBytes("--" + ct.Substring(b + 9).Split(';')[0].Trim('"'));
		byte[] data;
		using (MemoryStream ms = new MemoryStream()) {
			req.InputStream.CopyTo(ms);
			data = ms.ToArray();
		}
		ReadOnlySpan<byte> rest = data;
		byte[] crlf2 = Encoding.ASCII.GetBytes("\r\n\r\n");
		for (int i = rest.IndexOf(boundary); i >= 0; ) {
			rest = rest.Slice(i + boundary.Length);
			int h = rest.IndexOf(crlf2);
			if (h < 0)
				break;
			string head = Encoding.UTF8.GetString(rest.Slice(0, h));
			ReadOnlySpan<byte> part = rest.Slice(h + crlf2.Length);
			int end = part.IndexOf(boundary);
			if (end < 0)
				break;
			if (head.Contains("name=\"image\"") || head.Contains("name=image"))
				return part.Slice(0, Math.Max(0, end - 2)).ToArray();
			i = h + crlf2.Length + end;
		}
		return null;
	}
}
