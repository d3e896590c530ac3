// Stand-in for the Unity engine: the frame host (not Unity's surface) that the player and the tests call to run frames,
// size the screen and feed input; it keeps the scene, runs the MonoBehaviour messages, coroutines, invokes and destroys.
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
		static readonly List<GameObject> s_roots = new List<GameObject>();
		static readonly List<GameObject> s_all = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<(Object obj, float at)> s_destroyQueue = new List<(Object, float)>();
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		static string s_pendingScene;
		static bool s_inFrame;
		internal static bool BuildingAsset;

		class Invocation { public MonoBehaviour target; public string method; public float at; }

		/// <summary>Folder that Resources.Load reads (Unity's Resources folder).</summary>
		public static string ResourceRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
		/// <summary>Folder under which Application.persistentDataPath and temporaryCachePath live.</summary>
		public static string DataRoot { get; set; } = Path.Combine(Path.GetTempPath(), "QuavoTo");
		public static bool DebugBuild { get; set; }
		/// <summary>Whether the billing stand-in (UnityEngine.Purchasing) takes payment; false unless a test sets it.</summary>
		public static bool PurchasesPaid { get; set; }
		public static bool QuitRequested { get; internal set; }
		public static string CurrentScene { get; internal set; } = "";

		/// <summary>Destroys every object and resets time, input, screen, prefs and the debug build flag; tests call it first.</summary>
		public static void Reset()
		{
			foreach (var go in s_roots.ToList())
				DestroyNow(go);
			s_roots.Clear(); s_all.Clear(); s_behaviours.Clear(); s_destroyQueue.Clear(); s_invokes.Clear();
			s_scenes.Clear(); s_pendingScene = null; s_inFrame = false; BuildingAsset = false;
			QuitRequested = false; CurrentScene = ""; PurchasesPaid = false; DebugBuild = false;
			Time.Reset(); Input.Reset(); PlayerPrefs.Reset();
			Screen.SetSize(1920, 1080);
			ResetHooks?.Invoke();
		}
		/// <summary>Other stand-in parts clear their own static state here.</summary>
		internal static event Action ResetHooks;

		public static void SetScreenSize(int width, int height) => Screen.SetSize(width, height);
		public static void SetMousePosition(float x, float y) => Input.s_mouse = new Vector3(x, y, 0f);
		public static void SetMouseButton(int button, bool down) => Input.SetButton(button, down);
		public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);
		public static void AddWheel(float delta) => Input.s_wheelNext += delta;
		public static void SetTouch(float x, float y, bool down) => Input.SetTouch(new Vector2(x, y), down);

		/// <summary>Waits until no WWW transfer is running (at most timeout milliseconds); false when some still are.</summary>
		public static bool WaitForTransfers(int timeout)
		{
			var until = DateTime.UtcNow.AddMilliseconds(timeout);
			while (WWW.s_running > 0 && DateTime.UtcNow < until)
				System.Threading.Thread.Sleep(1);
			return WWW.s_running == 0;
		}

		public static void RegisterScene(string name, Action build) => s_scenes[name] = build;

		/// <summary>Runs frames of the given time step.</summary>
		public static void RunFrames(int count, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < count && !QuitRequested; i++)
				RunFrame(deltaTime);
		}

		/// <summary>Runs one frame: Start, Update, coroutines, invokes, LateUpdate, end of frame, destroys.</summary>
		public static void RunFrame(float deltaTime)
		{
			s_inFrame = true;
			try
			{
				Time.Advance(deltaTime);
				Input.BeginFrame();
				foreach (var b in Live())
					if (!b.m_started) { b.m_started = true; CallMessage(b, "Start", null); }
				foreach (var b in Live())
					if (b.m_started) CallMessage(b, "Update", null);
				StepCoroutines(false);
				RunInvokes();
				foreach (var b in Live())
					if (b.m_started) CallMessage(b, "LateUpdate", null);
				StepCoroutines(true);
				RunDestroys();
				if (s_pendingScene != null)
				{
					var s = s_pendingScene; s_pendingScene = null;
					DoLoadScene(s);
				}
			}
			finally { s_inFrame = false; }
		}

		static List<MonoBehaviour> Live() => s_behaviours.Where(b => !b.m_destroyed && b.enabled && b.gameObject.activeInHierarchy).ToList();

		// ---- scene bookkeeping

		internal static void Register(GameObject go)
		{
			s_all.Add(go);
			if (!go.m_asset) s_roots.Add(go);
		}
		internal static void AddRoot(GameObject go) { if (!go.m_asset && !s_roots.Contains(go)) s_roots.Add(go); }
		internal static void RemoveRoot(GameObject go) => s_roots.Remove(go);
		internal static int RootIndex(GameObject go) => s_roots.IndexOf(go);
		internal static void SetRootIndex(GameObject go, int index) { s_roots.Remove(go); s_roots.Insert(Mathf.Clamp(index, 0, s_roots.Count), go); }
		internal static IEnumerable<GameObject> Roots() => s_roots.ToList();
		/// <summary>Scene objects, depth first in sibling order.</summary>
		internal static IEnumerable<GameObject> AllGameObjects()
		{
			foreach (var r in s_roots.ToList())
				foreach (var g in Walk(r.transform))
					yield return g;
		}
		static IEnumerable<GameObject> Walk(Transform t)
		{
			if (t.m_destroyed) yield break;
			yield return t.gameObject;
			foreach (var c in t.m_children.ToList())
				foreach (var g in Walk(c))
					yield return g;
		}
		public static IEnumerable<GameObject> SceneRoots() => s_roots.ToList();

		// ---- messages

		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name, int args)
		{
			if (s_methods.TryGetValue((type, name, args), out var m))
				return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
			return s_methods[(type, name, args)] = m;
		}
		internal static void CallMessage(Object target, string name, object value)
		{
			var m = FindMethod(target.GetType(), name, value != null ? 1 : 0) ?? (value != null ? FindMethod(target.GetType(), name, 0) : null);
			if (m == null)
				return;
			try
			{
				var r = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { value } : null);
				// Unlike Unity, where Awake cannot act as a coroutine, an Awake that returns an
				// IEnumerator is started as a coroutine here, just as Start is.
				if (r is IEnumerator e && target is MonoBehaviour mb && (name == "Start" || name == "Awake"))
					mb.StartCoroutine(e);
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException);
			}
		}

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				s_behaviours.Add(mb);
				if (c.gameObject.activeInHierarchy)
					Awaken(mb);
			}
		}
		static void Awaken(MonoBehaviour mb)
		{
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				CallMessage(mb, "Awake", null);
			}
			if (!mb.m_destroyed && mb.enabled && !mb.m_onEnabled && mb.gameObject.activeInHierarchy)
			{
				mb.m_onEnabled = true;
				CallMessage(mb, "OnEnable", null);
			}
		}
		static void Disable(MonoBehaviour mb)
		{
			if (!mb.m_onEnabled)
				return;
			mb.m_onEnabled = false;
			CallMessage(mb, "OnDisable", null);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.activeInHierarchy)
				return;
			if (b.enabled) Awaken(mb); else Disable(mb);
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActive)
				return;
			foreach (var g in Walk(go.transform).ToList())
			{
				if (!g.m_activeSelf && g != go) continue;
				foreach (var mb in g.m_components.OfType<MonoBehaviour>().ToList())
				{
					if (mb.m_destroyed || g.activeInHierarchy != now) continue;
					if (now) Awaken(mb);
					else { Disable(mb); foreach (var c in mb.m_coroutines) c.m_stopped = true; }
				}
			}
		}

		// ---- destroy

		internal static void QueueDestroy(Object obj, float t)
		{
			if (obj.m_destroyQueued)
				return;
			if (t <= 0f) obj.m_destroyQueued = true;
			s_destroyQueue.Add((obj, Time.time + t));
			// Between frames, a destroy with no delay happens at once here; Unity always defers it
			// until after the current Update loop.
			if (!s_inFrame && t <= 0f)
				RunDestroys();
		}
		static void RunDestroys()
		{
			var due = s_destroyQueue.Where(d => d.at <= Time.time).ToList();
			s_destroyQueue.RemoveAll(d => d.at <= Time.time);
			foreach (var d in due)
				if (!d.obj.m_destroyed) DestroyNow(d.obj);
		}
		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed)
				return;
			if (obj is GameObject go)
			{
				foreach (var c in go.transform.m_children.ToList())
					DestroyNow(c.gameObject);
				foreach (var c in go.m_components.ToList())
					DestroyComponent(c);
				go.m_destroyed = true;
				if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
				s_roots.Remove(go);
				s_all.Remove(go);
			}
			else if (obj is Transform t)
				DestroyNow(t.gameObject);
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.gameObject?.m_components.Remove(c);
			}
			else
				obj.m_destroyed = true;
		}
		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				Disable(mb);
				foreach (var co in mb.m_coroutines) co.m_stopped = true;
				if (mb.m_awoken) CallMessage(mb, "OnDestroy", null);
				s_behaviours.Remove(mb);
				s_invokes.RemoveAll(i => i.target == mb);
			}
			c.m_destroyed = true;
		}

		// ---- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			var co = new Coroutine(owner, routine);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.m_done = true;
				return co;
			}
			owner.m_coroutines.Add(co);
			Step(co);
			return co;
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (var b in s_behaviours.ToList())
			{
				foreach (var co in b.m_coroutines.ToList())
				{
					if (co.m_stopped || co.m_done) { b.m_coroutines.Remove(co); continue; }
					if ((co.m_wait is WaitForEndOfFrame) != endOfFrame) continue;
					if (co.m_startFrame == Time.frameCount && !endOfFrame) continue;
					if (co.Waiting()) continue;
					Step(co);
				}
			}
		}

		/// <summary>Runs a coroutine until its next yield.</summary>
		static void Step(Coroutine co)
		{
			co.m_wait = null;
			while (co.m_stack.Count > 0)
			{
				if (co.m_stopped) break;
				var e = co.m_stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex)
				{
					Debug.LogException(ex);
					co.m_done = true;
					break;
				}
				if (co.m_stopped) break;
				if (!more) { co.m_stack.Pop(); continue; }
				var y = e.Current;
				if (y is IEnumerator nested) { co.m_stack.Push(nested); continue; }
				co.m_wait = y;
				co.m_waitStart = Time.time;
				co.m_waitStartReal = Time.realtimeSinceStartup;
				co.m_startFrame = Time.frameCount;
				return;
			}
			co.m_done = true;
		}

		// ---- invoke

		internal static void AddInvoke(MonoBehaviour target, string method, float time)
			=> s_invokes.Add(new Invocation { target = target, method = method, at = Time.time + time });
		internal static void CancelInvoke(MonoBehaviour target, string method) => s_invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
		internal static bool IsInvoking(MonoBehaviour target, string method) => s_invokes.Any(i => i.target == target && i.method == method);
		static void RunInvokes()
		{
			foreach (var i in s_invokes.Where(i => i.at <= Time.time).ToList())
			{
				s_invokes.Remove(i);
				if (!i.target.m_destroyed && i.target.gameObject.activeInHierarchy)
					CallMessage(i.target, i.method, null);
			}
		}

		// ---- scenes

		internal static void LoadScene(string name)
		{
			if (!s_scenes.ContainsKey(name))
				throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
			// Unity completes LoadScene in the next frame. Here, a load requested during a frame
			// runs at the end of that frame, and one requested between frames runs at once.
			if (s_inFrame) s_pendingScene = name;
			else DoLoadScene(name);
		}
		static void DoLoadScene(string name)
		{
			foreach (var go in s_roots.Where(g => !g.m_keep).ToList())
				DestroyNow(go);
			CurrentScene = name;
			s_scenes[name]();
			UnityEngine.SceneManagement.SceneManager.RaiseLoaded(name);
		}

		// ---- instantiate

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
				return CloneAsset(original);
			var map = new Dictionary<Object, Object>();
			var copy = CopyTree(srcGo, map);
			var result = original is Component oc ? (Object)copy.m_components[srcGo.m_components.IndexOf(oc)] : copy;
			foreach (var pair in map)
				if (pair.Key is Component src && !(src is Transform))
					CopyFields(src, (Component)pair.Value, map);
			if (parent != null)
				copy.transform.SetParent(parent, worldPositionStays);
			foreach (var g in Walk(copy.transform).ToList())
			{
				g.m_asset = false;
				if (!s_all.Contains(g)) s_all.Add(g);
			}
			if (parent == null) AddRoot(copy);
			foreach (var g in Walk(copy.transform).ToList())
				foreach (var c in g.m_components.ToList())
					if (c is MonoBehaviour mb)
					{
						s_behaviours.Add(mb);
						if (g.activeInHierarchy) Awaken(mb);
					}
			return result;
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			bool building = BuildingAsset;
			BuildingAsset = true;
			// The root's copy keeps the source's name here, whereas Unity's Instantiate appends
			// "(Clone)" to it.
			var go = new GameObject(src.name);
			BuildingAsset = building;
			map[src] = go;
			go.layer = src.layer; go.tag = src.tag; go.m_activeSelf = src.m_activeSelf;
			if (src.transform is RectTransform) go.ReplaceTransform(new RectTransform());
			// values only: CopyFrom would also hand the source's place under its parent and its children to the copy
			var st = src.transform; var sp = st.m_parent; var sc = st.m_children.ToList();
			st.m_parent = null; st.m_children.Clear();
			go.transform.CopyFrom(st);
			st.m_parent = sp; st.m_children.AddRange(sc);
			map[src.transform] = go.transform;
			foreach (var c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObject = go;
				go.m_components.Add(nc);
				map[c] = nc;
			}
			foreach (var child in src.transform.m_children)
			{
				var cc = CopyTree(child.gameObject, map);
				cc.transform.m_parent = go.transform;
				go.transform.m_children.Add(cc.transform);
			}
			return go;
		}

		static Object CloneAsset(Object original)
		{
			var copy = (Object)Activator.CreateInstance(original.GetType(), true);
			foreach (var f in Fields(original.GetType(), true))
				f.SetValue(copy, f.GetValue(original));
			copy.name = original.name + "(Clone)";
			return copy;
		}

		/// <summary>Copies what Unity serializes (every field of the stand-in's own components), remapping references into the copy.</summary>
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			bool own = src.GetType().Assembly == typeof(EngineHost).Assembly;
			foreach (var f in Fields(src.GetType(), own))
				f.SetValue(dst, Remap(f.GetValue(src), map, f.FieldType));
		}

		static IEnumerable<FieldInfo> Fields(Type type, bool all)
		{
			for (var t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && !all) continue;
					if (f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Behaviour)) continue;
					if (all || f.IsPublic && f.GetCustomAttribute<NonSerializedAttribute>() == null || f.GetCustomAttribute<SerializeField>() != null)
						yield return f;
				}
		}

		static object Remap(object v, Dictionary<Object, Object> map, Type type)
		{
			if (v is Object o)
				return map.TryGetValue(o, out var m) ? m : o;
			if (v is Events.UnityEventBase ev)
				return ev.CopyForInstance(g => g != null && map.TryGetValue(g, out var mg) ? (GameObject)mg : g);
			if (v is Array arr && typeof(Object).IsAssignableFrom(type.GetElementType()))
			{
				var na = Array.CreateInstance(type.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) na.SetValue(Remap(arr.GetValue(i), map, type.GetElementType()), i);
				return na;
			}
			if (v is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(type);
				foreach (var x in list) nl.Add(Remap(x, map, type.GetGenericArguments()[0]));
				return nl;
			}
			// Several values fall through here and stay shared between source and copy: arrays
			// whose elements are not Objects, the elements of such lists, and instances of plain
			// serializable classes. Unity's Instantiate gives the copy its own.
			return v;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal readonly string m_method;
		internal object m_wait;
		internal float m_waitStart, m_waitStartReal;
		internal int m_startFrame;
		internal bool m_stopped, m_done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_root = routine;
			m_stack.Push(routine);
			var n = routine.GetType().Name;
			m_method = n.StartsWith("<") ? n.Substring(1, Math.Max(0, n.IndexOf('>') - 1)) : n;
		}

		internal bool Finished => m_done || m_stopped;

		internal bool Waiting()
		{
			switch (m_wait)
			{
				case WaitForSeconds w: return Time.time - m_waitStart < w.m_seconds;
				case WaitForSecondsRealtime w: return Time.realtimeSinceStartup - m_waitStartReal < w.waitTime;
				case Coroutine c: return !c.Finished;
				case CustomYieldInstruction c: return c.keepWaiting;
				case AsyncOperation a: return !a.isDone;
				// WaitForFixedUpdate lands in this default because this stub runs no fixed step,
				// so it resumes on the next frame after Update; Unity resumes it after the physics
				// step.
				default: return false;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_until = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting { get { if (m_until < 0f) m_until = Time.realtimeSinceStartup + waitTime; return Time.realtimeSinceStartup < m_until; } }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting => !m_predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting => m_predicate();
	}
	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// isDone is true unless set otherwise, and progress is only ever 0 or 1; Unity's
		/// operations report values in between while they run.
		/// </summary>
		public bool isDone { get; internal set; } = true;
		public float progress => isDone ? 1f : 0f;
		/// <summary>
		/// Adding a handler calls it at once even when isDone is false, and removing one does
		/// nothing. Unity calls a handler at once only when the operation has already completed,
		/// and otherwise calls it on completion.
		/// </summary>
		public event Action<AsyncOperation> completed { add { value(this); } remove { } }
	}
}
