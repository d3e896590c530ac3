// Stand-in for the Unity engine: the scene graph (Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		static int s_nextId;
		readonly int m_id = ++s_nextId;
		string m_name = "";
		internal bool m_destroyed;
		internal bool m_destroyQueued;

		public virtual string name { get => m_name; set => m_name = value ?? ""; }

		static bool Dead(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
		public static implicit operator bool(Object o) => !Dead(o);
		public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object u ? this == u : (o == null && m_destroyed);
		public override int GetHashCode() => m_id;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) { if (!Dead(obj)) EngineHost.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (!Dead(obj)) EngineHost.DestroyNow(obj); }
		/// <summary>
		/// allowDestroyingAssets is ignored in this stub; Unity refuses to destroy an asset unless
		/// it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);
		public static void DontDestroyOnLoad(Object obj)
		{
			var go = obj as GameObject ?? (obj as Component)?.gameObject;
			// This stub marks the root of a child object to be kept, unlike Unity, which keeps
			// only root objects and warns for any other.
			if (go != null) go.transform.root.gameObject.m_keep = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Clone(original, null, false);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)EngineHost.Clone(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)EngineHost.Clone(original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var o = (T)EngineHost.Clone(original, null, false);
			var t = (o as GameObject)?.transform ?? (o as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}
		public static Object Instantiate(Object original) => EngineHost.Clone(original, null, false);
		public static Object Instantiate(Object original, Transform parent) => EngineHost.Clone(original, parent, false);
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => EngineHost.Clone(original, parent, worldPositionStays);

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type))
				return EngineHost.AllGameObjects().Where(g => g.activeInHierarchy).ToArray();
			return EngineHost.AllGameObjects().Where(g => g.activeInHierarchy)
				.SelectMany(g => g.m_components).Where(c => !c.m_destroyed && type.IsInstanceOfType(c)
					&& (!(c is Behaviour b) || b.enabled)).ToArray();
		}
	}

	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_keep;
		internal bool m_asset;
		Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_asset = EngineHost.BuildingAsset;
			m_transform = new Transform();
			Attach(m_transform);
			EngineHost.Register(this);
			foreach (var t in components)
				AddComponent(t);
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy => !m_destroyed && m_activeSelf && !m_asset && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// A plain string compare in this stub; Unity reports an error for a tag that is not
		/// defined.
		/// </summary>
		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			EngineHost.ActiveChanged(this, was);
		}

		void Attach(Component c)
		{
			c.gameObject = this;
			c.name = name;
			m_components.Add(c);
		}

		internal void ReplaceTransform(Transform t)
		{
			var old = m_transform;
			t.CopyFrom(old);
			m_components[m_components.IndexOf(old)] = t;
			t.gameObject = this;
			m_transform = t;
			old.m_destroyed = true;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			// This stub hands back the existing transform, unlike Unity, which reports that a
			// Transform is already attached and adds none.
			if (type == typeof(RectTransform) || typeof(Transform).IsAssignableFrom(type))
			{
				if (!(m_transform is RectTransform) && type == typeof(RectTransform))
					ReplaceTransform(new RectTransform());
				return m_transform;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			EngineHost.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c));
		public Component GetComponent(string type) => m_components.FirstOrDefault(c => !c.m_destroyed && c.GetType().Name == type);
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray();
		public Component[] GetComponents(Type type) => m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type, false).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			Collect(this, type, includeInactive, list);
			return list.ToArray();
		}
		static void Collect(GameObject go, Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !go.activeInHierarchy && !go.m_asset)
				return;
			if (!includeInactive && go.m_asset && !go.m_activeSelf)
				return;
			list.AddRange(go.GetComponents(type));
			foreach (Transform c in go.transform)
				Collect(c.gameObject, type, includeInactive, list);
		}
		public T GetComponentInParent<T>()
		{
			// This stub does not check whether an object is active, unlike Unity, which by default
			// skips inactive objects.
			for (var t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			// includeInactive is ignored in this stub, so components of inactive parents are
			// returned too; Unity leaves them out when it is false.
			for (var t = transform; t != null; t = t.parent)
				list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		public void SendMessage(string method) => SendMessage(method, null);
		public void SendMessage(string method, object value)
		{
			// This stub requires no receiver, unlike Unity, whose default options report an error
			// when no script has the method.
			foreach (var c in m_components.OfType<MonoBehaviour>().ToList())
				EngineHost.CallMessage(c, method, value);
		}
		public void BroadcastMessage(string method, object value = null)
		{
			foreach (var c in GetComponentsInChildren<MonoBehaviour>(false))
				EngineHost.CallMessage(c, method, value);
		}

		/// <summary>Finds an active object by name, or by a path such as "Canvas/Window".</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			var path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			if (slash >= 0)
			{
				foreach (var root in EngineHost.Roots())
				{
					if (root.name != path.Substring(0, slash) || !root.activeInHierarchy)
						continue;
					var t = root.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				return null;
			}
			return EngineHost.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

	}

	public partial class Component : Object
	{
		GameObject m_gameObject;
		public GameObject gameObject { get => m_gameObject; internal set => m_gameObject = value; }
		public Transform transform => m_gameObject?.transform;
		public override string name { get => m_gameObject != null ? m_gameObject.name : base.name; set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public bool CompareTag(string t) => gameObject.tag == t;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
		public void SendMessage(string method, object value = null) => gameObject.SendMessage(method, value);
		public void BroadcastMessage(string method, object value = null) => gameObject.BroadcastMessage(method, value);
	}

	public partial class Behaviour : Component
	{
		bool m_enabled = true;
		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				EngineHost.EnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled => m_enabled && gameObject != null && gameObject.activeInHierarchy;
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_onEnabled;
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = EngineHost.FindMethod(GetType(), methodName, value != null ? 1 : 0);
			return StartCoroutine((IEnumerator)m.Invoke(this, value != null ? new[] { value } : null));
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.m_stopped = true; }
		public void StopCoroutine(IEnumerator routine) { foreach (var c in m_coroutines.Where(c => c.m_root == routine)) c.m_stopped = true; }
		public void StopCoroutine(string methodName) { foreach (var c in m_coroutines.Where(c => c.m_method == methodName)) c.m_stopped = true; }

		public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time);
		public void CancelInvoke() => EngineHost.CancelInvoke(this, null);
		public void CancelInvoke(string methodName) => EngineHost.CancelInvoke(this, methodName);
		public bool IsInvoking(string methodName) => EngineHost.IsInvoking(this, methodName);

	}

	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineHost.CallMessage(o, "Awake", null);
			EngineHost.CallMessage(o, "OnEnable", null);
			return o;
		}
	}

	public partial class TextAsset : Object
	{
		readonly byte[] m_bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text => System.Text.Encoding.UTF8.GetString(m_bytes);
		public byte[] bytes => m_bytes;
		public override string ToString() => text;
	}
}
