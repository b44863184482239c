// Stands in for the engine's Transform: local/world position, rotation and scale in a parent/child hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition, m_LocalScale = Vector3.one;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Transform() { }

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.Normalized(); }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => m_LocalRotation = (m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value).Normalized();
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent == null ? v : m_Parent.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;
		public Vector3 TransformDirection(Vector3 d) => rotation * d;

		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent) return;
			for (Transform t = p; t != null; t = t.m_Parent) if (t == this) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			EngineHost.ChangeActive(m_GameObject, () =>
			{
				Detach();
				m_Parent = p;
				if (p != null) p.m_Children.Add(this);
			});
			if (!worldPositionStays) return;
			position = pos; rotation = rot;
			Vector3 ps = p == null ? Vector3.one : p.lossyScale;
			m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
		}
		internal void Detach() { m_Parent?.m_Children.Remove(this); m_Parent = null; }

		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount => m_Children.Count;
		public Transform GetChild(int i) => m_Children[i];
		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
		internal IEnumerable<Transform> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform c in m_Children.ToArray()) foreach (Transform d in c.SelfAndDescendants()) yield return d;
		}

		public Transform Find(string path)
		{
			if (path == null) return null;
			Transform t = this;
			if (path.StartsWith("/"))
			{
				string[] p = path.Substring(1).Split(new[] { '/' }, 2);
				t = root;
				if (t.name != p[0]) return null;
				path = p.Length > 1 ? p[1] : "";
			}
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.m_Children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string name) => Find(name);

		public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 p) => LookAt(p, Vector3.up);
		public void LookAt(Vector3 p, Vector3 up) { Vector3 d = p - position; if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, up); }

		public void Translate(Vector3 v) => Translate(v, Space.Self);
		public void Translate(Vector3 v, Space s) => position += s == Space.World ? v : TransformDirection(v);

		public void Rotate(Vector3 e, Space s) { Quaternion q = Quaternion.Euler(e); if (s == Space.Self) localRotation = m_LocalRotation * q; else rotation = q * rotation; }
		public void Rotate(float x, float y, float z, Space s) => Rotate(new Vector3(x, y, z), s);
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		// The old API: angle in radians about an axis in local space.
		public void RotateAroundLocal(Vector3 axis, float angle) => localRotation = m_LocalRotation * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);
	}
}
