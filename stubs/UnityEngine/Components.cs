// Stands in for the engine's plain parts: rendering, sound, animation, GUI, Application, Screen, SystemInfo, Debug (state kept, nothing drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }
	public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }
	public enum FullScreenMovieControlMode { Full = 0, CancelOnInput = 2 }
	public enum FullScreenMovieScalingMode { AspectFit = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class Shader : Object
	{
		/// <summary>
		/// Never returns null: any name gives a new shader, where the engine gives null for a
		/// shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>(), m_Scales = new Dictionary<string, Vector2>();
		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name; shader = source.shader; renderQueue = source.renderQueue;
			m_Floats = new Dictionary<string, float>(source.m_Floats); m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets); m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
		}
		internal override Object CloneAsset() => new Material(this) { name = name + " (Instance)" };
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => m_Textures.TryGetValue("_MainTex", out Texture t) ? t : null; set => m_Textures["_MainTex"] = value; }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
		public void SetFloat(string n, float v) => m_Floats[n] = v;
		public float GetFloat(string n) => m_Floats.TryGetValue(n, out float v) ? v : 0f;
		public void SetColor(string n, Color c) => m_Colors[n] = c;
		public Color GetColor(string n) => m_Colors.TryGetValue(n, out Color c) ? c : Color.white;
		public void SetTextureOffset(string n, Vector2 v) => m_Offsets[n] = v;
		public Vector2 GetTextureOffset(string n) => m_Offsets.TryGetValue(n, out Vector2 v) ? v : Vector2.zero;
		public void SetTextureScale(string n, Vector2 v) => m_Scales[n] = v;
		public Vector2 GetTextureScale(string n) => m_Scales.TryGetValue(n, out Vector2 v) ? v : Vector2.one;
	}

	public class Renderer : Component
	{
		Material[] m_Materials = { new Material { name = "Default-Diffuse" } };
		bool m_Own;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { m_Materials = new[] { value }; m_Own = false; } }
		public Material material
		{
			get { Own(); return sharedMaterial; }
			set { m_Materials = new[] { value }; m_Own = true; }
		}
		void Own()
		{
			if (m_Own) return;
			m_Own = true;
			for (int i = 0; i < m_Materials.Length; i++) if (m_Materials[i] != null) m_Materials[i] = (Material)m_Materials[i].CloneAsset();
		}
		internal override void OnCloned() => m_Own = false;
	}
	public class MeshRenderer : Renderer { }

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public int vertexCount => m_Vertices.Length;
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 f = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
				n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
			}
			normals = n.Select(v => v.normalized).ToArray();
		}
		internal override Object CloneAsset() { var m = (Mesh)base.CloneAsset(); m.m_Vertices = (Vector3[])m_Vertices.Clone(); return m; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get => sharedMesh ??= new Mesh(); set => sharedMesh = value; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	public class GUIText : Behaviour
	{
		public string text { get; set; } = "";
	}

	public class GUITexture : Behaviour
	{
	}

	public class Light : Behaviour
	{
		public float range { get; set; } = 10f;
	}

	public class ParticleSystem : Component
	{
		public float emissionRate { get; set; } = 10f;
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Clear() { }
	}

	public class AnimationClip : Object { }

	// Keeps what was played: Play makes isPlaying true (the played clip becomes clip) until Stop.
	public class Animation : Behaviour
	{
		readonly HashSet<string> m_Playing = new HashSet<string>();
		public AnimationClip clip { get; set; }
		public bool isPlaying => m_Playing.Count > 0;
		public bool Play() => clip != null && Play(clip.name);
		public bool Play(string name) => Play(name, PlayMode.StopSameLayer);
		public bool Play(string name, PlayMode mode)
		{
			if (string.IsNullOrEmpty(name)) return false;
			m_Playing.Clear();
			Blend(name);
			// Any name plays and becomes clip, where the engine returns false for a name with no
			// animation state.
			if (clip == null || clip.name != name) clip = new AnimationClip { name = name };
			return true;
		}
		public void Blend(string name) => m_Playing.Add(name);
		public void Stop() => m_Playing.Clear();
	}

	// Keeps what was played: Play / PlayOneShot make isPlaying true until Stop.
	public class AudioSource : Behaviour
	{
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop, since no clip ever finishes here, where the engine
		/// clears it when playback ends.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		public void PlayOneShot(AudioClip c) => isPlaying = true;
		public static void PlayClipAtPoint(AudioClip c, Vector3 position) { }
	}

	public class GUIStyle { }

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawTexture(Rect position, Texture image) { }
		public static bool Button(Rect position, Texture image) => Pressed(position);
		public static bool Button(Rect position, Texture image, GUIStyle style) => Pressed(position);
		/// <summary>
		/// True in the frame a touch begins inside the rectangle, where the engine reports a button
		/// press on release.
		/// </summary>
		static bool Pressed(Rect r) => EngineHost.Touches.Any(t => t.phase == TouchPhase.Began && r.Contains(new Vector2(t.position.x, Screen.height - t.position.y)));
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bg, FullScreenMovieControlMode c) => PlayFullScreenMovie(path, bg, c, FullScreenMovieScalingMode.AspectFit);
		/// <summary>
		/// Only records the path and returns at once, where the engine plays the movie full screen
		/// before going on.
		/// </summary>
		public static bool PlayFullScreenMovie(string path, Color bg, FullScreenMovieControlMode c, FullScreenMovieScalingMode s) { EngineHost.Movies.Add(path); return true; }
	}

	public static class Application
	{
		static string Dir(string p) { Directory.CreateDirectory(p); return p; }
		public static string dataPath => EngineHost.DataPath;
		public static string persistentDataPath => Dir(EngineHost.PersistentDataPath);
		public static string temporaryCachePath => Dir(EngineHost.TemporaryCachePath);
		public static RuntimePlatform platform => EngineHost.Platform;
		public static NetworkReachability internetReachability => EngineHost.InternetReachability;
		public static void OpenURL(string url) => EngineHost.OpenedURLs.Add(url);
		public static void LoadLevelAdditive(string name)
		{
			EngineHost.LoadedLevels.Add(name);
			// Builds the registered scene at once, while the engine finishes an additive load only
			// after the current frame.
			if (EngineHost.s_Scenes.TryGetValue(name, out Action build)) build();
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width => EngineHost.ScreenWidth;
		public static int height => EngineHost.ScreenHeight;
		public static Resolution currentResolution => new Resolution { width = width, height = height };
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "Host Device";
		public static string operatingSystem { get; set; } = "Android OS 4.1.2 / API-16";
	}

	public static class Debug
	{
		static void Write(string prefix, object m)
		{
			string s = m?.ToString() ?? "Null";
			lock (EngineHost.LogLines) EngineHost.LogLines.Add(s);
			Console.WriteLine(prefix + s);
		}
		public static void Log(object m) => Write("", m);
		public static void LogWarning(object m) => Write("Warning: ", m);
		public static void LogError(object m) => Write("Error: ", m);
		public static void DrawRay(Vector3 start, Vector3 dir) { }
	}
}
