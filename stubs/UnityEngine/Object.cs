// Stands in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		/// <summary>
		/// Keeps a single required type; Unity's attribute also has constructors that take two or
		/// three required types.
		/// </summary>
		public RequireComponent(Type t) { m_Type0 = t; }
	}
	[AttributeUsage(AttributeTargets.All)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	/// <summary>
	/// The menu path is discarded; in Unity it sets where the script is listed in the editor's
	/// Component menu.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }

	public class Object
	{
		internal bool m_Destroyed;
		string m_Name = "";
		public virtual string name { get => m_Name; set => m_Name = value; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = a is null || a.m_Destroyed, bn = b is null || b.m_Destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null) && !o.m_Destroyed;
		public override bool Equals(object o) => o is Object x ? this == x : o == null && m_Destroyed;
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name + " (" + GetType().Name + ")";
		internal virtual Object CloneAsset() { var o = (Object)MemberwiseClone(); o.name = name + "(Clone)"; return o; }

		public static void Destroy(Object obj) { if (obj) EngineHost.s_PendingDestroy.Add(obj); }
		/// <summary>
		/// Does nothing in this stub; in Unity the object is kept alive when a new scene is loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { }

		public static Object FindObjectOfType(Type t) { Object[] a = FindObjectsOfType(t); return a.Length > 0 ? a[0] : null; }
		public static Object[] FindObjectsOfType(Type t)
		{
			var found = new List<Object>();
			foreach (GameObject go in EngineHost.s_Objects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (t.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_Components) if (t.IsInstanceOfType(c)) found.Add(c);
			}
			Array arr = Array.CreateInstance(t.IsSubclassOf(typeof(Object)) || t == typeof(Object) ? t : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}

		public static Object Instantiate(Object original) => EngineHost.Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineHost.Clone(original, position, rotation);
	}

	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true, m_Template;
		internal Transform m_Transform;
		string m_Tag = "Untagged";

		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool template)
		{
			this.name = name;
			m_Template = template;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!template) EngineHost.s_Objects.Add(this);
		}

		public GameObject gameObject => this;
		public Transform transform => m_Transform;
		public string tag { get => m_Tag; set => m_Tag = value; }
		public bool activeInHierarchy
		{
			get
			{
				if (m_Template || m_Destroyed) return false;
				for (Transform t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false;
				return true;
			}
		}
		public bool active { get => activeInHierarchy; set => SetActive(value); }
		public void SetActive(bool value) { if (m_ActiveSelf == value) return; EngineHost.ChangeActive(this, () => m_ActiveSelf = value); }
		public void SetActiveRecursively(bool value)
		{
			EngineHost.ChangeActive(this, () => { foreach (Transform t in m_Transform.SelfAndDescendants()) t.m_GameObject.m_ActiveSelf = value; });
		}

		public Renderer renderer => GetComponent<Renderer>();
		public Collider collider => GetComponent<Collider>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Animation animation => GetComponent<Animation>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Light light => GetComponent<Light>();
		public Camera camera => GetComponent<Camera>();

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(string className)
		{
			Type t = EngineHost.FindType(className);
			if (t == null) { Debug.LogError("AddComponent: no component class named " + className); return null; }
			return AddComponent(t);
		}
		public Component AddComponent(Type t)
		{
			if (m_Destroyed || t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) return null;
			if (t == typeof(Transform)) return m_Transform;
			foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
			{
				Type rt = rc.m_Type0;
				if (rt == null || !typeof(Component).IsAssignableFrom(rt) || GetComponent(rt) != null) continue;
				AddComponent(rt == typeof(Collider) ? typeof(BoxCollider) : rt);
			}
			var c = (Component)Activator.CreateInstance(t, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (activeInHierarchy) EngineHost.Awaken(c);
			return c;
		}

		public Component GetComponent(Type t) { foreach (Component c in m_Components) if (t.IsInstanceOfType(c) && !c.m_Destroyed) return c; return null; }
		public Component GetComponent(string type) { foreach (Component c in m_Components) if (c.GetType().Name == type && !c.m_Destroyed) return c; return null; }
		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
		public Component[] GetComponents(Type t) => m_Components.Where(c => t.IsInstanceOfType(c) && !c.m_Destroyed).ToArray();
		public T[] GetComponents<T>() where T : Component => m_Components.OfType<T>().Where(c => !c.m_Destroyed).ToArray();
		public Component GetComponentInChildren(Type t)
		{
			foreach (Transform x in m_Transform.SelfAndDescendants())
				if (x.m_GameObject.activeInHierarchy) { Component c = x.m_GameObject.GetComponent(t); if (c != null) return c; }
			return null;
		}
		public T GetComponentInChildren<T>() where T : Component => (T)GetComponentInChildren(typeof(T));
		public Component[] GetComponentsInChildren(Type t, bool includeInactive = false)
		{
			var l = new List<Component>();
			foreach (Transform x in m_Transform.SelfAndDescendants())
				if (includeInactive || x.m_GameObject.activeInHierarchy) l.AddRange(x.m_GameObject.GetComponents(t));
			return l.ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

		public void SendMessage(string method) => SendMessage(method, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string method, object value) => SendMessage(method, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string method, SendMessageOptions o) => SendMessage(method, null, o);
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			if (!EngineHost.Send(this, method, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}
		public void BroadcastMessage(string method) => BroadcastMessage(method, null, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string method, object value) => BroadcastMessage(method, value, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string method, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (Transform t in m_Transform.SelfAndDescendants().ToArray())
				if (t.m_GameObject.activeInHierarchy) any |= EngineHost.Send(t.m_GameObject, method, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + method + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in EngineHost.s_Objects) if (go.name == name && !go.m_Destroyed && go.activeInHierarchy) return go;
				return null;
			}
			bool rooted = name[0] == '/';
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in EngineHost.s_Objects)
			{
				if (go.m_Destroyed || go.name != parts[0] || (rooted && go.m_Transform.m_Parent != null)) continue;
				Transform t = go.m_Transform.Find(string.Join("/", parts, 1, parts.Length - 1));
				if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Awoken, m_Started, m_Live;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.m_Transform;
		public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
		public bool active { get => m_GameObject.active; set => m_GameObject.active = value; }

		public Renderer renderer => m_GameObject.renderer;
		public Collider collider => m_GameObject.collider;
		public AudioSource audio => m_GameObject.audio;
		public Animation animation => m_GameObject.animation;
		public Rigidbody rigidbody => m_GameObject.rigidbody;
		public Light light => m_GameObject.light;
		public Camera camera => m_GameObject.camera;

		public T GetComponent<T>() where T : Component => m_GameObject.GetComponent<T>();
		public T[] GetComponents<T>() where T : Component => m_GameObject.GetComponents<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => m_GameObject.GetComponentsInChildren<T>(includeInactive);

		// Whether the component takes part in the frame (enabled and on an active object).
		internal virtual bool IsEnabled => true;
		internal virtual void OnCloned() { }
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled == value) return; m_Enabled = value; EngineHost.Refresh(this); }
		}
		internal override bool IsEnabled => m_Enabled;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			EngineHost.s_Coroutines.Add(c);
			c.Resume();
			return c;
		}
		public void StopAllCoroutines() { foreach (Coroutine c in EngineHost.s_Coroutines) if (c.m_Owner == this) c.m_Done = true; }
	}

	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo Find(Type t, string name)
		{
			lock (s_Cache)
			{
				if (s_Cache.TryGetValue((t, name), out MethodInfo m)) return m;
				for (Type x = t; m == null && x != null && x != typeof(MonoBehaviour); x = x.BaseType)
					foreach (MethodInfo mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; if (mi.GetParameters().Length == 0) break; }
				s_Cache[(t, name)] = m;
				return m;
			}
		}
	}
}
