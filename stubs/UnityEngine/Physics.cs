// Stands in for the engine's camera and physics: pinhole Camera, colliders as boxes, raycasts, trigger overlaps, Rigidbody.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
		public float aspect => (float)Screen.width / Math.Max(1, Screen.height);

		public static Camera main
		{
			get
			{
				foreach (GameObject go in EngineHost.s_Objects)
					if (go.tag == "MainCamera" && !go.m_Destroyed && go.activeInHierarchy)
						foreach (Component c in go.m_Components) if (c is Camera cam && cam.enabled && !cam.m_Destroyed) return cam;
				return null;
			}
		}
		public static Camera mainCamera => main;

		// Half the view's height at unit depth (vertical field of view); the camera looks along its +z.
		float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
		public Ray ScreenPointToRay(Vector3 p)
		{
			Transform t = transform;
			float h = TanHalf;
			Vector3 d = t.rotation * new Vector3((p.x / Screen.width * 2 - 1) * h * aspect, (p.y / Screen.height * 2 - 1) * h, 1);
			return new Ray(t.position + d * nearClipPlane, d);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Transform t = transform;
			Vector3 l = Quaternion.Inverse(t.rotation) * (w - t.position);
			float h = TanHalf, dz = Math.Abs(l.z) < 1e-6f ? 1 : l.z;
			float nx = l.x / (dz * h * aspect), ny = l.y / (dz * h);
			return new Vector3((nx + 1) / 2 * Screen.width, (ny + 1) / 2 * Screen.height, l.z);
		}
	}

	public class Collider : Component
	{
		bool m_Enabled = true;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public bool isTrigger { get; set; }
		internal override bool IsEnabled => m_Enabled;
		// The collider's box in the object's local space, or null when it has none.
		internal virtual Bounds? LocalBox => new Bounds(Vector3.zero, Vector3.one);

		public Bounds bounds
		{
			get
			{
				Bounds? lb = LocalBox;
				if (lb == null) return new Bounds(transform.position, Vector3.zero);
				Vector3 mn = lb.Value.min, mx = lb.Value.max;
				var b = new Bounds(transform.TransformPoint(mn), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
				return b;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			hit = default;
			Bounds? lb = LocalBox;
			if (lb == null) return false;
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 mn = lb.Value.min, mx = lb.Value.max;
			float t0 = 0, t1 = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				const float eps = 1e-5f;
				if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < mn[i] - eps || o[i] > mx[i] + eps) return false; continue; }
				float a = (mn[i] - eps - o[i]) / d[i], b = (mx[i] + eps - o[i]) / d[i];
				if (a > b) (a, b) = (b, a);
				t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
				if (t0 > t1) return false;
			}
			Vector3 p = t.TransformPoint(o + d * t0);
			float dist = Vector3.Distance(ray.origin, p);
			if (dist > distance) return false;
			hit = new RaycastHit { m_Collider = this, point = p, distance = dist };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds? LocalBox => new Bounds(center, size);
	}

	public class MeshCollider : Collider
	{
		Mesh m_Mesh;
		bool m_MeshSet;
		public Mesh sharedMesh { get => m_MeshSet ? m_Mesh : GetComponent<MeshFilter>()?.sharedMesh; set { m_Mesh = value; m_MeshSet = true; } }
		/// <summary>
		/// Rays and triggers see only the mesh's bounding box; Unity's MeshCollider tests the
		/// mesh's triangles.
		/// </summary>
		internal override Bounds? LocalBox { get { Mesh m = sharedMesh; return m != null && m.vertexCount > 0 ? m.bounds : null; } }
	}

	public class Rigidbody : Component
	{
		/// <summary>
		/// The value is only stored: nothing moves the object by it or applies gravity, as Unity's
		/// physics does for a non-kinematic Rigidbody.
		/// </summary>
		public Vector3 velocity { get; set; }
		public bool freezeRotation { get; set; }
	}

	public static class Physics
	{

		static IEnumerable<Collider> Colliders()
		{
			foreach (GameObject go in EngineHost.s_Objects.ToArray())
				if (!go.m_Destroyed && go.activeInHierarchy)
					foreach (Component c in go.m_Components) if (c is Collider col && col.enabled && !col.m_Destroyed) yield return col;
		}

		public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray, float.PositiveInfinity);
		public static RaycastHit[] RaycastAll(Ray ray, float distance)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders())
				if (c.Raycast(ray, out RaycastHit h, distance)) hits.Add(h);
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity);
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			RaycastHit[] a = RaycastAll(ray, distance);
			hit = a.Length > 0 ? a[0] : default;
			return a.Length > 0;
		}

		internal static readonly HashSet<(Collider, Collider)> s_Overlaps = new HashSet<(Collider, Collider)>();

		internal static void CheckTriggers()
		{
			Collider[] all = Colliders().ToArray();
			if (!all.Any(c => c.isTrigger)) { s_Overlaps.Clear(); return; }
			Bounds[] bs = all.Select(c => c.bounds).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider a = all[i], b = all[j];
					if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject || !bs[i].Intersects(bs[j])) continue;
					now.Add((a, b));
					if (s_Overlaps.Contains((a, b))) continue;
					// Only OnTriggerEnter is sent, and neither collider needs a Rigidbody; Unity
					// also sends OnTriggerStay and OnTriggerExit, and sends trigger messages only
					// when one of the pair has a Rigidbody or CharacterController.
					if (a) EngineHost.Send(a.gameObject, "OnTriggerEnter", b);
					if (b) EngineHost.Send(b.gameObject, "OnTriggerEnter", a);
				}
			s_Overlaps.Clear();
			s_Overlaps.UnionWith(now);
		}
	}
}
