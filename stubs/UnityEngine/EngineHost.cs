// Stands in for the engine's player loop: the frame driver a host calls (EngineHost), lifecycle, coroutines, Time, Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static List<Touch> Touches = new List<Touch>();
		public static HashSet<KeyCode> Keys = new HashSet<KeyCode>();
		public static Dictionary<string, float> Axes = new Dictionary<string, float>();
		public static int ScreenWidth = 800, ScreenHeight = 480;
		public static RuntimePlatform Platform = RuntimePlatform.Android;
		public static NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		static readonly string s_Base = Path.Combine(Path.GetTempPath(), "galdarix-host");
		public static string DataPath = Path.Combine(s_Base, "data"), PersistentDataPath = Path.Combine(s_Base, "persistent"),
			TemporaryCachePath = Path.Combine(s_Base, "cache"), ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static List<string> OpenedURLs = new List<string>(), Movies = new List<string>(), LoadedLevels = new List<string>(), LogLines = new List<string>();
		internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Object> s_PendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static double s_Time;
		internal static float s_Delta;
		internal static int s_Frame;
		internal static long s_Seq;
		internal static HashSet<KeyCode> s_KeysNow = new HashSet<KeyCode>(), s_KeysPrev = new HashSet<KeyCode>();
		static readonly Queue<Touch> s_TapQueue = new Queue<Touch>();
		static bool s_ClearTouches;

		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray()) if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
			foreach (GameObject go in s_Objects.ToArray()) if (!go.m_Destroyed) DestroyNow(go);
			s_Objects.Clear(); s_PendingDestroy.Clear(); s_Coroutines.Clear();
			Touches.Clear(); Keys.Clear(); Axes.Clear(); s_TapQueue.Clear(); s_ClearTouches = false;
			s_KeysNow.Clear(); s_KeysPrev.Clear();
			OpenedURLs.Clear(); Movies.Clear(); LoadedLevels.Clear(); lock (LogLines) LogLines.Clear();
			s_Time = 0; s_Delta = 0; s_Frame = 0;
			Resources.Clear(); Physics.s_Overlaps.Clear(); PlayerPrefs.Load();
		}

		public static void Tap(float x, float y)
		{
			var p = new Vector2(x, y);
			s_TapQueue.Enqueue(new Touch { fingerId = 0, tapCount = 1, position = p, phase = TouchPhase.Began });
			s_TapQueue.Enqueue(new Touch { fingerId = 0, tapCount = 1, position = p, phase = TouchPhase.Ended });
		}

		public static void Pause(bool paused)
		{
			foreach (GameObject go in s_Objects.ToArray())
				foreach (Component c in go.m_Components.ToArray()) if (!c.m_Destroyed) Call(c, "OnApplicationPause", paused);
		}

		public static void Step(float deltaTime = 1f / 30f)
		{
			s_Frame++;
			s_Delta = deltaTime;
			s_Time += deltaTime;
			if (s_TapQueue.Count > 0) { Touches.Clear(); Touches.Add(s_TapQueue.Dequeue()); s_ClearTouches = s_TapQueue.Count == 0; }
			s_KeysPrev = s_KeysNow; s_KeysNow = new HashSet<KeyCode>(Keys);

			List<Component> live = Live();
			foreach (Component c in live)
				if (c.m_Live && !c.m_Started)
				{
					c.m_Started = true;
					if (Call(c, "Start", null) is IEnumerator e) ((MonoBehaviour)c).StartCoroutine(e);
				}
			Physics.CheckTriggers();
			foreach (Component c in live) if (c.m_Live && c.m_Started) Call(c, "Update", null);
			ResumeCoroutines(false);
			foreach (Component c in Live()) if (c.m_Live && c.m_Started) Call(c, "LateUpdate", null);
			ResumeCoroutines(true);
			foreach (Component c in Live()) if (c.m_Live && c.m_Started) Call(c, "OnGUI", null);
			FlushDestroy();
			if (s_ClearTouches) { Touches.Clear(); s_ClearTouches = false; }
		}

		static List<Component> Live()
		{
			var l = new List<Component>();
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed) foreach (Component c in go.m_Components) if (c.m_Live && c is MonoBehaviour) l.Add(c);
			return l;
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			long seq = s_Seq;
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done || co.m_YieldSeq > seq) continue;
				object w = co.m_Wait;
				bool ready = endOfFrame ? w is WaitForEndOfFrame
					: !(w is WaitForEndOfFrame) && !(w is Coroutine) && co.m_YieldFrame < s_Frame
					  && (!(w is WaitForSeconds) || s_Time + 1e-5 >= co.m_Until) && (!(w is WWW www) || www.isDone);
				if (ready) co.Resume();
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void FlushDestroy()
		{
			while (s_PendingDestroy.Count > 0)
			{
				Object[] a = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in a) if (o) DestroyNow(o);
			}
			s_Objects.RemoveAll(g => g.m_Destroyed);
		}

		internal static void DestroyNow(Object o)
		{
			if (o is GameObject go)
			{
				foreach (Transform t in go.m_Transform.SelfAndDescendants().Reverse().ToArray())
				{
					foreach (Component c in t.m_GameObject.m_Components.ToArray()) Kill(c);
					t.m_GameObject.m_Destroyed = true;
				}
				go.m_Transform.Detach();
			}
			else if (o is Component c)
			{
				// Destroying a Transform here destroys its whole GameObject, unlike Unity, which
				// refuses to destroy a Transform component and logs an error instead.
				if (c is Transform) { DestroyNow(c.m_GameObject); return; }
				Kill(c);
				c.m_GameObject.m_Components.Remove(c);
			}
			else o.m_Destroyed = true;
		}

		static void Kill(Component c)
		{
			if (c.m_Destroyed) return;
			if (c.m_Live) { c.m_Live = false; Call(c, "OnDisable", null); }
			StopOwned(c);
			if (c.m_Awoken) Call(c, "OnDestroy", null);
			c.m_Destroyed = true;
		}

		static void StopOwned(Component c) { foreach (Coroutine co in s_Coroutines) if (co.m_Owner == c) co.m_Done = true; }

		internal static void Awaken(Component c)
		{
			if (c.m_Awoken || c.m_Destroyed) return;
			c.m_Awoken = true;
			Call(c, "Awake", null);
			Refresh(c);
		}

		internal static void Refresh(Component c)
		{
			if (c.m_GameObject == null) return;
			bool want = !c.m_Destroyed && c.m_Awoken && c.IsEnabled && c.m_GameObject.activeInHierarchy;
			if (want == c.m_Live) return;
			c.m_Live = want;
			Call(c, want ? "OnEnable" : "OnDisable", null);
			if (!want && !c.m_GameObject.activeInHierarchy) StopOwned(c);
		}

		internal static void ChangeActive(GameObject go, Action change)
		{
			Transform[] all = go.m_Transform.SelfAndDescendants().ToArray();
			bool[] before = all.Select(t => t.m_GameObject.activeInHierarchy).ToArray();
			change();
			for (int i = 0; i < all.Length; i++)
			{
				GameObject g = all[i].m_GameObject;
				if (g.activeInHierarchy == before[i]) continue;
				foreach (Component c in g.m_Components.ToArray())
					if (g.activeInHierarchy && !c.m_Awoken) Awaken(c); else Refresh(c);
			}
		}

		internal static bool Send(GameObject go, string method, object value)
		{
			bool any = false;
			if (!go.activeInHierarchy) return false;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour && !c.m_Destroyed && Messages.Find(c.GetType(), method) != null) { any = true; Call(c, method, value); }
			return any;
		}

		internal static object Call(Component c, string method, object arg)
		{
			if (!(c is MonoBehaviour)) return null;
			MethodInfo m = Messages.Find(c.GetType(), method);
			if (m == null) return null;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				if (arg == null) arg = pt.IsValueType ? Activator.CreateInstance(pt) : null;
				else if (!pt.IsInstanceOfType(arg) && arg is IConvertible && typeof(IConvertible).IsAssignableFrom(pt)) arg = Convert.ChangeType(arg, pt);
				args = new[] { arg };
			}
			try { return m.Invoke(c, args); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
			catch (ArgumentException e) { Debug.LogError(e); }
			return null;
		}

		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		internal static Type FindType(string name)
		{
			name = name.Trim();
			if (s_Types.TryGetValue(name, out Type t)) return t;
			for (int pass = 0; pass < 2 && t == null; pass++)
			{
				// Second pass: the assemblies beside the program that are not loaded yet.
				if (pass == 1)
					foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
						if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == Path.GetFileNameWithoutExtension(dll)))
							try { Assembly.LoadFrom(dll); } catch (Exception) { }
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] ts;
					try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
					t = ts.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
					if (t != null) break;
				}
			}
			if (t != null) s_Types[name] = t;
			return t;
		}

		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (!original) return null;
			if (!(original is GameObject) && !(original is Component)) return original.CloneAsset();
			GameObject src = original as GameObject ?? ((Component)original).m_GameObject;
			var map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(src, null, map);
			foreach (var kv in map)
				if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
			root.name = src.name + "(Clone)";
			if (pos.HasValue) root.m_Transform.position = pos.Value;
			if (rot.HasValue) root.m_Transform.rotation = rot.Value;
			foreach (Transform t in root.m_Transform.SelfAndDescendants().ToArray())
				if (t.m_GameObject.activeInHierarchy) foreach (Component c in t.m_GameObject.m_Components.ToArray()) Awaken(c);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, true) { tag = src.tag };
			go.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = go; map[src.m_Transform] = go.m_Transform;
			Transform st = src.m_Transform, dt = go.m_Transform;
			dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
			if (parent != null) { dt.m_Parent = parent; parent.m_Children.Add(dt); }
			go.m_Template = false;
			s_Objects.Add(go);
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_GameObject = go;
				go.m_Components.Add(n);
				map[c] = n;
			}
			foreach (Transform ch in st.m_Children.ToArray()) CopyTree(ch.m_GameObject, dt, map);
			return go;
		}

		static void CopyFields(Component s, Component d, Dictionary<Object, Object> map)
		{
			for (Type t = s.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// This copies every writable instance field, private ones included, and shares
					// any reference other than an engine Object, array or List<T>. Unity's
					// Instantiate copies only serialized fields and copies serializable class
					// instances by value.
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					f.SetValue(d, Remap(f.GetValue(s), map));
				}
			d.OnCloned();
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
			if (v is Array a)
			{
				var b = (Array)a.Clone();
				if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType) for (int i = 0; i < b.Length; i++) b.SetValue(Remap(b.GetValue(i), map), i);
				return b;
			}
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object x in l) n.Add(Remap(x, map));
				return n;
			}
			return v;
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		readonly IEnumerator m_Routine;
		internal object m_Wait;
		internal bool m_Done;
		internal int m_YieldFrame;
		internal long m_YieldSeq;
		internal double m_Until;
		List<Coroutine> m_Waiters;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }

		internal void Resume()
		{
			while (!m_Done)
			{
				bool more;
				try { more = m_Routine.MoveNext(); }
				catch (Exception e) { Debug.LogError(e); m_Done = true; return; }
				if (m_Done) return;
				if (!more)
				{
					m_Done = true;
					if (m_Waiters != null) foreach (Coroutine w in m_Waiters) if (!w.m_Done) w.Resume();
					return;
				}
				object y = m_Routine.Current;
				m_YieldFrame = EngineHost.s_Frame; m_YieldSeq = ++EngineHost.s_Seq; m_Wait = y;
				if (y is Coroutine c)
				{
					if (c.m_Done || c == this) continue;
					(c.m_Waiters ??= new List<Coroutine>()).Add(this);
				}
				if (y is WaitForSeconds ws) m_Until = EngineHost.s_Time + ws.m_Seconds;
				return;
			}
		}
	}

	public static class Time
	{
		public static float deltaTime => EngineHost.s_Delta;
		public static float time => (float)EngineHost.s_Time;
		/// <summary>
		/// This returns the simulated clock advanced by Step, the same value as time. In Unity it
		/// is wall-clock time since startup, and it keeps running independently of frames and time
		/// scale.
		/// </summary>
		public static float realtimeSinceStartup => (float)EngineHost.s_Time;
	}

	/// <summary>
	/// Stationary (2) is absent, unlike Unity's TouchPhase. The other members keep Unity's values,
	/// so Ended is still 3.
	/// </summary>
	public enum TouchPhase { Began = 0, Moved = 1, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		public static int touchCount => EngineHost.Touches.Count;
		public static Touch[] touches => EngineHost.Touches.ToArray();
		public static Touch GetTouch(int i) => EngineHost.Touches[i];
		public static bool GetKeyDown(KeyCode k) => EngineHost.s_KeysNow.Contains(k) && !EngineHost.s_KeysPrev.Contains(k);
		public static float GetAxis(string name) => EngineHost.Axes.TryGetValue(name, out float v) ? v : 0f;
	}

	/// <summary>
	/// Only Escape is defined here, with Unity's value of 27. Unity's KeyCode enumerates every key.
	/// </summary>
	public enum KeyCode { Escape = 27 }
}
