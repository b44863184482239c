// Stands in for the engine's assets and I/O: WWW (real HTTP, file://), WWWForm, PlayerPrefs, Resources, AssetBundle, textures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BigGustave;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, ARGB32 = 5, RGB565 = 7 }
	public enum FilterMode { Bilinear = 1 }
	public enum TextureWrapMode { Clamp = 1 }

	public class WWW
	{
		static readonly HttpClient s_Http = new HttpClient(new HttpClientHandler { UseProxy = false });
		volatile bool m_Done;
		volatile float m_Progress;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		AssetBundle m_Bundle;
		public string url { get; }

		public WWW(string url) : this(url, (HttpContent)null) { }
		public WWW(string url, WWWForm form) : this(url, form.Content()) { }
		WWW(string url, HttpContent post)
		{
			this.url = url;
			Task.Run(() => Fetch(post));
		}

		async Task Fetch(HttpContent post)
		{
			try
			{
				bool jar = url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase);
				if (jar || url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				{
					// A jar URL reads inside the package, here the folder behind dataPath.
					string path = jar ? Uri.UnescapeDataString(url.Substring(11).Replace("!/", "/")) : new Uri(url).LocalPath;
					if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
					else m_Error = "Couldn't open file " + path;
					return;
				}
				using (var req = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = post })
				using (HttpResponseMessage res = await s_Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
				{
					long total = res.Content.Headers.ContentLength ?? -1;
					var ms = new MemoryStream();
					using (Stream s = await res.Content.ReadAsStreamAsync())
					{
						var buf = new byte[65536];
						int n;
						while ((n = await s.ReadAsync(buf, 0, buf.Length)) > 0)
						{
							ms.Write(buf, 0, n);
							if (total > 0) m_Progress = Math.Min(0.99f, (float)ms.Length / total);
						}
					}
					m_Bytes = ms.ToArray();
					if (!res.IsSuccessStatusCode) m_Error = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e) { m_Error = e.InnerException?.Message ?? e.Message; }
			finally { m_Progress = 1f; m_Done = true; }
		}

		public bool isDone => m_Done;
		public float progress => m_Done ? 1f : m_Progress;
		public string error => m_Done ? m_Error : null;
		public byte[] bytes => m_Done ? m_Bytes : new byte[0];
		public string text { get { byte[] b = bytes; int o = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0; return Encoding.UTF8.GetString(b, o, b.Length - o); } }
		public AssetBundle assetBundle => m_Bundle ??= m_Done ? AssetBundle.FromBytes(m_Bytes) : null;
	}

	public class WWWForm
	{
		readonly List<(string name, byte[] data, string file, string mime)> m_Parts = new List<(string, byte[], string, string)>();
		public void AddBinaryData(string name, byte[] data, string fileName, string mimeType) => m_Parts.Add((name, data ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		internal HttpContent Content()
		{
			string boundary = Guid.NewGuid().ToString("N");
			var mp = new MultipartFormDataContent(boundary);
			mp.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);
			foreach (var p in m_Parts)
			{
				var c = new ByteArrayContent(p.data);
				c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(p.mime);
				c.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "\"" + p.name + "\"", FileName = "\"" + p.file + "\"" };
				mp.Add(c);
			}
			return mp;
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Prefs;
		static string s_File;
		static string FilePath => Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.json");
		internal static void Load()
		{
			s_File = FilePath;
			s_Prefs = (File.Exists(s_File) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(s_File)) : null) ?? new Dictionary<string, string>();
		}
		static Dictionary<string, string> Prefs { get { if (s_Prefs == null || s_File != FilePath) Load(); return s_Prefs; } }
		// Values are kept typed ("i:" int, "s:" string): a key read as the other type gives the default.
		static string Get(string key, string t) => Prefs.TryGetValue(key, out string v) && v.StartsWith(t) ? v.Substring(2) : null;
		/// <summary>
		/// Writes the file on every set, where the engine keeps changes in memory until Save or
		/// quit.
		/// </summary>
		static void Set(string key, string v) { Prefs[key] = v; Save(); }
		public static int GetInt(string key, int def = 0) => int.TryParse(Get(key, "i:"), out int v) ? v : def;
		public static void SetInt(string key, int v) => Set(key, "i:" + v);
		public static string GetString(string key, string def = "") => Get(key, "s:") ?? def;
		public static void SetString(string key, string v) => Set(key, "s:" + v);
		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs));
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly string[] s_Exts = { ".prefab", ".png", ".txt", ".xml", ".json", ".bytes" };
		internal static void Clear() => s_Cache.Clear();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type type)
		{
			string key = path + "|" + type.FullName;
			if (s_Cache.TryGetValue(key, out Object o) && o) return o;
			o = null;
			foreach (string ext in s_Exts)
			{
				string file = Path.Combine(EngineHost.ResourcesPath, path + ext);
				if (!File.Exists(file)) continue;
				// A prefab here is a text file of component class names, one per line, unlike the
				// engine's serialized prefab assets.
				Object a = ext == ".prefab" ? Prefab(Path.GetFileName(path), File.ReadAllLines(file))
					: ext == ".png" ? Texture2D.FromFile(file, Path.GetFileName(path))
					: new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
				if (a is GameObject g && typeof(Component).IsAssignableFrom(type)) a = g.GetComponent(type);
				if (a != null && type.IsInstanceOfType(a)) { o = a; break; }
			}
			return o == null ? null : s_Cache[key] = o;
		}
		/// <summary>
		/// Frees nothing, unlike the engine, which unloads assets no longer referenced; everything
		/// cached here stays loaded.
		/// </summary>
		public static void UnloadUnusedAssets() { }

		// A template GameObject (not in the scene) carrying the components named one per line.
		internal static GameObject Prefab(string name, IEnumerable<string> components)
		{
			var go = new GameObject(name, true);
			foreach (string line in components)
			{
				string n = line.Trim();
				if (n.Length == 0 || n.StartsWith("#")) continue;
				Type t = EngineHost.FindType(n);
				if (t == null) Debug.LogWarning("Resources: no component class named " + n);
				else go.AddComponent(t);
			}
			return go;
		}
	}

	public class AssetBundle : Object
	{
		public Object mainAsset { get; private set; }
		public static AssetBundle CreateFromFile(string path) => File.Exists(path) ? FromBytes(File.ReadAllBytes(path)) : null;
		internal static AssetBundle FromBytes(byte[] b)
		{
			string[] lines;
			try { lines = Encoding.UTF8.GetString(b ?? new byte[0]).Split('\n').Select(l => l.Trim('\r', '\uFEFF')).ToArray(); }
			catch (Exception) { return null; }
			// Reads a text bundle, not the engine's binary format: first line UnityAssetBundle,
			// then the main asset's name, then its component class names; anything else gives
			// null.
			if (lines.Length < 2 || lines[0].Trim() != "UnityAssetBundle" || lines[1].Trim().Length == 0) return null;
			return new AssetBundle { name = lines[1].Trim(), mainAsset = Resources.Prefab(lines[1].Trim(), lines.Skip(2)) };
		}
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects && mainAsset) mainAsset.m_Destroyed = true;
			m_Destroyed = true;
		}
	}

	public class TextAsset : Object
	{
		byte[] m_Bytes;
		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
		internal TextAsset(byte[] b) { m_Bytes = b; }
		public byte[] bytes => m_Bytes;
		public string text { get { int o = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0; return Encoding.UTF8.GetString(m_Bytes, o, m_Bytes.Length - o); } }
		public override string ToString() => text;
	}

	public class AudioClip : Object { }

	public class Texture : Object
	{
		static int s_NextId = 1;
		readonly int m_Id = s_NextId++;
		internal int m_Width, m_Height;
		public int width => m_Width;
		public int height => m_Height;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		/// <summary>
		/// Returns a counter per texture, not a graphics handle, so the values only tell textures
		/// apart.
		/// </summary>
		public int GetNativeTextureID() => m_Id;
	}

	public class Texture2D : Texture
	{
		Color32[] m_Pixels;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = Math.Max(1, width); m_Height = Math.Max(1, height);
			m_Pixels = Enumerable.Repeat(new Color32(205, 205, 205, 255), m_Width * m_Height).ToArray();
		}
		internal static Texture2D FromFile(string file, string name)
		{
			var t = new Texture2D(2, 2) { name = name };
			return t.LoadImage(File.ReadAllBytes(file)) ? t : null;
		}
		internal override Object CloneAsset() { var t = (Texture2D)base.CloneAsset(); t.m_Pixels = (Color32[])m_Pixels.Clone(); return t; }

		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = c; }
		public Color[] GetPixels() => m_Pixels.Select(p => (Color)p).ToArray();
		public void SetPixels(Color[] c) { for (int i = 0; i < m_Pixels.Length && i < c.Length; i++) m_Pixels[i] = c[i]; }
		public void Apply() { }
		public void ReadPixels(Rect source, int destX, int destY)
		{
			// Fills the area with black instead of reading the screen, since nothing is rendered.
			for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.black);
		}

		public bool LoadImage(byte[] data)
		{
			try
			{
				// Decodes PNG only; JPEG data, which the engine also loads, throws here and gives
				// false.
				Png png = Png.Open(data);
				m_Width = png.Width; m_Height = png.Height;
				m_Pixels = new Color32[m_Width * m_Height];
				for (int y = 0; y < m_Height; y++)
					for (int x = 0; x < m_Width; x++)
					{
						Pixel p = png.GetPixel(x, m_Height - 1 - y);
						m_Pixels[y * m_Width + x] = new Color32(p.R, p.G, p.B, png.HasAlphaChannel ? p.A : (byte)255);
					}
				return true;
			}
			catch (Exception) { return false; }
		}

		public byte[] EncodeToPNG()
		{
			PngBuilder b = PngBuilder.Create(m_Width, m_Height, true);
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[y * m_Width + x];
					b.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, m_Height - 1 - y);
				}
			return b.Save();
		}
	}
}
