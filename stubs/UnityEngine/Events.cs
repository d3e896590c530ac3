// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent, UnityEvent<T>, UnityAction). Listeners added in code,
// plus the calls a view sets up ("calls": [{ "target": child path, "method": name }]), which call that method on the
// target's MonoBehaviours with the event's argument when the method takes one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call set up in a view.</summary>
	public class PersistentCall
	{
		public GameObject target;
		public string method;
		/// <summary>The call's own argument (Unity's int/string argument), given as text; it takes the event's place.</summary>
		public string argument;

		internal void Invoke(object[] args)
		{
			if (!target) return;
			if (argument != null) args = new object[] { argument };
			foreach (var mb in target.GetComponents<MonoBehaviour>())
			{
				var m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
					.FirstOrDefault(x => x.Name == method && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length);
				if (m == null) continue;
				var ps = m.GetParameters();
				m.Invoke(mb, ps.Select((p, i) => i >= args.Length ? Type.Missing : argument != null ? Convert.ChangeType(args[i], p.ParameterType) : args[i]).ToArray());
				return;
			}
		}
	}

	public abstract class UnityEventBase
	{
		public List<PersistentCall> calls = new List<PersistentCall>();

		protected void InvokeCalls(params object[] args)
		{
			foreach (var c in calls.ToList())
				c.Invoke(args);
		}

		/// <summary>Instantiate copies the view's calls (remapped into the copy), never the listeners added in code.</summary>
		internal UnityEventBase CopyForInstance(Func<GameObject, GameObject> remap)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			copy.calls = calls.Select(c => new PersistentCall { target = remap(c.target), method = c.method, argument = c.argument }).ToList();
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) => m_listeners.Add(call);
		public void RemoveAllListeners() => m_listeners.Clear();
		public void Invoke()
		{
			InvokeCalls();
			foreach (var l in m_listeners.ToList())
				l();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => m_listeners.Add(call);
		public void RemoveAllListeners() => m_listeners.Clear();
		public void Invoke(T0 arg0)
		{
			InvokeCalls(arg0);
			foreach (var l in m_listeners.ToList())
				l(arg0);
		}
	}
}
