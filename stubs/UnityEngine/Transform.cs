// Stand-in for the Unity engine: Transform and RectTransform with parent/children, sibling order, paths and real maths,
// and RectTransformUtility's screen point to rectangle point.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		internal virtual void CopyFrom(Transform o)
		{
			m_parent = o.m_parent;
			m_children.AddRange(o.m_children);
			foreach (var c in m_children) c.m_parent = this;
			if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(o)] = this;
			m_localPosition = o.m_localPosition;
			m_localRotation = o.m_localRotation;
			m_localScale = o.m_localScale;
		}

		public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
		public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
		public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
		public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => m_parent != null ? m_parent.TransformPoint(m_localPosition) : m_localPosition;
			set => m_localPosition = m_parent != null ? m_parent.InverseTransformPoint(value) : value;
		}
		public Quaternion rotation
		{
			get => m_parent != null ? m_parent.rotation * m_localRotation : m_localRotation;
			set => m_localRotation = m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_parent != null ? Vector3.Scale(m_parent.lossyScale, m_localScale) : m_localScale;
		public Vector3 right { get => rotation * Vector3.right; }
		public Vector3 up { get => rotation * Vector3.up; }
		public Vector3 forward { get => rotation * Vector3.forward; }

		public Vector3 TransformPoint(Vector3 p)
		{
			var local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent != null ? m_parent.TransformPoint(local) : local;
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent != null) p = m_parent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public Vector3 TransformVector(Vector3 v)
		{
			var local = m_localRotation * Vector3.Scale(m_localScale, v);
			return m_parent != null ? m_parent.TransformVector(local) : local;
		}
		public Vector3 InverseTransformVector(Vector3 v)
		{
			if (m_parent != null) v = m_parent.InverseTransformVector(v);
			return Div(Quaternion.Inverse(m_localRotation) * v, m_localScale);
		}
		static Vector3 Div(Vector3 v, Vector3 s) => new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);

		public void Translate(Vector3 d) => position += rotation * d;
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		public void Rotate(Vector3 euler) => m_localRotation = m_localRotation * Quaternion.Euler(euler);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

		public Transform parent { get => m_parent; set => SetParent(value, true); }
		public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];
		public IEnumerator GetEnumerator() => new List<Transform>(m_children).GetEnumerator();

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent)
				return;
			var pos = position; var rot = rotation; var scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (m_parent != null) m_parent.m_children.Remove(this);
			else EngineHost.RemoveRoot(gameObject);
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			else EngineHost.AddRoot(gameObject);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				var ps = p != null ? p.lossyScale : Vector3.one;
				m_localScale = Div(scale, ps);
			}
			EngineHost.ActiveChanged(gameObject, wasActive);
		}

		public void SetSiblingIndex(int index)
		{
			if (m_parent == null) { EngineHost.SetRootIndex(gameObject, index); return; }
			var list = m_parent.m_children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		/// <summary>Finds a child by name, or a descendant by a path such as "Panel/Button".</summary>
		public Transform Find(string path)
		{
			if (path == null)
				return null;
			var t = this;
			foreach (var part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				if (part == "..") { t = t.m_parent; if (t == null) return null; continue; }
				Transform next = null;
				foreach (var c in t.m_children)
					if (c.gameObject.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
	}

	public partial class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		internal override void CopyFrom(Transform o)
		{
			base.CopyFrom(o);
			if (o is RectTransform r) { anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta; }
		}

		/// <summary>Size: sizeDelta plus the parent's size across the anchors.</summary>
		public Rect rect
		{
			get
			{
				var size = sizeDelta;
				if (parent is RectTransform p)
				{
					var ps = p.rect.size;
					size += new Vector2(ps.x * (anchorMax.x - anchorMin.x), ps.y * (anchorMax.y - anchorMin.y));
				}
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
	}

	public static partial class RectTransformUtility
	{
		/// <summary>
		/// Where the ray through a screen point (straight into the screen without a camera, along the camera's view with
		/// one) meets the rectangle's plane, in the rectangle's local space; false when it runs parallel to the plane.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 origin = cam == null ? new Vector3(screenPoint.x, screenPoint.y, -100f) : cam.ScreenToWorldPoint(screenPoint);
			Vector3 direction = cam == null ? Vector3.forward : cam.transform.forward;
			Vector3 normal = rect.rotation * Vector3.back;
			float along = Vector3.Dot(direction, normal);
			if (Mathf.Abs(along) < 1e-6f)
				return false;
			localPoint = rect.InverseTransformPoint(origin + direction * (Vector3.Dot(rect.position - origin, normal) / along));
			return true;
		}
	}
}
